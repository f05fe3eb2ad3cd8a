/*
 * Holds a Core Data stack for a model URL and a SQLite store URL. The object model is loaded
 * eagerly in the constructor. The store coordinator and the main-queue managed object context are
 * created lazily, the first time GetManagedObjectContext is called. SaveContext writes any pending
 * changes synchronously on the context's queue and reports the result through a callback. Because
 * the context only exists after GetManagedObjectContext has been called, a save made before that
 * reports false.
 */
using System;
using CoreData;
using Foundation;

namespace Amazon.CloudDrive.Helpers
{
    public class CoreDataHelper
    {
        private NSUrl? _coreDataModelUrl;
        private NSUrl? _persistentDataStoreUrl;
        private NSManagedObjectModel? _managedObjectModel = null;
        private NSManagedObjectContext? _managedObjectContext = null;
        private NSPersistentStoreCoordinator? _persistentStoreCoordinator = null;

        public CoreDataHelper(NSUrl? coreDataModelUrl, NSUrl? persistentDataStoreUrl)
        {
            // Both URLs are required even though their types are nullable; passing null throws
            // ArgumentNullException.
            _coreDataModelUrl = coreDataModelUrl ?? throw new ArgumentNullException(nameof(coreDataModelUrl));
            _persistentDataStoreUrl = persistentDataStoreUrl ?? throw new ArgumentNullException(nameof(persistentDataStoreUrl));

            _managedObjectModel = new NSManagedObjectModel(_coreDataModelUrl);
        }

        void InitializePersistentStoreCoordinator()
        {
            _persistentStoreCoordinator = new NSPersistentStoreCoordinator(ManagedObjectModel);
            // The store is added as SQLite at the data-store URL. If that fails, the error is only
            // logged; the coordinator is kept and returned as it is.
            _persistentStoreCoordinator.AddPersistentStoreWithType(NSPersistentStoreCoordinator.SQLiteStoreType, null, _persistentDataStoreUrl, null, out NSError error);
            if (error != null)
            {
                App.Logger.Error("Error with persistent datastore coordinator {0}. {1}", error, error.UserInfo);
            }
        }

        void InitializeManagedObjectContext()
        {
            // The context is bound to the main queue, and its undo manager is removed, so changes
            // are not recorded for undo.
            _managedObjectContext = new NSManagedObjectContext(NSManagedObjectContextConcurrencyType.MainQueueConcurrencyType);
            _managedObjectContext.PersistentStoreCoordinator = GetPersistentStoreCoordinator();
            _managedObjectContext.UndoManager = null;
        }

        NSPersistentStoreCoordinator GetPersistentStoreCoordinator()
        {
            if (_persistentStoreCoordinator == null)
            {
                InitializePersistentStoreCoordinator();
            }
            return _persistentStoreCoordinator!;
        }

        public void SaveContext(Action<bool> onCompletion)
        {
            if (onCompletion == null) {
                throw new ArgumentNullException(nameof(onCompletion));
            }
            
            // The context is created only by GetManagedObjectContext. If that has never been
            // called, the callback receives false and nothing is written.
            if (_managedObjectContext == null)
            {
                App.Logger.Error("Managed Object context is null");
                onCompletion.Invoke(false);
                return;
            }

            bool success = true;
            // PerformAndWait runs the block on the context's queue and blocks until it finishes,
            // so success is final before the callback runs.
            _managedObjectContext.PerformAndWait(delegate
            {
                // With no pending changes, nothing is saved and success stays true.
                if (_managedObjectContext.HasChanges) 
                {
                    bool ok = _managedObjectContext.Save(out var error);
                    if (!ok)
                    {
                        App.Logger.Error("Error saving context to disk. {0}. {1}", error, error.UserInfo);
                        success = false;
                    }
                }
                return;
            });
            onCompletion.Invoke(success);
        }

        public NSManagedObjectModel ManagedObjectModel => _managedObjectModel!;

        /// <summary>
        /// The first call also creates the store coordinator through GetPersistentStoreCoordinator.
        /// </summary>
        public NSManagedObjectContext GetManagedObjectContext()
        {
            if (_managedObjectContext == null)
            {
                InitializeManagedObjectContext();
            }
            return _managedObjectContext!;
        }
    }
}
