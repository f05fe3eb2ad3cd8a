/*
 * Mutable value type that holds the result of waiting for one change: its kind, names and whether
 * the wait timed out.
 */
namespace System.IO {
	public struct WaitForChangedResult
	{
		WatcherChangeTypes changeType;
		string name, oldName;
		/// <summary>
		/// On a timeout the other fields stay at their defaults.
		/// </summary>
		bool timedOut;

		public WatcherChangeTypes ChangeType {
			get {return changeType;}
			set {changeType = value;}
		}

		public string Name {
			get {return name;}
			set {name = value;}
		}

		public string OldName {
			get {return oldName;}
			set {oldName = value;}
		}

		public bool TimedOut {
			get {return timedOut;}
			set {timedOut = value;}
		}
	}
}
