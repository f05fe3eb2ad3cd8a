using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Foundation;
using ObjCRuntime;

namespace Amazon.CloudDrive.Infrastructure
{
    public class SharedFileList
    {
        private const string LaunchServicesLibrary = "/System/Library/Frameworks/CoreServices.framework/Frameworks/LaunchServices.framework/LaunchServices";
        private static IntPtr LaunchServicesLibraryHandle;

        // Constants
        private const string SessionLoginItems = "kLSSharedFileListSessionLoginItems";
        private const string FavoriteItems = "kLSSharedFileListFavoriteItems";
        private const string ItemLast = "kLSSharedFileListItemLast";
        /// <summary>
        /// The "before first" marker is what places a new item at the top of the list.
        /// </summary>
        private const string ItemFirst = "kLSSharedFileListItemBeforeFirst";

        /// <summary>
        /// Flag passed to no-UI retrieval routines to specify that the user
        /// must not be interacted with.  This is an option bit passed to LSSharedFileListItemResolve().
        /// If no interaction is specified and resolving the item requires interaction, the routine will
        /// fail and return a noUserInteractionAllowed error. This includes alias volume
        /// mounting.
        /// </summary>
        private const uint kLSSharedFileListNoUserInteraction = 1;

        /// <summary>
        /// Flag passed to no-UI retrieval routines to specify that the user
        /// must not be interacted with.  This prevents resolving an alias from mounting a volume.
        /// This is an option bit passed to LSSharedFileListItemResolve().
        /// </summary> 
        private const uint kLSSharedFileListDoNotMountVolumes = 2;

        private static IntPtr _lastItemPointer;
        private static IntPtr _firstItemPointer;
        private static IntPtr _favoritesListPointer;

        /// <summary>
        /// The returned list reference is owned by the caller and must be released with CFRelease.
        /// </summary>
        [DllImport(LaunchServicesLibrary)]
        public static extern IntPtr LSSharedFileListCreate(
            /* CFAllocatorRef */
            IntPtr inAllocator,
            /* CFStringRef */
            IntPtr inListType,
            /* CFTypeRef */
            IntPtr listOptions);

        /// <summary>
        /// Returns an array of the list's items at this moment; the caller owns it and must release
        /// it.
        /// </summary>
        [DllImport(LaunchServicesLibrary)]
        public static extern IntPtr LSSharedFileListCopySnapshot(
            /* LSSharedFileListRef	*inList */
            IntPtr inList,
            /* UInt32 *	outSeed */
            ref IntPtr outSeed);

        /**
         * Gets the list item's resolved URL, if possible
         * @return nil if the resolution couldn't be completed because of an error
         *         a CFURLRef to the item's URL. If no URL exists - well what's the item for then? :)
         */
        [DllImport(LaunchServicesLibrary)]
        public static extern IntPtr LSSharedFileListItemCopyResolvedURL(
            /* LSSharedFileListItemRef	 */
            IntPtr inItem,
            /* UInt32 */
            uint inFlags,
            /* OSStatus * */
            ref IntPtr outUrl);

