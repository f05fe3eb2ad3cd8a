/*
 * Event data for a rename, carrying the old name and full path next to the new ones kept by the
 * base class.
 */
namespace System.IO
{
	public class RenamedEventArgs : FileSystemEventArgs
	{
		string oldName, oldFullPath;

		public RenamedEventArgs (WatcherChangeTypes changeType,
				string directory, string name, string oldName)
				: base (changeType, directory, name)
		{
			if (directory == null)
				throw new ArgumentNullException ("directory");
			if (name == null)
				throw new ArgumentNullException ("name");
			if (oldName == null)
				throw new ArgumentNullException ("oldName");

			this.oldName = oldName;
			// The old full path is built from the same directory as the new name, so both refer to
			// one folder.
			oldFullPath = Path.Combine (directory, oldName);
		}

		public string OldFullPath {
			get {return oldFullPath;}
		}
		public string OldName {
			get {return oldName;}
		}
	}
}
