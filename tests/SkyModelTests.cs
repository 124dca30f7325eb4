// Tests of the sky model: positions, phase, rise/transit/set, satellites, the object database; published values are
// from J. Meeus, Astronomical Algorithms (2nd ed.) and Spacetrack Report #3.
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets;
using Evrerel.Space.Planets.Celestia;
using Evrerel.Space.SolarSystem;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;
using Zeptomoby.OrbitTools;

public class SkyModelTests
{
    // A solar body seen in the sky as SolarObject joins them: its place from its BaseSolarObject.
    class BodyInSky : SkyObject
    {
        readonly BaseSolarObject body;
        public BodyInSky(BaseSolarObject body) { this.body = body; name = body.Name; }
        public override SkyObjectType type { get { return body.type; } }
        public override Vector3D GetPosition(Navigator navigator) { return body.GetPosition(navigator); }
        protected override double GetRiseSetCorrection() { return body.GetRiseSetCorrection(); }
    }

    static readonly BaseSolarObject Sun = new BaseSolarObject(SkyObjectType.Planet, 0, "Sun", new SunMath(), null, 696000.0 / 6400);
    static readonly BaseSolarObject Earth = new BaseSolarObject(SkyObjectType.Planet, 3, "Earth", new PlanetMath("Earth"), Sun, 6378.0 / 6400);
    static readonly BaseSolarObject Moon = new BaseSolarObject(SkyObjectType.Planet, 31, "Moon", new MoonMath(), Earth, 1737.4 / 6400);

    static Navigator At(double jd, double latitude, double longitude)
    {
        Navigator navigator = new Navigator();
        navigator.JD = jd;
        navigator.GetObserver().CurrentLocation = new Location(latitude, longitude, 0);
        return navigator;
    }

    // Altitude and azimuth (degrees, azimuth from north through east) of apparent coordinates of the date.
    static void Horizontal(double raDeg, double decDeg, double gmstDeg, double lat, double lon, out double alt, out double az)
    {
        double d2r = Math.PI / 180;
        double h = (gmstDeg + lon - raDeg) * d2r, d = decDeg * d2r, p = lat * d2r;
        alt = Math.Asin(Math.Sin(p) * Math.Sin(d) + Math.Cos(p) * Math.Cos(d) * Math.Cos(h)) / d2r;
        az = Math.Atan2(-Math.Sin(h) * Math.Cos(d), Math.Sin(d) * Math.Cos(p) - Math.Cos(d) * Math.Cos(h) * Math.Sin(p)) / d2r;
        if (az < 0) az += 360;
    }

    static double Gmst(double jd)
    {
        return Astronomia.Sidereal.Mean(jd) * 180 / Math.PI;
    }

    static void AssertAngle(double expected, double actual, double tolerance)
    {
        double d = Math.Abs(MathEx.Remainder(actual - expected + 180, 360) - 180);
        Assert.True(d <= tolerance, string.Format("expected {0}, got {1}", expected, actual));
    }