        /***
         * Insert URL into a SharedFileList
         *
         * Note that the returned object (if not NULL) must be CFRelease'd by the caller.
         *
         * @param inList				list to add item to
         * @param insertAfterThisItem	pointer to item to insert after, or use kLSSharedFileListItemLast to insert at the end, or kLSSharedFileListItemBeforeFirst to insert at the begining.
         * @param inDisplayName			the name as seen in Finder
         * @param inIconRef				icon as seen in Finder (optional)
         * @param inURL					the URL to insert
         * @param inPropertiesToSet		optional keys/values to set
         * @param inPropertiesToClear	optional keys to clear
         * @return						newly created object, which needs to be LSSharedFileListItemRemove'd if that is not desired. NULL if there is an error or we ran out of memory.
         */
        /**
	*  LSSharedFileListInsertItemURL()
	*  
	*  Summary:
	*    Add a CFURLRef to a LSSharedFileList.
	*    
	*  Discussion:
	*    The LSSharedFileListRef properties
	*    for an item above provide your initial values for
	*    display name and icon. The display name and icon should be
	*    changed only by the user. You can specify the initial state of
	*    other properties via the inPropertiesToSet or
	*    inPropertiesToClear dictionaries. You can also pass
	*    a dictionary pre-populated with properties via the
	*    inPropertiesToSet parameter. 
	*    
	*    If inInsertAfter is kLSSharedFileListItemBeforeFirst,
	*    the item will be added to the beginning of the list.
	*    If inInsertAfter is kLSSharedFileListItemLast,
	*    the item will be added to the end of the list.
	*    Otherwise, inInsertAfter should point to an
	*    existing list item, and the new item will
	*    be added one position after that item in the list.
	*  
	*  Mac_OS_X_Implementation_Notes:
	*    Under Mac OS X 10.4:
	*    if inDisplayName is NULL, the last component of
	*    the URL will be used. If inDisplayName
	*    is not NULL, inIconRef is ignored.
	*    
	*    Under Mac OS X 10.5 and later:
	*    if inDisplayName is NULL, and no known property was
	*    included in inPropertiesToSet, the display name will
	*    be the result of calling
	*    LSCopyDisplayNameForURL(), which
	*    may not correspond to the last component of the URL or
	*    the result of calling CFURLCopyFileSystemPath() with
	*    kCFURLHFSPathStyle on that URL.
	*    
	*    Under Mac OS X 10.4, inSharedFileListItemType must be
	*    one of the supplied item types listed above; for any
	*    other value, NULL is always returned.  Under later
	*    versions of Mac OS X, any CFType URL is acceptable as
	*    inSharedFileListItemType.
	*    
	*    Under Mac OS X 10.5 or later, you may include additional
	*    keys for inPropertiesToSet and inPropertiesToClear; see
	*    LSSharedFileListItemSetProperty() for more
	*    information about the types of values you may include.
	*    Additional keys are strongly discouraged; no new
	*    properties are documented at this time.
	*/
        [DllImport(LaunchServicesLibrary)]
        public static extern IntPtr LSSharedFileListInsertItemURL(
            /* LSSharedFileListRef	 */
            IntPtr inList,
            /* LSSharedFileListItemRef	 */
            IntPtr insertAfterThisItem,
            /* CFStringRef	 */
            IntPtr inDisplayName,
            /* IconRef	 */
            IntPtr inIconRef,
            /* CFURLRef	 */
            IntPtr inURL,
            /* CFDictioanryRef	 */
            IntPtr inPropertiesToSet,
            /* CFArrayRef	 */
            IntPtr inPropertiesToClear);

        /// <summary>
        /// Returns an OSStatus, where zero means the removal succeeded.
        /// </summary>
        [DllImport(LaunchServicesLibrary)]
        public static extern int LSSharedFileListItemRemove(
            /* LSSharedFileListRef	 */
            IntPtr inList,
            /* LSSharedFileListItemRef	 */
            IntPtr inItem);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern void CFRelease(IntPtr cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFRetain(IntPtr cf);

        /// <summary>
        /// The count is a CFIndex, which is native sized, hence nint.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern nint CFArrayGetCount(IntPtr /* CFArrayRef */ inArr);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        public static extern IntPtr /* CFTypeRef */ CFArrayGetValueAtIndex(IntPtr /* CFArrayRef */ inArr,
            nint /* CFIndex */ idx);

