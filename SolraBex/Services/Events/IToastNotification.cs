/*
 * Describes a toast's priority, text, button label and persistence. Dismiss and Action methods sit
 * alongside observables for dismissal and action clicks, and the toast is disposable.
 */
using System;

namespace Amazon.CloudDrive.Services.Events
{
    public interface IToastNotification : IDisposable
    {
        ToastNotificationPriority Priority { get; }

        string Title { get; }

        string Message { get; }

        string ActionButtonText { get; }

        bool IsPersistent { get; }

        void Dismiss();

        void Action();

        IObservable<IToastNotification> OnDismissed { get; }

        IObservable<IToastNotification> OnActionClicked { get; }
    }
}
