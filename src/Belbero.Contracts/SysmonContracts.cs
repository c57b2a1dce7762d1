/*
 * Records for a command request, its exit result, and system metrics.
 */
namespace Belbero.Contracts;

public record ExecRequest(string Command);
public record ExecResult(int ExitCode, string Output);
public record SystemMetrics(double CpuPercent, double MemoryPercent, double DiskPercent, long UptimeSeconds);
