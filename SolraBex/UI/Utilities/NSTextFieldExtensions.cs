/*
 * Turns a text field into a static label by removing its bezel and background and disabling
 * editing and selection, then returns the same field for chaining.
 */
using System;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Utilities
{
	public static class NSTextFieldExtensions
	{
		public static NSTextField WithLabelDefaults([NotNull] this NSTextField textField)
		{
			if (textField == null)
			{
				throw new ArgumentNullException(nameof(textField));
			}

			textField.Bezeled = false;
			textField.DrawsBackground = false;
			textField.Editable = false;
			textField.Selectable = false;
			return textField;
		}
	}
}
