/*
 * Offers the four pool behavior names and normalises their letter case.
 */
namespace Core.Common {
	internal sealed class PoolBehaviorConverter : StringListConverter {
		public PoolBehaviorConverter() : base(new string[4] { "LeastRecentlyUsed", "MostRecentlyUsed", "MostFrequentlyUsed", "LeastFrequentlyUsed" }) {
		}
	}
}
