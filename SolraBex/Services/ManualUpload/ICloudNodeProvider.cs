/*
 * Supplies a picked cloud node as a string through an observable.
 */
using System;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface ICloudNodeProvider
    {
        IObservable<string> PickNode();
    }
}
