/*
 * Type converter for the bulk load protocol option that uses the enum's member names as its
 * values.
 */
namespace Core.Common {
	internal sealed class BulkLoadProtocolConverter : EnumValueConverter {
		public BulkLoadProtocolConverter() : base(typeof(CommonBulkLoadProtocol)) {
		}
	}
}
