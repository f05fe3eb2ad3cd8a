/*
 * Maps each of the five cover slots to a fixed size string and a placeholder path, throwing
 * InvalidEnumArgumentException for any other value.
 */
using System;
using System.ComponentModel;

namespace Amazon.CloudDrive.Services.Photos;

public static partial class CoverTypeExtensions
{
    /// <summary>
    /// Left and Right share Single's second value, 142, and every right-hand slot shares 83, so
    /// TopRight and BottomRight differ only in the second value.
    /// </summary>
    public static string ThumbnailSize(this CoverType coverType) => coverType switch
    {
        CoverType.Single => "240,142",
        CoverType.Left => "149,142",
        CoverType.Right => "83,142",
        CoverType.TopRight => "83,84",
        CoverType.BottomRight => "83,52",
        _ => throw new InvalidEnumArgumentException($"Invalid coverType '{coverType}'")
    };

    public static string GetPlaceholderPath(this CoverType coverType) => coverType switch
    {
        CoverType.Single => AlbumPlaceholder,
        CoverType.Left => AlbumPlaceholder_Left,
        CoverType.Right => AlbumPlaceholder_Right,
        CoverType.TopRight => AlbumPlaceholder_TopRight,
        CoverType.BottomRight => AlbumPlaceholder_BottomRight,
        _ => throw new InvalidEnumArgumentException($"Invalid coverType '{coverType}'")
    };
}
