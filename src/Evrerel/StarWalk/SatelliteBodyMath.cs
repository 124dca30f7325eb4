/*
 * Turns TLE orbits from Zeptomoby OrbitTools into scene positions and geodetic coordinates for one
 * satellite. The constructor sets a valid window of the first orbit's epoch plus or minus 365 days
 * and caches an orbit size. GetPosition and GetCoordGeo clamp any date into that window before
 * propagating. Once AddTles has supplied extra element sets, both lookups pick the newest set
 * whose epoch precedes the date, so later sets take over as time advances. Period, size and the
 * NORAD id come from the constructor's orbit.
 */
using System.Collections.Generic;
using Evrerel.Space;
using Evrerel.Lib;
using Zeptomoby.OrbitTools;

namespace Evrerel.StarWalk 
{
    public class SatelliteBodyMath : IBodyMath 
    {
        private Orbit _orbit;

        /// <summary>
        /// Sorted by ascending epoch once AddTles runs; while null, only _orbit is used.
        /// </summary>
        private List<Orbit> _orbits;

        private double _orbitSize;

        /// <summary>
        /// The constructor overwrites this, so this initial value never survives construction.
        /// </summary>
        public double minDate = new Julian(1957, 1).Date;
        public double maxDate;

        public SatelliteBodyMath(Orbit orbit) 
        {
            _orbit = orbit;

            // The bounds must be set before the GetPosition calls below, because GetPosition
            // clamps against them.
            minDate = _orbit.Epoch.Date - 365;
            maxDate = _orbit.Epoch.Date + 365;

            // compute orbit size only for one-time
            Vector3D a = GetPosition(_orbit.Epoch.Date);
            // The distance between the positions at epoch and half a period later spans the orbit;
            // with a 0.0625-day period, the second sample is 0.03125 days after epoch.
            Vector3D b = GetPosition(_orbit.Epoch.Date + GetOrbitPeriod() * 0.5);
            _orbitSize = Vector3D.Distance(ref a, ref b);
        }

        /// <summary>
        /// Tilts by minus the J2000 obliquity about the x axis; GetPosition applies it after its
        /// axis swap.
        /// </summary>
        public static QuaternionD J2000EquatorFrameRot = QuaternionD.AngleAxis(-AstroConstants.J2000Obliquity, Vector3D.right);

        public bool HasRotation() 
        {
            return false;
        }

        public virtual QuaternionD GetSpin(double jd) 
        {
            throw new System.NotImplementedException();
        }

        public virtual QuaternionD GetEquatorOrientation(double jd) 
        {
            throw new System.NotImplementedException();
        }

        public Vector3D GetPosition(double jd) 
        {
            // Out-of-window dates are pinned to the nearest bound, so positions freeze at the
            // edges instead of failing; Validate reports whether a date was inside.
            if (jd < minDate) jd = minDate;
            else if (jd > maxDate) jd = maxDate;

            Orbit orbit;
            if (_orbits != null) 
            {
                // Takes the last set with an epoch strictly before jd, which is the newest
                // applicable one because the list is sorted by epoch; a date before every epoch
                // falls back to the earliest set.
                orbit = _orbits.FindLast(o => o.Epoch.Date < jd);
                if (orbit == null) orbit = _orbits[0];
            } 
            else 
            {
                orbit = _orbit;
            }

            // OrbitTools takes minutes from epoch; a jd half a day after epoch gives 0.5·24·60 =
            // 720, and earlier dates give negative values.
            double tsince = (jd - orbit.Epoch.Date) * 24 * 60; //since TLE epoch, may be minus
            Eci eci = orbit.getPosition(tsince);

            eci.SetUnitsKm();
            Zeptomoby.OrbitTools.Vector v = eci.Position;
            // Kilometres are divided by 6400, so 6800 km becomes 1.0625 scene units.
            v.Mul(1.0F / 6400.0F);

            // ECI x, y, z become (-x, z, -y) before the obliquity rotation.
            Vector3D position = new Vector3D(-v.X, v.Z, -v.Y);
            position = J2000EquatorFrameRot * position;
            return position;
        }
        
        /// <summary>
        /// Uses the same clamping and orbit selection as GetPosition but returns the library's
        /// geodetic conversion instead of a scene vector.
        /// </summary>
        public Zeptomoby.OrbitTools.CoordGeo GetCoordGeo(double jd) 
        {
            if (jd < minDate) jd = minDate;
            else if (jd > maxDate) jd = maxDate;

            Orbit orbit;
            if (_orbits != null) 
            {
                orbit = _orbits.FindLast(o => o.Epoch.Date < jd);
                if (orbit == null) orbit = _orbits[0];
            } 
            else 
            {
                orbit = _orbit;
            }

            double tsince = (jd - orbit.Epoch.Date) * 24 * 60; //since TLE epoch, may be minus
            Eci eci = orbit.getPosition(tsince);

            return eci.toGeo();
        }

        public double GetOrbitPeriod() 
        {
            // Always taken from the constructor's orbit, even after AddTles.
            return _orbit.Period.TotalDays;
        }

        public double GetOrbitSize() 
        {
            return _orbitSize;
        }

        public double GetRotationPeriod() 
        {
            return 0.0;
        }

        public bool Validate(double jd) 
        {
            return (jd >= minDate && jd <= maxDate);
        }

        public double GetMaxValidDate() 
        {
            return maxDate;
        }

        public double GetMinValidDate() 
        {
            return minDate;
        }

        public void AddTles(List<Orbit> tles) 
        {
            if (_orbits == null) _orbits = new List<Orbit>();

            foreach (Orbit orbit in tles)
            {
                // The first index with a later epoch keeps the list sorted and places equal epochs
                // after the existing ones; -1 means append.
                int index = _orbits.FindIndex(o => o.Epoch.Date > orbit.Epoch.Date);
                if (index < 0) index = _orbits.Count;
                _orbits.Insert(index, orbit);
            }

            // Only the lower bound widens to the earliest set; maxDate stays at the constructor's
            // epoch + 365.
            minDate = _orbits[0].Epoch.Date;
        }

        public string NoradId
        {
            get { return _orbit.SatNoradId; }
        }
    }
}
