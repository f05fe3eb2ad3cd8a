/*
 * Sends diagnostic logs for processing and, if the About window is open, reports the outcome in a
 * modal dialog. A notification event is published first, then the send runs on a thread-pool task.
 * A lock field shared with CanExecute makes the command unavailable until the send ends.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.PushNotifications.Events;
using Amazon.CloudDrive.UI.AboutWindow;

namespace Amazon.CloudDrive.UI.Commands
{
    public class SendLogsCommand : CommandBase
    {
        private readonly IAmazonLogs _logs;
        private readonly IAboutWindowService _service;
        private readonly IEventService _eventService;
        /// <summary>
        /// Read and written only through Interlock; ExecuteAsync takes it and releases it in a
        /// finally block.
        /// </summary>
        private long _sendLogsLock;

        public SendLogsCommand(IAboutWindowService service, IAmazonLogs logs, IEventService eventService)
        {
            _service = service;
            _logs = logs;
            _eventService = eventService;
        }

        public override void Execute(object parameter)
        {
            ExecuteAsync().InBackground();
        }

        public async Task ExecuteAsync()
        {
            // lock used to prevent overlapping send logs requests
            if (!Interlock.TryLock(ref _sendLogsLock))
            {
                return;
            }

            // Published only by a call that won the lock, before the send starts.
            _eventService.Publish(new GetReportNotificationEvent());

            await Task.Run(async () =>
            {
                var success = false;
                try
                {
                    success = await _logs.SendLogsForProcessing().ConfigureAwait(false);
                }
                finally
                {
                    // Released before any dialog is awaited, so the command is available again
                    // while the result dialog is still showing.
                    Interlock.Unlock(ref _sendLogsLock);

                    // If SendLogsForProcessing throws, success stays false and the failure dialog
                    // appears when the window is open. The exception then continues out of the
                    // task.
                    if (_service.IsOpen)
                    {
                        if (success)
                        {
                            // The dialog's bool result maps to PositiveActionClicked or
                            // CancelClicked, and the command does not use the returned value.
                            await _service.ShowModalDialog(async d => await d.ShowWarning(Strings.clouddrive_desktop_send_logs_success_dialog_title,
                                Strings.clouddrive_desktop_send_logs_success_dialog_message)
                                .ConfigureAwait(false) ? DialogResult.PositiveActionClicked : DialogResult.CancelClicked).ConfigureAwait(false);
                        }
                        else
                        {
                            await _service.ShowModalDialog(async d => await d.ShowWarning(Strings.clouddrive_desktop_send_logs_failure_dialog_title,
                                Strings.clouddrive_desktop_send_logs_failure_dialog_message).ConfigureAwait(false) ? DialogResult.PositiveActionClicked : DialogResult.CancelClicked).ConfigureAwait(false);
                        }

                    }
                }

            }).ConfigureAwait(false);
        }

        public override bool CanExecute(object parameter)
        {
            return !Interlock.IsLocked(ref _sendLogsLock);
        }
    }
}
