/*
 * Names the three kinds of photo library a library can report.
 */
namespace Amazon.CloudDrive.Services
{
    public enum PhotoLibraryType
    {
        ApplePhotos,
        AppleiPhoto,
        Aperture
    }
}