    [Fact]
    public void AltitudeAndAzimuthOfAStarTheSunTheMoonAndAPlanetAgreeWithPublishedValues()
    {
        TestPlayer.Start();
        // Venus at the US Naval Observatory, 1987 April 10, 19:21 UT (Meeus 13.b): h = 15.1249, A = 68.0337 from the
        // south.
        double lat = 38 + 55 / 60.0 + 17 / 3600.0, lon = -(77 + 3 / 60.0 + 56 / 3600.0);
        Navigator navigator = At(Astronomia.Julian.CalendarToJD(1987, 4, 10 + (19 + 21 / 60.0) / 24), lat, lon);
        BodyInSky venus = new BodyInSky(new BaseSolarObject(SkyObjectType.Planet, 2, "Venus", new PlanetMath("Venus"), Sun, 6051.8 / 6400));
        Vector3D toVenus = venus.GetDirection(navigator);
        AssertAngle(15.1249, navigator.Altitude(toVenus), 0.05);
        AssertAngle(68.0337 + 180, navigator.Azimuth(toVenus), 0.05);

        // theta Persei on 2028 November 13.19 (Meeus 21.b: of date 2h46m11.331s, +49 20' 54.54"), from London.
        navigator = At(2462088.69, 51.5074, -0.1278);
        Star star = new Star { ra = (float)(2 + 44 / 60.0 + 11.986 / 3600), dec = (float)(49 + 13 / 60.0 + 42.48 / 3600) };
        double alt, az;
        Horizontal((2 + 46 / 60.0 + 11.331 / 3600) * 15, 49 + 20 / 60.0 + 54.54 / 3600, Gmst(navigator.JD), 51.5074, -0.1278, out alt, out az);
        AssertAngle(alt, star.alt, 0.02);
        AssertAngle(az, star.azm, 0.02);

        // The Sun on 1992 October 13.0 (Meeus 25.a: 198.38083, -7.78507), from Cape Town.
        navigator = At(2448908.5, -33.9249, 18.4241);
        BodyInSky sun = new BodyInSky(Sun);
        Horizontal(198.38083, -7.78507, Gmst(navigator.JD), -33.9249, 18.4241, out alt, out az);
        AssertAngle(alt, navigator.Altitude(sun.GetDirection(navigator)), 0.05);
        AssertAngle(az, navigator.Azimuth(sun.GetDirection(navigator)), 0.05);

        // The Moon on 1992 April 12.0 (Meeus 47.a: 134.688470, 13.768368, 368409.7 km), from Tokyo; the observer
        // sees it lower by the parallax.
        navigator = At(2448724.5, 35.6895, 139.6917);
        BodyInSky moon = new BodyInSky(Moon);
        Horizontal(134.688470, 13.768368, Gmst(navigator.JD), 35.6895, 139.6917, out alt, out az);
        double parallax = Math.Asin(6378.14 / 368409.7 * Math.Cos(alt * Math.PI / 180)) * 180 / Math.PI;
        AssertAngle(alt - parallax, navigator.Altitude(moon.GetDirection(navigator)), 0.05);
        AssertAngle(az, navigator.Azimuth(moon.GetDirection(navigator)), 0.1);
    }

    [Fact]
    public void MoonPhaseAndIlluminatedFraction()
    {
        TestPlayer.Start();
        // 1992 April 12.0 (Meeus 48.a): phase angle 69.0756 degrees, lit fraction 0.6786, waxing; seen from the
        // Earth's centre, so here from where the Moon stands at the zenith (Meeus 47.a: 134.688470, 13.768368).
        Navigator navigator = At(2448724.5, 13.768368, 134.688470 - Gmst(2448724.5));
        BodyInSky moon = new BodyInSky(Moon);
        double phase = moon.GetPhaseAngle(navigator);
        Assert.True(phase > 0, "waxing");
        AssertAngle(69.0756, phase * 180 / Math.PI, 0.1);
        Assert.Equal(0.6786, SkyObject.IlluminatedFraction(phase), 0.002);
        Assert.Equal(Math.Abs(phase), moon.UnsignedPhaseAngle, 9);

        // Full Moon of 1992 April 17 (Meeus 49: 1992 April 17.37), new Moon three weeks earlier: at the transit of
        // those days the Moon is about full (angle near 0) and new (near 180).
        Navigator full = At(Astronomia.Julian.CalendarToJD(1992, 4, 17.37), 51.5, 0);
        Assert.True(SkyObject.IlluminatedFraction(moon.GetPhaseAngleAtTransitTime(full)) > 0.98);
        Navigator waningCrescent = new Navigator(full, full.JD + 10);
        Assert.True(moon.GetPhaseAngleAtTransitTime(waningCrescent) < 0, "waning");
    }

