// Stands in for Unity Purchasing: a store that answers unpaid. Every purchase fails, unless a test's
// own call sets purchasesSucceed.
using System;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		public static bool purchasesSucceed;

		// done(success, error): (false, "unpaid") unless purchasesSucceed
		public static void Purchase(string productId, Action<bool, string> done) {
			if (done == null) return;
			if (purchasesSucceed) done(true, null);
			else done(false, "unpaid");
		}
	}
}
