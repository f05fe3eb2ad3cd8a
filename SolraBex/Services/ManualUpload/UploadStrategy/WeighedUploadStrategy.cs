using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    /// <summary>
    /// Shares the upload slots among content types by UploadStrategyWeights (e.g. Image 3, Video 1), interleaved so
    /// that the first slots already follow the weights; no weights give slots that take any record.
    /// </summary>
    public class WeighedUploadStrategy : IUploadStrategy
    {
        private readonly IAppSettings _appSettings;

        public WeighedUploadStrategy([NotNull] IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public IEnumerable<Slot> GetSlots()
        {
            var count = SlotCount(_appSettings);
            var weights = (_appSettings.UploadStrategyWeights ?? new Dictionary<ContentType, int>())
                .Where(w => w.Value > 0).OrderBy(w => w.Key).ToList();
            if (weights.Count == 0)
            {
                return Enumerable.Range(0, count).Select(_ => new Slot()).ToList();
            }

            // smooth weighted round robin
            var total = weights.Sum(w => w.Value);
            var current = weights.ToDictionary(w => w.Key, w => 0);
            var slots = new List<Slot>();
            for (var i = 0; i < count; i++)
            {
                foreach (var w in weights)
                    current[w.Key] += w.Value;
                var pick = current.OrderByDescending(c => c.Value).ThenBy(c => c.Key).First().Key;
                current[pick] -= total;
                slots.Add(new Slot(pick));
            }
            return slots;
        }

        internal static int SlotCount(IAppSettings appSettings) =>
            System.Math.Max(1, System.Math.Max(appSettings.CustomerSettingsMaxSupportedUploadQueues, appSettings.UploadQueues));

        public void Dispose()
        {
        }
    }
}
