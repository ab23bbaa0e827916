/*
 * Stat counting purchases, defaulting to zero.
 */
using System;

namespace Stat
{
    [Serializable]
	public class PurchaseCountStat : IStat
	{
		public int BuyCount { get; set; }
	}
}
