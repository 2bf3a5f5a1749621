/*
 * Sums progress that several workers report under integer keys: each caller stores its own current
 * and total with SetProgress, and GetProgress adds up every entry. Entries are only ever added or
 * overwritten, never removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyviNo.Threading
{
    public class ParallelProgressManager
    {
		protected class Progress
		{
			public long Current { get; set; }

			public long Total { get; set; }
		}
		private ConcurrentDictionary<int, Progress> ProgressDictionary { get; set; } = new ConcurrentDictionary<int, Progress>();

		public void SetProgress(int hashCode, long current, long total)
		{
			// A key seen before keeps its Progress object and gets both values overwritten. A new
			// key gets a fresh entry.
			if (!ProgressDictionary.ContainsKey(hashCode))
			{
				ProgressDictionary.TryAdd(hashCode, new Progress()
				{
					Current = current
					,Total = total

				});
			}
			else
			{
				ProgressDictionary[hashCode].Current = current;
				ProgressDictionary[hashCode].Total = total;
			}
		}

		public Tuple<long,long> GetProgress()
		{
			long currentStep = 0;
			long totalSteps = 0;

			// For example, entries (3, 10) and (5, 5) give (8, 15).
			foreach (var item in ProgressDictionary)
			{
				currentStep += item.Value.Current;
				totalSteps += item.Value.Total;
			}
			return Tuple.Create(currentStep, totalSteps);
		}

		public Tuple<long, long> SetGetProgress(int hashCode, long currentStep, long totalSteps)
		{
			this.SetProgress(hashCode, currentStep, totalSteps);
			return this.GetProgress();
		}
	}
}
