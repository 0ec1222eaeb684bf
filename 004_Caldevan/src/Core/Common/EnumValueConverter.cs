/*
 * Type converter for enum-valued options that normalises text to the spelling of the enum member
 * and offers every member name as a standard value.
 */
namespace Core.Common {
	using System;
	using System.ComponentModel;
	using System.Globalization;

	internal abstract class EnumValueConverter : TypeConverter {
		private StandardValuesCollection _values;
		private Type _type;

		protected EnumValueConverter(Type type) {
			_type = type;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return (typeof(System.String) == sourceType) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Parses ignoring case and returns the member's own name, so in the max pool size behavior
		/// converter "hardcap" becomes "HardCap"; text that does not parse is returned unchanged
		/// instead of failing.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			string svalue = (value as string);
			if (null == svalue) {
				return base.ConvertFrom(context, culture, value);
			}
			object deserialized;
			try {
				deserialized = Enum.Parse(_type, svalue, true);
			}
			catch (ArgumentException) {
				return svalue;
			}
			return Enum.GetName(_type, deserialized);
		}

		/// <summary>
		/// The names are built on the first call and cached for later calls.
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			if (_values == null) {
				_values = new StandardValuesCollection(Enum.GetNames(_type));
			}
			return _values;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}
	}
}
