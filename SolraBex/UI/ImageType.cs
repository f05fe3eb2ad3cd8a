/*
 * Lists the images the interface can ask for in a single enumeration, grouped by blank lines. No
 * member has an explicit value, so each takes its position from zero: AppIcon is 0, SyncAppIcon is
 * 1, and so on. Inserting, removing or reordering a member shifts the value of every member after
 * it, which matters wherever the numbers rather than the names are stored or compared.
 */
namespace Amazon.CloudDrive.UI
{
    public enum ImageType
    {
        AppIcon,
        SyncAppIcon,
        PhotosLogo,
        PhotosWhite,
        PhotosWhiteSmall,
        PhotosSquidInk,
        SmileWhiteLogo,
        SmileWhiteIcon,
        SmileSquidInkLogo,
        SmileSquidInkIcon,
        SyncLogo,
        SyncPause,
        SyncRunning,
        SyncResume,
        SyncComplete,
        SyncErrorComplete,
        SyncOnboarding,
        SyncWhite24,
        SyncWeb,
        SyncBlue18,
        SyncBlue24,
        SyncBlue,
        AvatarPlaceholder,
        NotificationsClose,
        ManageStorageGray,
        ScheduleOnboarding,
        BackupDottedFolderBlue,
        BackupDottedFolderGray,
        BackupHeaderNoBackups,
        BackupIllustrationLogin,
        BackupOnly,
        BackupBlue18,
        BackupBlue24,
        BackupBlue32,
        BackupWhite18,
        BackupWhite24,
        BackupGray18,
        BackupBlue,


        /// <summary>
        /// Blank lines do not affect numbering, so RestoreBlue32 takes the value directly after
        /// BackupBlue.
        /// </summary>
        RestoreBlue32,

        ConfiguringBlue,

        FolderBlueOpen,
        FolderBlueClosed,
        FolderBlueFlat,

        GenericAlbum,
        GenericAlbumGray18,
        NoAlbumResults,

        BothDone,
        BothSetupDone,
        CirclePlus,
        CirclePlusHover,
        CompleteGreen18,
        CompleteGreen24,
        CompleteGreen32,
        CompleteGreen,
        Error18,
        Error24,
        Error32,
        Error,
        ErrorCircleFilled,
        InfoBlue18,

        DownloadGray48,
        DownloadWhite24,
        DownloadBlue18,
        DownloadBlue24,
        DownloadBlue,

        ExitGray16,

        FolderWhite18,
        FolderLightGray24,
        FolderDarkGray24,

        ImageDarkGray22,
        Excel18,
        Exe18,
        FileDarkGray18,
        Html18,
        Music18,
        Pdf18,
        Powerpoint18,
        Text18,
        VideoDarkGray18,
        Word18,
        Zip18,
        /// <summary>
        /// HelpGray16 and the Status members sit in the same block as Zip18 with no blank line, so
        /// they number straight on from it.
        /// </summary>
        HelpGray16,
        HelpWhite16,
        StatusAttention,
        StatusCancel,
        StatusDownloading,
        StatusError,
        StatusInfoWarning,
        StatusLoading,
        StatusSuccess,
        StatusWaiting,

        PauseGray16,
        PauseGray24,
        PauseGray,
        PauseWhite24,

        OverflowWhite18,
        OverflowLightGray18,
        OverflowGray18,
        PhotoGray16,
        PhotoWhite22,

        ResumeGray16,
        ResumeGray24,
        ResumeWhite24,

        SettingGray16,
        SettingWhite24,

        TaskbarComplete,
        TaskbarError,
        TaskbarIdle,
        TaskbarNoConnection,
        TaskbarPaused,
        TaskbarSyncing,

        WinClose,
        WinMaximize,
        WinMinimize,
        WinRestore,

        PopupWindow14,

        DrillDownActive,
        DrillDownInactive,
        RightCaret,
        DownCaret,

        ExternalDriveLight,
        ExternalDriveDark,
        ExternalDriveDisconnected,

        SearchBrown,
        ClearBrown,

        /// <summary>
        /// The five CoverType members are consecutive plain values, not combinable flags, since
        /// this enum has no Flags attribute.
        /// </summary>
        CoverTypeSingle,
        CoverTypeLeft,
        CoverTypeRight,
        CoverTypeTopRight,
        CoverTypeBottomRight,

        ReleaseNotes16,
        About16,
        SendFeedBack16,

        BackwardWhite18,
        BackwardSalmon18,

        ForwardWhite18,
        ForwardSalmon18,

        ThisDay18,

        HomeWhite24,
        PlayButton,
        FPO,
        HangingPicsIllo,
        HomePlan,
        HomePhotos,
        HomeVideos,
        HomePlaces,
        HomeThings,
        HomeCalendar,
        CoachArrow,
        FolderIllo,
        QuickTour,
        MacbookDog,
        FireTv,
        AppStore,
        Prints,
        CircleCaretLeft,
        CircleCaretRight,
        DragDropPhotos,

        /// <summary>
        /// FTUEWelcome continues the numbering from DragDropPhotos without a gap, and the rest of
        /// this block follows in declared order.
        /// </summary>
        FTUEWelcome,
        CircleCheckMarkActive,
        CircleCheckMarkInactive,
        WinPicturesFolder,
        WinMoviesFolder,
        DragDropDefault,
        DragDropDefaultActive,
        DragDropChooseFolder,
        DragDropChooseFolderActive,
        NavMenuItemHome,
        NavMenuItemBackup,
        NavMenuItemDownload,
        NavMenuitemSmartScan,
        NavMenuItemSync,
        NavMenuItemSettings,
        NavMenuItemExpand,
        NavMenuItemCollapse,
        
        NextArrowGray,
        NextArrowBlue,
        PreviousArrowGray,
        PreviousArrowBlue,
        
        BackArrowGray,
        /// <summary>
        /// ThumbnailPlaceholder is the last member and has the highest value, so appending new
        /// members after it keeps all existing values.
        /// </summary>
        ThumbnailPlaceholder
    }
}
