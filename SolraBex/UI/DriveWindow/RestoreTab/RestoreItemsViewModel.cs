/*
 * Presents the list of manual downloads in the restore tab. It reads download records from a
 * database, wraps each as a download item, and keeps them current by passing download status
 * events to the inherited update logic. The constructor rejects null dependencies and then wires
 * one subscription. That subscription drops events while loading is suspended and handles the rest
 * on the task pool scheduler. Paging methods move the selected page between 1 and TotalPages, and
 * viewing an item publishes an intent to reveal its file on disk.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.RestoreTab
{
  public class RestoreItemsViewModel : TransferItemsViewModel
  {
    /// <summary>
    /// Source of the records returned by GetRecords; the same instance is also handed to the base
    /// class.
    /// </summary>
    readonly IManualDownloadDatabase _db;
    readonly IObservable<ITransferEvent> _transferEvents;
    readonly ISchedulers _schedulers;
    /// <summary>
    /// Holds the status-event subscription; disposing it stops further updates from reaching
    /// ApplyUpdate.
    /// </summary>
    readonly CompositeDisposable _scope;

    public RestoreItemsViewModel( IManualDownloadDatabase db, IObservable<ICloudDriveEvent> events, IObservable<ITransferEvent> transferEvents,
                                  IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers, IBindingOperations bindingOperations,
                                  IEventService eventService, IPartCoordinator partCoordinator ) : base( db, events, performanceEvents, schedulers,
                                                                                                         bindingOperations, eventService, partCoordinator )
    {
      if( db == null )
      {
        throw new ArgumentNullException( "db", "[NullGuard] db is null." );
      }
      if( events == null )
      {
        throw new ArgumentNullException( "events", "[NullGuard] events is null." );
      }
      if( transferEvents == null )
      {
        throw new ArgumentNullException( "transferEvents", "[NullGuard] transferEvents is null." );
      }
      if( performanceEvents == null )
      {
        throw new ArgumentNullException( "performanceEvents", "[NullGuard] performanceEvents is null." );
      }
      if( schedulers == null )
      {
        throw new ArgumentNullException( "schedulers", "[NullGuard] schedulers is null." );
      }
      if( bindingOperations == null )
      {
        throw new ArgumentNullException( "bindingOperations", "[NullGuard] bindingOperations is null." );
      }
      if( eventService == null )
      {
        throw new ArgumentNullException( "eventService", "[NullGuard] eventService is null." );
      }
      if( partCoordinator == null )
      {
        throw new ArgumentNullException( "partCoordinator", "[NullGuard] partCoordinator is null." );
      }
      _db = db;
      _transferEvents = transferEvents;
      _schedulers = schedulers;
      _scope = new CompositeDisposable();
      WireEvents();
    }

    void WireEvents()
    {
      // Only DownloadStatusEvent instances pass. The suspension flag is checked per event, so
      // events arriving while suspended are discarded rather than queued, and ApplyUpdate runs on
      // the task pool instead of the thread that raised the event.
      _transferEvents.OfType<DownloadStatusEvent>()
                     .Where( _ => !TransferItemsLoadSuspended )
                     .ObserveOn( _schedulers.TaskpoolScheduler )
                     .Subscribe( ApplyUpdate )
                     .WithScope( _scope );
    }

    public void LoadRestoreItems()
    {
      // Delegates to the inherited UpdateDatabase; this class adds no loading logic of its own.
      UpdateDatabase();
    }

    public void SelectFirstPage()
    {
      // The check skips assigning when already on page 1.
      if( SelectedPage != 1 )
      {
        SelectedPage = 1;
      }
    }

    public void SelectPreviousPage()
    {
      // Stops at page 1: from page 1 nothing happens, and from page 4 the page becomes 3.
      if( SelectedPage > 1 )
      {
        SelectedPage--;
      }
    }

    public void SelectNextPage()
    {
      // Bounded by TotalPages: on page 3 of 3 the call does nothing, and on page 2 of 3 it moves
      // to 3.
      if( SelectedPage < TotalPages )
      {
        SelectedPage++;
      }
    }

    public void SelectLastPage()
    {
      // Assigns TotalPages as it stands, so whatever value the base reports becomes the selected
      // page.
      if( SelectedPage != TotalPages )
      {
        SelectedPage = TotalPages;
      }
    }

    /// <inheritdoc />
    public override void ViewItem( IDisplayItem item )
    {
      if( item == null )
      {
        throw new ArgumentNullException( "item", "[NullGuard] item is null." );
      }
      // An item without a path is ignored silently rather than publishing an intent that has
      // nothing to reveal.
      if( string.IsNullOrEmpty( item?.FullPath ) )
      {
        return;
      }
      EventService.Publish( new ViewOnFileSystemIntent( item.FullPath ) );
    }

    /// <inheritdoc />
    public override ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Downloader;

    /// <inheritdoc />
    public override string ViewLinkText => Resources.Strings.clouddrive_desktop_statuswindow_scheduletab_revealinfinder;

    /// <inheritdoc />
    public override TransferItem GetTransferItem( ITransferRecord transferRecord )
    {
      if( transferRecord == null )
      {
        throw new ArgumentNullException( "transferRecord", "[NullGuard] transferRecord is null." );
      }
      // Every record in this tab is shown as a download item, whatever its status.
      return new DownloadItem( transferRecord );
    }

    /// <inheritdoc />
    protected override IReadOnlyCollection<ITransferRecord> GetRecords( Database.TransferStatus? filter = null )
    {
      // A null filter is passed straight through to the database query.
      return _db.GetAll( filter: filter );
    }
  }
}