        /// <summary>
        /// The list identifier and insertion position markers are exported data symbols, not
        /// functions, so they are read from the loaded library by name once, before first use of
        /// any member.
        /// </summary>
        static SharedFileList()
        {
            LaunchServicesLibraryHandle = Dlfcn.dlopen(LaunchServicesLibrary, 0);
            _lastItemPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, ItemLast);
            _firstItemPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, ItemFirst);
            _favoritesListPointer = Dlfcn.GetIntPtr(LaunchServicesLibraryHandle, FavoriteItems);
        }

        ~SharedFileList()
        {
            Marshal.FreeHGlobal(_lastItemPointer);
            Marshal.FreeHGlobal(_firstItemPointer);
            Marshal.FreeHGlobal(_favoritesListPointer);
        }

        /// <summary>
        /// This is the favorites list, which is what puts inserted items in the Finder sidebar.
        /// </summary>
        public static IntPtr SharedFileListIdentifier => _favoritesListPointer;

        public static IntPtr SharedFileListLastItemPointer => _lastItemPointer;

        public static IntPtr SharedFileListFirstItemPointer => _firstItemPointer;

        public static bool DoesItemExistForURL(IntPtr listRef, NSUrl url)
        {
            var itemRef = IntPtr.Zero;

            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            try
            {
                itemRef = GetItemForURL(listRef, url);
            }
            catch (Exception ex)
            {
                // A lookup failure is logged at information level and treated as the item not
                // existing.
                App.Logger.Information(ex, ex.Message);
            }

            // Any non zero item reference counts as present.
            if (itemRef != IntPtr.Zero)
            {
                CFRelease(itemRef);
                return true;
            }
            return false;
        }

        public static bool RemoveItemForURL(IntPtr listRef, NSUrl url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            IntPtr itemRef;

            try
            {
                itemRef = GetItemForURL(listRef, url);
                // A zero item means no sidebar entry resolves to this URL's path, and the method
                // returns false.
                if (itemRef != IntPtr.Zero)
                {
                    // The removal runs on a worker thread and is raced against a one second delay,
                    // so a Launch Services call that stalls cannot block the caller for longer
                    // than that; on timeout the result is false while the removal task may still
                    // finish later.
                    var removalTask = Task.Run(() =>
                    {
                        try
                        {
                            return LSSharedFileListItemRemove(listRef, itemRef) == 0;
                        }
                        finally
                        {
                            CFRelease(itemRef);
                        }
                    });
                    // The delay completes with false, which makes a timeout look like a failed
                    // removal.
                    var timeoutTask = Task.Delay(1000).ContinueWith(_ => false);

                    // Whichever task finishes first supplies the result; both complete with a
                    // bool, so the second Result does not block.
                    return Task.WhenAny(removalTask, timeoutTask).Result.Result;
                }
            }
            catch (Exception e)
            {
                App.Logger.Error(e, "Failed to remove {0} from Finder's sidebar", url.Path);
                return false;
            }

            return false;
        }

        private static IntPtr GetItemForURL(IntPtr listRef, NSUrl url)
        {
            IntPtr listSnapshotRef = IntPtr.Zero;
            try
            {
                var seedValue = IntPtr.Zero;
                listSnapshotRef = LSSharedFileListCopySnapshot(listRef, ref seedValue);
                // The count is read again on every iteration; an empty snapshot skips the loop and
                // the method returns zero.
                for (var i = 0; i < CFArrayGetCount(listSnapshotRef); i++)
                {
                    var itemRef = CFArrayGetValueAtIndex(listSnapshotRef, i);

                    var copyResolvedUrlRef = IntPtr.Zero;
                    try
                    {
                        var err = IntPtr.Zero;
                        // Both flags keep resolution silent: an entry that would need user
                        // interaction or a volume mount fails to resolve instead of prompting or
                        // mounting, and it is then skipped.
                        copyResolvedUrlRef = LSSharedFileListItemCopyResolvedURL(itemRef, kLSSharedFileListNoUserInteraction | kLSSharedFileListDoNotMountVolumes, ref err);
                        var itemUrl = Runtime.GetNSObject<NSUrl>(copyResolvedUrlRef);
                        // Entries are matched by comparing resolved file system paths as exact,
                        // case sensitive strings, so two URLs for the same folder written
                        // differently do not match.
                        if (itemUrl != null && url.Path.Equals(itemUrl.Path))
                        {
                            return CFRetain(itemRef);
                        }
                    }
                    finally
                    {
                        // The resolved URL is a copy owned by this method and is released on every
                        // path out of the loop body, including the early return.
                        if (copyResolvedUrlRef != IntPtr.Zero)
                        {
                            CFRelease(copyResolvedUrlRef);
                        }
                    }


                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed here, so callers see a failure as "not found"
                // rather than an exception.
                App.Logger.Error(e, "Failed to verify existence of {0} in Finder's sidebar", url.Path);
            }
            finally
            {
                // The snapshot is a copied array owned by this method and is released once the
                // search ends.
                if (listSnapshotRef != IntPtr.Zero)
                {
                    CFRelease(listSnapshotRef);
                }
            }

            // Zero is the "not found" value that both callers test for.
            return IntPtr.Zero;
        }
    }
}
