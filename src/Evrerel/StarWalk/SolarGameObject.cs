/*
 * Places a solar-system body in the sky scene as two alternative child visuals: a lightweight
 * point marker and a detailed surface model, both instantiated from prefabs under
 * Resources/Prefabs/Solar. Create must run before Update can do anything useful, because it sets
 * the object reference, builds both visuals and chooses the starting one. Every frame Update
 * copies the body's position and uses pixel size and visibility to move between point and surface
 * through ChangeState. It loads the surface's resources before showing it and unloads a hidden
 * visual only when SkyCore reports the object is not busy.
 */
using Evrerel.StarWalk;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SolarGameObject : SkyGameObject
    {
        #region Properties
        public override SkyObject SkyObject
        {
            get { return solarObject; }
        }
        public BaseBody BodyObject
        {
            get { return surface; }
        }
        #endregion

        #region SkyObject
        public SolarObject solarObject;
        #endregion

        #region Object
        private BaseBody surface;
        private BaseBody point;
        private bool isSurfaceAlways;
        #endregion

        #region Static
        public static float InitSurfaceStateTime = 0;
        public static float CreateSurfaceTimeBad;
        public static float CreateSurfaceTimeGood;
        #endregion

        #region Create Object
        public void Create(SolarObject solarObject, SkyViewerScript skyViewer, SelectionScript selection)
        {
            this.solarObject = solarObject;
            this.name = solarObject.tag;
            // Sun and Moon keep their surface loaded from the start and are not forced back to the
            // point just for being invisible.
            isSurfaceAlways = (this.name == "Sun" || this.name == "Moon");
            
            // For these tags no visuals are built, so point stays null and Update only moves the
            // transform.
            if (this.solarObject.tag == "Earth" || this.solarObject.tag == "Plutosystem")
                return;

            surface = LoadSurface();
            point = LoadPoint();
            // InitSurfaceState must come after both loads because it reads point and surface.
            this.InitSurfaceState();
            if (isSurfaceAlways && null != surface)
                surface.LoadResources();
        }
        #endregion
        #region Load Object
        private BaseBody LoadPoint()
        {
            switch (solarObject.type)
            {
                case SkyObjectType.Comet:
                    return this.CreateSurface<PointBody>("CometPoint");
                case SkyObjectType.Mission:
                    return this.CreateSurface<PointBody>("MissionPoint");
                default:
                    return this.CreateSurface<PointBody>("Point");
            }
        }
        /// <summary>
        /// A prefab named after the tag wins; only when none exists is a generic one picked by
        /// type. For example, an asteroid with no prefab of its own gets "Asteroid". Non-selectable
        /// objects get no surface, which also makes IsPoint true.
        /// </summary>
        private BaseBody LoadSurface()
        {
            if (!solarObject.IsSelectable)
                return null;

            BaseBody body = this.CreateSurface<SolarBody>(solarObject.tag);
            if (body != null)
                return body;

            switch (solarObject.type)
            {
                case SkyObjectType.Dwarf:
                    return this.CreateSurface<SolarBody>("Dwarf");
                case SkyObjectType.Asteroid:
                    return this.CreateSurface<SolarBody>("Asteroid");
                case SkyObjectType.Comet:
                    return this.CreateSurface<SolarBody>("Comet");
                case SkyObjectType.Mission:
                    return solarObject.baseObject is BaseLandingMissionObject ? this.CreateSurface<SolarBody>("LandingMission") : this.CreateSurface<SolarBody>("Mission");
                default:
                    return this.CreateSurface<SolarBody>("PlanetBody");
            }
        }
        /// <summary>
        /// Returns null when the prefab is missing. The instance is parented, initialised and left
        /// inactive so that only ChangeState decides when it appears.
        /// </summary>
        private BaseBody CreateSurface<T>(string name) where T : BaseBody
        {
            GameObject obj = Resources.Load("Prefabs/Solar/" + name) as GameObject;
            if (obj == null) return null;

            BaseBody body = ((GameObject)GameObject.Instantiate(obj)).GetComponent<T>();
            body.transform.parent = transform;
            body.Init(solarObject);
            body.gameObject.SetActive(false);

            return body;
        }
        #endregion

        #region Method
        private void Update()
        {
            transform.localPosition = solarObject.position;
            if (point != null)
            {
                var isPoint = IsPoint;
                bool isVisible = solarObject.IsVisible;
                point.IsVisible = isVisible;
                if (surface != null)
                    surface.IsVisible = isVisible;

                // The point is used when the body is small on screen, or when it is invisible and
                // is neither an always-surface body nor holding a landing mission of the camera's
                // object.
                if (isPoint || (!isVisible && !isSurfaceAlways && !solarObject.HasLandingMission(SkyCore.infoCamera.skyObject)))
                {
                    ChangeState(surface, point);
                }

                // With preloading on, a surface shown as a point still loads while busy and is
                // freed once no longer busy and faded out.
                if (FeatureAvailability.SupportPreloadSelectedObject && isPoint && surface != null)
                {
                    if (!surface.IsReady && SkyCore.IsBusy(solarObject))
                    {
                        surface.LoadResources();
                    }
                    if (surface.IsReady && !SkyCore.IsBusy(solarObject) && !surface.gameObject.activeSelf)
                    {
                        surface.UnloadResources();
                    }
                }

                // The surface appears only once its resources are ready. Until then LoadResources
                // is called each frame and the point stays shown.
                if (!isPoint)
                {
                    if (point.IsVisible && surface != null)
                    {
                        if (!surface.IsReady)
                        {
                            surface.LoadResources();
                        }
                        else
                        {
                            ChangeState(point, surface);
                        }
                    }
                }
            }

            var missionObject = solarObject as MissionSolarObject;
            if (missionObject != null)
            {
                // While a mission is selected, the fake time speed is frozen at 0; otherwise it is
                // restored from FakeJDSpeed.
                missionObject.fakeJDSpeed = SkyCore.selection.SelectedType == SkyObjectType.Mission ? 0 : missionObject.FakeJDSpeed;
            }
        }
        private bool IsPoint
        {
            // With MaxDefaultSize 4, a PixelSize of 3 or 4 gives a point and 5 gives the surface.
            get { return !solarObject.IsSelectable || solarObject.PixelSize <= solarObject.MaxDefaultSize; }
        }
        private void InitSurfaceState()
        {
            if (!IsPoint)
                if (surface != null)
                    ChangeState(point, surface);
        }
        /// <summary>
        /// Called every frame, it moves a transition one step per call: activate the target and
        /// start the fades, then, once the target is fully opaque, deactivate the source. If one
        /// side is null, it only switches the other side's active flag.
        /// </summary>
        private void ChangeState(BaseBody from, BaseBody to)
        {
            if (null == to && null == from)
                return;

            if (null == to)
            {
                if (from.gameObject.activeSelf)
                    from.gameObject.SetActive(false);
            }
            else if (null == from)
            {
                if (!to.gameObject.activeSelf)
                    to.gameObject.SetActive(true);
            }
            else if (from.gameObject.activeSelf && !to.gameObject.activeSelf)
            {
                from.OpacityState = false;
                to.OpacityState = true;
                to.UpdateTransformation();
                to.gameObject.SetActive(true);
            }
            else if (from.gameObject.activeSelf && to.gameObject.activeSelf && !to.OpacityState)
            {
                from.OpacityState = false;
                to.OpacityState = true;
            }
            else if (from.gameObject.activeSelf && to.gameObject.activeSelf && to.Opacity == 1.0f)
            {
                from.gameObject.SetActive(false);
                if (!SkyCore.IsBusy(solarObject))
                {
                    from.UnloadResources();
                }
            }
            else if(!from.gameObject.activeSelf && !to.gameObject.activeSelf)
            {
                to.OpacityState = true;
                to.UpdateTransformation();
                to.gameObject.SetActive(true);
            }
        }
        #endregion
    }
}
