/*
 * Records for a device's self-introduction and its stored entry with first-seen, last-seen and
 * approval values.
 */
namespace Belbero.Contracts;

public record DeviceHello(string Username, string DeviceName);

public record DeviceRecord(
    string Username,
    string DeviceName,
    string Role,
    string FirstSeen,
    string LastSeen,
    bool Approved);
