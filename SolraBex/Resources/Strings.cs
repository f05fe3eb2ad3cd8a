/*
 * Supplies the application's user-interface text as static string properties. Each property looks
 * up one fixed key in the main application bundle's default localization table through a single
 * helper, Localize. Nothing is cached, so every property read performs a fresh lookup and reflects
 * whatever localization the main bundle resolves at that moment. The class holds no state and
 * needs no setup or call order; callers just read a property. Singular and plural forms, short and
 * long variants, and format templates are all separate keys, and this class never chooses among
 * them or fills in placeholders.
 */
namespace Amazon.CloudDrive.Resources
{
    using Splat;
    
    /// <summary>
    /// A static class, so it cannot be instantiated and has no fields. Each property wraps one
    /// table key, which turns a misspelled property name into a compile error at the call site. A
    /// misspelled key literal inside a getter is not caught by the compiler; it only shows up at
    /// run time as Localize's fallback text. Adding a string means adding an entry to the
    /// localization table and a property whose literal matches that entry.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Gets the localized string for the passed in resource key
        /// </summary>
        /// <param name="source">Resource key</param>
        /// <returns>The localized string value</returns>
        public static string Localize(string source)
        {
            // A null table name makes NSBundle search its default Localizable table. When the key
            // has no entry there, NSBundle returns the non-empty second argument instead of null
            // or the key, so a missing key appears on screen as that literal text. Keys are
            // matched exactly and are case-sensitive. Every property in the class routes through
            // this one call, so changing the table or the fallback here affects all of them at
            // once.
            return Foundation.NSBundle.MainBundle.GetLocalizedString(source, "[[FIX ME]]", null);
        }
        
        /// <summary>
        /// Every getter in this class follows this pattern: no backing field, no cache, just a call
        /// to Localize with the property's own name as the key. Renaming the property does not
        /// rename the key, so the identifier and the string literal must be changed together if
        /// they are to stay aligned with the table entry.
        /// </summary>
        public static string clouddrive_desktop_about_close
        {
            get
            {
                return Localize("clouddrive_desktop_about_close");
            }
        }
        
