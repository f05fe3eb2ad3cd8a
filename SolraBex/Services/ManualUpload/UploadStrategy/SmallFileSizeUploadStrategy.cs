using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database.ManualUpload;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// Alternates slots for small and large files (FileSizeThreshold), so large files do not hold up the small ones.
    /// </summary>
    public class SmallFileSizeUploadStrategy : IUploadStrategy
    {
        private readonly IAppSettings _appSettings;

        public SmallFileSizeUploadStrategy([NotNull] IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public IEnumerable<Slot> GetSlots() =>
            Enumerable.Range(0, WeighedUploadStrategy.SlotCount(_appSettings))
                .Select(i => (BySizeSlotType)(i % 2))
                .Select(type => new Slot(fileSizeFilter: type == BySizeSlotType.Low ? FileSizeFilter.SmallFile : FileSizeFilter.LargeFile))
                .ToList();

        public void Dispose()
        {
        }
    }
}
