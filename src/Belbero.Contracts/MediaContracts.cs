/*
 * Records describing a media item, with provider names grouped into flat-rate, rent and buy lists
 * plus a link.
 */
namespace Belbero.Contracts;

public record MediaProviders(
    IReadOnlyList<string> Flatrate,
    IReadOnlyList<string> Rent,
    IReadOnlyList<string> Buy,
    string Link);

public record MediaItem(
    string Id,
    string Kind,
    string Title,
    string Subtitle,
    string ImageUrl,
    string DeepLink,
    MediaProviders Providers,
    string? HouseholdProvider = null);
