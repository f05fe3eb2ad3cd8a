/*
 * Takes back a Slot through ReleaseSlot once its holder is done with it.
 */
namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public interface ISlotContext
    {
        void ReleaseSlot(Slot slot);
    }
}
