/*
 * Type converter for the statement cache mode option that uses the enum's member names as its
 * values.
 */
namespace Core.Common {
	internal sealed class StatementCacheModeConverter : EnumValueConverter {
		public StatementCacheModeConverter() : base(typeof(CommonStatementCacheMode)) {
		}
	}
}
