/*
 * A concrete StaticObject whose only addition is reporting its sky object type as Star.
 */
using Evrerel.Space;
using SQLite;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class StaticStarObject : StaticObject
	{
		public StaticStarObject()
		{
		}

		public override SkyObjectType type {
			get {
				return SkyObjectType.Star;
			}
		}
	}
}
