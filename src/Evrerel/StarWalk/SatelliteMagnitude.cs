/*
 * Plain settable record holding a noradID and its stdmag value.
 */
namespace Evrerel.StarWalk
{
    public class SatelliteMagnitude
    {
        public int noradID { get; set; }
        public float stdmag { get; set; }

        public SatelliteMagnitude()
        {

        }
    }
}
