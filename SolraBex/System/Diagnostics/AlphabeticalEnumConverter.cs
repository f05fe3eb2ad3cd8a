/*
 * Enum converter that rejects a null context and returns the inherited Values collection as its
 * standard values, as stored, without sorting it here.
 */
using System.ComponentModel;

namespace System.Diagnostics
{
    internal sealed class AlphabeticalEnumConverter : EnumConverter
    {
        public AlphabeticalEnumConverter(Type type) : base(type) { }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            return Values;
        }
    }
}
