/*
 * Records how many files were dropped plus an option tag. Both are fixed at construction, and the
 * count is not validated.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class FilesDroppedEvent : ICloudDriveEvent
    {
        public int Count { get; }

        public string OptionTag { get; }

        public FilesDroppedEvent(int count, [NotNull] string optionTag)
        {
            Count = count;
            OptionTag = optionTag;
        }
    }
}
