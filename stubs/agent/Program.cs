// Plain stand-in for the Belbero agent: the real agent (the server on the home Pi that runs the
// services, the router, the lights, the Apple TV…) is outside code that can't be had here.
// Start: dotnet run --project stubs/agent [-- --port N]   (or BELBERO_AGENT_PORT=N); loopback only.
using Belbero.Agent;

var app = await AgentHost.StartAsync(args);
Console.WriteLine("Belbero agent stand-in listening on " + string.Join(", ", app.Urls));
await app.WaitForShutdownAsync();
