/*
 * Converts LatLon values to and from strings for code that works through TypeConverter, using
 * LatLon's ToString and its string constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;

namespace Zennetia.GeoBase.Serialization
{
    public class LatLonStringConverter : TypeConverter
    {
        public LatLonStringConverter()
        {
        }

        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            // A null source type is also reported as convertible.
            if (sourceType == typeof (string) || sourceType == null)
            {
                return true;
            }
            return base.CanConvertFrom( context, sourceType );
        }

        public override object ConvertTo( ITypeDescriptorContext context,
                                               CultureInfo culture,
                                               object value,
                                               Type destinationType )
        {
            if (destinationType == typeof (string))
            {
                // The value is cast to LatLon, so any other type throws InvalidCastException; the
                // culture is not used.
                return ((LatLon) value).ToString();
            }
            // Destinations other than string fall back to the base TypeConverter behaviour.
            return base.ConvertTo( context, culture, value, destinationType );
        }

        public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
        {
            if (destinationType == typeof (string))
            {
                return true;
            }
            return base.CanConvertTo( context, destinationType );
        }

        public override object ConvertFrom( ITypeDescriptorContext context,
                                                 CultureInfo culture,
                                                 object value )
        {
            var sValue = value as string;
            // Null, empty and non-string values all yield null instead of reaching the base
            // converter; any other text is parsed by the LatLon constructor.
            if (!string.IsNullOrEmpty( sValue ))
            {
                return new LatLon( sValue );
            }
            return null;
        }
    }
}
