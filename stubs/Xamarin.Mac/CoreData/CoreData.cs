// Stand-in for Apple's CoreData framework (Xamarin.Mac is not available on Linux). Only an unused helper
// of the app refers to it; these classes hold their values and store nothing.
using System;
using Foundation;

namespace CoreData
{
    /// <summary>
    /// Model, coordinator and context keep their constructor values, and adding a store or saving
    /// always succeeds with no error and nothing written.
    /// </summary>
    public enum NSManagedObjectContextConcurrencyType : ulong
    {
        Confinement = 0,
        PrivateQueue = 1,
        MainQueue = 2,
        MainQueueConcurrencyType = MainQueue,
    }

    public class NSManagedObjectModel : NSObject
    {
        public NSManagedObjectModel(NSUrl url) { Url = url; }
        public NSUrl Url { get; }
    }

    public class NSPersistentStoreCoordinator : NSObject
    {
        public static NSString SQLiteStoreType { get; } = new NSString("SQLite");

        public NSPersistentStoreCoordinator(NSManagedObjectModel model) { ManagedObjectModel = model; }
        public NSManagedObjectModel ManagedObjectModel { get; }

        public NSObject AddPersistentStoreWithType(NSString storeType, string configuration, NSUrl storeUrl, NSDictionary options, out NSError error)
        {
            error = null;
            return new NSObject();
        }
    }

    public class NSManagedObjectContext : NSObject
    {
        public NSManagedObjectContext(NSManagedObjectContextConcurrencyType ct) { ConcurrencyType = ct; }

        public NSManagedObjectContextConcurrencyType ConcurrencyType { get; }
        public NSPersistentStoreCoordinator PersistentStoreCoordinator { get; set; }
        public NSObject UndoManager { get; set; }
        /// <summary>
        /// HasChanges is always false here, while CoreData reports pending unsaved changes.
        /// </summary>
        public bool HasChanges => false;
        public void PerformAndWait(Action action) => action();

        public bool Save(out NSError error)
        {
            error = null;
            return true;
        }
    }
}
