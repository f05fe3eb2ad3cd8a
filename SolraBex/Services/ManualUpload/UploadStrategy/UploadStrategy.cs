/*
 * Defines Low and High slot types and a disposable strategy that yields upload Slots. Low is 0, so
 * it is the default slot type.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;

#pragma warning disable 168

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public enum BySizeSlotType
        {
            Low = 0,
            High = 1
        }

    public interface IUploadStrategy : IDisposable
    {
        IEnumerable<Slot> GetSlots();
    }
}
