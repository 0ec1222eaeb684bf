/*
 * Offers an enum's member names as a TypeConverter's standard values for a string setting, and
 * normalizes typed text to the enum's own spelling. The derived class supplies the enum type that
 * both conversion and the value list read.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MiviTra.Common {
	internal abstract class CommonEnumConverter : TypeConverter {
		private StandardValuesCollection m_standardValues;
		private Type m_enumType;

		protected CommonEnumConverter(Type enumType) {
			m_enumType = enumType;
		}

		public override bool CanConvertFrom(
			ITypeDescriptorContext context, 
      Type sourceType) {
			return (typeof(String) == sourceType || base.CanConvertFrom(context, sourceType));
		}

    public override object ConvertFrom (
			ITypeDescriptorContext context, 
			CultureInfo culture, 
			object value) {

			string enumValue = (value as string);
			if (null == enumValue) {
				return base.ConvertFrom(context, culture, value); 
			}
			object obj;
			try {
				// Ignores case, so "hardcap" yields the name "HardCap": a string, not the enum
				// value.
				obj = Enum.Parse(m_enumType, enumValue, true); 
			}
			catch (ArgumentException) {
				// Unknown text is returned unchanged rather than rejected.
				return enumValue;
			}
			return Enum.GetName(m_enumType, obj);
		}

		public override StandardValuesCollection GetStandardValues(
			ITypeDescriptorContext context) {
			if (null == m_standardValues) {
				// The names are read once and cached per converter.
				m_standardValues = new StandardValuesCollection(Enum.GetNames(m_enumType));
			}
			return m_standardValues;
		}

		public override bool GetStandardValuesSupported(
			ITypeDescriptorContext context) {
			return true;
		}
	}
}