    [Fact]
    public void TheMoonFacesTheEarthAndSaturnsRingsOpenAsPublished()
    {
        // 1992 April 12.0 (Meeus 53.a): the point of the Moon below the Earth lies at the optical libration, l = -1.206,
        // b = +4.194 degrees (its longitude as the atlas counts it).
        double jd = 2448724.5, lon, lat;
        MathEx.DecartToLonLatDeg(QuaternionD.Inverse(Moon.GetLocalRotation(jd)) * -Moon.GetEclipticPosition(jd), out lon, out lat);
        Assert.Equal(-1.206, lon + 90, 0.1);
        Assert.Equal(4.194, lat, 0.1);

        // 1992 December 16.0 (Meeus 45.a): the Earth stands B = 16.442 degrees above Saturn's equator, its rings' plane.
        BaseSolarObject saturn = new BaseSolarObject(SkyObjectType.Planet, 6, "Saturn", new PlanetMath("Saturn"), Sun, 58232.0 / 6400);
        jd = 2448972.5;
        Vector3D toEarth = (Earth.GetHeliocentricEclipticPosition(jd) - saturn.GetHeliocentricEclipticPosition(jd)).normalized;
        Assert.Equal(16.442, Math.Asin(Vector3D.Dot(toEarth, saturn.GetLocalRotation(jd) * Vector3D.up)) * 180 / Math.PI, 0.1);
    }

    [Theory]
    [InlineData(0.0, 1.0)]
    [InlineData(Math.PI / 2, 0.5)]
    [InlineData(Math.PI, 0.0)]
    [InlineData(-Math.PI / 2, 0.5)]
    public void IlluminatedFractionOfPhaseAngles(double angle, double fraction)
    {
        Assert.Equal(fraction, SkyObject.IlluminatedFraction(angle), 9);
    }

    [Fact]
    public void RiseTransitAndSetOfTheSunTheMoonAndVenus()
    {
        TestPlayer.Start();
        // Venus at Boston, 1988 March 20 (Meeus 15.a): rise 12h25m, transit 19h41m, set 2h55m UT next day.
        Navigator boston = At(Astronomia.Julian.CalendarToJD(1988, 3, 20.5), 42 + 20 / 60.0, -(71 + 5 / 60.0));
        BodyInSky venus = new BodyInSky(new BaseSolarObject(SkyObjectType.Planet, 2, "Venus", new PlanetMath("Venus"), Sun, 6051.8 / 6400));
        double day = Astronomia.Julian.CalendarToJD(1988, 3, 20);
        double rise = venus.GetRiseTime(boston);
        Assert.Equal(day + (12 + 25 / 60.0) / 24, rise, 2.5 / 1440);
        Assert.Equal(day + (19 + 41 / 60.0) / 24, venus.GetTransitTime(boston), 2.5 / 1440);
        Assert.Equal(day + 1 + (2 + 55 / 60.0) / 24, venus.GetSetTime(boston, rise), 2.5 / 1440);

        // The Sun at London on 1992 October 13 (declination -7.785, Meeus 25.a): the day lasts as long as the hour
        // angle of the standard altitude -0.8333 says, and the Sun is due south at transit.
        Navigator london = At(2448908.5 + 0.5, 51.5074, -0.1278);
        BodyInSky sun = new BodyInSky(Sun);
        double sunRise = sun.GetRiseTime(london), sunSet = sun.GetSetTime(london, sunRise), transit = sun.GetTransitTime(london);
        double d2r = Math.PI / 180, phi = 51.5074 * d2r, dec = -7.78507 * d2r;
        double h0 = Math.Acos((Math.Sin(-0.8333 * d2r) - Math.Sin(phi) * Math.Sin(dec)) / (Math.Cos(phi) * Math.Cos(dec)));
        Assert.Equal(h0 / Math.PI, sunSet - sunRise, 3.0 / 1440);
        Assert.True(sunRise < transit && transit < sunSet);
        Navigator noon = new Navigator(london, transit);
        AssertAngle(180, noon.Azimuth(sun.GetDirection(noon)), 0.05);
        // At noon the declination has gone on south by about 0.2 degree since 0h.
        Assert.Equal(90 - 51.5074 - 7.78507 - 0.2, sun.GetMaximalRise(london), 0.1);

        // The Moon at London that day: at its rise and set its centre stands at its standard altitude, and it
        // crosses the meridian in between.
        BodyInSky moon = new BodyInSky(Moon);
        double moonRise = moon.GetRiseTime(london), moonSet = moon.GetSetTime(london, moonRise), moonTransit = moon.GetTransitTime(london);
        Assert.True(moonRise > 0 && moonSet > moonRise);
        double h0Moon = Moon.GetRiseSetCorrection();
        Navigator atRise = new Navigator(london, moonRise), atSet = new Navigator(london, moonSet);
        Assert.Equal(h0Moon, atRise.Altitude(moon.GetDirection(atRise)), 0.01);
        Assert.Equal(h0Moon, atSet.Altitude(moon.GetDirection(atSet)), 0.01);
        Assert.True(moonTransit > 0);
        AssertAngle(180, new Navigator(london, moonTransit).Azimuth(moon.GetDirection(new Navigator(london, moonTransit))), 0.05);
    }

