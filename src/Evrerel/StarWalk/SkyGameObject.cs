/*
 * Abstract Unity component base; each concrete subclass must supply its SkyObject.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public abstract class SkyGameObject : MonoBehaviour
	{
		public abstract SkyObject SkyObject { get; }
	}
}
