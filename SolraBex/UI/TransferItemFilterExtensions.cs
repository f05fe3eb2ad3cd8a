/*
 * Converts between transfer-list filters and their localized labels, in both directions. It also
 * picks the message shown when a filtered list is empty, based on which view (backup, downloader
 * or sync) the list belongs to. Every label comes from the resource strings. A missing string
 * throws InvalidOperationException instead of returning null.
 */
using System;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI
{
    public static class TransferItemFilterExtensions
    {
        /// <summary>
        /// Gives the label for a filter. Only Processing depends on the view. An unknown filter
        /// throws ArgumentOutOfRangeException, with the filter's name as the parameter name.
        /// </summary>
        public static string EnumToLocalizedName(this TransferItemFilter val, ViewModelAssociatedWith viewModelAssociatedWith)
        {
            switch (val)
            {
                case TransferItemFilter.All:
                    return Strings.clouddrive_desktop_statuswindow_filterall ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Waiting:
                    return Strings.clouddrive_desktop_statuswindow_statuswaiting ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Processing:
                    // Backup shows the uploading label and Downloader shows the downloading label;
                    // any other view, Sync included, gets the generic processing label.
                    if (viewModelAssociatedWith == ViewModelAssociatedWith.Backup)
                    {
                        return Strings.clouddrive_desktop_upload_statuswindow_statusuploading ??
                               throw new InvalidOperationException();
                    }
                    else if (viewModelAssociatedWith == ViewModelAssociatedWith.Downloader)
                    {
                        return Strings.clouddrive_desktop_upload_statuswindow_statusdownloading ??
                               throw new InvalidOperationException();
                    }
                    else
                    {
                        return Strings.clouddrive_desktop_statuswindow_statusprocessing ??
                               throw new InvalidOperationException();
                    }
                case TransferItemFilter.Completed:
                    return Strings.clouddrive_desktop_statuswindow_statuscompleted ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Canceled:
                    return Strings.clouddrive_desktop_statuswindow_statuscanceled ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Failed:
                    return Strings.clouddrive_desktop_statuswindow_statusfailed ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Syncing:
                    return Strings.clouddrive_desktop_statuswindow_statussyncing ??
                           throw new InvalidOperationException();
                case TransferItemFilter.Skipped:
                    return Strings.clouddrive_desktop_statuswindow_statusskipped ??
                           throw new InvalidOperationException();
                default:
                    throw new ArgumentOutOfRangeException(val.ToString());
            }
        }

        /// <summary>
        /// Gives the message for an empty list. Each view supports its own set of filters, and any
        /// filter or view outside those sets throws ArgumentOutOfRangeException.
        /// </summary>
        public static string EnumToLocalizeEmptyDisplayItemName(this TransferItemFilter filter,
            ViewModelAssociatedWith viewModelAssociatedWith)
        {
            switch (viewModelAssociatedWith)
            {
                case ViewModelAssociatedWith.Backup:
                    // Backup covers all filters except Syncing.
                    switch (filter)
                    {
                        case TransferItemFilter.All:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_all ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Waiting:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_waiting ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Processing:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_processing ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Completed:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_completed ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Canceled:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_cancelled ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Failed:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_failed ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Skipped:
                            return Strings.clouddrive_desktop_displayitememptymessage_upload_skipped ??
                                   throw new InvalidOperationException();
                        default:
                            throw new ArgumentOutOfRangeException(filter.ToString());
                    }

                case ViewModelAssociatedWith.Downloader:
                    // Downloader covers neither Syncing nor Skipped, so those throw.
                    switch (filter)
                    {
                        case TransferItemFilter.All:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_all ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Waiting:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_waiting ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Processing:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_processing ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Completed:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_completed ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Canceled:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_cancelled ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Failed:
                            return Strings.clouddrive_desktop_displayitememptymessage_download_failed ??
                                   throw new InvalidOperationException();
                        default:
                            throw new ArgumentOutOfRangeException(filter.ToString());
                    }

                case ViewModelAssociatedWith.Sync:
                    switch (filter)
                    {
                        case TransferItemFilter.All:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_all ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Waiting:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_waiting ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Processing:
                        // In the sync view, Processing and Syncing share one message.
                        case TransferItemFilter.Syncing:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_processing ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Completed:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_completed ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Canceled:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_cancelled ??
                                   throw new InvalidOperationException();
                        case TransferItemFilter.Failed:
                            return Strings.clouddrive_desktop_displayitememptymessage_sync_failed ??
                                   throw new InvalidOperationException();
                        default:
                            throw new ArgumentOutOfRangeException(filter.ToString());
                    }

                default:
                    // The outer default also reports the filter's name, not the unrecognized view
                    // value.
                    throw new ArgumentOutOfRangeException(filter.ToString());
            }
        }

        /// <summary>
        /// Reverse lookup: it compares the label with the current resource strings by exact ordinal
        /// equality, so only labels from the same culture's strings are recognized. A null label
        /// throws ArgumentNullException, and an unknown label throws ArgumentOutOfRangeException.
        /// </summary>
        public static TransferItemFilter LocalizedNameToEnum(string val)
        {
            if (val == null) throw new ArgumentNullException(nameof(val));

            // The branches are checked in order. If two resources ever held the same text, the
            // earlier filter would win.
            if (val == Strings.clouddrive_desktop_statuswindow_filterall)
            {
                return TransferItemFilter.All;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statuswaiting)
            {
                return TransferItemFilter.Waiting;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statusprocessing ||
                     val == Strings.clouddrive_desktop_upload_statuswindow_statusuploading ||
                     val == Strings.clouddrive_desktop_upload_statuswindow_statusdownloading)
            {
                return TransferItemFilter.Processing;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statuscompleted)
            {
                return TransferItemFilter.Completed;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statuscanceled)
            {
                return TransferItemFilter.Canceled;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statusfailed)
            {
                return TransferItemFilter.Failed;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statussyncing)
            {
                return TransferItemFilter.Syncing;
            }
            else if (val == Strings.clouddrive_desktop_statuswindow_statusskipped)
            {
                return TransferItemFilter.Skipped;
            }

            throw new ArgumentOutOfRangeException(val);
        }
    }
}
