/*
 * Plain record of a globular cluster's concentration values by object id; the index picks the mesh
 * to load.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public sealed class DSOGlobularInfo
	{
		public int id { get; set; }
		public float concentration { get; set; }
		public int concentrationIndex { get; set; }
	}
}
