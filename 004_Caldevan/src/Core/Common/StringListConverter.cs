/*
 * Type converter that maps text onto one of a fixed list of spellings, ignoring case, and offers
 * that list as standard values.
 */
namespace Core.Common {

	using System;
	using System.ComponentModel;
	using System.Globalization;

	internal abstract class StringListConverter : TypeConverter {
		private StandardValuesCollection _values;
		private string[] _validKeywords;

		protected StringListConverter(string[] validKeywords) {
			_validKeywords = validKeywords;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return (typeof(System.String) == sourceType) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// The first case-insensitive match wins and is returned in the list's spelling; unmatched
		/// text comes back as given, so "nativebyname" passes through the parameter mode list
		/// untouched.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			string svalue = (value as string);
			if (null == svalue) {
				return base.ConvertFrom(context, culture, value);
			}
			foreach(string keyword in _validKeywords) {
				if (StringComparer.InvariantCultureIgnoreCase.Equals(svalue, keyword)) {
					return keyword;
				}
			}
			return svalue;
		}

		/// <summary>
		/// The list is wrapped on the first call and cached for later calls.
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			if (_values == null) {
				_values = new StandardValuesCollection(_validKeywords);
			}
			return _values;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}
	}
}
