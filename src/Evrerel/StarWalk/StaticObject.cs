using Evrerel.Space;
using SQLite;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public abstract class StaticObject : SkyObject
	{
		protected StaticObject()
		{
		}

		/// <summary>
		/// Magnitude is the SQLite primary key here, so two rows cannot share a magnitude value.
		/// </summary>
		[PrimaryKey] public override float magnitude { get; set; }

		public string constellation { get; set; }

		public float distance { get; set; }
	}
}
