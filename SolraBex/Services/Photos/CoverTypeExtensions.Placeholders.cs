namespace Amazon.CloudDrive.Services.Photos;

public static partial class CoverTypeExtensions
{
    // Image names of the album cover placeholders, one per layout.
    private const string AlbumPlaceholder = "AlbumPlaceholder";
    private const string AlbumPlaceholder_Left = "AlbumPlaceholder_Left";
    private const string AlbumPlaceholder_Right = "AlbumPlaceholder_Right";
    private const string AlbumPlaceholder_TopRight = "AlbumPlaceholder_TopRight";
    private const string AlbumPlaceholder_BottomRight = "AlbumPlaceholder_BottomRight";
}
