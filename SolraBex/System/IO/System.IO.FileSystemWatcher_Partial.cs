#if MONOTOUCH || __TVOS__
namespace System.IO
{
	class NullFileWatcher : IFileWatcher
	{
		static IFileWatcher instance;

		public static bool GetInstance (out IFileWatcher watcher)
		{
			if (instance != null) {
				watcher = instance;
				return true;
			}

			instance = watcher = new NullFileWatcher ();
			return true;
		}

		public void StartDispatching (FileSystemWatcher fsw)
		{
		}

		public void StopDispatching (FileSystemWatcher fsw)
		{
		}
	}
}
#endif // MONOTOUCH
