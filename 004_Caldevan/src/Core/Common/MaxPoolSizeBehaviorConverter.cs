/*
 * Type converter for the max pool size behavior option that uses the enum's member names as its
 * values.
 */
namespace Core.Common {
	internal sealed class MaxPoolSizeBehaviorConverter : EnumValueConverter {
		public MaxPoolSizeBehaviorConverter() : base(typeof(CommonMaxPoolSizeBehavior)) {
		}
	}
}
