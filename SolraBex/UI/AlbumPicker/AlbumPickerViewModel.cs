/*
 * Loads album metadata into a list sorted oldest first, tracks the user's selection, filters
 * albums by title and updates album covers as cover-ready events arrive. LoadAlbums fills both
 * Albums and the static AlbumsMap under _albumsLock. The cover-event handler looks albums up by
 * node ID in that map, so covers only reach albums already loaded. The same lock is handed to the
 * binding layer, so UI reads of Albums and background writes take turns. ApplyFilter stores the
 * filter text first, and IsInFilter then reads it for each album.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.UI.AlbumPicker
{
    /// <summary>
    /// AlbumPickerViewModel provides logic for the AlbumPickerWindow.
    /// </summary>
    public class AlbumPickerViewModel : ReactiveLiteObject
    {
        // apples vs aples - allowed edit distance 2
        private const int MaxFilterFuzzyScore = 2;
        /// <summary>
        /// Album title words shorter than this never take part in fuzzy matching, so a two-letter
        /// word such as "of" can only match through the prefix check.
        /// </summary>
        private const int MinWordLengthForFuzzing = 3;
        /// <summary>
        /// Shared by Albums and every filtered subset, so a filtered list keeps the same
        /// oldest-first order as the full list.
        /// </summary>
        private static readonly IComparer<AlbumMetadataViewModel> SortByDateCreatedAsc = new ExpressionComparer<AlbumMetadataViewModel>((a, b) => a.AlbumMetadata.DateCreated.CompareTo(b.AlbumMetadata.DateCreated));

        private readonly INodeService _nodeService;

        /// <summary>
        /// Static, so all instances share one map. A later load overwrites entries by node ID but
        /// keeps entries for albums it no longer returns, until any instance's Dispose clears the
        /// map.
        /// </summary>
        private static readonly IDictionary<string, AlbumMetadataViewModel> AlbumsMap = new Dictionary<string, AlbumMetadataViewModel>();

        /// <summary>
        /// Guards Albums and AlbumsMap in this class and is also the lock the binding layer takes
        /// when the UI reads Albums.
        /// </summary>
        private readonly object _albumsLock;
        private string _filterText;
        private bool _refreshing;
        private CompositeDisposable _scope;

        /// <param name="nodeService">drive call handle</param>
        /// <param name="bindingOperations">threading slave for this VM</param>
        /// <param name="cloudDriveEvents">Cloud drive events come through this.</param>
        /// <param name="schedulers">Thread management.</param>
        [ExcludeFromCodeCoverage]
        public AlbumPickerViewModel(
            INodeService nodeService,
            IBindingOperations bindingOperations,
            IObservable<ICloudDriveEvent> cloudDriveEvents,
            ISchedulers schedulers)
        {
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (bindingOperations == null) throw new ArgumentNullException(nameof(bindingOperations));
            if (cloudDriveEvents == null) throw new ArgumentNullException(nameof(cloudDriveEvents));
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));

            _albumsLock = new object();

            _nodeService = nodeService;

            Albums = new SortedObservableCollection<AlbumMetadataViewModel>(SortByDateCreatedAsc);
            SelectedAlbums = new ObservableCollection<AlbumMetadataViewModel>();
            // Turns each add or remove in the selection into a change notification for the
            // SelectedAlbums property itself.
            SelectedAlbums.CollectionChanged += OnSelectedAlbumsChanged;

            // The synchronization is registered on the main thread.
            InvokeOnMainThread(() =>
            {
                bindingOperations.EnableCollectionSynchronization(Albums, _albumsLock);
            });

            WireEvents(cloudDriveEvents, schedulers);
        }

        [ExcludeFromCodeCoverage]
        public SortedObservableCollection<AlbumMetadataViewModel> Albums { get; private set; }

        [ExcludeFromCodeCoverage]
        public ObservableCollection<AlbumMetadataViewModel> SelectedAlbums { get; private set; }

        [ExcludeFromCodeCoverage]
        private void OnSelectedAlbumsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SelectedAlbums));
        }

        /// <summary>
        /// The filter text. Used to restrict what albums are shown.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string FilterText
        {
            get => _filterText;
            // Stored trimmed, and a null value stays null. Setting " apples " stores "apples" and
            // raises nothing if that is already the value.
            set => this.RaiseAndSetIfChanged(ref _filterText, value?.Trim());
        }

        /// <summary>
        /// The refreshing status. True when we are currently refreshing the album list, false other wise.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool Refreshing
        {
            get => _refreshing;
            set => this.RaiseAndSetIfChanged(ref _refreshing, value);
        }

        /// <summary>
        /// Refreshes the album list
        /// </summary>
        /// <returns>Awaitable task</returns>
        public async Task LoadAlbums()
        {
            Refreshing = true;

            // Because of ConfigureAwait(false), the rest of the method can run off the UI thread,
            // which is why Albums is changed only inside the lock.
            var albumMetadatas = await _nodeService.GetAllAlbumMetadata()
                                                    .ConfigureAwait(false);

            lock (_albumsLock)
            {
                // Clearing and refilling happen under one lock, so a synchronized reader never
                // sees a half-built list.
                Albums.Clear();
                foreach (var albumMetadata in albumMetadatas)
                {
                    var item = new AlbumMetadataViewModel(albumMetadata);
                    Albums.Add(item);
                    // If two albums share a node ID, both are added to Albums, but the map keeps
                    // only the later view model.
                    AlbumsMap[albumMetadata.NodeID] = item;
                }
            }

            RaisePropertyChanged(nameof(Albums));

            Refreshing = false;
        }

        /// <summary>
        /// Builds a new collection and leaves Albums unchanged. As a side effect it sets
        /// FilterText, which IsInFilter reads. A null filter throws, and "" returns every album.
        /// </summary>
        public SortedObservableCollection<AlbumMetadataViewModel> ApplyFilter(string filterText)
        {
            if (filterText == null) throw new ArgumentNullException(nameof(filterText));

            var subset = new SortedObservableCollection<AlbumMetadataViewModel>(SortByDateCreatedAsc);

            FilterText = filterText;

            lock (_albumsLock)
            {
                foreach (var item in Albums)
                {
                    if (IsInFilter(item))
                    {
                        subset.Add(item);
                    }
                }

                return subset;
            }
        }

        /// <summary>
        /// The checks run in order: an empty filter matches all albums, then a case-insensitive
        /// title prefix, then fuzzy word matching. For the filter "aples" and the title "Green
        /// apples", the prefix check fails, and the result then rests on IsFuzzyMatch comparing
        /// "aples" with "apples" (6 letters) under a limit of 2.
        /// </summary>
        public bool IsInFilter(AlbumMetadataViewModel amvm)
        {
            if (amvm == null) throw new ArgumentNullException(nameof(amvm));

            if (string.IsNullOrWhiteSpace(FilterText))
            {
                return true;
            }

            // prefix ~ same, same-O
            if (amvm.AlbumMetadata.Title.StartsWith(FilterText, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            //editdistance: any word in search(FilterText) fuzzily match with any word in album title
            return TextProcessing.GetWords(FilterText).Any(filterWord =>
            {
                // TitleWords are computed once, in the album's constructor, so each call only
                // splits the filter text.
                return amvm.TitleWords.Any(albumWord =>
                    albumWord.Length >= MinWordLengthForFuzzing
                    && TextProcessing.IsFuzzyMatch(filterWord, albumWord, MaxFilterFuzzyScore));
            });
        }

        [ExcludeFromCodeCoverage]
        private void WireEvents(IObservable<ICloudDriveEvent> cloudDriveEvents, ISchedulers schedulers)
        {
            _scope = new CompositeDisposable();

            // A batch is emitted after 3 seconds or after 10 events, whichever comes first. The
            // Where step drops the empty batches from quiet periods.
            cloudDriveEvents
                .OfType<AlbumCoversReadyEvent>()
                .Buffer(TimeSpan.FromSeconds(3), 10)
                .Where(events => events.Any())
                .ObserveOn(schedulers.MainThreadScheduler)
                .Subscribe(events =>
                {
                    // The handler runs on the main thread but still takes the lock, because
                    // LoadAlbums writes the map from another thread.
                    lock (_albumsLock)
                    {
                        foreach (var update in events)
                        {
                            // Events for node IDs that have not been loaded are ignored.
                            if (AlbumsMap.TryGetValue(update.AlbumNodeId, out var vm))
                            {
                                vm.Covers = update.Covers;
                            }
                        }
                    }
                })
                .WithScope(_scope);
        }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            // Clearing happens only when disposing. Unhooking the selection handler and nulling
            // fields run in both cases.
            if (disposing)
            {
                _scope?.Dispose();

                Albums?.Clear();
                SelectedAlbums?.Clear();
                // This clears the static map for every instance, not just this one.
                AlbumsMap?.Clear();
            }

            if (SelectedAlbums != null)
            {
                SelectedAlbums.CollectionChanged -= OnSelectedAlbumsChanged;
                SelectedAlbums = null;
            }

            _scope = null;
            Albums = null;

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Wraps one album's metadata, caches its title words for filtering and exposes Covers with
    /// change notifications so bound cover images update when events replace them.
    /// </summary>
    public class AlbumMetadataViewModel : ReactiveLiteObject
    {
        private Services.Photos.Cover[] _covers;

        public AlbumMetadataViewModel(AlbumMetadata albumMetadata)
        {
            AlbumMetadata = albumMetadata ?? throw new ArgumentNullException(nameof(albumMetadata));
            // Starts with the covers from the metadata. The cover-event handler later replaces
            // them through the setter.
            _covers = albumMetadata.Covers;
            TitleWords = TextProcessing.GetWords(albumMetadata.Title);
        }

        public string[] TitleWords { get; private set; }

        public AlbumMetadata AlbumMetadata { get; private set; }

        public Services.Photos.Cover[] Covers
        {
            [ExcludeFromCodeCoverage] get => _covers;
            [ExcludeFromCodeCoverage] set
            {
                // The setter raises changing and changed every time, even when the same array is
                // assigned again.
                RaisePropertyChanging(nameof(Covers));
                _covers = value;
                RaisePropertyChanged(nameof(Covers));
            }
        }
    }
}
