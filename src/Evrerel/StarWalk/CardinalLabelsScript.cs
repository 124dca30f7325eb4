/*
 * Shows the four compass letters. Awake creates one inactive label per direction from a prefab,
 * with localized text. OnLayout projects a point in each direction onto the screen, shows the
 * labels whose box overlaps the screen, places and rotates them like captions, and fades them out
 * as sky scale grows.
 */
using UnityEngine;
using System;
using Evrerel.Lib;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class CardinalLabelsScript : Control
    {
        private SkyViewerScript skyViewer;
        private SpriteText[] labels = new SpriteText[4];
    
        public override void Awake()
        {
            base.Awake();

            skyViewer = SkyCore.skyViewer;

            String[] directionNames = {"North", "East", "South", "West"};
            String[] labelNames = {Localization.Localize("NORTH_LETTER"), Localization.Localize("EAST_LETTER"),
                                   Localization.Localize("SOUTH_LETTER"), Localization.Localize("WEST_LETTER")};

            UnityEngine.Object prefab = Resources.Load("Prefabs/Interface/CardinalLabel");
            for (int i = 0; i != 4; ++i)
            {
                GameObject obj = Instantiate(prefab) as GameObject;
                obj.name = "label" + directionNames[i];
                obj.transform.parent = gameObject.transform;
                obj.layer = gameObject.layer;
                labels[i] = obj.GetComponent<SpriteText>();
                labels[i].Text = labelNames[i];
                obj.SetActive(false);
            }
        }

        public override void OnLayout()
        {
            Vector3D observerPosition = SkyCore.navigator.GetObserverPosition();
            Vector3D direction = SkyCore.navigator.GetForwardDirection();
            Vector3D up = SkyCore.navigator.GetObserverUpDirection();

            Quaternion rot = Quaternion.Euler(0, 0, -skyViewer.ZAngleForCaptions());
            Vector2 size = labels[0].DesignSize * PixelScale;

            for (int i = 0; i != 4; ++i)
            {
                // Rotates the forward direction about the local up axis in 90° steps. The letter
                // order must match directionNames and labelNames.
                Vector3D point = QuaternionD.AngleAxis(Math.PI / 2 * i, up) * direction + observerPosition;

                Vector3D screen = MathEx.WorldToScreenPoint((point - skyViewer.ObserverCameraPosition).normalized, skyViewer.Rotation, skyViewer.Tan);
                // A label is shown while any part of its box overlaps the screen: its center must
                // be within half the screen plus half the label from the screen center.
                bool visible = screen.z > 0
                                && Math.Abs(screen.x - Screen.width / 2d) < Screen.width / 2d + size.x / 2
                                && Math.Abs(screen.y - Screen.height / 2d) < Screen.height / 2d + size.y / 2;

                if (visible)
                {
                    // Fades with the cube of scale: 0.1 gives 1 - 0.12 = 0.88, and from about 0.2
                    // upward it is 0. The result is then scaled by infoFade.
                    labels[i].alpha = (float)Math.Max(0, 1 - 120 * Math.Pow(skyViewer.Scale, 3)) * States.infoFade;
                    labels[i].BorderMin = (Vector2)(screen - (Vector3D)(size / 2)) / PixelScale;
                    labels[i].transform.rotation = rot;
                }

                // SetActive is called only when visibility changes.
                if (labels[i].gameObject.activeSelf != visible)
                    labels[i].gameObject.SetActive(visible);
            }
        }
    }
}
