/*
 * Device records, plus a command whose Brightness may be omitted.
 */
namespace Belbero.Contracts;

public record HomebridgeDevice(string UniqueId, string Name, string Type, bool? On, int? Brightness, bool Controllable);
public record HomebridgeControl(bool On, int? Brightness = null);
