/*
 * Keeps a constellation's artwork object and line graph alive under this object, and chooses each
 * frame which constellation to show. Update picks a candidate: either the selection or the
 * constellation closest to the view center. It re-evaluates the candidate only after the previous
 * one has held for a while, and it creates a ConstellationGameObject and a StarGraph for it from
 * the two prefabs when none exists yet. UpdateBrightness then fades every existing entry toward
 * lit or dark and destroys those that have finished fading out. Colors come from the Styles
 * service and are refreshed whenever its mode changes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Lib;

namespace Evrerel.StarWalk {

    public class ConstellationsScript : MonoBehaviour {

        public GameObject basePrefab;
        public GameObject graphPrefab;
        /// <summary>
        /// Live image objects per constellation. Update adds entries and UpdateBrightness removes
        /// them once they are invisible.
        /// </summary>
        public Dictionary<Constellation, ConstellationGameObject> gameObjects =
            new Dictionary<Constellation, ConstellationGameObject>();
        public Dictionary<Constellation, StarGraph> starGraphs =
            new Dictionary<Constellation, StarGraph>();
        
        /// <summary>
        /// The candidate from the previous frame; a different candidate resets visibleTimer.
        /// </summary>
        private Constellation lastNearest = null;
        /// <summary>
        /// Fraction of the hold time the current candidate has lasted; the candidate is only
        /// re-evaluated once this exceeds 1.
        /// </summary>
        private float visibleTimer = 0;
        private const float VisibilityTime = 1.5f;
        private Color imageColor;
        private Color linesColor;
        /// <summary>
        /// These lists are filled during the dictionary loops and drained afterwards, because a
        /// Dictionary cannot be modified while it is being enumerated.
        /// </summary>
        private List<Constellation> imagesToRemove =
            new List<Constellation>();
        private List<Constellation> linesToRemove =
            new List<Constellation>();
        /// <summary>
        /// Direction cache for GetNearestConstellation; entries are never refreshed, so it relies
        /// on constellation directions staying fixed.
        /// </summary>
        private Dictionary<SkyObject, Vector3> cacheDir =
            new Dictionary<SkyObject, Vector3>();

        // Use this for initialization
        void Start() {
            // Colors are re-read on every mode change as well as once at start.
            Styles.Instance.OnModeChanged += UpdateColors;
            UpdateColors();
        }

        // Update is called once per frame
        void Update() {
            // Keeps last frame's candidate unless the hold timer has run out.
            Constellation nearest = lastNearest;
            var selected = SkyCore.selection.GetSelectedObject as Constellation;
            // Re-evaluation order: during an info transition (infoFade below 1) the selection wins
            // outright, even if it is null. Otherwise a selected constellation wins if it has no
            // image yet or is visible. Otherwise, when either layer is enabled, the constellation
            // closest to the screen center wins. With no layer enabled and no eligible selection,
            // the previous candidate is kept.
            if (visibleTimer > 1) {
                if (States.infoFade < 1) {
                    nearest = selected;
                } else if (selected != null &&
                    (!gameObjects.ContainsKey(selected) || selected.IsVisible)) {
                    nearest = selected;
                } else if (States.isConstellationImageVisible ||
                    States.isConstellationLinesVisible) {
                    nearest = GetNearestConstellation();
                }
            }
            if (lastNearest == nearest) {
                // The frame time is floored at 0.05 s. At 60 fps each frame adds 0.05/1.5 ≈ 0.033,
                // so the timer passes 1 after about 31 frames (about half a second). At 10 fps
                // each frame adds 0.1/1.5 and it takes about 1.6 s.
                visibleTimer += Mathf.Max(0.05f, Time.deltaTime) / VisibilityTime;
            } else {
                lastNearest = nearest;
                visibleTimer = 0;
            }

            bool isSelectedVisible = IsSelectedVisible(selected);
            bool isAnimating = SkyCore.skyViewer.IsAnimating;
            
            // The selection always gets its image. Another candidate gets one only when the
            // selection is not visible, the sky view is not animating and the image layer is on.
            bool showImage = nearest == selected || (!isSelectedVisible &&
                                                     !isAnimating &&
                                                     States.isConstellationImageVisible);
            // Creation is lazy and happens once per constellation; an existing entry is reused
            // even while it is fading out.
            if (nearest != null && showImage) {
                if (!gameObjects.ContainsKey(nearest)) {
                    var instance = ((GameObject)Instantiate(basePrefab)).
                        GetComponent<ConstellationGameObject>();
                    instance.transform.parent = transform;
                    instance.Create(nearest);
                    gameObjects[nearest] = instance;
                }
            }
            // Same rule as showImage, but gated by the lines layer.
            bool showLines = nearest == selected || (!isSelectedVisible &&
                                                     !isAnimating &&
                                                     States.isConstellationLinesVisible);
            if (showLines && nearest != null) {
                if (!starGraphs.ContainsKey(nearest)) {
                    var instance = ((GameObject)Instantiate(graphPrefab)).
                        GetComponent<StarGraph>();
                    instance.transform.parent = transform;
                    instance.name = nearest.name + " graph";
                    instance.Set(nearest);
                    starGraphs[nearest] = instance;
                }
            }
            // Runs every frame, also when nothing is chosen, so that existing entries can fade
            // out.
            UpdateBrightness(nearest, selected);
        }

        /// <summary>
        /// Drives every live image and graph toward lit (1) or dark (0). An entry stays active
        /// while it is wanted or while its fade value is above zero, so switching it off lets it
        /// fade before it is destroyed. In info mode only the selected constellation is lit.
        /// </summary>
        private void UpdateBrightness(Constellation nearest, SkyObject selected) {
            UpdateEqualModels(nearest, selected);
            bool isSelectedVisible = IsSelectedVisible(selected);
            foreach (var kvp in gameObjects) {
                var constellation = kvp.Key;
                var shouldBeVisible = constellation == selected ||
                    (constellation == nearest && !isSelectedVisible &&
                     States.isConstellationImageVisible);
                var isLit = shouldBeVisible &&
                    (constellation == selected || States.isConstellationImageVisible ||
                     !States.isConstellationLinesVisible);
                if (States.isInfoMode) {
                    isLit = constellation == selected;
                }
                var go = kvp.Value;
                go.UpdateBrightness(isLit ? 1 : 0, imageColor);
                // The constellation's own brightness, not a value on the game object, decides
                // whether the fade-out has finished.
                var isVisible = shouldBeVisible || constellation.brightness > 0;
                if (go.gameObject.activeSelf != isVisible) {
                    go.gameObject.SetActive(isVisible);
                }
                if (!isVisible) {
                    go.imageLodLoading = false;
                    imagesToRemove.Add(constellation);
                }
            }
            foreach (var kvp in starGraphs) {
                var constellation = kvp.Key;
                var shouldBeVisible = constellation == selected ||
                    (constellation == nearest && !isSelectedVisible &&
                     States.isConstellationLinesVisible);
                var isLit = shouldBeVisible &&
                    (constellation == selected || States.isConstellationLinesVisible);
                if (States.isInfoMode) {
                    isLit = constellation == selected;
                }
                var go = kvp.Value;
                go.UpdateBrightness(isLit ? 1 : 0);
                // The graph's alpha is advanced by StarGraph.UpdateBrightness just above; reaching
                // 0 marks the end of its fade-out.
                var isVisible = shouldBeVisible || go.alpha > 0;
                if (go.gameObject.activeSelf != isVisible) {
                    go.gameObject.SetActive(isVisible);
                }
                if (!isVisible) {
                    linesToRemove.Add(constellation);
                }
            }
            // Removing the key lets Update create a fresh instance if the constellation is chosen
            // again.
            if (imagesToRemove.Count > 0) {
                foreach (var constellation in imagesToRemove) {
                    Destroy(gameObjects[constellation].gameObject);
                    gameObjects.Remove(constellation);
                }
                imagesToRemove.Clear();
            }
            if (linesToRemove.Count > 0) {
                foreach (var constellation in linesToRemove) {
                    Destroy(starGraphs[constellation].gameObject);
                    starGraphs.Remove(constellation);
                }
                linesToRemove.Clear();
            }
        }

        private bool IsEquelModel(Constellation nearest, SkyObject selected) {
            var c = selected as Constellation;
            return c != null && nearest != null && nearest != c &&
                nearest.model == c.model;
        }
        
        /// <summary>
        /// False when nothing is selected or the selection is not a constellation.
        /// </summary>
        private bool IsSelectedVisible(SkyObject selected) {
            var constellation = selected as Constellation;
            if (constellation == null) {
                return false;
            }
            return constellation.IsVisible;
        }

        /// <summary>
        /// Looks at the nearest candidate when the image layer is on, otherwise at the selected
        /// constellation. It then looks for another image with the same model that is still lit
        /// (brightness above zero). The first such image found passes its ImageLodMesh to the
        /// candidate's object with argument 1 and sets it on itself with argument 0. Nothing
        /// happens if the candidate has no image object yet.
        /// </summary>
        private void UpdateEqualModels(Constellation nearest, SkyObject selected) {
            var constellation = States.isConstellationImageVisible ?
                nearest : selected as Constellation;
            if (constellation == null) {
                return;
            }
            ConstellationGameObject litSameModel = null;
            foreach (var kvp in gameObjects) {
                var other = kvp.Key;
                if (other == constellation || other.brightness <= 0 ||
                    other.model != constellation.model) {
                    continue;
                }
                litSameModel = kvp.Value;
                break;
            }
            if (null == litSameModel) {
                return;
            }
            ConstellationGameObject cgo;
            if (!gameObjects.TryGetValue(constellation, out cgo)) {
                return;
            }
            cgo.SetLodMesh(litSameModel.ImageLodMesh, 1);
            litSameModel.SetLodMesh(litSameModel.ImageLodMesh, 0);

        }

        /// <summary>
        /// Reads both colors from the current style; imageColor is handed to every image object on
        /// each UpdateBrightness call.
        /// </summary>
        private void UpdateColors() {
            var lineColor = Styles.Instance.ColorByKey("objectConstellationLines");
            var image_color = Styles.Instance.ColorByKey("objectConstellationImage");
            if (!lineColor.Equals(linesColor) ||
                !image_color.Equals(imageColor)) {
                linesColor = lineColor;
                imageColor = image_color;
            }
        }
        
        /// <summary>
        /// Returns the constellation whose direction has the largest dot product with the
        /// view-center direction, which is the smallest angle, provided that dot exceeds the
        /// viewer's UniversalDot. Otherwise it returns null. With a threshold of 0.9, scores of
        /// 0.93 and 0.97 yield the 0.97 one, and a best score of 0.85 yields null.
        /// </summary>
        private Constellation GetNearestConstellation() {
            Constellation nearest = null;
            var minAngle = (float)SkyCore.skyViewer.UniversalDot;
            // The screen center (zero in centered screen coordinates) is turned into a unit world
            // direction using the current rotation and tangent.
            var target = (Vector3)MathEx.ScreenCenteredToWorldPoint(
                Vector3D.zero, SkyCore.skyViewer.Rotation,
                SkyCore.skyViewer.Tan).normalized;
            foreach (var constellation in SkyCore.objects.constellations) {
                Vector3 dir;
                if (!cacheDir.TryGetValue(constellation, out dir)) {
                    dir = (Vector3)constellation.direction;
                    cacheDir[constellation] = dir;
                }
                float dot = Vector3.Dot(dir, target);
                if (dot > minAngle) {
                    minAngle = dot;
                    nearest = constellation;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The id is used directly as the index into the constellation collection.
        /// </summary>
        public Constellation GetConstellation(int id) {
            return SkyCore.objects.constellations[id];
        }
    }
}
