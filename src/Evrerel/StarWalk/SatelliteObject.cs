/*
 * Row type for satellite model data read through SQLite, holding a model tag and a base rotation
 * stored as axis components plus an angle in degrees.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SatelliteObject
    {
        public int noradID { get; set; }
        public string modelTag { get; set; }

        public float baseRotationX { get; set; }
        public float baseRotationY { get; set; }
        public float baseRotationZ { get; set; }
        public float baseRotationAngle { get; set; }

        /// <summary>
        /// Built on each read with Unity's AngleAxis; SQLite skips it, so it is never stored.
        /// </summary>
        [global::SQLite.Ignore]
        public Quaternion baseRotation { get { return Quaternion.AngleAxis(baseRotationAngle, new Vector3(baseRotationX, baseRotationY, baseRotationZ)); } }

        public SatelliteObject()
        {

        }
    }
}
