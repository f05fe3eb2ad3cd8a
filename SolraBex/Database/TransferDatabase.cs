/*
 * Exposes batch transfer state as properties whose values are stored through the base class
 * GetSetting and SaveSetting, which are given no key here.
 */
using System;

namespace Amazon.CloudDrive.Database
{
    public abstract class TransferDatabase : BaseDatabase, ITransferDatabase
    {
        public DateTimeOffset? LastBatchStartDate
        {
            get
            {
                // A stored default DateTimeOffset reads back as null, and setting null saves that
                // default, so null round-trips. A real DateTimeOffset.MinValue would also read
                // back as null.
                var value = GetSetting<DateTimeOffset>();
                if (value == default)
                {
                    return null;
                }
                return value;
            }
            set
            {
                SaveSetting(value.GetValueOrDefault());
            }
        }

        public DateTimeOffset? LastRemainingFilesReported
        {
            get
            {
                var value = GetSetting<DateTimeOffset>();
                if (value == default)
                {
                    return null;
                }
                return value;
            }
            set
            {
                SaveSetting(value.GetValueOrDefault());
            }
        }

        public bool LastBatchCanceled
        {
            get => GetSetting<bool>();
            set => SaveSetting(value);
        }

        /// <summary>
        /// True when BatchId is non-empty, so setting BatchId to null or to an empty string makes
        /// this false.
        /// </summary>
        public bool BatchInProgress => !string.IsNullOrEmpty(BatchId);

        public string? BatchId
        {
            get => GetSetting<string>();
            set => SaveSetting(value);
        }
    }
}
