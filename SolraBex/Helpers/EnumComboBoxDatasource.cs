/*
 * Supplies an NSComboBox with one entry for each member name of TEnum. The names are captured
 * once, in the order Enum.GetNames returns them. Each entry is shown as the localized text of its
 * description. A row index is mapped to a name, the name is parsed back to the enum value, and
 * that value's description is passed through Strings.Localize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.Resources;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// NSComboBoxDatasource that allows binding enum values to an NSComboBox
    /// </summary>
    /// <typeparam name="TEnum">The type of the enum to be used</typeparam>
    public class EnumComboBoxDatasource<TEnum> : NSComboBoxDataSource where TEnum : struct
    {
        private readonly List<string> _source;

        public EnumComboBoxDatasource()
        {
            _source = Enum.GetNames(typeof(TEnum)).ToList();
        }

        public override nint IndexOfItem(NSComboBox comboBox, string value)
        {
            if (comboBox == null) {
                throw new ArgumentNullException(nameof(comboBox));
            }
            
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            
            // The match is made against the raw member names, ignoring case, not against the
            // localized text that is displayed. For example, "daily" finds "Daily", and a string
            // with no match returns -1.
            return _source.FindIndex(n => n.Equals(value, StringComparison.OrdinalIgnoreCase));
        }

        public override nint ItemCount(NSComboBox comboBox)
        {
            if (comboBox == null) {
                throw new ArgumentNullException(nameof(comboBox));
            }
            
            return _source.Count;
        }

        public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
        {
            if (comboBox == null) {
                throw new ArgumentNullException(nameof(comboBox));
            }
            
            // The index must lie between 0 and Count - 1; any other value makes the list indexer
            // throw ArgumentOutOfRangeException.
            if (!Enum.TryParse(_source[(int)index], out TEnum val))
            {
                throw new InvalidOperationException("Failed to parse enum");
            }

            var attrHandler = val.GetDescription();
            return NSObject.FromObject(Strings.Localize(attrHandler)) ?? throw new InvalidOperationException("OOps");
        }
    }
}
