/*
 * Shuffles a list in place with a Fisher–Yates pass, swapping each position with a random one at
 * or after it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel
{
	public static class ListExtension
	{
		public static void Shuffle<T>(this List<T> list)
		{
			System.Random r = new System.Random();
			for (int i=0; i!=list.Count; ++i)
			{
				// Exchange items [i] and [j]
				int j = i + r.Next(list.Count - i); 
				T temp = list[j];
				list[j] = list[i];
				list[i] = temp;
			}
		}
	}
}
