/*
 * Static lookup from ImageType values to NSImage objects, loaded by asset name with
 * NSImage.ImageNamed when the class is first used. Several unsized keys, such as Error,
 * CompleteGreen, BackupBlue, PauseGray, DownloadBlue and SyncBlue, use the same asset name as
 * their sized variants, so each pair yields one shared image. ImageNamed returns null when no
 * asset has the name, so a missing or misspelled asset shows up as a null value in the table
 * rather than as an error.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Holds no instance state; callers read images through Assets or the field below, and every
    /// caller sees the same NSImage objects.
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// Adding an ImageType that is already listed makes the collection initializer throw during
        /// static initialization, which breaks every later use of this class. The field is
        /// readonly, but the dictionary is still mutable, and Assets exposes this same instance, so
        /// changes made through the field are visible through Assets. The field must stay declared
        /// before Assets, because static initializers run in textual order.
        /// </summary>
        public static readonly Dictionary<ImageType, NSImage> _imageAssets = new Dictionary<ImageType, NSImage>()
        {
            // Icons and logos
            { ImageType.PhotosWhite,                      NSImage.ImageNamed("photos_drive_logos")},

            // FTUE page
            { ImageType.FTUEWelcome,                      NSImage.ImageNamed("ftue-welcome-illo")},

            // Image assets that can be accessed by their view size (32, 24, 18)
            { ImageType.BackupHeaderNoBackups,            NSImage.ImageNamed("backup-header-nobackups")},

            { ImageType.BackupBlue32,                     NSImage.ImageNamed("backup-icon-blue32")},
            { ImageType.CompleteGreen32,                  NSImage.ImageNamed("backup-icon-blue32")},
            { ImageType.Error32,                          NSImage.ImageNamed("error-icon32")},
            { ImageType.ConfiguringBlue,                  NSImage.ImageNamed("sync-icon-blue32")},

            { ImageType.Error18,                          NSImage.ImageNamed("error-icon18")},
            { ImageType.Error,                            NSImage.ImageNamed("error-icon18")},
            { ImageType.CompleteGreen24,                  NSImage.ImageNamed("complete-icon-green24")},
            { ImageType.CompleteGreen,                    NSImage.ImageNamed("complete-icon-green24")},
            { ImageType.BackupBlue24,                     NSImage.ImageNamed("backup-icon-blue24")},
            { ImageType.BackupBlue,                       NSImage.ImageNamed("backup-icon-blue24")},
            { ImageType.BackupGray18,                     NSImage.ImageNamed("backup-icon-gray18")},
            { ImageType.BackupWhite24,                    NSImage.ImageNamed("backup-icon-white24")},

            { ImageType.PauseGray24,                      NSImage.ImageNamed("pause-icon-gray24") },
            { ImageType.PauseGray,                        NSImage.ImageNamed("pause-icon-gray24")},

            { ImageType.ResumeGray24,                     NSImage.ImageNamed("resume-icon-gray24") },
            { ImageType.OverflowGray18,                   NSImage.ImageNamed("overflow-icon-gray18")},

            { ImageType.DrillDownActive,                  NSImage.ImageNamed("drill-down-icon-active22")},
            { ImageType.DrillDownInactive,                NSImage.ImageNamed("drill-down-icon-inactive22")},
            { ImageType.RightCaret,                       NSImage.ImageNamed("right-caret-icon-grey")},

            { ImageType.FolderDarkGray24,                 NSImage.ImageNamed("folder-icon-selected-dgray22")},
            { ImageType.ImageDarkGray22,                  NSImage.ImageNamed("image-file-icon22")},
            { ImageType.Excel18,                          NSImage.ImageNamed("excel-file-icon18")},
            { ImageType.Exe18,                            NSImage.ImageNamed("exe-file-icon18")},
            { ImageType.FileDarkGray18,                   NSImage.ImageNamed("generic-file-icon18")},
            { ImageType.Html18,                           NSImage.ImageNamed("html-file-icon18")},
            { ImageType.Music18,                          NSImage.ImageNamed("music-file-icon18")},
            { ImageType.Pdf18,                            NSImage.ImageNamed("pdf-file-icon18")},
            { ImageType.Powerpoint18,                     NSImage.ImageNamed("powerpoint-file-icon18")},
            { ImageType.Text18,                           NSImage.ImageNamed("txt-file-icon18")},
            { ImageType.VideoDarkGray18,                  NSImage.ImageNamed("video-file-icon18")},
            { ImageType.Word18,                           NSImage.ImageNamed("word-file-icon18")},
            { ImageType.Zip18,                            NSImage.ImageNamed("zip-file-icon18")},
            { ImageType.GenericAlbumGray18,               NSImage.ImageNamed("album-icon-gray18")},

            { ImageType.ErrorCircleFilled,                NSImage.ImageNamed("error-circle-filled")},

            { ImageType.StatusError,                      NSImage.ImageNamed("icon-statusWindow-error22.png")},
            { ImageType.StatusSuccess,                    NSImage.ImageNamed("icon-statusWindow-success22.png")},

            { ImageType.NavMenuItemHome,                  NSImage.ImageNamed("navmenu-home")},
            { ImageType.NavMenuItemBackup,                NSImage.ImageNamed("navmenu-backup")},
            { ImageType.NavMenuItemDownload,              NSImage.ImageNamed("navmenu-download")},
            { ImageType.NavMenuItemSync,                  NSImage.ImageNamed("navmenu-sync")},
            { ImageType.NavMenuitemSmartScan,             NSImage.ImageNamed("navmenu-smartscan")},
            { ImageType.NavMenuItemSettings,              NSImage.ImageNamed("navmenu-settings") },
            { ImageType.NavMenuItemCollapse,              NSImage.ImageNamed("navmenu-collapse") },
            { ImageType.NavMenuItemExpand,                NSImage.ImageNamed("navmenu-expand") },

            { ImageType.CirclePlus,                       NSImage.ImageNamed("circle-plus") },
            { ImageType.CirclePlusHover,                  NSImage.ImageNamed("circle-plus-hover") },

            { ImageType.PauseWhite24,                     NSImage.ImageNamed("pause-icon-white24") },
            { ImageType.ResumeWhite24,                    NSImage.ImageNamed("resume-icon-white24") },

            { ImageType.DragDropChooseFolder,             NSImage.ImageNamed("drag-drop-choose")},
            { ImageType.DragDropChooseFolderActive,       NSImage.ImageNamed("drag-drop-choose-active")},
            { ImageType.DragDropDefault,                  NSImage.ImageNamed("drag-drop-default")},
            { ImageType.DragDropDefaultActive,            NSImage.ImageNamed("drag-drop-default-active")},

            { ImageType.DownloadBlue24,                   NSImage.ImageNamed("download-icon-blue24") },
            { ImageType.DownloadBlue,                     NSImage.ImageNamed("download-icon-blue24") },
            { ImageType.SyncBlue24,                       NSImage.ImageNamed("sync-icon-blue24") },
            { ImageType.SyncBlue,                         NSImage.ImageNamed("sync-icon-blue24") },

            { ImageType.PauseGray16,                      NSImage.ImageNamed("pause-icon-gray16") },
            { ImageType.ResumeGray16,                     NSImage.ImageNamed("resume-icon-gray15") },

            { ImageType.DownCaret,                        NSImage.ImageNamed("dropdown-default-icon18") },

            { ImageType.AvatarPlaceholder,                NSImage.ImageNamed("avatar-placeholder34") },

            { ImageType.BackArrowGray,                    NSImage.ImageNamed("back-arrow-gray") },
            { ImageType.PreviousArrowGray,                NSImage.ImageNamed("previous-arrow-gray") },
            { ImageType.PreviousArrowBlue,                NSImage.ImageNamed("previous-arrow-blue") },
            { ImageType.NextArrowGray,                    NSImage.ImageNamed("next-arrow-gray") },
            { ImageType.NextArrowBlue,                    NSImage.ImageNamed("next-arrow-blue") },
        };

        /// <summary>
        /// A read-only view of the same dictionary, not a copy. Reading an ImageType that has no
        /// entry throws KeyNotFoundException; use TryGetValue where an image may be absent. The
        /// private setter allows reassignment only inside this class.
        /// </summary>
        public static IReadOnlyDictionary<ImageType, NSImage> Assets { get; private set; } = _imageAssets;
    }
}
