/*
 * Offers the three parameter mode spellings ANSI, BindByOrdinal and BindByName, and normalises
 * their letter case.
 */
namespace Core.Common {
	internal sealed class ParameterModeConverter : StringListConverter {
		public ParameterModeConverter() : base(new string[3] { "ANSI", "BindByOrdinal", "BindByName" }) {
		}
	}
}
