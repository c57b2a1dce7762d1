/*
 * Immutable records for a media search answer, split into one list per category with warnings, and
 * for one item's details.
 */
namespace Belbero.Contracts;

/// <summary>
/// Query sits beside four MediaItem lists: Films, Tv, Youtube and Music.
/// </summary>
public record MediaSearchResult(
    string Query,
    IReadOnlyList<MediaItem> Films,
    IReadOnlyList<MediaItem> Tv,
    IReadOnlyList<MediaItem> Youtube,
    IReadOnlyList<MediaItem> Music,
    IReadOnlyList<string> Warnings);

public record MediaDetail(
    string Id,
    string Kind,
    string Title,
    string? Subtitle,
    string? Overview,
    string? ImageUrl,
    double? Rating,
    MediaProviders Providers);
