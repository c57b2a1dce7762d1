/*
 * WLED light state records, where control leaves brightness and colour optional.
 */
namespace Belbero.Contracts;

public record WledDevice(string Ip, string Name, bool On, int Brightness, string ColorHex);

public record WledControl(string Ip, bool On, int? Brightness, string? ColorHex);
