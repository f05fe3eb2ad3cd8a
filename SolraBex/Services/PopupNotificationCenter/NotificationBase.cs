/*
 * Shared base for notifications: it fixes the Id, type, optional expiration and new flag at
 * construction. Subclasses decide dismissal, delighter status, multiplicity and the intent. By
 * default a notification targets the status popup and auto-elapses exactly when it has an
 * expiration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter
{
    [ExcludeFromCodeCoverage]
    public abstract class NotificationBase : INotification
    {
        [JetBrains.Annotations.CanBeNull]
        public DateTimeOffset? Expiration { get; }

        public virtual bool IsForStatusPopup => true;
        /// <summary>
        /// PopupNotificationCenter.Publish reads Expiration.Value when this is true, so any
        /// override that returns true must keep an expiration.
        /// </summary>
        public virtual bool CanAutoElapse => Expiration.HasValue;

        public Guid Id { get; }

        public NotificationType Type { get; }

        public bool IsNew { get; set; }

        public abstract bool IsDismissible { get; }
        public abstract bool IsDelighter { get; }

        public abstract bool AllowMultiple { get; }

        public NotificationBase(NotificationType type, [JetBrains.Annotations.CanBeNull] DateTimeOffset? expiration, string id = null)
        {
            // A non-null id is parsed by the Guid constructor, which throws FormatException for
            // text that isn't a Guid; a null id gets a fresh random Guid.
            Id = id == null ? Guid.NewGuid() : new Guid(id);
            Type = type;
            IsNew = true;
            Expiration = expiration;
        }

        [NotNull]
        public abstract UserIntentEvent CreateIntent([JetBrains.Annotations.CanBeNull] object parameter);
    }
}
