using System;
using System.ComponentModel;
using System.Globalization;

namespace evdaro.Settings
{
    /// <summary>
    /// Lets a settings object of type T be expanded in the property grid, with a short text on its row.
    /// </summary>
    public class ExpandableConverter<T> : ExpandableObjectConverter
    {
        /// <summary>
        /// The row text is the object's own ToString when T overrides it, otherwise the short type
        /// name instead of the full one.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                string text = value.ToString();
                return text == value.GetType().FullName ? value.GetType().Name : text;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
