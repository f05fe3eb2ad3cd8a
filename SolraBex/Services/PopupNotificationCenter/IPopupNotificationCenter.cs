using System;
using System.Collections.Generic;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    /// <summary>
    /// Can be implemented and associated to a <see cref="NotificationType"/>
    /// in order handle a specific output for errors and announcements.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// Gets a REUSED id, allowing to associate several
        /// <see cref="PopupNotificationCenter.INotification"/>
        /// for the same hash with different types.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the <see cref="NotificationType"/>of the notification.
        /// </summary>
        NotificationType Type { get; }

        /// <summary>
        /// Gets the expiration date. Can be null for no expiration.
        /// </summary>
        DateTimeOffset? Expiration { get; }

        /// <summary>
        /// Gets a value indicating whether the notification is dismissible.
        /// </summary>
        bool IsDismissible { get; }

        /// <summary>
        /// Gets a value indicating whether the notification is a Delighter.
        /// </summary>
        /// <remarks>
        /// A Delighter appears only if there is no other notifications in the NC
        /// (e.g.: if it exists a notification GOCIRclE_V, GOCNotif and AD in the
        /// NC, then only the two first will appear, and AD will appear only when
        /// one of the two previous gets dropped by the user).
        /// </remarks>
        bool IsDelighter { get; }

        /// <summary>
        /// Gets whether this notification is new or not.
        /// A notification is typically new when raised by a service or a job,
        /// and is then serialized in the database. Once the notification is
        /// deserialized, it's not new anymore. The information is then used
        /// by the NotificationCenter to determine if it's worth displaying
        /// it in the overlay.
        /// </summary>
        bool IsNew { get; set; }

        /// <summary>
        /// At the top of the notification list, GOCIRclE_v (typically) is set on
        /// one instance since we don't want to display the circle twice on the
        /// stackview. It implies that a same <see cref="INotification"/> cannot
        /// be plugged twice onto the <see cref="IPopupNotificationCenter"/>. It
        /// might be necessary to create a new class in such a case. This boolean
        /// is handling that case.
        /// </summary>
        bool AllowMultiple { get; }

        /// <summary>
        /// Gets a value indicating whether the notification is meant for the status popup.
        /// </summary>
        bool IsForStatusPopup { get; }

        /// <summary>
        /// Gets a value indicating whether the notification can auto elapse.
        /// </summary>
        /// <value>
        /// <c>true</c> if the notification can auto elapse; otherwise, <c>false</c>.
        /// </value>
        bool CanAutoElapse { get; }

        /// <summary>
        /// Called when the user has clicked on the notification that's asking for a call-to-action.
        /// </summary>
        /// <param name="parameter">Any parameter that can be appended.</param>
        UserIntentEvent CreateIntent(object parameter);
    }

    /// <summary>
    /// The owner disposes the center. It exposes two streams and the current list of notifications.
    /// </summary>
    public interface IPopupNotificationCenter : IDisposable
    {
        /// <summary>
        /// Emits each notification passed to Publish; read Notifications for the ones already
        /// present when subscribing.
        /// </summary>
        IObservable<INotification> NotificationPublished { get; }

        /// <summary>
        /// Emits notifications removed by Elapse, ElapseTypes or ElapsePredicate.
        /// </summary>
        IObservable<INotification> NotificationElapsed { get; }

        /// <summary>
        /// Current notifications. A delighter is meant to show only while no other notification is
        /// present.
        /// </summary>
        IEnumerable<INotification> Notifications { get; }

        /// <summary>
        /// Publish a new notification.
        /// </summary>
        void Publish(INotification notification);

        /// <summary>
        /// Elapses notifications of a given type.
        /// </summary>
        void ElapseTypes(NotificationType type);

        /// <summary>
        /// Elapses notifications that satisfy the given predicate.
        /// </summary>
        void ElapsePredicate(Func<INotification, bool> predicate);

        /// <summary>
        /// Elapses a notification (generally called
        /// when the user has interacted with one).
        /// </summary>
        void Elapse(INotification notification);
    }

    /// <summary>
    /// Values are priorities: lower numbers rank first, and the gaps between tiers let a type be
    /// added without renumbering the others.
    /// </summary>
    public enum NotificationType
    {
        // Priority 1: Ribbon which have critical importance
        OverQuota = 0,

        // Priority 2: Ribbons worth displaying on a daily basis (sorted inside the type by publish time)
        NearQuota = 100,
        /// <summary>
        /// Numeric value, not declaration order, sets rank: UpdateAvailable at 1000 comes after
        /// NearQuota at 100 and before ThisDayText at 9999.
        /// </summary>
        UpdateAvailable = 1000,
        // this day text
        ThisDayText = 9999,
        // GOCIRclE, Delighters
        ThisDay = 10000,

        // Priority 3: Ribbon we like to display but aren't urgent (sorted inside the type by publish time)
        Story = 100000
    }

    /// <summary>
    /// Information, Warning and Error rise in severity; ThisDay is not on that scale. Information
    /// is the zero value.
    /// </summary>
    public enum NotificationIcon
    {
        Information, // e.g.: update is available
        Warning, // e.g: you're slightly over quota
        Error, // e.g.: you're deeply over quota
        ThisDay, // e.g: we are some x memories... on this day...
    }
}
