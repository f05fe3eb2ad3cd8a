#if MONOTOUCH || __TVOS__
namespace System.IO
{
	class WindowsWatcher: IFileWatcher
	{
		WindowsWatcher ()
		{
		}

		public static bool GetInstance (out IFileWatcher watcher)
		{
			throw new NotSupportedException ();
		}

		public void StartDispatching (FileSystemWatcher fsw)
		{
		}

		public void StopDispatching (FileSystemWatcher fsw)
		{
		}
	}
}
#endif
