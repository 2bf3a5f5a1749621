/*
 * Formats progress as "count / total (percent%)" with digit grouping. A count above the total, or
 * a zero total, is shown as 1 / 1.
 */
using CyviNo.Utility;
using System;

namespace CyviNo.UI
{
	public static class Misc
	{
		public static string FormatProgress(long count, long total)
		{
			if (count > total || total == 0L)
			{
				count = 1L;
				total = 1L;
			}
			return $"{count:n0} / {total:n0} ({Utility.Math.Percentage(count, total)}%)";
		}
	}
}
