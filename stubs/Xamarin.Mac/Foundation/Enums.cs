// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): enums.
using System;

namespace Foundation
{
    /// <summary>
    /// The members carry Apple's raw values, but several of these enums list only some of Apple's
    /// members, so a value that Foundation defines may have no name here.
    /// NSDataBase64EncodingOptions and NSFileManagerItemReplacementOptions hold only None, without
    /// Apple's line-length and item-replacement flags.
    /// </summary>
    public enum AEEventClass : uint
    {
        Core = 0x61657674, // 'aevt'
        Internet = 0x4755524c, // 'GURL'
    }

    public enum AEEventID : uint
    {
        OpenApplication = 0x6f617070, // 'oapp'
        ReopenApplication = 0x72617070, // 'rapp'
        QuitApplication = 0x71756974, // 'quit'
        GetUrl = 0x4755524c, // 'GURL'
    }

    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleDisplaySleepDisabled = 1UL << 40,
        IdleSystemSleepDisabled = 1UL << 20,
        SuddenTerminationDisabled = 1UL << 14,
        AutomaticTerminationDisabled = 1UL << 15,
        UserInitiated = 0x00FFFFFFUL | IdleSystemSleepDisabled,
        UserInitiatedAllowingIdleSystemSleep = UserInitiated & ~IdleSystemSleepDisabled,
        Background = 0x000000FFUL,
        LatencyCritical = 0xFF00000000UL,
    }

    public enum NSCocoaError : long
    {
        None = 0,
        FileNoSuchFile = 4,
        FileLocking = 255,
        FileReadUnknown = 256,
        FileReadNoPermission = 257,
        FileReadInvalidFileName = 258,
        FileReadCorruptFile = 259,
        FileReadNoSuchFile = 260,
        FileWriteUnknown = 512,
        FileWriteNoPermission = 513,
        FileWriteInvalidFileName = 514,
        FileWriteFileExists = 516,
        FileWriteOutOfSpace = 640,
        FileWriteVolumeReadOnly = 642,
    }

    [Flags]
    public enum NSDirectoryEnumerationOptions : ulong
    {
        None = 0,
        SkipsSubdirectoryDescendants = 1 << 0,
        SkipsPackageDescendants = 1 << 1,
        SkipsHiddenFiles = 1 << 2,
    }

    public enum NSFileType
    {
        Directory,
        Regular,
        SymbolicLink,
        Socket,
        CharacterSpecial,
        BlockSpecial,
        Unknown,
    }

    public enum NSSearchPathDirectory : ulong
    {
        ApplicationDirectory = 1,
        DemoApplicationDirectory,
        DeveloperApplicationDirectory,
        AdminApplicationDirectory,
        LibraryDirectory,
        DeveloperDirectory,
        UserDirectory,
        DocumentationDirectory,
        DocumentDirectory,
        CoreServiceDirectory,
        AutosavedInformationDirectory = 11,
        DesktopDirectory = 12,
        CachesDirectory = 13,
        ApplicationSupportDirectory = 14,
        DownloadsDirectory = 15,
        InputMethodsDirectory = 16,
        MoviesDirectory = 17,
        MusicDirectory = 18,
        PicturesDirectory = 19,
        PrinterDescriptionDirectory = 20,
        SharedPublicDirectory = 21,
        PreferencePanesDirectory = 22,
        ItemReplacementDirectory = 99,
        AllApplicationsDirectory = 100,
        AllLibrariesDirectory = 101,
        TrashDirectory = 102,
    }

    [Flags]
    public enum NSSearchPathDomain : ulong
    {
        None = 0,
        User = 1,
        Local = 2,
        Network = 4,
        System = 8,
        All = 0x0ffff,
    }

    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1 << 0,
        UsesFontLeading = 1 << 1,
        DisableScreenFontSubstitution = 1 << 2,
        UsesDeviceMetrics = 1 << 3,
        OneShot = 1 << 4,
        TruncatesLastVisibleLine = 1 << 5,
    }

    public enum NSStringEncoding : ulong
    {
        ASCIIStringEncoding = 1,
        UTF8 = 4,
        Unicode = 10,
    }

    [Flags]
    public enum NSDataBase64EncodingOptions : ulong
    {
        None = 0,
    }

    public enum NSUrlRequestCachePolicy : ulong
    {
        UseProtocolCachePolicy = 0,
        ReloadIgnoringLocalCacheData = 1,
        ReloadIgnoringLocalAndRemoteCacheData = 4,
        ReturnCacheDataElseLoad = 2,
        ReturnCacheDataDoNotLoad = 3,
        ReloadRevalidatingCacheData = 5,
    }

    [Flags]
    public enum NSFileManagerItemReplacementOptions : ulong
    {
        None = 0,
    }
}
