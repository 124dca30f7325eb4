// The base of a solar body, which holds its surfaces by name: the main ones from its prefab, the others added by
// the info view's mode (SurfaceMode) and opened and closed one at a time through the surface action queue; it
// fades in and out (OpacityState) and gives its surfaces the double precision matrix each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class BaseBody : MonoBehaviour
    {
        /// <summary>
        /// Raised when an open or close action on one of a body's surfaces has finished.
        /// </summary>
        public static event Action<BaseBody, string> OnSurfaceChanged;

        /// <summary>
        /// Names of the surfaces that draw the body itself; the others are added over them.
        /// </summary>
        public List<string> mainSurfaceNames = new List<string>();

        protected Dictionary<string, BaseSurface> surfaces = new Dictionary<string, BaseSurface>();

        /// <summary>
        /// True once the main surfaces' resources are loaded (or a subclass says so).
        /// </summary>
        public bool IsReady
        {
            get { return ready || MainSurfacesReady(); }
            protected set { ready = value; }
        }

        bool ready;

        bool MainSurfacesReady()
        {
            foreach (string name in mainSurfaceNames)
            {
                BaseSurface surface = GetSurface(name);
                if (surface != null && !surface.IsReady)
                    return false;
            }
            return true;
        }

        public BaseSurface GetSurface(string name)
        {
            BaseSurface surface;
            surfaces.TryGetValue(name, out surface);
            return surface;
        }

        public bool HasSurface(string name)
        {
            return surfaces.ContainsKey(name);
        }

        public bool IsMainSurface(string name)
        {
            return mainSurfaceNames.Contains(name);
        }

        public void SurfaceActionFinished(SurfaceAction action)
        {
            if (OnSurfaceChanged != null)
                OnSurfaceChanged(this, action.SurfaceName);
        }

        /// <summary>
        /// Opacity gained or lost a second.
        /// </summary>
        public float fadeSpeed = 4;

        protected SolarObject solarObject;
        protected Matrix4x4 mvp1;
        SurfaceActionQueue queue;
        string surfaceMode = string.Empty;

        public bool IsVisible { get; set; }

        /// <summary>
        /// Whether the body fades in (true) or out; Opacity follows it.
        /// </summary>
        public bool OpacityState { get; set; }

        public float Opacity { get; private set; }

        /// <summary>
        /// Takes the surfaces of its prefab (its children) by name and gives them the object.
        /// </summary>
        public void Init(SolarObject solarObject)
        {
            this.solarObject = solarObject;
            queue = new SurfaceActionQueue(this);
            if (mainSurfaceNames.Count == 0)
                mainSurfaceNames.Add("Main");
            foreach (BaseSurface surface in GetComponentsInChildren<BaseSurface>(true))
            {
                surfaces[surface.name] = surface;
                surface.Init(solarObject);
            }
        }

        /// <summary>
        /// The info view's mode ("AtlasMode", "InteriorMode"... empty for the plain body): the surfaces of the mode
        /// open and the others close, one at a time.
        /// </summary>
        public string SurfaceMode
        {
            set
            {
                if (value == surfaceMode)
                    return;
                surfaceMode = value;
                List<string> wanted;
                if (!SurfaceLoader.Instance.surfaceModes.TryGetValue(string.IsNullOrEmpty(value) ? "BaseMode" : value, out wanted))
                    wanted = SurfaceLoader.Instance.surfaceModes["BaseMode"];
                queue.UpdatePriority();
                foreach (string name in new List<string>(surfaces.Keys))
                    if (!wanted.Contains(IsMainSurface(name) ? "Main" : name))
                        queue.Enqueue(new SurfaceAction(name, false));
                // "Main" stands for all the main surfaces (a globe and its rings).
                var names = new List<string>();
                foreach (string name in wanted)
                    names.AddRange(name == "Main" ? mainSurfaceNames : new List<string> { name });
                foreach (string surfaceName in names)
                {
                    if (!surfaces.ContainsKey(surfaceName) && !AddSurface(surfaceName))
                        continue;
                    queue.Enqueue(new SurfaceAction(surfaceName, true));
                }
                queue.Optimize(0);
                queue.Launch();
            }
        }

        bool AddSurface(string name)
        {
            GameObject prefab = SurfaceLoader.Instance.GetSurfacePrefab(name);
            if (prefab == null)
                return false;
            BaseSurface surface = ((GameObject)Instantiate(prefab)).GetComponent<BaseSurface>();
            surface.name = name;
            surface.transform.parent = transform;
            surface.transform.localPosition = Vector3.zero;
            surface.transform.localRotation = Quaternion.identity;
            surface.gameObject.SetActive(false);
            surfaces[name] = surface;
            surface.Init(solarObject);
            return true;
        }

        public void LoadResources()
        {
            foreach (BaseSurface surface in surfaces.Values)
                surface.LoadResources();
        }

        public void UnloadResources()
        {
            foreach (BaseSurface surface in surfaces.Values)
                surface.UnloadResources();
        }

        /// <summary>
        /// Places the body's surfaces for this frame.
        /// </summary>
        public void UpdateTransformation()
        {
            if (solarObject == null)
                return;
            transform.localRotation = solarObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);
            CalculateMatrix(ref mvp1, solarObject, transform, Vector3D.zero, true);
            foreach (BaseSurface surface in surfaces.Values)
                if (surface.gameObject.activeSelf)
                    surface.UpdateTransformation(mvp1);
        }

        protected virtual void Update()
        {
            float opacity = Opacity;
            MathEx.go_to(ref opacity, OpacityState ? 1 : 0, Time.deltaTime * fadeSpeed);
            Opacity = opacity;
            foreach (BaseSurface surface in surfaces.Values)
                surface.opacity = Opacity;
            UpdateTransformation();
        }

        /// <summary>
        /// The double precision model-view-projection of the transform, seen from the observer's camera moved by
        /// shift, with the depth range that frames the object (and its neighbours when withNeighbors).
        /// </summary>
        public static void CalculateMatrix(ref Matrix4x4 mvp1, SolarObject obj, Transform transform, Vector3D shift, bool withNeighbors)
        {
            double near, farmnear;
            obj.GetLocalNearFar(out near, out farmnear, withNeighbors);
            SkyCore.UpdateMatrix(ref mvp1, SkyCore.skyViewer.ObserverCameraPosition + shift, transform.localToWorldMatrix, near, farmnear);
        }
    }
}
