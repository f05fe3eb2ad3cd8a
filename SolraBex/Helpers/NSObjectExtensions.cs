/*
 * Sets a backing field on an NSObject and raises Cocoa key-value-observing notifications around
 * the change, so bound views see the new value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    public static class NSObjectExtensions
    {
        public static TRet RaiseAndSetIfChanged<TRet>(
            this NSObject obj,
            ref TRet backingField,
            TRet newValue,
            [CallerMemberName] [CanBeNull] string propertyName = null)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Null current or new values throw, so a field must start non-null to use this.
            if (backingField == null)
            {
                throw new ArgumentNullException(nameof(backingField));
            }

            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue));
            }

            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }

            // WillChangeValue must come before the assignment and DidChangeValue after it; equal
            // values return early above, so observers hear only real changes.
            obj.WillChangeValue(propertyName);
            backingField = newValue;
            obj.DidChangeValue(propertyName);

            return newValue;
        }
    }
}
