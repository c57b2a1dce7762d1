/*
 * Positional record holding the username and password given for a login.
 */
namespace Belbero.Contracts;

public record LoginRequest(string Username, string Password);
