/*
 * Holds a toast notification's display fields and exposes dismissal and action clicks as one-shot
 * observable streams. Dismiss and Action each push the notification itself to their subject and
 * then complete it. Dispose releases both subjects.
 */
namespace Amazon.CloudDrive.Services.Events
{
    using System;
    using System.Reactive.Subjects;
    using System.Security.Cryptography;
    using Serilog;

    public class CloudDriveNotification : IToastNotification, IDisposable
    {
        private readonly Subject<IToastNotification> _dismissed = new Subject<IToastNotification>();
        private readonly Subject<IToastNotification> _actionClicked = new Subject<IToastNotification>();

        public ToastNotificationPriority Priority { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string ActionButtonText { get; set; }
        /// <summary>
        /// New notifications start persistent unless a caller sets this to false.
        /// </summary>
        public bool IsPersistent { get; set; } = true;

        public IObservable<IToastNotification> OnDismissed => _dismissed;

        public IObservable<IToastNotification> OnActionClicked => _actionClicked;

        public void Dismiss()
        {
            // Completing straight after the value means a later Dismiss delivers nothing, because
            // a completed Subject ignores further values.
            _dismissed.OnNext(this);
            _dismissed.OnCompleted();
        }

        public void Action()
        {
            _actionClicked.OnNext(this);
            _actionClicked.OnCompleted();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dismissed?.Dispose();
                _actionClicked?.Dispose();
            }
        }

    }
}
