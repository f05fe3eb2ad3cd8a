/*
 * Gives a cloud transfer view model's two pickers: the cloud drive picker and the album picker.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    using UI.AlbumPicker;

    public interface ICloudTransferViewModel
    {
        CloudDrivePickerViewModel CloudDrivePickerViewModel { get; }

        AlbumPickerViewModel AlbumPickerViewModel { get; }
    }
}
