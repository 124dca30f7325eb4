/*
 * Holds a constellation id and two star ids as settable int properties; ToString prints all three
 * in one bracketed line.
 */
using SQLite;
using UnityEngine;
using Evrerel.Space;

namespace Evrerel.StarWalk
{
	public class StarsPair
	{
		public StarsPair()
		{
		}

		public int constellationID { get; set; }

		public int star1 { get; set; }

		public int star2 { get; set; }

		public override string ToString()
		{
			return string.Format("[StarsPair: constellationID={0}, star1={1}, star2={2}]", constellationID, star1, star2);
		}
	}
}
