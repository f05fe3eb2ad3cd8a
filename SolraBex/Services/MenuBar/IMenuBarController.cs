/*
 * Controls the macOS menu-bar item. Initialize sets it up, and AppMenu exposes the AppKit NSMenu.
 * MenuOpen streams bool values for the menu's open state. The controller is IDisposable, so
 * whoever owns it must dispose it when the menu is no longer needed.
 */
using System;
using System.Threading;
using System.Timers;
using AppKit;
using ReactiveUI;
using Foundation;
using CoreText;
using CoreFoundation;
using ObjCRuntime;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync;
using System.Reactive.Subjects;
using Serilog;
using Timer = System.Timers.Timer;
using JetBrains.Annotations;
using Amazon.CloudDrive.Services.Authentication;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public interface IMenuBarController : IDisposable
    {
        void Initialize();
        NSMenu AppMenu { get; }
        IObservable<bool> MenuOpen { get; }
    }
}
