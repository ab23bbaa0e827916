/*
 * Stat holding a single TimeBelowNCount counter, defaulting to zero.
 */
using System;

namespace Stat
{
    [Serializable]
    public class TimeBelowN : IStat
    {
		public int TimeBelowNCount { get; set; }
    }
}
