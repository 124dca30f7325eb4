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
		/// The catalogue id is the SQLite primary key, so two rows may share a magnitude value.
		/// </summary>
		[PrimaryKey] public override int id { get; set; }

		public override float magnitude { get; set; }

		public string constellation { get; set; }

		public float distance { get; set; }
	}
}
