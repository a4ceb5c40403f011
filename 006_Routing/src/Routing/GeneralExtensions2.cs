/*
 * Gathers small helpers used across the routing code: totals over package items, reading the one
 * file in an in-memory zip, tag matching, lenient XML element parsing, joining tasks, and
 * splitting a sequence into runs of neighbouring items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Routing
{
	internal static class GeneralExtensions2
	{
		public static void LogMessage(string message, params object[] args)
		{
		}

		/// <summary>
		/// Totals StreamSize over the items, while SumOtherSize below totals ExtraSize; an empty
		/// sequence gives 0.
		/// </summary>
		public static long SumSize(this IEnumerable<PackageItem> items)
		{
			return items.Sum(item => item.StreamSize);
		}

		public static long SumOtherSize(this IEnumerable<PackageItem> items)
		{
			return items.Sum(item => item.ExtraSize);
		}

		/// <summary>
		/// Single throws unless the archive holds exactly one entry, so archives with none or
		/// several entries are rejected rather than one being picked.
		/// </summary>
		public static byte[] UnzipSingleEntry(this byte[] data)
		{
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream(data))
			{
				using (ZipArchive zipArchive = new ZipArchive(memoryStream))
				{
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						using (Stream stream = zipArchive.Entries.Single<ZipArchiveEntry>().Open())
						{
							stream.CopyTo(memoryStream2);
						}
						result = memoryStream2.ToArray();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Tags is a comma-separated list matched exactly and case-sensitively without trimming, so
		/// with Tags "a, b" the tag "b" fails because the entry is " b".
		/// </summary>
		public static bool HasTag(this IDataSeries series, string tag)
		{
			return !string.IsNullOrEmpty(series.Tags) && series.Tags.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries).Any(tag.Equals);
		}

		public static string GetElementValue(this XElement element, string name)
		{
			XElement xElement = element.Element(name);
			if (xElement == null)
			{
				return null;
			}
			return xElement.Value;
		}

		/// <summary>
		/// A missing or empty element, or text the parser rejects with FormatException, gives null;
		/// any other parser exception still propagates.
		/// </summary>
		public static T? GetElementValueOrNull<T>(this XElement element, string name, Func<string, System.Globalization.CultureInfo, T> parser) where T : struct
		{
			string text = element.GetElementValue(name);
			T? result;
			if (string.IsNullOrEmpty(text))
			{
				result = null;
				return result;
			}
			try
			{
				result = new T?(parser(text, System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (FormatException)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// bool.Parse takes only true or false in any letter case, so a value such as 1 throws
		/// FormatException, which GetElementValueAs turns into false, as it does for a missing
		/// element.
		/// </summary>
		public static bool GetElementBool(this XElement element, string name)
		{
			return element.GetElementValueAs<bool>(name, (text, culture) => bool.Parse(text));
		}

		public static T GetElementValueAs<T>(this XElement element, string name, Func<string, System.Globalization.CultureInfo, T> parser)
		{
            T result;
			try
			{
				string text = element.GetElementValue(name);
				if (string.IsNullOrEmpty(text))
				{
					result = default(T);
				}
				else
				{
					result = parser(text, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (FormatException)
			{
				result = default(T);
			}
			return result;
		}

		/// <summary>
		/// The first faulted or cancelled task ends the returned task at once, hence the Try calls
		/// when several finish together. Only successful tasks raise the counter, so SetResult runs
		/// only once every task has succeeded.
		/// </summary>
		public static Task WhenAllCompleted(this IEnumerable<Task> aggregatedTasks)
		{
			List<Task> tasks = aggregatedTasks.ToList<Task>();
			if (tasks.Count == 0)
			{
				throw new ArgumentException("aggregatedTasks");
			}
			TaskCompletionSource<object> completion = new TaskCompletionSource<object>();
			int completedCount = 0;
			Action<Task> continuation = task =>
			{
				if (task.IsFaulted)
				{
					completion.TrySetException(task.Exception);
					return;
				}
				if (task.IsCanceled)
				{
					completion.TrySetCanceled();
					return;
				}
				if (Interlocked.Increment(ref completedCount) == tasks.Count)
				{
					completion.SetResult(null);
				}
			};
			tasks.ForEach(task => task.ContinueWith(continuation));
			return completion.Task;
		}

		/// <summary>
		/// Starts a new chunk whenever predicate(last item of the current chunk, next item) is
		/// false, so with b == a + 1 the input 1,2,3,5,6 yields [1,2,3] and [5,6]; an empty source
		/// yields nothing.
		/// </summary>
		public static IEnumerable<IList<T>> ChunkWhile<T>(IEnumerable<T> source, Func<T, T, bool> predicate)
		{
			List<T> chunk = new List<T>();
			foreach (T item in source)
			{
				if (!chunk.Any<T>() || predicate(chunk.Last<T>(), item))
				{
					chunk.Add(item);
				}
				else
				{
					yield return chunk;
					chunk = new List<T>
					{
						item
					};
				}
			}
			if (chunk.Any<T>())
			{
				yield return chunk;
			}
		}
	}
}
