/*
 * Shuffles a copy of a list and can trim the result to a maximum size.
 */
using System.Collections.Generic;

namespace Torrino.Shared.Utilities
{
	public static class ListManipulation
	{
		/// <summary>
		/// Random Sort a list
		/// </summary>
		/// <param name="list"></param>
		/// <param name="maxListSize"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static List<T> Randomise<T>(List<T> list, int maxListSize)
		{
			// Callers get null for an empty input, not an empty list.
			if (list.Count == 0) {
				return null;
			}

			var randomizedList = new List<T>();
			var rnd = new System.Random();
			// Copying the list lets picked items be removed without touching the caller's list.
			// Each item is drawn from those still left, until none remain.
			list = new List<T>(list);
			while (list.Count > 0) {
				var index = rnd.Next(0, list.Count); //pick a random item from the master list
				randomizedList.Add(list[index]); //place it at the end of the randomized list
				list.RemoveAt(index);
			}

			// A maxListSize of 0 means no limit. Otherwise items are dropped from the front: 5
			// shuffled items with a maximum of 3 keep the last 3.
			if (maxListSize == 0) {
				return randomizedList;
			}

			if (randomizedList.Count <= maxListSize) {
				return randomizedList;
			}

			while (randomizedList.Count > maxListSize) {
				randomizedList.RemoveAt(0);
			}

			return randomizedList;
		}
	}
}
