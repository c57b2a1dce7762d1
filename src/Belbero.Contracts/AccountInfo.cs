/*
 * Account summary record whose Verified flag defaults to false and whose three list fields default
 * to null when omitted.
 */
namespace Belbero.Contracts;

public record AccountInfo(string Username, string Role, string Phone, int Devices, bool Verified = false, IReadOnlyList<string>? DeviceList = null, IReadOnlyList<StreamingService>? Services = null, IReadOnlyList<string>? AllowedServices = null);
