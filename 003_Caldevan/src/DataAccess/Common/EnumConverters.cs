/*
 * Provides TypeConverters that let a property editor turn typed text into the canonical spelling
 * of an option value and offer a drop-down list of choices. EnumTypeConverter takes its choices
 * and spellings from an enum type's names, and StringListConverter takes them from a fixed string
 * array. Both convert strings case-insensitively, return unmatched text unchanged and build their
 * list of standard values once per converter instance. The sealed classes at the end only bind
 * each base to a particular enum type or string list.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DataAccess.Common
{
	abstract internal class EnumTypeConverter : TypeConverter
	{
			StandardValuesCollection _sessions;
			
			Type _enumType;

			protected EnumTypeConverter (Type type) : base()
			{
				_enumType = type;
			}

			/// <summary>
			/// Strings are always accepted; other source types are left to the base TypeConverter.
			/// </summary>
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				if (typeof(string) != sourceType)
				{
					return base.CanConvertFrom(context, sourceType);
				}

				return true;
			}

			/// <summary>
			/// Non-string input goes to the base converter. Strings are parsed ignoring case and
			/// turned back into the enum's own spelling, so "explicitonly" gives "ExplicitOnly". A
			/// numeric string that matches no defined member gives null, since Enum.GetName returns
			/// null for an undefined value.
			/// </summary>
			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				String svalue = value as string;

				if (null == svalue)
				{
					return base.ConvertFrom(context, culture, value);
				}
				object o;
				try 
				{
		            o = Enum.Parse(_enumType, svalue, true);
				}
				catch (ArgumentException)
				{                    
                    // Unparseable text is returned unchanged instead of raising an error.
                    return svalue;
				}
				return Enum.GetName(_enumType, o);
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				if (null == _sessions)
				{
                    // Built lazily from the enum's names on first request and cached for the life
                    // of this converter.
                    _sessions = new StandardValuesCollection(Enum.GetNames(_enumType));                    
				}
				return _sessions;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
			{
				// Returning true makes the editor offer the standard values;
				// GetStandardValuesExclusive is not overridden, so the base answer of false still
				// allows free text.
				return true;
			}
	}
    abstract internal class StringListConverter : TypeConverter
    {
        StandardValuesCollection _sessions;

        string[] _values;

        protected StringListConverter(string[] values) : base()
        {
            _values = values;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (typeof(string) != sourceType)
            {
                return base.CanConvertFrom(context, sourceType);
            }

            return true;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            String svalue = value as string;

            if (null == svalue)
            {
                return base.ConvertFrom(context, culture, value);
            }

            // Returns the list's own spelling of the first case-insensitive match, so "bindbyname"
            // gives "BindByName"; text matching nothing is returned as typed.
            foreach (string item in _values)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Equals(svalue, item))
                {
                    return item;
                }
            }

            return svalue;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (null == _sessions)
            {                
                _sessions = new StandardValuesCollection(_values);
            }
            return _sessions;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    //
    // Parameter mode
    //

    sealed internal class ParameterModeConverter : StringListConverter
    {
        /// <summary>
        /// Each of these spellings is accepted by ParseParameterMode once lowered: "ANSI" gives
        /// ANSI, "BindByOrdinal" gives NativeByOrdinal and "BindByName" gives NativeByName.
        /// </summary>
        public ParameterModeConverter() : base(new String[] {"ANSI", "BindByOrdinal", "BindByName"})
        {
        }
    }

    sealed internal class StatementCacheModeConverter : EnumTypeConverter
    {
        /// <summary>
        /// Offers the ReaderTracker names, the same enum that ParseStatementCacheMode parses with
        /// Enum.Parse.
        /// </summary>
        public StatementCacheModeConverter() : base(typeof(ReaderTracker))
        {
        }
    }

    sealed internal class BulkLoadProtocolConverter : EnumTypeConverter
    {
        public BulkLoadProtocolConverter() : base(typeof(RetryPolicy))
        {
        }
    }

    sealed internal class ConnectionPoolBehaviorConverter : StringListConverter
    {
        public ConnectionPoolBehaviorConverter() : base(new String[] { "LeastRecentlyUsed", "MostRecentlyUsed", "MostFrequentlyUsed", "LeastFrequentlyUsed"})
        {
        }
    }

    sealed internal class MaxPoolSizeBehaviorConverter : EnumTypeConverter
    {
        public MaxPoolSizeBehaviorConverter() : base(typeof(PoolSizeBehaviors))
        {
        }
    }
}