    [Fact]
    public void APolarDayHasNoSunsetAndAPolarNightNoSunrise()
    {
        TestPlayer.Start();
        BodyInSky sun = new BodyInSky(Sun);
        Navigator midsummer = At(Astronomia.Julian.CalendarToJD(2020, 6, 21.5), 78.22, 15.65);
        Assert.Equal(0, sun.GetRiseTime(midsummer));
        Assert.Equal(0, sun.GetSetTime(midsummer));
        Navigator midwinter = new Navigator(midsummer, Astronomia.Julian.CalendarToJD(2020, 12, 21.5));
        Assert.Equal(0, sun.GetRiseTime(midwinter));
        Assert.True(sun.GetMaximalRise(midwinter) < 0);
    }

    [Fact]
    public void SatellitePositionFromItsElementsAndItsGeodeticCoordinates()
    {
        string folder = TestPlayer.Start();
        try
        {
            SatellitesCollection.LoadCategory(SatellitesCollection.priorityCategories[0], false, false);
            Satellite iss = SatellitesCollection.FindCategory("stations").satellites.Single();
            Assert.Equal(25544, iss.noradID);
            Assert.Equal("International Space Station", iss.Title);

            // Half a day after the epoch of its elements (2008 September 20.5).
            double jd = new Julian(2008, 264.51782528).Date + 0.5;
            Navigator navigator = At(jd, 51.5074, -0.1278);
            Assert.True(iss.IsValidTime);
            double altitudeKM = iss.position.magnitude * 6400 - 6378;
            Assert.InRange(altitudeKM, 330, 380);

            CoordGeo geo = iss.BodyMath.GetCoordGeo(jd);
            Assert.InRange(geo.Altitude, 330, 380);
            Assert.InRange(Math.Abs(geo.Latitude) * 180 / Math.PI, 0, 51.7);
            // The point below it is where its direction meets the turning Earth: the geocentric latitude of the
            // direction, and its right ascension less the sidereal time.
            double[] eq = AstroConstants.WorldToEquatorial(iss.position);
            double geocentricLat = Math.Atan2(eq[2], Math.Sqrt(eq[0] * eq[0] + eq[1] * eq[1])) * 180 / Math.PI;
            Assert.Equal(geocentricLat, geo.Latitude * 180 / Math.PI, 0);
            AssertAngle(Math.Atan2(eq[1], eq[0]) * 180 / Math.PI - Gmst(jd), geo.Longitude * 180 / Math.PI, 0.01);
            Assert.Equal(91.6, iss.BodyMath.GetOrbitPeriod() * 1440, 0.1);

            // Outside the year about its epoch the satellite stays where the edge of the range puts it.
            navigator.JD = jd + 400;
            Assert.False(iss.IsValidTime);
            Assert.Equal(iss.BodyMath.GetPosition(iss.BodyMath.maxDate), iss.position);
        }
        finally
        {
            ObjectsDB.CloseDB();
        }
    }

