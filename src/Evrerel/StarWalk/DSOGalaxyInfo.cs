/*
 * Holds one galaxy's record, keyed by object id, as read through SQLite, and turns its stored type
 * string into an enum value through a static lookup table. The enum's declaration order matters,
 * because galaxy rendering compares types with < and > to pick brightness rules.
 */
using SQLite;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public sealed class DSOGalaxyInfo
	{
		public enum GalaxyType : int
		{
			S0,
			Sa,
			Sb,
			Sc,
			SBa,
			SBb,
			SBc,
			E0,
			E1,
			E2,
			E3,
			E4,
			E5,
			E6,
			E7,
			Irr,
		}

		/// <summary>
		/// Keys are matched exactly and case-sensitively against the stored type column.
		/// </summary>
		public static Dictionary<string, GalaxyType> typeDictionary = new Dictionary<string, GalaxyType>()
		{
			{ "S0", GalaxyType.S0 },
			{ "Sa", GalaxyType.Sa },
			{ "Sb", GalaxyType.Sb },
			{ "Sc", GalaxyType.Sc },
			{ "SBa", GalaxyType.SBa },
			{ "SBb", GalaxyType.SBb },
			{ "SBc", GalaxyType.SBc },
			{ "E0", GalaxyType.E0 },
			{ "E1", GalaxyType.E1 },
			{ "E2", GalaxyType.E2 },
			{ "E3", GalaxyType.E3 },
			{ "E4", GalaxyType.E4 },
			{ "E5", GalaxyType.E5 },
			{ "E6", GalaxyType.E6 },
			{ "E7", GalaxyType.E7 },
			{ "Irr", GalaxyType.Irr },
		};

		public int id { get; set; }
		public string type { get; set; }

		/// <summary>
		/// Excluded from table mapping; a type string missing from typeDictionary makes this getter
		/// throw KeyNotFoundException.
		/// </summary>
		[Ignore]
		public GalaxyType Type { get { return typeDictionary[type]; } }
	}
}
