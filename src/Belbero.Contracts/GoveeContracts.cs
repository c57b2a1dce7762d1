/*
 * Immutable records for a device's reported state and a requested control.
 */
namespace Belbero.Contracts;

public record GoveeDevice(string Sku, string Device, string Name, string Type, bool? Online, bool? On, int? Brightness);

public record GoveeControl(string Sku, string Device, bool On, int? Brightness, string? ColorHex);
