/*
 * Stores a nebula's orientation and sky coordinates as flat float columns. It rebuilds a rotation,
 * an axis vector and a world position from them on demand.
 */
using SQLite;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class DSONebulaInfo
	{
		public int id { get; set; }
		public float fade { get; set; }
		public float scale { get; set; }
		public float angle { get; set; }
		public float axisX { get; set; }
		public float axisY { get; set; }
		public float axisZ { get; set; }

		public float ra { get; set; }
		public float dec { get; set; }

		/// <summary>
		/// angle is read in degrees, as Quaternion.AngleAxis takes it, and turns about the stored
		/// axis.
		/// </summary>
		[Ignore]
		public Quaternion BaseRotation { get { return Quaternion.AngleAxis(angle, BaseAxis); } }

		[Ignore]
		public Vector3 BaseAxis
		{
			get { return new Vector3(axisX, axisY, axisZ); }
			// Writing the axis splits the vector back into the three stored columns.
			set
			{
				axisX = value.x;
				axisY = value.y;
				axisZ = value.z;
			}
		}

		[Ignore]
		public Vector3 position { get { return (Vector3)SkyUtils.RaDecToWorld(ra, dec); } }
	}
}
