/*
 * Presents one solar-system body, held in a BaseSolarObject, to the sky viewer as a sky object
 * with position, size, visibility, brightness and info-panel data. Position, directions, surface
 * radius, pixel size and fast visibility are each read through a cache object whose lambda is
 * evaluated against this instance, using the global SkyCore navigator and skyViewer. The
 * enlarged-size, pixel-size and visibility values build on each other: SurfaceRadius feeds
 * PixelSize, which feeds IsVisible and IsFastVisible. Trajectory methods return ecliptic positions
 * minus a shift so orbits line up with the scene origin, and the info members supply localized
 * titles, facts, icons and magnitudes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Evrerel.Space;
using Evrerel.Lib;

namespace Evrerel.StarWalk {

    public class SolarObject : SkyObject, IInfoObject, ITrajectoryObject {

        /// <summary>
        /// The chained shared constructor runs first and sets defaults, so these assignments
        /// override them from the planet record; the radius is passed as given, unlike the
        /// elliptical constructor, which scales it by AstroConstants.UnitsInKM.
        /// </summary>
        public SolarObject(PlanetObject planet, BaseSolarObject parent, IBodyMath objectMath, bool isMoon) : this(planet.name, new BaseSolarObject(SkyObjectType.Planet, planet.id, planet.name, objectMath, parent, planet.radius), isMoon) {
            IsSelectable = planet.selectable;
            HasBump = planet.hasBump;
            HasCloud = planet.hasCloud;
            HasMissions = planet.hasMissions;
        }

        /// <summary>
        /// Builds its own EllipticalMath from the record; HasMissions keeps the false default from
        /// the shared constructor.
        /// </summary>
        public SolarObject(EllipticalObject elliptical, BaseSolarObject parent, bool isMoon) : this(elliptical.name, new BaseSolarObject(elliptical.type, elliptical.id, elliptical.name, new Evrerel.Space.SolarSystem.EllipticalMath(elliptical), parent, elliptical.radius * AstroConstants.UnitsInKM), isMoon) { 
            IsSelectable = true;
            HasBump = elliptical.hasBump;
            HasCloud = false;
        }

        /// <summary>
        /// All flags keep the defaults of the shared constructor.
        /// </summary>
        public SolarObject(SkyObjectType type, int number, string name, BaseSolarObject parent, IBodyMath objectMath, double radius, bool isMoon) : this(name, new BaseSolarObject(type, number, name, objectMath, parent, radius), isMoon) { }

        /// <summary>
        /// Every other constructor chains here. baseObject must be assigned before MaxDefaultSize
        /// is computed, because the type property reads baseObject.type, and IsMoon must be set
        /// before it too.
        /// </summary>
        public SolarObject(string name, BaseSolarObject baseObject, bool isMoon) {
            this.baseObject = baseObject;
            this.name = name;

            HasBump = false;
            HasCloud = false;
            IsMoon = isMoon;
            HasMissions = false;
            IsSelectable = true;

            // The exact names "Sun" and "Moon" get an enlarged drawing size through
            // _surfaceRadiusCache.
            if (name == "Sun" || name == "Moon")
                fakeSizeFactor = 10f;

            // For example, a planet that is not a moon gets 10 * NotRoundedPixelScale(1); moons
            // and every other type get 4 times that scale.
            MaxDefaultSize = (type == SkyObjectType.Planet && !IsMoon ? 10 : 4) * Utils.NotRoundedPixelScale(1);
        }

        public bool IsSelectable { get; private set; }
        public bool HasBump { get; private set; }
        public bool HasCloud { get; private set; }
        public bool HasMissions { get; private set; }

        #region SkyObject

        /// <summary>
        /// Source of every position, radius, period, albedo and angular size read by this class.
        /// </summary>
        public BaseSolarObject baseObject;
        /// <summary>
        /// A value of 1 means the true radius is drawn; anything greater enables the blend in
        /// _surfaceRadiusCache and changes the zero-radius handling in SurfaceRadiusAtMaximalZoom.
        /// </summary>
        float fakeSizeFactor = 1f;
        /// <summary>
        /// When false, PixelSize is 0 and IsFastVisible is false, so IsVisible holds only while the
        /// info camera targets this object in info mode.
        /// </summary>
        public bool canBeShown = true;
        /// <summary>
        /// The setters are empty: id, ra and dec are always derived, and ra and dec each convert
        /// the cached position separately.
        /// </summary>
        public override int id { set { } get { return baseObject.number; } }
        public override float ra { set { } get { return SkyUtils.WorldToRaDec(position).x; } }
        public override float dec { set { } get { return SkyUtils.WorldToRaDec(position).y; } }
        string _tag;
        /// <summary>
        /// Computed once from name with "/" replaced by "_"; it is the key for localization, facts,
        /// gallery and atlas checks.
        /// </summary>
        public override string tag { get { return _tag == null ? _tag = name.Replace("/", "_") : _tag; } }
        public override Vector3D position { get { return _positionCache.CachedData(this); } }
        /// <summary>
        /// Measured from the navigator's observer position, whereas direction is measured from the
        /// viewer's camera position, so the two differ when the camera is away from the observer.
        /// </summary>
        public override Vector3D directionFromEarth { get { return _directionFromEarthCache.CachedData(this); } }
        public override Vector3D direction { get { return _directionCache.CachedData(this); } }
        public override Vector3D GetPosition(Navigator navigator) { return baseObject.GetPosition(navigator); }
        protected override double GetRiseSetCorrection() { return baseObject.GetRiseSetCorrection(); }
        /// <summary>
        /// Enlarged bodies return the real radius even if it is zero; other bodies with a
        /// non-positive radius get 1 so they still have a size.
        /// </summary>
        public double SurfaceRadiusAtMaximalZoom { get { return fakeSizeFactor > 1 ? baseObject.Radius : (baseObject.Radius > 0 ? baseObject.Radius : 1); } }

        public override double SurfaceRadius { get { return _surfaceRadiusCache.CachedData(this); } }
        public float MaxDefaultSize { get; protected set; }
        /// <summary>
        /// Comets closer than this to the Sun keep at least MaxDefaultSize in PixelSize.
        /// </summary>
        public static double MaxCometTailDistance { get { return Utils.AUInKM; } }
        public virtual float PixelSize { get { return _pixelSizeCache.CachedData(this); } }
        /// <summary>
        /// Projects the orbit size, at the body's distance from the observer, to pixels; it is used
        /// only for moons in _isFastVisibleCache.
        /// </summary>
        private bool IsOrbitVisible {
            get {
                double dist = Vector3D.Distance(position, SkyCore.navigator.GetObserverPosition());
                float pixels = SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, baseObject.OrbitSize, dist);

                return pixels > MaxDefaultSize;
            }
        }
        public bool IsFastVisible { get { return _isFastVisibleCache.CachedData(this); } }
        /// <summary>
        /// The object being shown in info mode is always visible; otherwise it needs a positive
        /// pixel size and must pass the viewer's visibility test.
        /// </summary>
        public virtual bool IsVisible {
            get {
                return States.isInfoMode && SkyCore.infoCamera.skyObject == this ||
                    PixelSize > 0 && SkyCore.skyViewer.IsVisible(direction, PixelSize);
            }
        }
        /// <summary>
        /// The flight target fades in with flyProgress and the previous target fades out. For
        /// example, at flyProgress 0.3 in info mode the target gets 0.3 and the previous one 0.7;
        /// all other objects follow SolarScript.infoFade.
        /// </summary>
        public virtual float InfoAnimationAlpha {
            get {
                if (SkyCore.infoCamera.skyObject == this)
                    return States.isInfoMode ? States.flyProgress : 1;
                if (SkyCore.infoCamera.prevSkyObject == this)
                    return States.isInfoMode ? 1 - States.flyProgress : SolarScript.infoFade;
                return SolarScript.infoFade;
            }
        }

        /// <summary>
        /// True only for a MissionSolarObject whose base object's parent is this same base object
        /// instance and whose base object is a BaseLandingMissionObject.
        /// </summary>
        public bool HasLandingMission(SkyObject skyObject) {
            MissionSolarObject msoj = skyObject as MissionSolarObject;
            return msoj != null && baseObject == msoj.baseObject.parent && msoj.baseObject is BaseLandingMissionObject;
        }

        CacheJD<SolarObject, Vector3D> _positionCache = new CacheJD<SolarObject, Vector3D>(
            x => x.baseObject.GetPosition(SkyCore.navigator)
        );
        CacheJD<SolarObject, Vector3D> _directionFromEarthCache = new CacheJD<SolarObject, Vector3D>(
            x => (x.position - SkyCore.navigator.GetObserverPosition()).normalized
        );
        CacheFrameJD<SolarObject, Vector3D> _directionCache = new CacheFrameJD<SolarObject, Vector3D>(
            x => (x.position - SkyCore.skyViewer.ObserverCameraPosition).normalized
        );
        /// <summary>
        /// For an enlarged planet, s is the share of the view's half-width r fills at camera
        /// distance d, and sv the share at MaxFov from observer distance u. q places s between sv
        /// (q=0) and minSize (q=1), and the blend turns sv*factor into minSize. For example, at q=0
        /// the drawn radius is factor times sv*l; at q=1, s equals minSize, which equals the real
        /// s, so the drawn radius is the real one.
        /// </summary>
        CacheFrame<SolarObject, double> _surfaceRadiusCache = new CacheFrame<SolarObject, double>(
            x => {
                if (x.type == SkyObjectType.Planet) {
                    if (x.fakeSizeFactor == 1f)
                        return x.baseObject.Radius;

                    double d = Vector3D.Distance(x.position, SkyCore.skyViewer.ObserverCameraPosition);
                    double u = Vector3D.Distance(x.position, SkyCore.navigator.GetObserverPosition());
                    double t = SkyCore.skyViewer.UniversalTan;
                    double tv = Math.Tan(SkyViewerScript.MaxFov / 2 * (Math.PI / 180));
                    double l = t * d;
                    double lv = tv * u;
                    double r = x.baseObject.Radius;
                    double s = r / l;
                    double sv = r / lv;

                    // For example, on a 1920x1080 screen n = 1.5*1920/1080 ≈ 2.67, so minSize ≈
                    // 0.375 of the half-width.
                    double n = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);

                    double minSize = 1 / n;

                    double q = (s - sv) / (minSize - sv);

                    s = sv * x.fakeSizeFactor * (1-q) + minSize * q;

                    // Whatever q does past 1, the drawn radius never falls below the real radius.
                    return Math.Max(x.baseObject.Radius, s * d * t);
                } else
                    return x.SurfaceRadiusAtMaximalZoom;
            }
        );
        /// <summary>
        /// When the real projected size is smaller than MaxDefaultSize, these rules raise it to a
        /// floor or scale it down.
        /// </summary>
        protected CacheFrame<SolarObject, float> _pixelSizeCache = new CacheFrame<SolarObject, float>(
            x => {
                if (!x.canBeShown)
                    return 0;
                
                double dist = Vector3D.Distance(x.position, SkyCore.skyViewer.ObserverCameraPosition);
                float objectPixels = SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, x.SurfaceRadius, dist);
               

                //Otherwise in information fade object will be half-disappeared
                if (objectPixels >= x.MaxDefaultSize)
                    return objectPixels;

                if (x.type == SkyObjectType.Planet && !x.IsMoon)
                    return x.MaxDefaultSize;

                if (x.type == SkyObjectType.Comet && Vector3D.Distance(x.position, SkyCore.navigator.Sun.position) < MaxCometTailDistance)
                    return x.MaxDefaultSize;

                if (SkyCore.skyViewer.GetTrackedObject == x)
                    return x.MaxDefaultSize;

                // The factor is 0 at Scale ≤ 0.1 and 1 at Scale ≥ 0.2. For example, Scale 0.15
                // gives half of MaxDefaultSize.
                return Mathf.Clamp01(SkyCore.skyViewer.Scale * 10 - 1) * x.MaxDefaultSize;

            }
        );
        /// <summary>
        /// Moons need the full viewer visibility test plus a visible orbit. Every other body only
        /// needs its direction to fall inside the cone given by UniversalDot around the observer
        /// direction, whatever its pixel size.
        /// </summary>
        CacheFrame<SolarObject, bool> _isFastVisibleCache = new CacheFrame<SolarObject, bool>(
            x=> {
                if (!x.canBeShown)
                    return false;

                return x.IsMoon
                    ? SkyCore.skyViewer.IsVisible(x.direction, x.PixelSize) && x.IsOrbitVisible
                    : Vector3D.Dot(SkyCore.skyViewer.ObserverDirection, x.direction) >= SkyCore.skyViewer.UniversalDot;
            }
        );

        #endregion

        #region ITrajectoryObject

        /// <summary>
        /// Computes the shift for the current navigator state; the other overload lets a caller
        /// compute one shift and reuse it across many JD samples, and it does not modify it.
        /// </summary>
        public Vector3D TrajectoryPosition(double JD, bool fixParents) {
            Vector3D shift = TrajectoryShift(fixParents);
            return TrajectoryPosition(JD, fixParents, ref shift);
        }

        public Vector3D TrajectoryPosition(double JD, bool fixParents, ref Vector3D shift) {
            Vector3D result = baseObject.GetEclipticPosition(JD);
            // Without fixParents the parent's heliocentric position at the same JD is added, so a
            // moon's path follows its parent's motion.
            if (!fixParents && baseObject.parent != null)
                result += baseObject.parent.GetHeliocentricEclipticPosition(JD);
            return result - shift;
        }

        public Vector3D TrajectoryShift(bool fixParents) {
            // The scene's origin is the centre of the observer's home body, not the observer.
            Vector3D shift = SkyCore.navigator.GetObserverHeliocentricEclipticPosition() - SkyCore.navigator.GetObserverPosition();
            // With fixParents the parent's position at the current JD is subtracted here rather
            // than added per sample, so result - shift places the local orbit around where the
            // parent is now.
            if (fixParents && baseObject.parent != null)
                shift -= baseObject.parent.GetHeliocentricEclipticPosition(SkyCore.navigator.JD);
            return shift;
        }

        public double TrajectoryPeriod(bool fixParents) {
            // Relative to the parent the body's own period is used; otherwise GlobalPeriod
            // supplies the period of the combined path.
            return fixParents ? baseObject.Period : baseObject.GlobalPeriod();
        }

        /// <summary>
        /// Virtual; the default draws trajectories from the current navigator JD.
        /// </summary>
        public virtual double TrajectoryJD() {
            return SkyCore.navigator.JD;
        }

        #endregion

        #region IInfoObject

        public override SkyObjectType type { get { return baseObject.type; } }

        public bool IsMoon { get; private set; }
        /// <summary>
        /// The angle is 2*atan(k*size/distance), in degrees, with k the same screen-aspect factor
        /// as n in _surfaceRadiusCache. A moon is framed by its parent's radius, so the parent fits
        /// in view as well.
        /// </summary>
        public override double TargetFov {
            get {
                double size = IsMoon ? baseObject.parent.Radius : SurfaceRadiusAtMaximalZoom;
                double correctiveKoef = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
                return 2 * Math.Atan2(correctiveKoef * size, Vector3D.Distance(position, SkyCore.navigator.GetObserverPosition())) * (180 / Math.PI);
            }
        }
        public string TypeIdentifier {
            get {
                switch (baseObject.type) {
                    case SkyObjectType.Comet: return "Comets";
                    case SkyObjectType.Dwarf: return "Dwarfs";
                    case SkyObjectType.Asteroid: return "Asteroids";
                    // Planet and any type not listed fall into "Planets".
                    default: return "Planets";
                }
            }
        }
        public string[] GetFactsIdentifiers() {
            return new string[] { tag, TypeIdentifier };
        }
        public string GetFiguresKind() {
            // The tag checks come before the type check, so Sun and Moon get their own kind
            // whatever their type.
            if (tag == "Sun")
                return "sun";
            if (tag == "Moon")
                return "moon";
            if (baseObject.type == SkyObjectType.Planet)
                return "planet";
            return "sso";
        }

        /// <summary>
        /// A localized value for key + "_TAG_VALUE_" + tag that differs from the lookup key
        /// overrides the computed one for this body; unknown keys return null.
        /// </summary>
        public string GetValueForKey(string key) {
            string custKey = key + "_TAG_VALUE_" + tag;
            string custVal = Localization.Localize(custKey, "info");
            if (custKey != custVal) {
                return custVal;            
            }
            if (key == "RA")
                return FormatUtils.HourToString(ra);
            if (key == "DEC")
                return FormatUtils.DegreeToString(dec, true);
            if (key == "AZM")
                return FormatUtils.DegreeToString(azm, true);
            if (key == "ALT")
                return FormatUtils.DegreeToString(alt, true);
            if (key == "RISE")
                return FormatUtils.FormatTime(GetRiseTime(SkyCore.navigator));
            if (key == "SET")
                return FormatUtils.FormatTime(GetSetTime(SkyCore.navigator));
            if (key == "DISTANCE_FROM_SUN")
                return (name == "Sun") ? "-" : (Vector3D.Distance(baseObject.GetPosition(SkyCore.navigator), SkyCore.navigator.Sun.position) / Utils.AUInKM).ToString();
            if (key == "DISTANCE_FROM_EARTH") {
                double distance = Vector3D.Distance(baseObject.GetPosition(SkyCore.navigator), SkyCore.navigator.GetObserverPosition()) / Utils.AUInKM;
                return FormatUtils.FormatDistanceAU(distance);
            }
            if (key == "VISUAL_MAGNITUDE") {
                float val = magnitude;
                // A body with zero albedo has log10(0) in GetDefaultMagnitude, giving an infinite
                // magnitude that is shown here as "-".
                return float.IsInfinity(val) ? "-" : FormatUtils.FormatValue(val);
            }
            // The angular size is doubled and converted from radians to degrees. Saturn shows the
            // spheroid diameter with the ring diameter in parentheses; other bodies show "-" when
            // the angular size is zero.
            if (key == "APPARENT_DIAMETER")
                return (name == "Saturn") ? FormatUtils.DegreeToString(baseObject.SpheroidAngularSize * Mathf.Rad2Deg * 2, false) + " (" + Localization.Localize("with_rings") + ": " + FormatUtils.DegreeToString(baseObject.AngularSize * Mathf.Rad2Deg * 2, false) + ")" : ((baseObject.AngularSize == 0) ? "-" : FormatUtils.DegreeToString(baseObject.AngularSize * Mathf.Rad2Deg * 2, false));
            if (key == "ALBEDO")
                return (baseObject.Albedo == 0) ? "-" : FormatUtils.FormatValue(baseObject.Albedo);
            if (key == "RADIUS")
                return (baseObject.Radius == 0) ? "-" : FormatUtils.FormatKM(baseObject.Radius * 6400);
            if (key == "PERIOD")
                return FormatUtils.FormatYears(baseObject.Period / 365.25);
            
            return null;
        }

        public string galleryTag { get { return tag; } }

        public bool Allowed3D { get { return true; } }

        public bool AtlasAvailability
        {
            get
            {
                // Only the tags Venus and Moon have an atlas.
                return tag == "Venus" || tag == "Moon";
            }
        }

        #endregion

        #region IRichObject

        /// <summary>
        /// Returns a new list on each call, or null when the body has no missions.
        /// </summary>
        public List<string> Missions { get { return HasMissions ? new List<string>(ObjectsDB.MissionsTags(this)) : null; } }

        /// <summary>
        /// The value is cached in title. If the "name_" + tag lookup returns the key itself, no
        /// translation exists and baseObject.Name is used instead.
        /// </summary>
        public override string Title { get { return title == null ? title = (Localization.Localize("name_" + tag, "name") is string t0 && "name_" + tag != t0) ? t0 : baseObject.Name : title; } }

        /// <summary>
        /// Only planet-type bodies other than Pluto get a synonym from "syn_" + tag; a missing
        /// translation yields null, and a null value is looked up again on the next call.
        /// </summary>
        public override string Comment { get { return comment == null ? 
                    comment = type == SkyObjectType.Planet && name != "Pluto" ?
                        (Localization.Localize("syn_" + tag, "name") is string t1 && "syn_" + tag != t1 ? t1 : null) : null :
                    comment; } }

        public override IList<string> Search {
            get {
                // Built once from the title plus the synonym when one exists.
                if (search == null) {
                    search = new List<string> { Title };
                    string synonym = Comment;
                    if (synonym != null)
                        search.Add(synonym);
                }
                return search;
            }
        }

        public override Texture Icon {
            get {
                // "@2x" is chosen when PixelScale(1) is at least 2.
                var suffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                if (baseObject.type == SkyObjectType.Planet) {
                    return Resources.Load("Textures/Interface/Search/Planets/" + baseObject.Name + suffix) as Texture;
                } else if (baseObject.type == SkyObjectType.Asteroid) {
                    // The ?? works because "as" yields null for a missing resource, so an asteroid
                    // without its own icon gets the generic one; dwarfs fall back the same way,
                    // comets always use the generic icon and other types get null.
                    return (Resources.Load("Textures/Interface/Search/Asteroids/" + baseObject.Name + suffix) as Texture) ??
                           (Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + suffix) as Texture);
                } else if (baseObject.type == SkyObjectType.Comet) {
                    return (Resources.Load("Textures/Interface/Search/Other/Comet" + suffix) as Texture);
                } else if (baseObject.type == SkyObjectType.Dwarf) {
                    return (Resources.Load("Textures/Interface/Search/Dwarfs/" + baseObject.Name + suffix) as Texture) ??
                           (Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + suffix) as Texture);
                }
                return null;
            }
        }

        #endregion

        #region IMagnitudedObject

        /// <summary>
        /// Planet-type bodies use the per-id formulas; all others use the albedo-based
        /// reflecting-sphere model. The setter is ignored.
        /// </summary>
        public override float magnitude { get { return type == SkyObjectType.Planet ? GetPlanetMagnitude() : GetDefaultMagnitude(); } set { } }

        private float GetPlanetMagnitude() {
            double phaseRad = UnsignedPhaseAngle;
            double phase = phaseRad * Mathf.Rad2Deg;
            Vector3D observerPosition = SkyCore.navigator.GetObserverPosition();
            Vector3D sunPosition = SkyCore.navigator.Sun.position;
            double r = Vector3D.Distance(position, observerPosition) / Utils.AUInKM; //Distance from Earth.
            double s = Vector3D.Distance(position, sunPosition) / Utils.AUInKM; //Distance from the Sun.
            // r and s are both in AU, and most cases below add a constant and phase terms to
            // 5*log10(s*r). Ids not listed return 9.9.
            double baseMagnitude = 5 * Math.Log10(s * r);
            switch (id) {
                case 0: // Mercury
                    double mr = r / 206264.806;
                    return (float)(4.83 + 5 * (Math.Log10(mr) - 1));
                case 1: // Venus
                    double phaseVenus = phase - 50;
                    return (float)(1.16 + baseMagnitude + 0.02838 * phaseVenus + 0.0001023 * phaseVenus * phaseVenus);
                case 2: // Mars
                    return (float)(-4 + baseMagnitude + 0.01322 * phase + 0.0000004247 * phase * phase * phase);
                case 31: //Saturn
                    phaseRad = UnsignedPhaseAngle;
                    double cos = Math.Cos(phaseRad);
                    Vector3D heliocentricPosition = SkyCore.navigator.GetObserverHeliocentricEclipticPosition();
                    double u = Vector3D.Distance(ref heliocentricPosition, ref sunPosition) / Utils.AUInKM; //Distance from the Observer
                    double rr = r * r; double ss = s * s; double uu = u * u;
                    double dot = Vector3D.Dot(position, heliocentricPosition);
                    // shadow starts at 1 and changes only when dot exceeds uu. An offset of at
                    // least bodyRadius gives 1e-09, and an offset below -bodyRadius leaves 1.
                    double shadow = 1;
                    double earthRadius = 6400;
                    double bodyRadius = baseObject.Radius;
                    if (dot > uu) {
                        double sunRadius = 109 * earthRadius / Utils.AUInKM;
                        double radiusDiff = sunRadius - earthRadius / Utils.AUInKM;
                        double ratio = dot / uu;
                        double shadowOffset = sunRadius - radiusDiff * ratio - Math.Sqrt((1 - radiusDiff / u) * (ss - dot * ratio));
                        if (shadowOffset >= bodyRadius)
                            shadow = 1e-09;
                        else if (shadowOffset > -bodyRadius) {
                            // The normalized offset x maps through a circular-segment area: x=0
                            // gives 0.5, x=1 gives 0 and x=-1 gives 1.
                            shadowOffset /= bodyRadius;
                            shadow = 0.5 - (Math.Asin(shadowOffset) + shadowOffset * Math.Sqrt(1 - shadowOffset * shadowOffset)) / Math.PI;
                        }
                    }
                    double sin = Math.Sqrt(1 - cos * cos);
                    // The phase function is 1 at phase 0, 1/π at a right angle and 0 at π.
                    double p = (1 - phaseRad / Math.PI) * cos + sin / Math.PI;
                    double bodyRadiusAU = bodyRadius / Utils.AUInKM;
                    double albedo = 0.136;
                    // This is the same reflecting-sphere brightness as GetDefaultMagnitude, but
                    // with a fixed albedo and scaled by the shadow factor.
                    double brightness = 2 * albedo * bodyRadiusAU * bodyRadiusAU * p / (3 * rr * ss) * shadow;
                    return (float)(-26.73 - 2.5 * Math.Log10(brightness));
                case 4: //Jupiter
                    return (float)(-1.3 + baseMagnitude + 0.01486 * phase);
                case 5: //Uranus
                    return (float)(-8.93 + baseMagnitude);
                case 6: //Neptune
                    double Nd = SkyCore.navigator.JD;
                    // Nt counts Julian centuries since J2000, and fn and nn are angles given by
                    // polynomials in Nt.
                    double Nt = (Nd - AstroConstants.J2000) / 36525;
                    double fn = 0.01745329238474369 * ((0.000004 * Nt - 0.012998) * Nt + 28.075216);
                    double nn = 0.01745329238474369 * ((0.000412 * Nt + 1.394681) * Nt + 169.508470);
                    Vector3D heliocentric = SkyCore.navigator.GetObserverHeliocentricEclipticPosition();
                    Vector3D dif = position - heliocentric;
                    double A1 = Math.Atan2(dif.z, dif.x);
                    double B1 = Math.Atan2(-dif.y, Math.Sqrt(dif.x * dif.x + dif.z * dif.z));
                    // y depends on the direction from the observer's heliocentric position to the
                    // body; the correction x is 0 when y is 0.
                    double y = Math.Sin(fn) * Math.Cos(B1) * Math.Sin(A1 - nn) - Math.Cos(fn) * Math.Sin(B1);
                    double x = -2.6 * Math.Abs(y) + 1.25 * y * y;
                    return (float)(-8.68 + baseMagnitude + 0.044 * phase + x);
                case 7: //Pluto
                    return (float)(-6.85 + baseMagnitude);
                case 8: //Ceres
                    return (float)(-7.05 + baseMagnitude);
                case 91: //Sun
                    return (float)(-1 + baseMagnitude);
                default: //Earth and others.
                    return 9.9f;
            }
        }
        /// <summary>
        /// Distances are squared and expressed in AU² so they enter the brightness directly. The
        /// body's own albedo is used, so zero albedo gives +infinity.
        /// </summary>
        private float GetDefaultMagnitude() {
            Vector3D observerPosition = SkyCore.navigator.GetObserverPosition();
            Vector3D sunPosition = SkyCore.navigator.Sun.position;
            double distanceFromObserver2 = (observerPosition - position).sqrMagnitude / Utils.AUInKM / Utils.AUInKM;
            double distanceFromSun2 = (position - sunPosition).sqrMagnitude / Utils.AUInKM / Utils.AUInKM;

            double phaseAngle = UnsignedPhaseAngle;
            double cosPhaseAngle = Math.Cos(phaseAngle);
            double phaseFactor = (1 - phaseAngle / Math.PI) * cosPhaseAngle + Math.Sqrt(1 - cosPhaseAngle * cosPhaseAngle) / Math.PI;

            double R = baseObject.Radius / Utils.AUInKM;
            double brightness = 2 * baseObject.Albedo * R * R * phaseFactor / (3 * distanceFromSun2 * distanceFromObserver2);
            return (float)(-26.73 - 2.5 * Math.Log10(brightness));
        }
        
        #endregion

        #region Helpers

        /// <summary>
        /// Produces near and far-minus-near clip distances around the tracked body. With neighbors
        /// and a parent, the radius widens to min(59*radius, 560), and if the parent is within 560
        /// the parent becomes the tracked point with a radius that at least reaches this body.
        /// </summary>
        public void GetLocalNearFar(out double near, out double farmnear, bool withNeighbors = true) {
            Vector3D trackPosition = position;
            double trackRadius = SurfaceRadius;
            if (withNeighbors && baseObject.parent != null) {
                trackRadius = Math.Min(59 * baseObject.Radius, 560);
                var parentPos = baseObject.parent.GetPosition(SkyCore.navigator);
                double parentDistance = Vector3D.Distance(parentPos, trackPosition);
                if (parentDistance < 560) {
                    trackPosition = parentPos;
                    trackRadius = Math.Max(parentDistance, Math.Min(59 * baseObject.parent.Radius, 560));
                }
            }
            var trackDistance = Vector3D.Distance(trackPosition, SkyCore.skyViewer.ObserverCameraPosition);
            var forwardDistance = trackDistance + trackRadius;
            // During an info fade above 0.5 the distance is scaled by cos of half the field of
            // view, which pulls the near plane in so the view edges are not clipped.
            if (States.infoFade > 0.5)
                trackDistance *= Math.Cos(SkyCore.skyViewer.UniversalFieldOfView / 2 * (Math.PI / 180));
            // near never drops below the camera's own near clip plane. For example, with distance
            // 1000, radius 100 and no fade, near is 900, the far side is 1100 and farmnear is 200.
            near = Math.Max(SkyCore.skyViewer.ObserverCamera.nearClipPlane, trackDistance - trackRadius);
            farmnear = forwardDistance - near;
        }

        #endregion

    }

}
