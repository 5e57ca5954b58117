/*
 * Wraps a list by reference and allows reads, enumeration and random picks, but no changes through
 * this type; changes to the source list still show through.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MineRia.SEO.Parsers
{
	public class ReadOnlyList<T> : IEnumerable
	{
		private List<T> _Elements;

		/// <summary>
		/// Shared by all instances and locked on every use, since Random is not safe for concurrent
		/// calls.
		/// </summary>
		private static readonly Random rng = new Random();

		public ReadOnlyList(List<T> ElementsList)
		{
			this._Elements = ElementsList;
		}

		public int Count
		{
			get { return _Elements.Count; }
		}

		public T this[int idx]
		{
			get
			{
				return _Elements[idx];
			}
		}

		public T RandomElement
		{
			get
			{
				T result;
				lock (rng)
				{
					result = _Elements[rng.Next(_Elements.Count)];
				}
				return result;
			}
		}

		public T GetRandomElement(params int[] excludedIndices)
		{
			int Count = _Elements.Count;
			List<int> IncludedIndices = new List<int>();
			// Sorts the caller's array in place, and out-of-range indices are ignored. With four
			// elements and exclusions {2, 0}, picks come from indices 1 and 3.
			Array.Sort(excludedIndices);
			for (int id = 0; id < Count; id++)
			{
				if (Array.BinarySearch(excludedIndices, id) < 0)
				{
					IncludedIndices.Add(id);
				}
			}

			if (IncludedIndices.Count == 0) throw new ArgumentException(Properties.Resources.AllIndicesProhibited);

			T result;
			lock (rng)
			{
				result = _Elements[IncludedIndices[rng.Next(IncludedIndices.Count)]];
			}
			return result;
		}

		#region Члены IEnumerable

		public IEnumerator GetEnumerator()
		{
			return _Elements.GetEnumerator();
		}

		#endregion
    }
}
