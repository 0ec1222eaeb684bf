/*
 * Type converters that normalize option values entered as text, such as in a property grid. They
 * offer a fixed drop-down list through GetStandardValues and map case-insensitive input to the
 * list's canonical spelling. Input that matches nothing is handed back unchanged as the original
 * string. Enum-backed options use the enum's member names, while parameter mode uses a fixed list
 * of strings.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MiviTra.Common
{
    // base class
    internal abstract class CommonEnumConverter : TypeConverter
    {
        /// <summary>
        /// Built from the enum names on first request and reused afterwards.
        /// </summary>
        private StandardValuesCollection m_standardValues;
        private Type m_enumType;

        protected CommonEnumConverter(Type enumType)
        {
            m_enumType = enumType;
        }

        // converting to string uses the base class
        // converting from string must be converted to the raw value

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (typeof(string) == sourceType) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Non-string input goes to the base converter. A string is matched case-insensitively
        /// against the enum and returned as the member's name, not as the enum value.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = (value as string);
            if (null == str)
            {
                return base.ConvertFrom(context, culture, value);
            }
            object obj;
            try
            {
                obj = Enum.Parse(m_enumType, str, true);
            }
            catch (ArgumentException)
            {
                // return the input value so it will fail setvalue to produce the exception 'Unexpected type'
                return str;
            }
            // For example, "explicitonly" for the statement cache mode comes back as
            // "ExplicitOnly".
            return Enum.GetName(m_enumType, obj);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (null == m_standardValues)
            {
                m_standardValues = new StandardValuesCollection(Enum.GetNames(m_enumType));
            }
            return m_standardValues;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    internal abstract class CommonStringConverter : TypeConverter
    {
        private StandardValuesCollection m_standardValues;
        private string[] m_validValues;

        /// <summary>
        /// The array is kept as given and serves both for matching input and as the drop-down
        /// contents.
        /// </summary>
        protected CommonStringConverter(string[] validValues)
        {
            m_validValues = validValues;
        }

        // converting to string uses the base class
        // converting from string must be converted to the raw value

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (typeof(string) == sourceType) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns the list's own spelling for a case-insensitive match, or the input string
        /// unchanged when nothing matches.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = (value as string);
            if (null == str)
            {
                return base.ConvertFrom(context, culture, value);
            }
            foreach (string valid in m_validValues)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Equals(str, valid))
                {
                    return valid;
                }
            }
            // return the input value so it will fail setvalue to produce the exception 'Unexpected type'
            return str;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (null == m_standardValues)
            {
                m_standardValues = new StandardValuesCollection(m_validValues);
            }
            return m_standardValues;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true; // show dropdown graphics
        }
    }

    // actual connectionstring converters

    internal sealed class CommonParameterModeConverter : CommonStringConverter
    {
        /// <summary>
        /// Each listed spelling, once lower-cased, is accepted by ValidateParameterMode; the
        /// "Native…" spellings are parsed there but not offered in this list.
        /// </summary>
        public CommonParameterModeConverter() : base(new []{ "ANSI", "BindByOrdinal", "BindByName" })
        {
        }
    }

    internal sealed class CommonStatementCacheModeConverter : CommonEnumConverter
    {
        public CommonStatementCacheModeConverter() : base(typeof(CommonStatementCacheMode))
        {
        }
    }

    internal sealed class CommonBulkLoadProtocolConverter : CommonEnumConverter
    {
        public CommonBulkLoadProtocolConverter() : base(typeof(CommonBulkLoadProtocol))
        {
        }
    }
}