    [Fact]
    public void TwoBodyPlaceAtTheEpochIsNearThePublishedSgp4Place()
    {
        // Spacetrack Report #3 test elements: SGP4 at tsince 0 gives (2328.97, -5995.22, 1719.97) km.
        Orbit orbit = new Orbit(new Tle("TEST",
            "1 88888U          80275.98708465  .00073094  13844-3  66816-4 0     8",
            "2 88888  72.8435 115.9689 0086731  52.6988 110.5714 16.05824518  1058"));
        SatelliteBodyMath math = new SatelliteBodyMath(orbit);
        double[] eq = AstroConstants.WorldToEquatorial(math.GetPosition(orbit.Epoch.Date));
        double[] published = { 2328.97048951, -5995.22076416, 1719.97067261 };
        double miss = Math.Sqrt(Enumerable.Range(0, 3).Sum(i => Math.Pow(eq[i] * 6400 - published[i], 2)));
        Assert.InRange(miss, 0, 30);
        Assert.Equal("88888", math.NoradId);
    }

    [Fact]
    public void AStarFromTheDatabaseGivesItsInfoRowsTitleAndSearchKeys()
    {
        TestPlayer.Start();
        Localization.activeLanguage = "en_US";
        try
        {
            List<Star> stars = ObjectsDB.GetAll<Star>();
            Assert.Equal(42, stars.Count);
            Star betelgeuse = stars.Single(s => s.HR == 2061);
            Assert.Equal("Betelgeuse", betelgeuse.Title);
            Assert.Equal(new[] { "Betelgeuse", "27989", "HIP 27989", "2061", "HR 2061", "39801", "HD 39801" }, betelgeuse.Search);
            Assert.Equal("5h 55m 10s", betelgeuse.GetValueForKey("RA"));
            Assert.Equal("+7° 24' 25\"", betelgeuse.GetValueForKey("DEC"));
            Assert.Equal("Orion", betelgeuse.GetValueForKey("CONSTELLATION"));
            Assert.Equal(string.Format("{0:0.#} ly", 168 * FormatUtils.PC2LY), betelgeuse.GetValueForKey("DISTANCE_FROM_SUN"));
            Assert.Equal("HIP 27989, HR 2061, HD 39801", betelgeuse.GetValueForKey("OTHER_CATALOG"));
            Assert.Equal("M1-2Ia", betelgeuse.GetValueForKey("SPECTRAL_CLASS"));
            Assert.Equal(0.5f.ToString(), betelgeuse.GetValueForKey("VISUAL_MAGNITUDE"));
            Assert.Null(betelgeuse.GetValueForKey("NO_SUCH_ROW"));

            // A star with no proper name is called by its letter and constellation.
            Star zeta = stars.Single(s => s.HR == 7056);
            Assert.Equal("ζ1 Lyra", zeta.Title);

            // Its horizontal coordinates follow the sky's navigator: on the meridian it stands due south.
            Navigator navigator = At(2451545.0, 51.5074, -0.1278);
            navigator.JD += (betelgeuse.ra * 15 - Gmst(navigator.JD) + 0.1278) / 360.98564736629;
            Assert.Equal(180, betelgeuse.azm, 0);
            Assert.Equal("+" + FormatUtils.DegreeToString(betelgeuse.alt, false), betelgeuse.GetValueForKey("ALT"));
        }
        finally
        {
            ObjectsDB.CloseDB();
        }
    }

