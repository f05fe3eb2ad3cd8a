using System;

namespace System.IO
{
	internal struct timespec
	{
		/// <summary>
		/// IntPtr fields follow the native word size, 8 bytes each on 64-bit.
		/// </summary>
		public IntPtr tv_sec;
		public IntPtr tv_usec;
	}

	internal struct FAMConnection
	{
		public int FD;
		public IntPtr opaque;
	}

	internal struct FAMRequest
	{
		public int ReqNum;
	};

	/// <summary>
	/// Values start at 1, so the default value 0 is not a defined action.
	/// </summary>
	internal enum FileAction
	{
		Added = 1,
		Removed = 2,
		Modified = 3,
		RenamedOldName = 4,
		RenamedNewName = 5,
	}

	internal enum FAMCodes
	{
		Changed = 1,
		Deleted = 2,
		StartExecuting = 3,
		StopExecuting = 4,
		Created = 5,
		Moved = 6,
		Acknowledge = 7,
		Exists = 8,
		EndExist = 9
	}

	/// <summary>
	/// SystemFlags, 0xF000, is the union of Flag0, Flag1, Error and EOF:
	/// 0x1000|0x2000|0x4000|0x8000.
	/// </summary>
	[Flags]
	internal enum EventFlags : ushort
	{
		Add = 0x0001,
		Delete = 0x0002,
		Enable = 0x0004,
		Disable = 0x0008,
		OneShot = 0x0010,
		Clear = 0x0020,
		Receipt = 0x0040,
		Dispatch = 0x0080,
		Flag0 = 0x1000,
		Flag1 = 0x2000,
		SystemFlags = 0xF000,
		EOF = 0x8000,
		Error = 0x4000
	}

	/// <summary>
	/// Filter values are negative and stored as a 16-bit short.
	/// </summary>
	internal enum EventFilter : short
	{
		Read = -1,
		Write = -2,
		Aio = -3,
		Vnode = -4,
		Proc = -5,
		Signal = -6,
		Timer = -7,
		MachPort = -8,
		FS = -9,
		User = -10,
		VM = -11
	}


	[Flags]
	public enum NotifyFilters
	{
		/// <summary>
		/// The name of the file.
		/// </summary>
		FileName = 0x1,

		/// <summary>
		/// The name of the directory.
		/// </summary>
		DirectoryName = 0x2,

		/// <summary>
		/// The attributes of the file.
		/// </summary>
		Attributes = 0x4,

		/// <summary>
		/// The size of the file.
		/// </summary>
		Size = 0x8,

		/// <summary>
		/// The date the file was last written to.
		/// </summary>
		LastWrite = 0x10,

		/// <summary>
		/// The date the file was last accessed.
		/// </summary>
		LastAccess = 0x20,

		/// <summary>
		/// The creation date of the file.
		/// </summary>
		CreationTime = 0x40,

		/// <summary>
		/// The security settings of the file.
		/// </summary>
		Security = 0x100
	}

	[Flags]
	public enum WatcherChangeTypes
	{
		Changed = 4,
		Created = 1,
		Deleted = 2,
		Renamed = 8,
		/// <summary>
		/// All is 15, the union of Created 1, Deleted 2, Changed 4 and Renamed 8.
		/// </summary>
		All = 15
	}

	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	public delegate void FileSystemEventHandler(object sender, FileSystemEventArgs e);

	public delegate void RenamedEventHandler(object sender, RenamedEventArgs e);

	internal interface IFileWatcher
	{
		void StartDispatching(FileSystemWatcher fsw);

		void StopDispatching(FileSystemWatcher fsw);
	}
}