        public static string clouddrive_desktop_aboutwindow_copyright
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_copyright");
            }
        }
        
        /// <summary>
        /// The text is returned exactly as stored in the table. If it contains format placeholders,
        /// the caller has to fill them in; Localize does no formatting or argument checking.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_deviceSerialNumberformat
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_deviceSerialNumberformat");
            }
        }
        
        public static string clouddrive_desktop_aboutwindow_privacynotice
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_privacynotice");
            }
        }
        
        public static string clouddrive_desktop_aboutwindow_termsofuse
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_termsofuse");
            }
        }

        public static string clouddrive_desktop_aboutwindow_thirdpartylicenses
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_thirdpartylicenses");
            }
        }

        public static string clouddrive_desktop_aboutwindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_title");
            }
        }
        
        /// <summary>
        /// Like the other templates, this is returned raw. If the caller's format arguments do not
        /// match the placeholders in a translation, the mismatch only surfaces where the caller
        /// formats the text.
        /// </summary>
        public static string clouddrive_desktop_aboutwindow_versionformat
        {
            get
            {
                return Localize("clouddrive_desktop_aboutwindow_versionformat");
            }
        }
        
        public static string clouddrive_desktop_activitywindow_noactivity_header
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_noactivity_header");
            }
        }
        
        public static string clouddrive_desktop_activitywindow_noactivity_info
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_noactivity_info");
            }
        }
        
        public static string clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_noactivity_viewuploadsbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_activitywindow_processingitems_title
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_processingitems_title");
            }
        }
        
        /// <summary>
        /// This template and the plain title keys nearby are independent lookups. Reading one never
        /// consults another, so each one needs its own entry in every localized table.
        /// </summary>
        public static string clouddrive_desktop_activitywindow_remaining_items_format
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_remaining_items_format");
            }
        }

        public static string clouddrive_desktop_activitywindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_title");
            }
        }
        
        public static string clouddrive_desktop_activitywindow_waitingitems_title
        {
            get
            {
                return Localize("clouddrive_desktop_activitywindow_waitingitems_title");
            }
        }
        
        public static string clouddrive_desktop_applying
        {
            get
            {
                return Localize("clouddrive_desktop_applying");
            }
        }
        
        public static string clouddrive_desktop_autoconnect_title
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnect_title");
            }
        }

        public static string clouddrive_desktop_autoconnectwindow_bodybackup
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnectwindow_bodybackup");
            }
        }
        
        public static string clouddrive_desktop_autoconnectwindow_bodysafephotos
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnectwindow_bodysafephotos");
            }
        }
        
        public static string clouddrive_desktop_autoconnectwindow_dontaskagain
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnectwindow_dontaskagain");
            }
        }
        
        public static string clouddrive_desktop_autoconnectwindow_header
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnectwindow_header");
            }
        }
        
        public static string clouddrive_desktop_autoconnectwindow_onetimebackup
        {
            get
            {
                return Localize("clouddrive_desktop_autoconnectwindow_onetimebackup");
            }
        }
        
        public static string clouddrive_desktop_backup_addscheduledbackup
        {
            get
            {
                return Localize("clouddrive_desktop_backup_addscheduledbackup");
            }
        }
        
        /// <summary>
        /// The complete and complete-with-error texts are separate keys. Which one is shown is
        /// decided by the caller; this getter always returns the same key's text.
        /// </summary>
        public static string clouddrive_desktop_backup_complete
        {
            get
            {
                return Localize("clouddrive_desktop_backup_complete");
            }
        }
        
        public static string clouddrive_desktop_backup_completewitherror
        {
            get
            {
                return Localize("clouddrive_desktop_backup_completewitherror");
            }
        }
        
        public static string clouddrive_desktop_backup_emptytabstatuslabel
        {
            get
            {
                return Localize("clouddrive_desktop_backup_emptytabstatuslabel");
            }
        }
        
        public static string clouddrive_desktop_backup_onetimebackupitem_title
        {
            get
            {
                return Localize("clouddrive_desktop_backup_onetimebackupitem_title");
            }
        }
        
        public static string clouddrive_desktop_backup_remainingcount
        {
            get
            {
                return Localize("clouddrive_desktop_backup_remainingcount");
            }
        }

        /// <summary>
        /// A single lookup returns the whole template. Any time and byte values it mentions must be
        /// formatted and inserted by the caller.
        /// </summary>
        public static string clouddrive_desktop_backup_remainingtimeandbytes
        {
            get
            {
                return Localize("clouddrive_desktop_backup_remainingtimeandbytes");
            }
        }

        public static string clouddrive_desktop_backup_scheduledbackupheader
        {
            get
            {
                return Localize("clouddrive_desktop_backup_scheduledbackupheader");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_backupdestinationtitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupdestinationtitle");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_backupfolderpathtitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupfolderpathtitle");
            }
        }
        
        /// <summary>
        /// The two dialog buttons and the dialog messages below are fetched one key at a time. This
        /// class does not group them into a dialog or keep their order.
        /// </summary>
        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation");
            }
        }

        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime");
            }
        }

        public static string clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_calculatingtime
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_calculatingtime");
            }
        }

        public static string clouddrive_desktop_backupconfiguration_header
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_header");
            }
        }

        public static string clouddrive_desktop_backupconfiguration_selectbackupdestination_button
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectbackupdestination_button");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_selectbackupfolder_button
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectbackupfolder_button");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_selectcontentfiltertitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectcontentfiltertitle");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_selectinterval_dayofweek_title
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectinterval_dayofweek_title");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_selectinterval_time_title
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectinterval_time_title");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_selectintervaltitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_selectintervaltitle");
            }
        }
        
        public static string clouddrive_desktop_backupconfiguration_windowtitle
        {
            get
            {
                return Localize("clouddrive_desktop_backupconfiguration_windowtitle");
            }
        }
        
        public static string clouddrive_desktop_backupeducation_autocontinuous
        {
            get
            {
                return Localize("clouddrive_desktop_backupeducation_autocontinuous");
            }
        }
        
        public static string clouddrive_desktop_backupeducation_manualcontinuous
        {
            get
            {
                return Localize("clouddrive_desktop_backupeducation_manualcontinuous");
            }
        }
        
        public static string clouddrive_desktop_backupeducation_onetimedragdrop
        {
            get
            {
                return Localize("clouddrive_desktop_backupeducation_onetimedragdrop");
            }
        }

        /// <summary>
        /// The completed, failed, remain and remaining counts below are four distinct keys. A
        /// missing translation for one does not fall back to a similarly named key; it yields
        /// Localize's fallback literal.
        /// </summary>
        public static string clouddrive_desktop_backupitem_completedcount
        {
            get
            {
                return Localize("clouddrive_desktop_backupitem_completedcount");
            }
        }
        
        public static string clouddrive_desktop_backupitem_disconnected
        {
            get
            {
                return Localize("clouddrive_desktop_backupitem_disconnected");
            }
        }
        
        public static string clouddrive_desktop_backupitem_failedcount
        {
            get
            {
                return Localize("clouddrive_desktop_backupitem_failedcount");
            }
        }
        
        public static string clouddrive_desktop_backupitem_remaincount
        {
            get
            {
                return Localize("clouddrive_desktop_backupitem_remaincount");
            }
        }
        
        /// <summary>
        /// This key and the remaincount key above differ only in spelling. Each getter hits only
        /// its own exact key.
        /// </summary>
        public static string clouddrive_desktop_backupitem_remainingcount
        {
            get
            {
                return Localize("clouddrive_desktop_backupitem_remainingcount");
            }
        }

        public static string clouddrive_desktop_backupscreen_backupinprogress
        {
            get
            {
                return Localize("clouddrive_desktop_backupscreen_backupinprogress");
            }
        }
        
        public static string clouddrive_desktop_backupscreen_dragdrop_message
        {
            get
            {
                return Localize("clouddrive_desktop_backupscreen_dragdrop_message");
            }
        }
        
        public static string clouddrive_desktop_backupscreen_pauseallbackups
        {
            get
            {
                return Localize("clouddrive_desktop_backupscreen_pauseallbackups");
            }
        }

        public static string clouddrive_desktop_backupscreen_resumeallbackups
        {
            get
            {
                return Localize("clouddrive_desktop_backupscreen_resumeallbackups");
            }
        }
        
        public static string clouddrive_desktop_browse
        {
            get
            {
                return Localize("clouddrive_desktop_browse");
            }
        }
        
        /// <summary>
        /// Unit labels for bytes, kilobytes, megabytes, gigabytes and terabytes are spread through
        /// the class as separate keys. No size conversion or unit selection happens here; a caller
        /// must pick the label matching the magnitude it computed.
        /// </summary>
        public static string clouddrive_desktop_bytes
        {
            get
            {
                return Localize("clouddrive_desktop_bytes");
            }
        }
        
        public static string clouddrive_desktop_calculating_count_failed
        {
            get
            {
                return Localize("clouddrive_desktop_calculating_count_failed");
            }
        }
        
        public static string clouddrive_desktop_calculating_count
        {
            get
            {
                return Localize("clouddrive_desktop_calculating_count");
            }
        }
        
        public static string clouddrive_desktop_cancel
        {
            get
            {
                return Localize("clouddrive_desktop_cancel");
            }
        }
        
        public static string clouddrive_desktop_close
        {
            get
            {
                return Localize("clouddrive_desktop_close");
            }
        }

        public static string clouddrive_desktop_clouddrivepicker_calculating
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_calculating");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_cancelbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_cancelbutton");
            }
        }

        public static string clouddrive_desktop_clouddrivepicker_download_selectfoldermessage
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_download_selectfoldermessage");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_downloadbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_downloadbutton");
            }
        }
        
        /// <summary>
        /// The plural-count text and the one_item text below are separate lookups. Choosing between
        /// them for a given count is not done in this class.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_items_count
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_items_count");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderbutton");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_createbutton");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errorgeneric");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errorinvalidcharacters");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornameconflict");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornametoolong");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_errornoinput");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_message
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_message");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_newfolderdialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_newfolderdialog_title");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_nodesizeformat
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_nodesizeformat");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_nonamefolder
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_nonamefolder");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_nonetwork
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_nonetwork");
            }
        }
        
        /// <summary>
        /// This is the singular form that pairs with the items_count key above. Both must exist in
        /// each table, because this getter never derives one from the other.
        /// </summary>
        public static string clouddrive_desktop_clouddrivepicker_one_item
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_one_item");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_refresh_nonetwork_body
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_refresh_nonetwork_body");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_refresh_nonetwork_title
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_refresh_nonetwork_title");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_refreshbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_refreshbutton");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_rootfoldername
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_rootfoldername");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_selectbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_selectbutton");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_selectlocationmessage
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_selectlocationmessage");
            }
        }
        
        public static string clouddrive_desktop_clouddrivepicker_uploadbutton
        {
            get
            {
                return Localize("clouddrive_desktop_clouddrivepicker_uploadbutton");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_about
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_about");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_clouddrivelink
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_clouddrivelink");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_enablesynctab
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_enablesynctab");
            }
        }
        
        /// <summary>
        /// The gesture variant and the plain variant are separate keys. The class contains no
        /// platform check, so both getters are available on every platform and each returns only
        /// its own key.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_exit_windows_gesture
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_exit_windows_gesture");
            }
        }

        public static string clouddrive_desktop_contextmenu_exit_windows
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_exit_windows");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_hover_no_status_message
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_hover_no_status_message");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_hover_status_message
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_hover_status_message");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_manualupload
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_manualupload");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_getchanges
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_getchanges");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_nonetwork
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_nonetwork");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_overquota
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_overquota");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_transfercomplete
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_transfercomplete");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_trialexpired
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_trialexpired");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_unreadnotifications
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_unreadnotifications");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_uploadpaused
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_uploadpaused");
            }
        }
        
        /// <summary>
        /// The tray status messages in this group each map to one key. No message is assembled from
        /// several keys here, even where the wording of one seems to build on another.
        /// </summary>
        public static string clouddrive_desktop_contextmenu_message_uploadremaining
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_uploadremaining");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_message_uptodate
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_message_uptodate");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_openbackuptab
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_openbackuptab");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_opendownloadstab
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_opendownloadstab");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_opensynctab
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_opensynctab");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_openuploadstab
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_openuploadstab");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_photoslink
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_photoslink");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_preferences_windows_gesture
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_preferences_windows_gesture");
            }
        }

        public static string clouddrive_desktop_contextmenu_preferences
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_preferences");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_releasenotes
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_releasenotes");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_statuswindow
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_statuswindow");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_support_about
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_support_about");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_support_help_windows_gesture
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_support_help_windows_gesture");
            }
        }

        public static string clouddrive_desktop_contextmenu_support_help
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_support_help");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_support_sendfeedback
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_support_sendfeedback");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_support
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_support");
            }
        }
        
        public static string clouddrive_desktop_contextmenu_uploaderrored
        {
            get
            {
                return Localize("clouddrive_desktop_contextmenu_uploaderrored");
            }
        }
        
        public static string clouddrive_desktop_crashfrequency_kill_message
        {
            get
            {
                return Localize("clouddrive_desktop_crashfrequency_kill_message");
            }
        }
        
        public static string clouddrive_desktop_crashfrequency_kill_title
        {
            get
            {
                return Localize("clouddrive_desktop_crashfrequency_kill_title");
            }
        }
        
        /// <summary>
        /// The elapsed-time texts come in one and many forms for days, hours, minutes and seconds,
        /// giving eight keys. The unit and the singular or plural choice are left to the caller.
        /// For example, a 3-hour gap would read the manyhours key and a 1-hour gap the onehour key.
        /// </summary>
        public static string clouddrive_desktop_datetimeago_manydays
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_manydays");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_manyhours
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_manyhours");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_manymins
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_manymins");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_manysecs
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_manysecs");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_oneday
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_oneday");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_onehour
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_onehour");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_onemin
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_onemin");
            }
        }
        
        public static string clouddrive_desktop_datetimeago_onesec
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeago_onesec");
            }
        }
        
        /// <summary>
        /// The remaining-time texts mirror the elapsed-time set above with their own eight keys. A
        /// value shown as time left must read from this group, not the ago group, because the keys
        /// are unrelated in the table.
        /// </summary>
        public static string clouddrive_desktop_datetimeleft_manydays
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_manydays");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_manyhours
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_manyhours");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_manymins
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_manymins");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_manysecs
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_manysecs");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_oneday
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_oneday");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_onehour
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_onehour");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_onemin
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_onemin");
            }
        }
        
        public static string clouddrive_desktop_datetimeleft_onesec
        {
            get
            {
                return Localize("clouddrive_desktop_datetimeleft_onesec");
            }
        }
        
        public static string clouddrive_desktop_dialog_suppression_message
        {
            get
            {
                return Localize("clouddrive_desktop_dialog_suppression_message");
            }
        }
        
        public static string clouddrive_desktop_disablesync_explanation
        {
            get
            {
                return Localize("clouddrive_desktop_disablesync_explanation");
            }
        }
        
        public static string clouddrive_desktop_disablesync
        {
            get
            {
                return Localize("clouddrive_desktop_disablesync");
            }
        }
        
        public static string clouddrive_desktop_disablesyncconfirmation
        {
            get
            {
                return Localize("clouddrive_desktop_disablesyncconfirmation");
            }
        }
        
        /// <summary>
        /// The default empty-list message and the per-transfer, per-status messages are independent
        /// entries. If a specific status key is missing from a table, the result is Localize's
        /// fallback literal, not this default message.
        /// </summary>
        public static string clouddrive_desktop_displayitememptymessage_default
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_default");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_all
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_all");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_cancelled
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_cancelled");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_completed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_completed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_failed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_failed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_processing
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_processing");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_download_waiting
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_download_waiting");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_all
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_all");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_cancelled
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_cancelled");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_completed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_completed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_failed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_failed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_processing
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_processing");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_sync_waiting
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_sync_waiting");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_all
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_all");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_cancelled
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_cancelled");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_completed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_completed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_failed
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_failed");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_processing
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_processing");
            }
        }
        
        /// <summary>
        /// Only the upload set has a skipped variant; the download and sync sets stop at waiting. A
        /// caller looking up an empty message by combining direction and status must account for
        /// that.
        /// </summary>
        public static string clouddrive_desktop_displayitememptymessage_upload_skipped
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_skipped");
            }
        }
        
        public static string clouddrive_desktop_displayitememptymessage_upload_waiting
        {
            get
            {
                return Localize("clouddrive_desktop_displayitememptymessage_upload_waiting");
            }
        }
        
        public static string clouddrive_desktop_done
        {
            get
            {
                return Localize("clouddrive_desktop_done");
            }
        }
        
        public static string clouddrive_desktop_dotnet_update_information
        {
            get
            {
                return Localize("clouddrive_desktop_dotnet_update_information");
            }
        }
        
        public static string clouddrive_desktop_download_foldername
        {
            get
            {
                return Localize("clouddrive_desktop_download_foldername");
            }
        }
        
        public static string clouddrive_desktop_download_statuswindow_statusignored
        {
            get
            {
                return Localize("clouddrive_desktop_download_statuswindow_statusignored");
            }
        }
        
        public static string clouddrive_desktop_download_statuswindow_statusskipped
        {
            get
            {
                return Localize("clouddrive_desktop_download_statuswindow_statusskipped");
            }
        }
        
        public static string clouddrive_desktop_dragdrop_choosefolder
        {
            get
            {
                return Localize("clouddrive_desktop_dragdrop_choosefolder");
            }
        }
        
        public static string clouddrive_desktop_dragdrop_defaultfolder_path
        {
            get
            {
                return Localize("clouddrive_desktop_dragdrop_defaultfolder_path");
            }
        }
        
        public static string clouddrive_desktop_dragdrop_defaultfolder
        {
            get
            {
                return Localize("clouddrive_desktop_dragdrop_defaultfolder");
            }
        }
        
        public static string clouddrive_desktop_dragdrop_title
        {
            get
            {
                return Localize("clouddrive_desktop_dragdrop_title");
            }
        }
        
        public static string clouddrive_desktop_drivewindow_dragdropoverlay
        {
            get
            {
                return Localize("clouddrive_desktop_drivewindow_dragdropoverlay");
            }
        }
        
        public static string clouddrive_desktop_enablesync
        {
            get
            {
                return Localize("clouddrive_desktop_enablesync");
            }
        }
        
        public static string clouddrive_desktop_enablesyncconfirmation
        {
            get
            {
                return Localize("clouddrive_desktop_enablesyncconfirmation");
            }
        }
        
        public static string clouddrive_desktop_enablesyncconfirmationextrainfo
        {
            get
            {
                return Localize("clouddrive_desktop_enablesyncconfirmationextrainfo");
            }
        }
        
        public static string clouddrive_desktop_errorbannerview_showerrorwindow
        {
            get
            {
                return Localize("clouddrive_desktop_errorbannerview_showerrorwindow");
            }
        }
        
        public static string clouddrive_desktop_errorbannerview_uploaderror
        {
            get
            {
                return Localize("clouddrive_desktop_errorbannerview_uploaderror");
            }
        }
        
        /// <summary>
        /// The singular and plural banner texts are separate keys. The getter returns one fixed
        /// form regardless of how many errors exist.
        /// </summary>
        public static string clouddrive_desktop_errorbannerview_uploaderrorplural
        {
            get
            {
                return Localize("clouddrive_desktop_errorbannerview_uploaderrorplural");
            }
        }
        
        public static string clouddrive_desktop_errorwindow_dismiss
        {
            get
            {
                return Localize("clouddrive_desktop_errorwindow_dismiss");
            }
        }
        
        public static string clouddrive_desktop_errorwindow_notfounderrorcta
        {
            get
            {
                return Localize("clouddrive_desktop_errorwindow_notfounderrorcta");
            }
        }
        
        public static string clouddrive_desktop_errorwindow_overquotaerrorcta
        {
            get
            {
                return Localize("clouddrive_desktop_errorwindow_overquotaerrorcta");
            }
        }
        
        public static string clouddrive_desktop_errorwindow_sizeformat
        {
            get
            {
                return Localize("clouddrive_desktop_errorwindow_sizeformat");
            }
        }
        
        public static string clouddrive_desktop_errorwindow_titleformat
        {
            get
            {
                return Localize("clouddrive_desktop_errorwindow_titleformat");
            }
        }
        
        public static string clouddrive_desktop_failedsyncitemswindow_retry
        {
            get
            {
                return Localize("clouddrive_desktop_failedsyncitemswindow_retry");
            }
        }
        
        public static string clouddrive_desktop_failedsyncitemswindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_failedsyncitemswindow_title");
            }
        }
        
        public static string clouddrive_desktop_feedback_category_downloading
        {
            get
            {
                return Localize("clouddrive_desktop_feedback_category_downloading");
            }
        }
        
        public static string clouddrive_desktop_feedback_category_ideas_or_feedback
        {
            get
            {
                return Localize("clouddrive_desktop_feedback_category_ideas_or_feedback");
            }
        }
        
        public static string clouddrive_desktop_feedback_category_other
        {
            get
            {
                return Localize("clouddrive_desktop_feedback_category_other");
            }
        }
        
        public static string clouddrive_desktop_feedback_category_signingin
        {
            get
            {
                return Localize("clouddrive_desktop_feedback_category_signingin");
            }
        }
        
        public static string clouddrive_desktop_feedback_category_uploading
        {
            get
            {
                return Localize("clouddrive_desktop_feedback_category_uploading");
            }
        }
        
        public static string clouddrive_desktop_folder_not_present_warning
        {
            get
            {
                return Localize("clouddrive_desktop_folder_not_present_warning");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_back
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_back");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_connect_button
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_connect_button");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_connectpart1_content
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_connectpart1_content");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_connectpart1_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_connectpart1_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_connectpart2_content
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_connectpart2_content");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_connectpart2_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_connectpart2_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_subheader
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_getstarted_configuredefaultfolderspage_subheader");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_print_button
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_print_button");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_print_content
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_print_content");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_print_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_print_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_protect_button
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_protect_button");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_protect_content
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_protect_content");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_protect_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_protect_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_quicktour_backupandrestore
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_quicktour_backupandrestore");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_quicktour_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_quicktour_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_quicktour_scheduledbackup
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_quicktour_scheduledbackup");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_quicktour_yourprofile
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_quicktour_yourprofile");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_quicktour
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_quicktour");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_title");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_header
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_header");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_learnmore
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_learnmore");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_message_one
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_message_one");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_message_two
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_message_two");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_next
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_next");
            }
        }
        
        public static string clouddrive_desktop_ftuewindow_welcomepage_skipsetup
        {
            get
            {
                return Localize("clouddrive_desktop_ftuewindow_welcomepage_skipsetup");
            }
        }
        
        public static string clouddrive_desktop_getendpointserror_message
        {
            get
            {
                return Localize("clouddrive_desktop_getendpointserror_message");
            }
        }
        
        public static string clouddrive_desktop_getendpointserror_title
        {
            get
            {
                return Localize("clouddrive_desktop_getendpointserror_title");
            }
        }
        
        public static string clouddrive_desktop_gigabytes
        {
            get
            {
                return Localize("clouddrive_desktop_gigabytes");
            }
        }
        
        public static string clouddrive_desktop_globaltoggle_all_activity_paused
        {
            get
            {
                return Localize("clouddrive_desktop_globaltoggle_all_activity_paused");
            }
        }
        
        public static string clouddrive_desktop_globaltoggle_all_activity_unpaused
        {
            get
            {
                return Localize("clouddrive_desktop_globaltoggle_all_activity_unpaused");
            }
        }
        
        public static string clouddrive_desktop_hometab_browseupload
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_browseupload");
            }
        }
        
        public static string clouddrive_desktop_hometab_creator
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creator");
            }
        }
        
        public static string clouddrive_desktop_hometab_creatorandroid
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creatorandroid");
            }
        }
        
        public static string clouddrive_desktop_hometab_creatordesktop
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creatordesktop");
            }
        }
        
        public static string clouddrive_desktop_hometab_creatorios
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creatorios");
            }
        }
        
        public static string clouddrive_desktop_hometab_creatorunknown
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creatorunknown");
            }
        }
        
        public static string clouddrive_desktop_hometab_creatorweb
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_creatorweb");
            }
        }
        
        public static string clouddrive_desktop_hometab_dropdrop
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_dropdrop");
            }
        }
        
        public static string clouddrive_desktop_hometab_emptystate_browsebuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_emptystate_browsebuttontitle");
            }
        }
        
        public static string clouddrive_desktop_hometab_emptystate_browsetitle
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_emptystate_browsetitle");
            }
        }
        
        public static string clouddrive_desktop_hometab_emptystate_dragdroptitle
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_emptystate_dragdroptitle");
            }
        }
        
        public static string clouddrive_desktop_hometab_emptystate_welcometitle
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_emptystate_welcometitle");
            }
        }
        
        /// <summary>
        /// Date-related templates are returned unformatted. Any date formatting, and any culture it
        /// uses, happens where the caller builds the final string.
        /// </summary>
        public static string clouddrive_desktop_hometab_funfact_dateformat
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_funfact_dateformat");
            }
        }
        
        public static string clouddrive_desktop_hometab_funfact_nodate
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_funfact_nodate");
            }
        }
        
        public static string clouddrive_desktop_hometab_funfact_thingsformat
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_funfact_thingsformat");
            }
        }
        
        /// <summary>
        /// This singular template pairs with thingsformat above. Picking it for a count of one is
        /// outside this class.
        /// </summary>
        public static string clouddrive_desktop_hometab_funfact_thingsformatsingular
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_funfact_thingsformatsingular");
            }
        }
        
        public static string clouddrive_desktop_hometab_lastbackup
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_lastbackup");
            }
        }
        
        public static string clouddrive_desktop_hometab_loadingcontent
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_loadingcontent");
            }
        }
        
        public static string clouddrive_desktop_hometab_loadingcontentnodots
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_loadingcontentnodots");
            }
        }
        
        public static string clouddrive_desktop_hometab_photosbackedup
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_photosbackedup");
            }
        }
        
        public static string clouddrive_desktop_hometab_places
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_places");
            }
        }
        
        public static string clouddrive_desktop_hometab_recents_lastuploaded
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_recents_lastuploaded");
            }
        }
        
        public static string clouddrive_desktop_hometab_recentuploads
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_recentuploads");
            }
        }
        
        public static string clouddrive_desktop_hometab_uploaded
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_uploaded");
            }
        }
        
        public static string clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_uploadstarted_backupcreatedmessage");
            }
        }
        
        public static string clouddrive_desktop_hometab_uploadstarted_messagetoast
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_uploadstarted_messagetoast");
            }
        }
        
        public static string clouddrive_desktop_hometab_uploadstarted_toast
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_uploadstarted_toast");
            }
        }
        
        public static string clouddrive_desktop_hometab_videosbackedup
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_videosbackedup");
            }
        }
        
        public static string clouddrive_desktop_hometab_viewallstories
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_viewallstories");
            }
        }
        
        public static string clouddrive_desktop_hometab_viewrecentphotos
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_viewrecentphotos");
            }
        }
        
        public static string clouddrive_desktop_hometab_yourphotostats_statscountformat
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_yourphotostats_statscountformat");
            }
        }
        
        public static string clouddrive_desktop_hometab_yourphotostats
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_yourphotostats");
            }
        }
        
        public static string clouddrive_desktop_hometab_yourplan
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_yourplan");
            }
        }
        
        public static string clouddrive_desktop_hometab_yourplanprime_subheaderformat
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_yourplanprime_subheaderformat");
            }
        }
        
        public static string clouddrive_desktop_hometab_yourplanprimeformat
        {
            get
            {
                return Localize("clouddrive_desktop_hometab_yourplanprimeformat");
            }
        }
        
        public static string clouddrive_desktop_iosdedupeprompt_backupitem_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_iosdedupeprompt_backupitem_tooltip");
            }
        }
        
        public static string clouddrive_desktop_iosdedupeprompt_header
        {
            get
            {
                return Localize("clouddrive_desktop_iosdedupeprompt_header");
            }
        }
        
        public static string clouddrive_desktop_iosdedupeprompt_information
        {
            get
            {
                return Localize("clouddrive_desktop_iosdedupeprompt_information");
            }
        }
        
        public static string clouddrive_desktop_keep
        {
            get
            {
                return Localize("clouddrive_desktop_keep");
            }
        }
        
        public static string clouddrive_desktop_kill_info
        {
            get
            {
                return Localize("clouddrive_desktop_kill_info");
            }
        }
        
        public static string clouddrive_desktop_kill_message
        {
            get
            {
                return Localize("clouddrive_desktop_kill_message");
            }
        }
        
        public static string clouddrive_desktop_kilobytes
        {
            get
            {
                return Localize("clouddrive_desktop_kilobytes");
            }
        }
        
        public static string clouddrive_desktop_lockedaccount_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_lockedaccount_subtitle");
            }
        }
        
        public static string clouddrive_desktop_lockedaccount_title
        {
            get
            {
                return Localize("clouddrive_desktop_lockedaccount_title");
            }
        }
        
        public static string clouddrive_desktop_login_back_button
        {
            get
            {
                return Localize("clouddrive_desktop_login_back_button");
            }
        }
        
        public static string clouddrive_desktop_login_marketing_header
        {
            get
            {
                return Localize("clouddrive_desktop_login_marketing_header");
            }
        }
        
        public static string clouddrive_desktop_login_marketing_header1
        {
            get
            {
                return Localize("clouddrive_desktop_login_marketing_header1");
            }
        }
        
        public static string clouddrive_desktop_login_marketing_header2
        {
            get
            {
                return Localize("clouddrive_desktop_login_marketing_header2");
            }
        }
        
        public static string clouddrive_desktop_login_marketing_header3
        {
            get
            {
                return Localize("clouddrive_desktop_login_marketing_header3");
            }
        }
        
        public static string clouddrive_desktop_login_ui_no_network_description
        {
            get
            {
                return Localize("clouddrive_desktop_login_ui_no_network_description");
            }
        }
        
        public static string clouddrive_desktop_login_ui_no_network_heading
        {
            get
            {
                return Localize("clouddrive_desktop_login_ui_no_network_heading");
            }
        }
        
        public static string clouddrive_desktop_login_ui_retry_button
        {
            get
            {
                return Localize("clouddrive_desktop_login_ui_retry_button");
            }
        }
        
        public static string clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message
        {
            get
            {
                return Localize("clouddrive_desktop_mac_notification_statuswindowclosedfirsttime_message");
            }
        }
        
        /// <summary>
        /// Read from the same default table as every other key. This lookup does not consult any
        /// other strings table the bundle may have, so the text exists here only if the default
        /// table defines this key.
        /// </summary>
        public static string clouddrive_desktop_mac_NSPhotoLibraryUsageDescription
        {
            get
            {
                return Localize("clouddrive_desktop_mac_NSPhotoLibraryUsageDescription");
            }
        }
        
        public static string clouddrive_desktop_mac_onboard_noautosave_confirmation_body
        {
            get
            {
                return Localize("clouddrive_desktop_mac_onboard_noautosave_confirmation_body");
            }
        }
        
        public static string clouddrive_desktop_mac_onboard_noautosave_select_disclaimer
        {
            get
            {
                return Localize("clouddrive_desktop_mac_onboard_noautosave_select_disclaimer");
            }
        }
        
        public static string clouddrive_desktop_mac_quit
        {
            get
            {
                return Localize("clouddrive_desktop_mac_quit");
            }
        }
        
        public static string clouddrive_desktop_mac_unsupported_osversion_message
        {
            get
            {
                return Localize("clouddrive_desktop_mac_unsupported_osversion_message");
            }
        }
        
        public static string clouddrive_desktop_mediaimport_autoplayaction
        {
            get
            {
                return Localize("clouddrive_desktop_mediaimport_autoplayaction");
            }
        }
        
        public static string clouddrive_desktop_mediaimport_desktopfolder
        {
            get
            {
                return Localize("clouddrive_desktop_mediaimport_desktopfolder");
            }
        }
        
        public static string clouddrive_desktop_mediaimport_mediaimportfolder
        {
            get
            {
                return Localize("clouddrive_desktop_mediaimport_mediaimportfolder");
            }
        }
        
        public static string clouddrive_desktop_mediaimport_picturesfolder
        {
            get
            {
                return Localize("clouddrive_desktop_mediaimport_picturesfolder");
            }
        }
        
        public static string clouddrive_desktop_megabytes
        {
            get
            {
                return Localize("clouddrive_desktop_megabytes");
            }
        }
        
        public static string clouddrive_desktop_menu_closewindow
        {
            get
            {
                return Localize("clouddrive_desktop_menu_closewindow");
            }
        }
        
        public static string clouddrive_desktop_menu_copy
        {
            get
            {
                return Localize("clouddrive_desktop_menu_copy");
            }
        }
        
        public static string clouddrive_desktop_menu_cut
        {
            get
            {
                return Localize("clouddrive_desktop_menu_cut");
            }
        }
        
        public static string clouddrive_desktop_menu_edit
        {
            get
            {
                return Localize("clouddrive_desktop_menu_edit");
            }
        }

        public static string clouddrive_desktop_menu_minimize
        {
            get
            {
                return Localize("clouddrive_desktop_menu_minimize");
            }
        }
        
        public static string clouddrive_desktop_menu_paste
        {
            get
            {
                return Localize("clouddrive_desktop_menu_paste");
            }
        }
        
        public static string clouddrive_desktop_menu_redo
        {
            get
            {
                return Localize("clouddrive_desktop_menu_redo");
            }
        }
        
        public static string clouddrive_desktop_menu_selectall
        {
            get
            {
                return Localize("clouddrive_desktop_menu_selectall");
            }
        }
        
        public static string clouddrive_desktop_menu_undo
        {
            get
            {
                return Localize("clouddrive_desktop_menu_undo");
            }
        }
        
        public static string clouddrive_desktop_menu_window
        {
            get
            {
                return Localize("clouddrive_desktop_menu_window");
            }
        }
        
        public static string clouddrive_desktop_navigationMenu_backup
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_backup");
            }
        }
        
        public static string clouddrive_desktop_navigationMenu_download
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_download");
            }
        }
        
        public static string clouddrive_desktop_navigationMenu_home
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_home");
            }
        }
        
        /// <summary>
        /// The literal is spelled exactly like the property name, so the table entry must use this
        /// same spelling for the lookup to match.
        /// </summary>
        public static string clouddrive_desktop_navigationMenu_setttings
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_setttings");
            }
        }

        public static string clouddrive_desktop_navigationMenu_smartscan
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_smartscan");
            }
        }
        
        public static string clouddrive_desktop_navigationMenu_sync
        {
            get
            {
                return Localize("clouddrive_desktop_navigationMenu_sync");
            }
        }
        
        public static string clouddrive_desktop_no_preview_available
        {
            get
            {
                return Localize("clouddrive_desktop_no_preview_available");
            }
        }
        
        public static string clouddrive_desktop_no
        {
            get
            {
                return Localize("clouddrive_desktop_no");
            }
        }
        
        public static string clouddrive_desktop_none
        {
            get
            {
                return Localize("clouddrive_desktop_none");
            }
        }
        
        public static string clouddrive_desktop_notification_campaignwindow_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_campaignwindow_button");
            }
        }
        
        public static string clouddrive_desktop_notification_campaignwindow_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_campaignwindow_message");
            }
        }
        
        public static string clouddrive_desktop_notification_campaignwindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_campaignwindow_title");
            }
        }
        
        public static string clouddrive_desktop_notification_delete_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_delete_button");
            }
        }
        
        public static string clouddrive_desktop_notification_dragdrop_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_dragdrop_message");
            }
        }
        
        public static string clouddrive_desktop_notification_dragdrop_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_dragdrop_title");
            }
        }
        
        public static string clouddrive_desktop_notification_mediaimport_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_mediaimport_button");
            }
        }
        
        public static string clouddrive_desktop_notification_mediaimport_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_mediaimport_message");
            }
        }
        
        public static string clouddrive_desktop_notification_mediaimport_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_mediaimport_title");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_freetier_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_freetier_button");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_freetier_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_freetier_message");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_freetier_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_freetier_title");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_button");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_message");
            }
        }
        
        public static string clouddrive_desktop_notification_overquota_unlimitedphotos_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_overquota_unlimitedphotos_title");
            }
        }
        
        public static string clouddrive_desktop_notification_statuswindowclosedfirsttime_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_statuswindowclosedfirsttime_title");
            }
        }
        
        public static string clouddrive_desktop_notification_syncmassdeletes_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncmassdeletes_button");
            }
        }
        
        public static string clouddrive_desktop_notification_syncmassdeletes_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncmassdeletes_message");
            }
        }
        
        public static string clouddrive_desktop_notification_syncmassdeletes_shortmessage
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncmassdeletes_shortmessage");
            }
        }
        
        public static string clouddrive_desktop_notification_syncmassdeletes_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncmassdeletes_title");
            }
        }
        
        public static string clouddrive_desktop_notification_syncupdate_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncupdate_button");
            }
        }
        
        public static string clouddrive_desktop_notification_syncupdate_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncupdate_message");
            }
        }
        
        public static string clouddrive_desktop_notification_syncupdate_otherbutton
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncupdate_otherbutton");
            }
        }
        
        public static string clouddrive_desktop_notification_syncupdate_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_syncupdate_title");
            }
        }
        
        public static string clouddrive_desktop_notification_trialexpired_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_trialexpired_button");
            }
        }

        public static string clouddrive_desktop_notification_trialexpired_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_trialexpired_message");
            }
        }
        
        public static string clouddrive_desktop_notification_trialexpired_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_trialexpired_title");
            }
        }
        
        public static string clouddrive_desktop_notification_update_button
        {
            get
            {
                return Localize("clouddrive_desktop_notification_update_button");
            }
        }
        
        public static string clouddrive_desktop_notification_update_message
        {
            get
            {
                return Localize("clouddrive_desktop_notification_update_message");
            }
        }
        
        public static string clouddrive_desktop_notification_update_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_update_title");
            }
        }
        
        /// <summary>
        /// The order of the static and public modifiers has no effect in C#. This property behaves
        /// exactly like the public static ones.
        /// </summary>
        static public string clouddrive_desktop_notification_window_title
        {
            get
            {
                return Localize("clouddrive_desktop_notification_window_title");
            }
        }
        
        public static string clouddrive_desktop_onboard_closing_dialog_text
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_closing_dialog_text");
            }
        }
        
        public static string clouddrive_desktop_onboard_closing_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_closing_dialog_title");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_confirmation_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_confirmation_header");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_continue_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_continue_button");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_select_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_header");
            }
        }
        
        /// <summary>
        /// The noautosave select count texts form another singular and plural pair, stored
        /// separately from the similarly named setupautosave pair further down. Neither pair falls
        /// back to the other.
        /// </summary>
        public static string clouddrive_desktop_onboard_noautosave_select_items_count
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_items_count");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_select_one_item
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_one_item");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_select_skip_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_skip_button");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_select_subhead
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_subhead");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_select_upload_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_select_upload_button");
            }
        }
        
        public static string clouddrive_desktop_onboard_noautosave_skip_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_noautosave_skip_header");
            }
        }
        
        public static string clouddrive_desktop_onboard_preferences_addFolderButton
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_preferences_addFolderButton");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_blurb_1
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_blurb_1");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_blurb_2
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_blurb_2");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_blurb_3
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_blurb_3");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_choose
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_choose");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_continue_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_continue_button");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_externalnotsupported
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_externalnotsupported");
            }
        }
        
        public static string clouddrive_desktop_onboard_welcome_h1
        {
            get
            {
                return Localize("clouddrive_desktop_onboard_welcome_h1");
            }
        }
        
        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_backupsettings
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_backupsettings");
            }
        }
        
        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_openamazondriveweb
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_openamazondriveweb");
            }
        }
        
        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_opensyncfolder
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_opensyncfolder");
            }
        }
        
        public static string clouddrive_desktop_onboarding_allmode_setupcomplete_otheroptions
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_allmode_setupcomplete_otheroptions");
            }
        }
        
        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_backupsettings
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_backupsettings");
            }
        }
        
        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_openamazondriveweb
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_openamazondriveweb");
            }
        }
        
        public static string clouddrive_desktop_onboarding_backupmode_setupcomplete_otheroptions
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_backupmode_setupcomplete_otheroptions");
            }
        }
        
        public static string clouddrive_desktop_onboarding_choosefolders_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_choosefolders_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_customizesync_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_customizesync_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_customizesync_info_1
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_customizesync_info_1");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_schedules_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_schedules_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_schedules_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_schedules_subtitle");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_schedules_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_schedules_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_sync_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_sync_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_sync_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_sync_subtitle");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_sync_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_sync_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_education_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_education_title");
            }
        }

        public static string clouddrive_desktop_onboarding_failedheader
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_failedheader");
            }
        }
        
        public static string clouddrive_desktop_onboarding_failedmessage
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_failedmessage");
            }
        }
        
        public static string clouddrive_desktop_onboarding_folderconflict_continuebutton
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_folderconflict_continuebutton");
            }
        }
        
        public static string clouddrive_desktop_onboarding_folderconflict_folderdialogheader
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_folderconflict_folderdialogheader");
            }
        }
        
        public static string clouddrive_desktop_onboarding_folderconflict_selectlocationbutton
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_folderconflict_selectlocationbutton");
            }
        }
        
        public static string clouddrive_desktop_onboarding_folderconflict_warningheader
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_folderconflict_warningheader");
            }
        }
        
        public static string clouddrive_desktop_onboarding_folderconflict_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_folderconflict_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_onboarding_foldernotallowed_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_foldernotallowed_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_onboarding_getstarted_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_getstarted_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_invalidsyncfolder_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_invalidsyncfolder_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_invalidsyncfolder_message
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_invalidsyncfolder_message");
            }
        }
        
        public static string clouddrive_desktop_onboarding_next_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_next_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_next
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_next");
            }
        }
        
        public static string clouddrive_desktop_onboarding_notnow_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_notnow_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_openstatuswindowicon_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_openstatuswindowicon_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_opensyncfoldericon_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_opensyncfoldericon_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_openwebsiteicon_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_openwebsiteicon_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_overflowmenu_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_overflowmenu_info");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_moreinfo
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_moreinfo");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_quicksetup
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_quicksetup");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_select_items_count
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_select_items_count");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_select_one_item
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_select_one_item");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_subtitle_newinstall
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_subtitle_newinstall");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_subtitle");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_title_newinstall
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_title_newinstall");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupautosave_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupautosave_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupcomplete_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupcomplete_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_choose_sync_folder_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_choose_sync_folder_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_enablesync_checkbox_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_enablesync_checkbox_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_learnmorelink
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_learnmorelink");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_moreinfo
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_moreinfo");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_otheritem_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_otheritem_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_subtitle");
            }
        }
        
        public static string clouddrive_desktop_onboarding_setupsync_title
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_setupsync_title");
            }
        }
        
        public static string clouddrive_desktop_onboarding_skip_button
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_skip_button");
            }
        }
        
        public static string clouddrive_desktop_onboarding_startbackup
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_startbackup");
            }
        }
        
        public static string clouddrive_desktop_onboarding_startsync
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_startsync");
            }
        }
        
        public static string clouddrive_desktop_onboarding_startsyncing_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_startsyncing_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_syncfolder_changeexisting_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_syncfolder_changeexisting_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_syncfolder_changeexisting_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_syncfolder_overlappingwithautosave_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_onboarding_welcome_header
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_welcome_header");
            }
        }
        
        public static string clouddrive_desktop_onboarding_welcome_info
        {
            get
            {
                return Localize("clouddrive_desktop_onboarding_welcome_info");
            }
        }
        
        public static string clouddrive_desktop_pause_allactivity
        {
            get
            {
                return Localize("clouddrive_desktop_pause_allactivity");
            }
        }
        
        public static string clouddrive_desktop_pause
        {
            get
            {
                return Localize("clouddrive_desktop_pause");
            }
        }
        
        public static string clouddrive_desktop_pausing
        {
            get
            {
                return Localize("clouddrive_desktop_pausing");
            }
        }
        
        public static string clouddrive_desktop_percentuploadedformat
        {
            get
            {
                return Localize("clouddrive_desktop_percentuploadedformat");
            }
        }
        
        public static string clouddrive_desktop_photolibrary_confirmpermissions
        {
            get
            {
                return Localize("clouddrive_desktop_photolibrary_confirmpermissions");
            }
        }
        
        public static string clouddrive_desktop_photolibrary_grantpermissions
        {
            get
            {
                return Localize("clouddrive_desktop_photolibrary_grantpermissions");
            }
        }
        
        public static string clouddrive_desktop_photos_videos_count
        {
            get
            {
                return Localize("clouddrive_desktop_photos_videos_count");
            }
        }

        public static string clouddrive_desktop_photoslibrary_dialog_learnmorebutton
        {
            get
            {
                return Localize("clouddrive_desktop_photoslibrary_dialog_learnmorebutton");
            }
        }
        
        public static string clouddrive_desktop_photoslibrary_dialog_okbutton
        {
            get
            {
                return Localize("clouddrive_desktop_photoslibrary_dialog_okbutton");
            }
        }
        
        public static string clouddrive_desktop_photoslibrary_dialogmessage
        {
            get
            {
                return Localize("clouddrive_desktop_photoslibrary_dialogmessage");
            }
        }
        
        public static string clouddrive_desktop_photoslibrary_dialogtitle
        {
            get
            {
                return Localize("clouddrive_desktop_photoslibrary_dialogtitle");
            }
        }
        
        public static string clouddrive_desktop_plural_errorsformat
        {
            get
            {
                return Localize("clouddrive_desktop_plural_errorsformat");
            }
        }
        
        public static string clouddrive_desktop_preferences_account_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_account_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_advanced_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_advanced_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_applyButton
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_applyButton");
            }
        }
        
        public static string clouddrive_desktop_preferences_auto_start_application
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_auto_start_application");
            }
        }
        
        public static string clouddrive_desktop_preferences_autoconnect_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_autoconnect_tooltip");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_enable_autoconnect
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_enable_autoconnect");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_reset_button_text
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_reset_button_text");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_reset_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_reset_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_resetconfirmationheader
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_resetconfirmationheader");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_resetconfirmationtextmessage
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_resetconfirmationtextmessage");
            }
        }
        
        public static string clouddrive_desktop_preferences_backup_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_backup_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_dont_limit_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_dont_limit_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_downloads_slider_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_downloads_slider_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_downloads_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_downloads_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_limit_to_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_limit_to_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_rate
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_rate");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_settings_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_settings_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_uploads_slider_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_uploads_slider_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_bandwidth_uploads_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_bandwidth_uploads_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_diagnostics_section_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_diagnostics_section_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_download_rate_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_download_rate_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_enable_notifications
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_enable_notifications");
            }
        }
        
        public static string clouddrive_desktop_preferences_enablenotificationbadges
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_enablenotificationbadges");
            }
        }
        
        public static string clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_exclude_syncing_new_cloud_folders");
            }
        }
        
        public static string clouddrive_desktop_preferences_excludehiddenfiles
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_excludehiddenfiles");
            }
        }
        
        public static string clouddrive_desktop_preferences_filter_potentialduplicates_description
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_filter_potentialduplicates_description");
            }
        }
        
        public static string clouddrive_desktop_preferences_filter_potentialduplicates_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_filter_potentialduplicates_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_general_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_general_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_includehiddenfiles
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_includehiddenfiles");
            }
        }
        
        public static string clouddrive_desktop_preferences_insufficientpermission_opensystempreferences
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_insufficientpermission_opensystempreferences");
            }
        }
        
        public static string clouddrive_desktop_preferences_insufficientpermission_runasadmin
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_insufficientpermission_runasadmin");
            }
        }
        
        public static string clouddrive_desktop_preferences_manageStorage
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_manageStorage");
            }
        }
        
        public static string clouddrive_desktop_preferences_okButton
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_okButton");
            }
        }
        
        public static string clouddrive_desktop_preferences_option_notavailable
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_option_notavailable");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_autodetect_description
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_autodetect_description");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_autodetect
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_autodetect");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_manual_description
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_manual_description");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_manual
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_manual");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_noproxy_description
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_noproxy_description");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_noproxy
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_noproxy");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_portlabel
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_portlabel");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_proxysettingstype_label
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_proxysettingstype_label");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_serverlabel
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_serverlabel");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_warning_text
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_warning_text");
            }
        }
        
        public static string clouddrive_desktop_preferences_proxy_warning_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_proxy_warning_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_selective_sync_button_text
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_selective_sync_button_text");
            }
        }
        
        public static string clouddrive_desktop_preferences_selective_sync_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_selective_sync_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_send_logs_button_text
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_send_logs_button_text");
            }
        }
        
        public static string clouddrive_desktop_preferences_send_logs_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_send_logs_tooltip");
            }
        }
        
        public static string clouddrive_desktop_preferences_signed_in_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_signed_in_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_signout_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_signout_dialog_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_signout
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_signout");
            }
        }
        
        public static string clouddrive_desktop_preferences_sync_new_cloud_folders
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_sync_new_cloud_folders");
            }
        }
        
        public static string clouddrive_desktop_preferences_sync_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_sync_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_system_settings
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_system_settings");
            }
        }
        
        public static string clouddrive_desktop_preferences_upload_rate_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_upload_rate_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_uploadhiddenfiles_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_uploadhiddenfiles_tooltip");
            }
        }
        
        public static string clouddrive_desktop_preferences_uploadhiddenfiles
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_uploadhiddenfiles");
            }
        }
        
        public static string clouddrive_desktop_preferences_window_close_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_window_close_dialog_title");
            }
        }
        
        public static string clouddrive_desktop_preferences_window_close_warning_dialog_message
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_window_close_warning_dialog_message");
            }
        }
        
        public static string clouddrive_desktop_preferences_window_close_warning_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_window_close_warning_dialog_title");
            }
        }

        public static string clouddrive_desktop_preferences_window_title
        {
            get
            {
                return Localize("clouddrive_desktop_preferences_window_title");
            }
        }
        
        public static string clouddrive_desktop_releasenotes_close
        {
            get
            {
                return Localize("clouddrive_desktop_releasenotes_close");
            }
        }
        
        public static string clouddrive_desktop_restore_albumcountmultiformat
        {
            get
            {
                return Localize("clouddrive_desktop_restore_albumcountmultiformat");
            }
        }
        
        public static string clouddrive_desktop_restore_albumcountsingleformat
        {
            get
            {
                return Localize("clouddrive_desktop_restore_albumcountsingleformat");
            }
        }
        
        public static string clouddrive_desktop_restore_albumsearch
        {
            get
            {
                return Localize("clouddrive_desktop_restore_albumsearch");
            }
        }
        
        public static string clouddrive_desktop_restore_downloadalbum
        {
            get
            {
                return Localize("clouddrive_desktop_restore_downloadalbum");
            }
        }
        
        public static string clouddrive_desktop_restore_downloadfolder
        {
            get
            {
                return Localize("clouddrive_desktop_restore_downloadfolder");
            }
        }
        
        public static string clouddrive_desktop_restore_header
        {
            get
            {
                return Localize("clouddrive_desktop_restore_header");
            }
        }
        
        public static string clouddrive_desktop_restore_noalbumsfromsearch_retry
        {
            get
            {
                return Localize("clouddrive_desktop_restore_noalbumsfromsearch_retry");
            }
        }
        
        public static string clouddrive_desktop_restore_noalbumsfromsearch
        {
            get
            {
                return Localize("clouddrive_desktop_restore_noalbumsfromsearch");
            }
        }
        
        public static string clouddrive_desktop_restore_noalbumsfromservice
        {
            get
            {
                return Localize("clouddrive_desktop_restore_noalbumsfromservice");
            }
        }
        
        public static string clouddrive_desktop_restore_selectalbum
        {
            get
            {
                return Localize("clouddrive_desktop_restore_selectalbum");
            }
        }
        
        public static string clouddrive_desktop_resume_allactivity
        {
            get
            {
                return Localize("clouddrive_desktop_resume_allactivity");
            }
        }
        
        public static string clouddrive_desktop_resume
        {
            get
            {
                return Localize("clouddrive_desktop_resume");
            }
        }
        
        public static string clouddrive_desktop_resuming
        {
            get
            {
                return Localize("clouddrive_desktop_resuming");
            }
        }
        
        public static string clouddrive_desktop_retry
        {
            get
            {
                return Localize("clouddrive_desktop_retry");
            }
        }
        
        public static string clouddrive_desktop_retryall
        {
            get
            {
                return Localize("clouddrive_desktop_retryall");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_destinationmissing_header
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_destinationmissing_header");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_destinationmissing_text
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_destinationmissing_text");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_foldermissing_header
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_foldermissing_header");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_foldermissing_text
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_foldermissing_text");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_nameconflict_header
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_nameconflict_header");
            }
        }
        
        public static string clouddrive_desktop_scheduleerror_nameconflict_text
        {
            get
            {
                return Localize("clouddrive_desktop_scheduleerror_nameconflict_text");
            }
        }
        
        public static string clouddrive_desktop_schedules_overlappingfolder_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_schedules_overlappingfolder_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_schedules_restrictedfolder_warningheader
        {
            get
            {
                return Localize("clouddrive_desktop_schedules_restrictedfolder_warningheader");
            }
        }
        
        public static string clouddrive_desktop_schedules_restrictedfolder_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_schedules_restrictedfolder_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_schedules_rootfolder_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_schedules_rootfolder_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_schedules_syncfolder_warningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_schedules_syncfolder_warningmessage");
            }
        }
        
        public static string clouddrive_desktop_see_all_folders
        {
            get
            {
                return Localize("clouddrive_desktop_see_all_folders");
            }
        }
        
        public static string clouddrive_desktop_see_less_folders
        {
            get
            {
                return Localize("clouddrive_desktop_see_less_folders");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_confirmationbody
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_confirmationbody");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_confirmationheader
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_confirmationheader");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_contextmenuviewlocally
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_contextmenuviewlocally");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_contextmenuviewonweb
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_contextmenuviewonweb");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_header
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_header");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_info
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_info");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_selectall
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_selectall");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_selectnone
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_selectnone");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_sync
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_sync");
            }
        }
        
        public static string clouddrive_desktop_selectivesyncwindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_selectivesyncwindow_title");
            }
        }
        
        public static string clouddrive_desktop_send_logs_button_text
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_button_text");
            }
        }
        
        public static string clouddrive_desktop_send_logs_failure_dialog_message
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_failure_dialog_message");
            }
        }
        
        public static string clouddrive_desktop_send_logs_failure_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_failure_dialog_title");
            }
        }

        public static string clouddrive_desktop_send_logs_success_dialog_message
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_success_dialog_message");
            }
        }

        public static string clouddrive_desktop_send_logs_success_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_success_dialog_title");
            }
        }

        public static string clouddrive_desktop_send_logs_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_send_logs_tooltip");
            }
        }
        
        public static string clouddrive_desktop_serviceunavailable_info
        {
            get
            {
                return Localize("clouddrive_desktop_serviceunavailable_info");
            }
        }
        
        public static string clouddrive_desktop_serviceunavailable_message
        {
            get
            {
                return Localize("clouddrive_desktop_serviceunavailable_message");
            }
        }
        
        public static string clouddrive_desktop_signout_message
        {
            get
            {
                return Localize("clouddrive_desktop_signout_message");
            }
        }
        
        public static string clouddrive_desktop_singular_errorsformat
        {
            get
            {
                return Localize("clouddrive_desktop_singular_errorsformat");
            }
        }
        
        public static string clouddrive_desktop_skip
        {
            get
            {
                return Localize("clouddrive_desktop_skip");
            }
        }
        
        public static string clouddrive_desktop_start
        {
            get
            {
                return Localize("clouddrive_desktop_start");
            }
        }
        
        public static string clouddrive_desktop_startupwindow_greeting
        {
            get
            {
                return Localize("clouddrive_desktop_startupwindow_greeting");
            }
        }
        
        public static string clouddrive_desktop_startupwindow_loadingmessage
        {
            get
            {
                return Localize("clouddrive_desktop_startupwindow_loadingmessage");
            }
        }

        public static string clouddrive_desktop_statuspopup_backingup
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_backingup");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_backupcomplete
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_backupcomplete");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_backuppaused
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_backuppaused");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_downloadcomplete_witherrors
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_downloadcomplete_witherrors");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_downloadcomplete
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_downloadcomplete");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_downloading
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_downloading");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_nobackups
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_nobackups");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_nonotifications
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_nonotifications");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_dismiss
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_dismiss");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_nearquota
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_nearquota");
            }
        }

        public static string clouddrive_desktop_statuspopup_notification_overquota
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_overquota");
            }
        }

        public static string clouddrive_desktop_statuspopup_notification_splityear
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_splityear");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_thisdaymemoriesfrom");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_thisdaytext
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_thisdaytext");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_thisdayyearformat
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_thisdayyearformat");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_updateavailable
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_updateavailable");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notification_updatenow
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notification_updatenow");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_notifications
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_notifications");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_stats_error
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_stats_error");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_stats_errors
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_stats_errors");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_stats_remaining
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_stats_remaining");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_stats_remaininganderror
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_stats_remaininganderror");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_stats_remaininganderrors
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_stats_remaininganderrors");
            }
        }

        public static string clouddrive_desktop_statuspopup_synccomplete
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_synccomplete");
            }
        }
        
        public static string clouddrive_desktop_statuspopup_syncing
        {
            get
            {
                return Localize("clouddrive_desktop_statuspopup_syncing");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_backup_emptytab_choosefolderbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_backup_emptytab_choosefolderbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_backup_emptytab_ortitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_backup_emptytab_ortitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_backup_emptytab_subtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_backup_emptytab_subtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_backup_emptytab_title
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_backup_emptytab_title");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_browsehint
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_browsehint");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_browsetouploadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_browsetouploadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_calculating
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_calculating");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_canceldownloadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_canceldownloadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_cancelingdownloadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_cancelinguploadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_cancelinguploadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_canceluploadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_canceluploadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_clearcompletedbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_clearcompletedbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_clearcompletedconfirmationheader
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_clearcompletedconfirmationheader");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_clearcompletedconfirmationtext
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_clearcompletedconfirmationtext");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_dateuploadedcolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_dateuploadedcolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_download_morefolders_buttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_download_morefolders_buttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadallcloudfilesbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadallcloudfilesbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderbody");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadnotallowedinsyncfolderheader");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_message
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_message");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_title
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning_title");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadnotenoughspacewarning
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadnotenoughspacewarning");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloads_destinationpicker
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloads_destinationpicker");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_downloadtabtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_downloadtabtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_draganddropoverlay_message
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_draganddropoverlay_message");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptycolumnstring
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptycolumnstring");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_browsetodownloadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_browsetodownloadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_browsetouploadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_browsetouploadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_download_folderdownloadbutton
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_download_folderdownloadbutton");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_download_folderdownloadheader");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_downloadbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_downloadbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_downloadmessage_nosize
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_downloadmessage_nosize");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_downloadmessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_downloadmessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_emptystate_selectfoldersbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_emptystate_selectfoldersbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_cloud_maxfilesizeexceeded");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_cloud_nodenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_filepathcollision
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_filepathcollision");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_folderpathcollision
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_folderpathcollision");
            }
        }
        
        /// <summary>
        /// The insufficient-permission keys keep mixed case. Because the lookup is case-sensitive,
        /// the table must match the casing letter for letter, unlike the all-lowercase keys around
        /// them.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForAddChild");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForDownload");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForMove");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForPurge");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForShare");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForTrashRestore");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateContent");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_ForUpdateMetadata");
            }
        }
        
        /// <summary>
        /// The Unknown variant is just another key. Nothing here maps an unrecognised permission
        /// case onto it automatically.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_InsufficientPermissions_Unknown");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_drivenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_drivenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_fileconflict
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_fileconflict");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_filenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_filenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_foldernotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_foldernotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_networkdrivenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_local_rootdirectoryuploaded");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_pathinvalidcharacters");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlong_willretry
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlong_willretry");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongclouddriveoverquota
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongclouddriveoverquota");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongdoesnotexist
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongdoesnotexist");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongfatal
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongfatal");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongfileinuse
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongfileinuse");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongio
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongio");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongiphotonotsupported
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongiphotonotsupported");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongmissingfiledata
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongmissingfiledata");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongmultipartupload
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongmultipartupload");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongnetworkerror
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongnetworkerror");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongobjectconflict
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongobjectconflict");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongoutofstorage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongoutofstorage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongparentdoesnotexist
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongparentdoesnotexist");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongpathnotvalid
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongpathnotvalid");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongpathtoolong
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongpathtoolong");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongpermissions
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongpermissions");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorlongunknown
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorlongunknown");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errors
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errors");
            }
        }
        
        /// <summary>
        /// The short error texts below parallel the long ones above, but each short and long text
        /// is a separate key. Changing one never changes its partner, and a table can define one
        /// without the other.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_cloud_maxfilesizeexceeded");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_filepathcollision
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_filepathcollision");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_folderpathcollision
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_folderpathcollision");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_InsufficientPermissions");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_drivenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_drivenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_fileconflict
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_fileconflict");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_filenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_filenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_foldernotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_foldernotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_networkdrivenotfound");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_local_rootdirectoryuploaded");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshort_pathinvalidcharacters");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortclouddriveoverquota
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortclouddriveoverquota");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortdoesnotexist
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortdoesnotexist");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortfatal
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortfatal");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortfileinuse
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortfileinuse");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortio
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortio");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortiphotonotsupported
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortiphotonotsupported");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortmissingfiledata
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortmissingfiledata");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortmultipartupload
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortmultipartupload");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortnetworkerror
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortnetworkerror");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortobjectconflict
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortobjectconflict");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortoutofstorage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortoutofstorage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortparentdoesnotexist
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortparentdoesnotexist");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortpathnotvalid
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortpathnotvalid");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortpathtoolong
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortpathtoolong");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortpermissions
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortpermissions");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_errorshortunknown
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_errorshortunknown");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_filenamecolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_filenamecolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_fileselectionwindowtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_fileselectionwindowtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_filterall
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_filterall");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_folderselectionwindowtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_folderselectionwindowtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_hometabtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_hometabtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_itemsadded
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_itemsadded");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_lastmodified
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_lastmodified");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_lastmodifiedcolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_lastmodifiedcolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_loadmore_button
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_loadmore_button");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_pauseallbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_pauseallbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_preparingyourfiles
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_preparingyourfiles");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_readdtoqueue
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_readdtoqueue");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_resumeallbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_resumeallbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_retryfailedbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_retryfailedbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_retryfailedfiles_button
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_retryfailedfiles_button");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_backbuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_backbuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contenteverything
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contenteverything");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contentimages
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contentimages");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_contentimagesandvideos
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_contentimagesandvideos");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_dedupeoption
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_dedupeoption");
            }
        }
        
        /// <summary>
        /// These interval options supply display text only. No duration is attached to any of them
        /// here, so the mapping from option text to an actual interval lives with the caller.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_continuous");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_five_minutes");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_day");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_hour");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_one_week");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_six_hour");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_ten_minutes");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_thirty_minutes");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_interval_option_three_hour");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict_tooltip
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict_tooltip");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_savebuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_select_local_path_dialog_title");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_extra
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_extra");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_title
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosave_destinationmissing_title");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_editbutton_windows_gesture
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_editbutton_windows_gesture");
            }
        }

        public static string clouddrive_desktop_statuswindow_scheduletab_editbutton
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_editbutton");
            }
        }

        public static string clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_paused
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_paused");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_pauseschedule
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_pauseschedule");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_removebutton
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_removebutton");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningmessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_removebuttonwarningtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_resumeschedule
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_resumeschedule");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_revealinfinder
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_revealinfinder");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_scannowbutton
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_scannowbutton");
            }
        }

        public static string clouddrive_desktop_statuswindow_scheduletab_showinexplorer_windows_gesture
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_showinexplorer_windows_gesture");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_showinexplorer
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_showinexplorer");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletab_viewdetails_button
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletab_viewdetails_button");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_scheduletabtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_scheduletabtitle");
            }
        }

        public static string clouddrive_desktop_statuswindow_selectdownloadlocation
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_selectdownloadlocation");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_showstatus
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_showstatus");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_sizecolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_sizecolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_sizetooltipformat
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_sizetooltipformat");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_splitbutton_backuponce
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_splitbutton_backuponce");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_splitbutton_scheduledbackup
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_splitbutton_scheduledbackup");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_splitbutton_title
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_splitbutton_title");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statusall
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statusall");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuscanceled
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuscanceled");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuscolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuscolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuscompleted
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuscompleted");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuscompleting_detail
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuscompleting_detail");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuscompleting
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuscompleting");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statusfailed
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statusfailed");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statusprocessing
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statusprocessing");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statusretrying
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statusretrying");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statusskipped
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statusskipped");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statussyncing
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statussyncing");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuswaiting
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuswaiting");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_statuswarning
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_statuswarning");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_synctabtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_synctabtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_canceled
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_canceled");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_complete
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_complete");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_download_completed
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_download_completed");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_download_plural
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_download_plural");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_download
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_download");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_failed
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_failed");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_plural_witherrors
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_plural_witherrors");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_plural
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_plural");
            }
        }
        
        /// <summary>
        /// The separator is returned exactly as stored. Any spaces or punctuation in the table
        /// entry reach the caller unchanged, because Localize does no trimming.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_transferingmessage_separator
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_separator");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_upload_completed
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_upload_completed");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_upload_plural
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_upload_plural");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_upload
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_upload");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_transferingmessage_witherrors
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage_witherrors");
            }
        }
        
        /// <summary>
        /// The base transferring message and its plural, with-errors, upload and download variants
        /// above are distinct keys. Composing them, for example joining two with the separator key,
        /// is left to callers.
        /// </summary>
        public static string clouddrive_desktop_statuswindow_transferingmessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_transferingmessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploads_emptytext
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploads_emptytext");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploads_filesoption
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploads_filesoption");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploads_folderoption
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploads_folderoption");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploads_option
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploads_option");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_uploadtabtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_uploadtabtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_viewcolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_viewcolumntitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_viewdownload_missingdescription
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_viewdownload_missingdescription");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_viewdownload_missingtitle
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_viewdownload_missingtitle");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_viewonweb
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_viewonweb");
            }
        }
        
        public static string clouddrive_desktop_statuswindow_viewphotosonweblink
        {
            get
            {
                return Localize("clouddrive_desktop_statuswindow_viewphotosonweblink");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_appnotlaunched
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_appnotlaunched");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_appnotlaunchedheader
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_appnotlaunchedheader");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_calculating_disk_space
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_calculating_disk_space");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_downloading_view_downloading
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_downloading_view_downloading");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_error_connectivity_lost_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_error_connectivity_lost_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_error_failed_to_get_remote_size_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_error_failed_to_get_remote_size_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_installing_view_installing
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_installing_view_installing");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_launching
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_launching");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_mac_error_not_enough_available_space_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_mac_error_not_enough_available_space_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_prompt_cancel_download_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_prompt_cancel_download_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_saved_to_network_drive_error_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_saved_to_network_drive_error_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_splash_view_h2
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_splash_view_h2");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_too_many_retries_title
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_too_many_retries_title");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_too_many_retries
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_too_many_retries");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_validationerrordetail
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_validationerrordetail");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_validationerrorheader
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_validationerrorheader");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_verifying
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_verifying");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_welcome_view_welcome
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_welcome_view_welcome");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_win_error_not_enough_available_space_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_win_error_not_enough_available_space_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_win_error_os_version_blacklisted_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_win_error_os_version_blacklisted_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_win_error_os_version_message
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_win_error_os_version_message");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_win_error_os_version_title
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_win_error_os_version_title");
            }
        }
        
        public static string clouddrive_desktop_stub_installer_window_title
        {
            get
            {
                return Localize("clouddrive_desktop_stub_installer_window_title");
            }
        }
        
        public static string clouddrive_desktop_stubupdater_notfound_message
        {
            get
            {
                return Localize("clouddrive_desktop_stubupdater_notfound_message");
            }
        }
        
        public static string clouddrive_desktop_stubupdater_notfound_title
        {
            get
            {
                return Localize("clouddrive_desktop_stubupdater_notfound_title");
            }
        }
        
        public static string clouddrive_desktop_syncfolder_changedetail
        {
            get
            {
                return Localize("clouddrive_desktop_syncfolder_changedetail");
            }
        }
        
        public static string clouddrive_desktop_syncfolder_changetitle
        {
            get
            {
                return Localize("clouddrive_desktop_syncfolder_changetitle");
            }
        }
        
        public static string clouddrive_desktop_syncfolder_info
        {
            get
            {
                return Localize("clouddrive_desktop_syncfolder_info");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_filenamecolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_filenamecolumntitle");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_sizecolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_sizecolumntitle");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_statuscolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_statuscolumntitle");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_timeremainingcolumntitle
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_timeremainingcolumntitle");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_title
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_title");
            }
        }
        
        public static string clouddrive_desktop_syncingwindow_waitingtimeremaingtext
        {
            get
            {
                return Localize("clouddrive_desktop_syncingwindow_waitingtimeremaingtext");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_cantsyncfailedcount
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_cantsyncfailedcount");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_cantsyncprotectedfolder
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_cantsyncprotectedfolder");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_failedtosync
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_failedtosync");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_foldertooltip
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_foldertooltip");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_nonetwork
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_nonetwork");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_pausesync
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_pausesync");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_recentchanged
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_recentchanged");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_resumesync
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_resumesync");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_serviceunavailable
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_serviceunavailable");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_settings
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_settings");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_specialmessage_nointernetconnection
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_specialmessage_nointernetconnection");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_specialmessage_overquota
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_specialmessage_overquota");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_specialmessage_overquotamanagestorage
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_specialmessage_overquotamanagestorage");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_specialmessage_overquotaunlimitedphotos
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_specialmessage_overquotaunlimitedphotos");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_specialmessage_serviceunavailable
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_specialmessage_serviceunavailable");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_statussyncing
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_statussyncing");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_statustooltip
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_statustooltip");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_synccomplete
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_synccomplete");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_syncingerrors
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_syncingerrors");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_syncingitems_plural
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_syncingitems_plural");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_syncingitems
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_syncingitems");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_syncpaused
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_syncpaused");
            }
        }
        
        public static string clouddrive_desktop_syncwindow_webtooltip
        {
            get
            {
                return Localize("clouddrive_desktop_syncwindow_webtooltip");
            }
        }
        
        /// <summary>
        /// The largest of the unit labels. Like the others, it is a plain lookup with no threshold
        /// or conversion logic attached.
        /// </summary>
        public static string clouddrive_desktop_terabytes
        {
            get
            {
                return Localize("clouddrive_desktop_terabytes");
            }
        }
        
        public static string clouddrive_desktop_title
        {
            get
            {
                return Localize("clouddrive_desktop_title");
            }
        }
        
        public static string clouddrive_desktop_tooltip_hover_plural_completed
        {
            get
            {
                return Localize("clouddrive_desktop_tooltip_hover_plural_completed");
            }
        }
        
        public static string clouddrive_desktop_tooltip_hover_plural_errors
        {
            get
            {
                return Localize("clouddrive_desktop_tooltip_hover_plural_errors");
            }
        }
        
        public static string clouddrive_desktop_tooltip_hover_remaining
        {
            get
            {
                return Localize("clouddrive_desktop_tooltip_hover_remaining");
            }
        }
        
        public static string clouddrive_desktop_tooltip_hover_singular_completed
        {
            get
            {
                return Localize("clouddrive_desktop_tooltip_hover_singular_completed");
            }
        }
        
        public static string clouddrive_desktop_tooltip_hover_singular_error
        {
            get
            {
                return Localize("clouddrive_desktop_tooltip_hover_singular_error");
            }
        }
        
        public static string clouddrive_desktop_unlimitedphotos
        {
            get
            {
                return Localize("clouddrive_desktop_unlimitedphotos");
            }
        }
        
        public static string clouddrive_desktop_unsupported_osversion_title
        {
            get
            {
                return Localize("clouddrive_desktop_unsupported_osversion_title");
            }
        }
        
        public static string clouddrive_desktop_update_available_message
        {
            get
            {
                return Localize("clouddrive_desktop_update_available_message");
            }
        }
        
        public static string clouddrive_desktop_update_available_notnow
        {
            get
            {
                return Localize("clouddrive_desktop_update_available_notnow");
            }
        }
        
        public static string clouddrive_desktop_update_available_title
        {
            get
            {
                return Localize("clouddrive_desktop_update_available_title");
            }
        }
        
        public static string clouddrive_desktop_update_available_updatenow
        {
            get
            {
                return Localize("clouddrive_desktop_update_available_updatenow");
            }
        }
        
        public static string clouddrive_desktop_upload_statuswindow_statusdownloading
        {
            get
            {
                return Localize("clouddrive_desktop_upload_statuswindow_statusdownloading");
            }
        }
        
        public static string clouddrive_desktop_upload_statuswindow_statusignored
        {
            get
            {
                return Localize("clouddrive_desktop_upload_statuswindow_statusignored");
            }
        }
        
        public static string clouddrive_desktop_upload_statuswindow_statusskipped
        {
            get
            {
                return Localize("clouddrive_desktop_upload_statuswindow_statusskipped");
            }
        }
        
        public static string clouddrive_desktop_upload_statuswindow_statusuploading
        {
            get
            {
                return Localize("clouddrive_desktop_upload_statuswindow_statusuploading");
            }
        }
        
        public static string clouddrive_desktop_view
        {
            get
            {
                return Localize("clouddrive_desktop_view");
            }
        }
        
        public static string clouddrive_desktop_welcomeview_content
        {
            get
            {
                return Localize("clouddrive_desktop_welcomeview_content");
            }
        }
        
        public static string clouddrive_desktop_welcomeview_next
        {
            get
            {
                return Localize("clouddrive_desktop_welcomeview_next");
            }
        }
        
        public static string clouddrive_desktop_welcomeview_title
        {
            get
            {
                return Localize("clouddrive_desktop_welcomeview_title");
            }
        }
        
        public static string clouddrive_desktop_welcomewindow_body_bottom
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_body_bottom");
            }
        }
        
        public static string clouddrive_desktop_welcomewindow_body_top
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_body_top");
            }
        }
        
        public static string clouddrive_desktop_welcomewindow_body
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_body");
            }
        }
        
        /// <summary>
        /// The modifier order here is stylistic only. The property is an ordinary public static
        /// getter.
        /// </summary>
        static public string clouddrive_desktop_welcomewindow_gotit
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_gotit");
            }
        }
        
        public static string clouddrive_desktop_welcomewindow_header_left
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_header_left");
            }
        }
        
        static public string clouddrive_desktop_welcomewindow_header
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_header");
            }
        }
        
        static public string clouddrive_desktop_welcomewindow_learnmore
        {
            get
            {
                return Localize("clouddrive_desktop_welcomewindow_learnmore");
            }
        }
        
        public static string clouddrive_desktop_win_notification_statuswindowclosedfirsttime_message
        {
            get
            {
                return Localize("clouddrive_desktop_win_notification_statuswindowclosedfirsttime_message");
            }
        }
        
        public static string clouddrive_desktop_win_onboard_noautosave_confirmation_body
        {
            get
            {
                return Localize("clouddrive_desktop_win_onboard_noautosave_confirmation_body");
            }
        }

        /// <summary>
        /// The platform-prefixed keys in this area are read on every platform alike. This getter
        /// only reads its own key.
        /// </summary>
        public static string clouddrive_desktop_win_unsupported_osversion_message
        {
            get
            {
                return Localize("clouddrive_desktop_win_unsupported_osversion_message");
            }
        }

        public static string clouddrive_desktop_yes
        {
            get
            {
                return Localize("clouddrive_desktop_yes");
            }
        }
        
        public static string clouddrive_desktop_youraccount_lastupdatedformat
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_lastupdatedformat");
            }
        }
        
        public static string clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip");
            }
        }
        
        public static string clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext");
            }
        }
        
        public static string clouddrive_desktop_youraccount_primecustomers_storagetooltip
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_primecustomers_storagetooltip");
            }
        }
        
        public static string clouddrive_desktop_youraccount_primephotos_plan
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_primephotos_plan");
            }
        }
        
        public static string clouddrive_desktop_youraccount_upgradenow_buttontitle
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_upgradenow_buttontitle");
            }
        }
        
        public static string clouddrive_desktop_youraccount_usageformat
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_usageformat");
            }
        }
        
        public static string clouddrive_desktop_youraccount_yourstoragetitle
        {
            get
            {
                return Localize("clouddrive_desktop_youraccount_yourstoragetitle");
            }
        }
        
        /// <summary>
        /// This template and youraccount_usageformat above are separate entries. A caller that
        /// switches account types must switch keys itself, because neither getter checks the
        /// account type.
        /// </summary>
        public static string clouddrive_desktop_yourprimeaccount_usageformat
        {
            get
            {
                return Localize("clouddrive_desktop_yourprimeaccount_usageformat");
            }
        }
    }
}
