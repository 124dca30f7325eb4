/*
 * Drives one satellite's scene object: fading, switching between a point sprite and a 3D model,
 * and drawing a short trail. UpdateVisibility is the entry point. It works out whether the
 * satellite is tracked and active, adjusts alpha and toggles the GameObject. It then moves the
 * object and calls UpdateSurface and UpdateTail in that order before recording the current JD. The
 * trail is a ring buffer of eight positions indexed by tailStart, and tailWasVisible keeps the
 * object active for eight calls after the satellite stops being visible. Create must run first,
 * because the updates rely on satellite, point, model and tailPath.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;

namespace Evrerel.StarWalk
{
    public class SatelliteGameObject : SkyGameObject
    {
        public Satellite satellite;
        
        private Color spriteColor;
        private Color pointColor;
        private Color tailColor;
        private Color modelColor;

        private float alpha;

        /// <summary>
        /// Holds the JD from the previous UpdateVisibility; UpdateTail compares it with the current
        /// JD to tell whether time has moved.
        /// </summary>
        private double lastJD;

        // public serialized
        public SatelliteModelObject model;
        public SatellitePointObject point;
        public bool bought = false;
        public PlainLineMesh tail;

        /// <summary>
        /// Ring of tailLength positions keyed 0 to 7; tailStart is the head slot written on each
        /// UpdateTail.
        /// </summary>
        private SortedDictionary<int, Vector3D> tailPath;

        private int tailStart;
        private int tailLength = 8;
        /// <summary>
        /// Countdown of calls that IsActive still treats as visible; each visible frame resets it
        /// to tailLength.
        /// </summary>
        private int tailWasVisible = 0;

        public override SkyObject SkyObject
        {
            get
            {
                return satellite;
            }
        }

        public void Create(Satellite satellite, Camera mainCamera, Camera hudCamera)
        {
            this.satellite = satellite;
            name = satellite.tag;

			// The point is shown and the model hidden at first; UpdateSurface later switches once
			// the model qualifies.
			if (point)
			{
				point.Init(satellite, transform, hudCamera);
                point.gameObject.SetActive(true);
			}

			if (model)
			{
				model.Init(satellite, transform, hudCamera);
				model.gameObject.SetActive(false);
			}

            if (tailPath == null) tailPath = new SortedDictionary<int, Vector3D>();
            // Every slot gets the current position, so all keys exist and the first trail has zero
            // length.
            for (int i = 0; i < tailLength; i++)
            {
                tailPath[i] = satellite.position;
            }

            // With point.PixelSize at 8, the line width is 4.
            tail.lineWidth = 0.5f * point.PixelSize;
        }

        /// <summary>
        /// Re-enabling restarts the fade from zero and collapses the trail onto the current
        /// position, so no streak spans the time the object was disabled.
        /// </summary>
        new private void OnEnable()
        {
            // restore tail
            if (tailPath != null && satellite != null)
            {
                alpha = 0.0f;
                for (int i = 0; i < tailLength; i++)
                {
                    tailPath[i] = satellite.position;
                }
            }
        }

        void UpdateTail(bool selected, bool isVisible)
        {
            // Any visible frame restarts the eight-call grace period.
            if (isVisible) tailWasVisible = tailLength;

            // update head
            tailPath[tailStart] = transform.localPosition;

            bool activity = IsActive;              
            // The trail is drawn only while the JD differs from the previous call; a tracked
            // satellite, a set States.isNow or an unchanged clock hides it.
            bool isActive = !selected && activity && !States.isNow && lastJD != SkyCore.navigator.JD;
            if (isActive)
            {
                // When the trail first appears, all slots take the current position, so it grows
                // from a single point.
                if (!tail.gameObject.activeSelf)
                {
                    tail.gameObject.SetActive(true);

                    // fill head positions
                    for (int i = 0; i < tailLength; i++)
                    {
                        tailPath[i] = transform.localPosition;
 				    }
                }

                // The slot after the head is the oldest: with tailStart 3, the head was just
                // written to slot 3, so the mesh starts at slot 4 and wraps round to 3.
                tail.GenerateMesh(tailPath, (tailStart + 1) % tailLength, tailLength, satellite.position);
			}
			else if (tail.gameObject.activeSelf)
                tail.gameObject.SetActive(false);

            // move forward a tail (reverse)
            tailStart++;
            // Advancing after the write means the next call overwrites the oldest slot.
            tailStart = tailStart % tailLength;

            // drop visibility counter
            tailWasVisible--;
            // Clamped so the counter stays at zero while the satellite remains invisible.
            if (tailWasVisible < 0) tailWasVisible = 0;
        }

        private void UpdateSurface(bool isVisible)
        {
            // optimization
            float pointPixelSize = point.PixelSize;
            float modelPixelSize = model.PixelSize;

            point.IsVisible = isVisible;
            model.IsVisible = isVisible;

            // The model needs a bought satellite and a model size of more than twice the 8-pixel
            // point: 20 px qualifies (16 < 20), but 12 px keeps the point.
            bool needPointSurface = pointPixelSize * 2f > modelPixelSize || !bought;
            if (needPointSurface)
                ChangeSurfaceState(false);

            // this code only for proper surface selection
            if (FeatureAvailability.SupportPreloadSelectedObject)
            {
                // While the point is shown, the model is preloaded if SkyCore.IsBusy reports this
                // satellite and released once it no longer does.
                if (needPointSurface)
                {
                    if (!model.IsReady && SkyCore.IsBusy(this.satellite))
                    {
                        model.Load();
                    }

                    if (model.IsReady && !SkyCore.IsBusy(this.satellite))
                    {
                        model.Unload();
                    }
                }
            }

            // parse visibility
            if (!needPointSurface && isVisible)
            {
                // star visible, load it
                if (!model.IsReady)
                {
                    // The point stays until a later call finds the model ready and switches it in.
                    model.Load();
                    needPointSurface = true;
                }
                else
                {
                    ChangeSurfaceState(true);
                }
            }

            // The satellite's reported size follows the surface actually chosen;
            // SatellitePointObject reads it to scale the point.
            satellite.PixelSize = (needPointSurface) ? pointPixelSize : modelPixelSize;
        }

        /// <summary>
        /// Each branch acts only on a real change, so repeated calls with the same state leave the
        /// objects as they are.
        /// </summary>
        private void ChangeSurfaceState(bool state)
        {            
            if (state)
            {
                if (model != null && !model.gameObject.activeSelf)
                {
                    // Colour and transform are set before the model is shown, so it appears with
                    // its current colour and pose.
                    point.gameObject.SetActive(!state);
                    model.UpdateColor(modelColor);
                    model.UpdateTransformation();                
                    model.gameObject.SetActive(state);
                }
            }
            else
            {
                if (model != null && model.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                    model.gameObject.SetActive(state);
                    // The model's resources are kept while SkyCore reports the satellite busy.
                    if (!SkyCore.IsBusy(this.satellite))
                    {
                        model.Unload();
                    }
                }
                else if (!point.gameObject.activeSelf)
                {
                    point.UpdateTransformation();
                    point.gameObject.SetActive(!state);
                }
            }
        }

        public void UpdateVisibility()
        {
            bool selected = SkyCore.skyViewer.GetTrackedObject == satellite;
            bool activity = IsActive;    
                   
            UpdateAlpha(selected, activity);

            // Toggles only when the fade state disagrees with activeSelf, and then sets it to
            // activity; a fading-out object stays active while alpha > 0 and is deactivated once
            // alpha reaches 0.
            if ((alpha > 0.0f || selected) != gameObject.activeSelf)
                gameObject.SetActive(activity);

            if (!gameObject.activeSelf)
                return;
            
            // Position, surfaces and trail are updated only while the object is active.
            transform.localPosition = satellite.position;

            bool isVisible = satellite.IsVisible;

            UpdateSurface(isVisible);
            UpdateTail(selected, isVisible);

            lastJD = SkyCore.navigator.JD;
        }

        private bool IsActive
        {
            get
            {
                // Active while visible or within the post-visibility grace period, and only while
                // IsValidTime holds.
                return (satellite.IsVisible || tailWasVisible > 0) && satellite.IsValidTime;
            }
        }

        private void UpdateAlpha(bool selected, bool activity)
        {
            Color spriteColor = pointColor;
            if (activity)
            {
                if (!selected)
                {
                    // Fade-in steps toward 1 by deltaTime/0.5 and fade-out steps toward 0 by
                    // deltaTime/0.1, so fading out is five times faster; opacity is alpha cubed
                    // times infoFade, so alpha 0.5 gives 0.125 of infoFade.
                    MathEx.go_to(ref alpha, 1.0f, Time.deltaTime / 0.5f);
                    spriteColor.a = alpha * alpha * alpha * States.infoFade;
                }
                else
                {
                    // A tracked satellite skips the fade and uses infoFade directly.
                    alpha = States.infoFade;
                    spriteColor.a = alpha;
                }
            }
            else
            {
                MathEx.go_to(ref alpha, 0.0f, Time.deltaTime / 0.1f);
                spriteColor.a = alpha * alpha * alpha;
                spriteColor.a *= States.infoFade;
            }

            // The tail and point colours are pushed only when the computed point colour differs
            // from the last one; the tail keeps its own RGB and takes the same opacity.
            if (spriteColor != this.spriteColor)
            {
                this.spriteColor = spriteColor;
                Color tailColor = this.tailColor;
                tailColor.a = spriteColor.a;
                tail.lineColor = tailColor;

                // satellite color from surface
                if (selected)
                    this.spriteColor.a = 1.0f;

                point.UpdateColor(this.spriteColor);
            }
        }

        /// <summary>
        /// Stores the palette. The model gets its colour at once, while the point and tail colours
        /// are applied by UpdateAlpha when its computed colour next changes.
        /// </summary>
        public void UpdateColors(Color pointColor, Color tailColor, Color modelColor)
        {
            this.pointColor = pointColor;
            this.tailColor = tailColor;
            this.modelColor = modelColor;

            if (null != model)
            {
                model.UpdateColor(modelColor);
            }
        }

        /// <summary>
        /// On resume, the fade restarts and the trail collapses onto the current position, as in
        /// OnEnable.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                alpha = 0.0f;

                for (int i = 0; i < tailLength; i++)
                {
                    tailPath[i] = transform.localPosition;
                }
            }
        }

    }
}
