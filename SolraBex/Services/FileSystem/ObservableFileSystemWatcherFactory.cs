/*
 * Creates a new ObservableFileSystemWatcher for the given path on every call and rejects a null
 * path with ArgumentNullException, so callers depend on the interface rather than the concrete
 * watcher.
 */
namespace Amazon.CloudDrive.Services.FileSystem
{
	public class ObservableFileSystemWatcherFactory :
		IObservableFileSystemWatcherFactory
	{
		public IObservableFileSystemWatcher CreateWatcher(
			[NullGuard.AllowNull]
			string path)
		{
			if (path == null)
				throw new System.ArgumentNullException(nameof(path));
#pragma warning disable HAA0502 // Explicit new reference type allocation
			return new ObservableFileSystemWatcher(path);
#pragma warning restore HAA0502 // Explicit new reference type allocation
		}
	}
}