    [Fact]
    public void TheCitiesComeFromTheDatabaseByName()
    {
        TestPlayer.Start();
        try
        {
            List<Location> cities = new List<Location>(ObjectsDB.Locations());
            Assert.Equal(13, cities.Count);
            Assert.Equal(cities.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal), cities.Select(c => c.Name));
            Location london = cities.Single(c => c.Name == "London");
            Assert.Equal("GB", london.Country);
            Assert.Equal(51.5074, london.Latitude, 4);
            Assert.Equal(Location.LocationType.city, london.type);
            Assert.Equal(344, london.Distance(cities.Single(c => c.Name == "Paris")), 0);
            Assert.Equal("London, GB", london.ToString(false));
        }
        finally
        {
            ObjectsDB.CloseDB();
        }
    }

    [Theory]
    [InlineData(1957, 10, 4.81, 2436116.31)]
    [InlineData(2000, 1, 1.5, 2451545.0)]
    [InlineData(1987, 6, 19.5, 2446966.0)]
    [InlineData(1600, 12, 31, 2305812.5)]
    [InlineData(333, 1, 27.5, 1842713.0)]
    public void CalendarDatesAndJulianDays(int year, int month, double day, double jd)
    {
        // Meeus 7.a, 7.b and table 7.a.
        Assert.Equal(jd, Astronomia.Julian.CalendarToJD(year, month, day), 6);
        int y, m;
        double d;
        Astronomia.Julian.JDToCalendar(jd, out y, out m, out d);
        Assert.Equal(new object[] { year, month }, new object[] { y, m });
        Assert.Equal(day, d, 6);
    }

    [Fact]
    public void AstroDateInAZoneAndSiderealTime()
    {
        // 2451545.25 is 2000 January 1, 18h UT: 2000 January 2, 3h in a zone nine hours ahead.
        AstroDate tokyo = new AstroDate(2451545.25, 9);
        Assert.Equal(new[] { 2000, 1, 2, 3, 0 }, new[] { tokyo.year, tokyo.month, tokyo.day, tokyo.hour, tokyo.minute });
        Assert.Equal(2451545.25, (double)tokyo, 6);
        Assert.Equal(2451544.5, (double)new AstroDate(2000, 1, 1), 9);

        // Meeus 12.a: 1987 April 10, 0h UT: 13h 10m 46.3668s.
        Assert.Equal((13 + 10 / 60.0 + 46.3668 / 3600) * 15, Gmst(2446895.5), 5);
        // Kepler's equation, Meeus 30.a: e = 0.1, M = 5 degrees gives E = 5.554589 degrees.
        Assert.Equal(5.554589, Astronomia.Kepler.Solve(5 * Math.PI / 180, 0.1) * 180 / Math.PI, 6);
    }

    [Fact]
    public void TheShortLunarTheoryMatchesThePublishedExample()
    {
        // Meeus 47.a, 1992 April 12.0 TD: 133.162655, -3.229126, 368409.7 km.
        double lambda, beta, distance;
        Astronomia.MoonPosition.Position(2448724.5, out lambda, out beta, out distance);
        Assert.Equal(133.162655, lambda, 2);
        Assert.Equal(-3.229126, beta, 2);
        Assert.Equal(368409.7, distance, 30.0);
    }

    [Fact]
    public void RaDecAndTheSceneTurnIntoEachOther()
    {
        Vector3D v = SkyUtils.RaDecToWorld(5.919529f, 7.407064f);
        Vector2 back = SkyUtils.WorldToRaDec(v * 50);
        Assert.Equal(5.919529f, back.x, 4);
        Assert.Equal(7.407064f, back.y, 4);
        // The north celestial pole is the ecliptic pole (y) tilted by the obliquity.
        Assert.Equal(Math.Cos(AstroConstants.J2000Obliquity), SkyUtils.RaDecToWorld(0, 90).y, 9);
        // The ecliptic longitude 90 degrees is the equator's right ascension 6h tilted up by the obliquity.
        Vector2 summer = SkyUtils.WorldToRaDec(SkyUtils.Polar(Math.PI / 2, 0));
        Assert.Equal(6f, summer.x, 4);
        Assert.Equal(23.4393f, summer.y, 3);
    }

    [Fact]
    public void TheLocationManagerReportsTheDeviceFixOrItsFailure()
    {
        TestPlayer.Start();
        LocationManager manager = new LocationManager();
        Location fix = null;
        string error = null;
        manager.Current += l => fix = l;
        manager.Error += e => error = e;

        Input.location.isEnabledByUser = true;
        Input.location.DeviceFix = null;
        manager.UpdateLocation();
        manager.Update();
        Assert.True(manager.Updating);
        Input.location.DeviceFix = new LocationInfo(59.3293f, 18.0686f, 28f);
        manager.Update();
        Assert.False(manager.Updating);
        Assert.Equal(Location.LocationType.coordinates, fix.type);
        Assert.Equal(59.3293, fix.Latitude, 4);
        Assert.Same(fix, manager.CurrentLocation);
        Assert.Null(error);

        Input.location.isEnabledByUser = false;
        manager.UpdateLocation();
        Assert.False(manager.Updating);
        Assert.NotNull(error);

        // A new place moves the observer and tells the sky.
        Navigator navigator = new Navigator();
        int changes = 0;
        navigator.GetObserver().LocationChanged += () => changes++;
        navigator.GetObserver().CurrentLocation = fix;
        Assert.Equal(1, changes);
        Assert.Equal(59.3293, navigator.Altitude(navigator.GetNorthPolePosition()), 1);
    }

    [Fact]
    public void SatelliteSearchPagesThroughTheDatabaseAndCategoriesLoadLater()
    {
        TestPlayer.Start();
        try
        {
            ICollection<Satellite> found = null;
            System.Collections.IEnumerator search = SatellitesCollection.FindMore("v", r => found = r);
            Assert.True(search.MoveNext());
            Assert.True(SatellitesCollection.IsSearching());
            Assert.False(search.MoveNext());
            Assert.False(SatellitesCollection.IsSearching());
            Assert.True(SatellitesCollection.IsSearchEnded());
            Assert.Equal(new[] { "VANGUARD 1" }, found.Select(s => s.name));

            SatellitesCollection.CancelSearch();
            search = SatellitesCollection.FindMore("HST", r => found = r);
            search.MoveNext();
            SatellitesCollection.CancelSearch();
            found = null;
            Assert.False(search.MoveNext());
            Assert.Null(found);

            Assert.Equal("SAT_SECTION_SCIENCE", SatellitesCollection.sections[0].name);
            Evrerel.Dispatcher.EnsureDispatcher();
            string loaded = null;
            Action<string> refresh = n => loaded = n;
            SatellitesCollection.RefreshNeeded += refresh;
            SatellitesCollection.LoadCategory("science", true, true);
            Assert.Null(loaded);
            Player.Run(2);
            SatellitesCollection.RefreshNeeded -= refresh;
            Assert.Equal("science", loaded);
            Satellite hst = SatellitesCollection.FindCategory("science").satellites.Single();
            Assert.Equal(2.2f, hst.standardMagnitude);
            Assert.Equal("Hubble", ObjectsDB.GetSatellite(hst.noradID).modelTag);
        }
        finally
        {
            ObjectsDB.CloseDB();
        }
    }

    [Fact]
    public void DeepSkyAndSmallBodyRowsAreFoundById()
    {
        TestPlayer.Start();
        try
        {
            Assert.Equal(DSOGalaxyInfo.GalaxyType.Sb, ObjectsDB.GetDSOGalaxyInfo(31).Type);
            Assert.Equal(5, ObjectsDB.GetDSOGlobularInfo(13).concentrationIndex);
            Assert.Equal(-5.391111f, ObjectsDB.GetDSONebulaInfo(42).dec);
            Assert.Null(ObjectsDB.GetDSOGalaxyInfo(42));

            EllipticalObject halley = ObjectsDB.GetElliptical(301);
            Assert.Equal(SkyObjectType.Comet, halley.type);
            // Halley's comet at its perihelion of 1986 is q = 0.586 AU from the Sun, and goes round in 75.3 years.
            EllipticalMath math = new EllipticalMath(halley);
            Assert.Equal(0.586, math.GetPosition(halley.perihelionJD).magnitude / Utils.AUInKM, 3);
            Assert.Equal(75.3, math.GetOrbitPeriod() / 365.25, 0.1);
            Assert.Equal(3, ObjectsDB.GetAll<EllipticalObject>().Count(e => e.type != SkyObjectType.Comet));

            // Deep-sky objects are keyed by their id: two of one magnitude are both kept, and found by id.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(Application.persistentDataPath, "dso.db")))
            {
                db.CreateTable<DeepSpaceObject>();
                db.Insert(new DeepSpaceObject { id = 51, name = "M51", magnitude = 8.4f });
                db.Insert(new DeepSpaceObject { id = 1, name = "M1", magnitude = 8.4f });
                Assert.Equal("M1", db.Get<DeepSpaceObject>(1).name);
                Assert.Equal(2, db.Table<DeepSpaceObject>().Count());
            }
        }
        finally
        {
            ObjectsDB.CloseDB();
        }
    }
}
