/*
 * Builds and animates the star-and-line figure of one constellation. Set must be called first. It
 * places the stars along their sky directions at compressed fake distances and orders them outward
 * from the star nearest the constellation's center in timed steps. It then writes three meshes:
 * star quads, line quads and a hundred random background stars, whose per-vertex data carries
 * sizes and reveal delays. Each frame, UpdateBrightness moves alpha toward a target set by the
 * owning script, and Update follows the observer and feeds fades, sizes, widths and clocks into
 * the three materials. Update also plays a sound as each step of the selection animation passes.
 */
using System;
using Evrerel.Lib;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

using SW = Evrerel.StarWalk;

public class StarGraph : MonoBehaviour {
    private SW.Constellation constellation;
    private Transform Vertices;
    private Transform Lines;
    private Transform FakeStars;

    /// <summary>
    /// Fade level written by UpdateBrightness; the owner destroys the graph once it is 0 and no
    /// longer wanted. Update uses exactly 1 and exactly 0 as the moments to start and reset its
    /// animation clocks.
    /// </summary>
    [HideInInspector]
    public float alpha;

    /// <summary>
    /// Midpoint and half-extent of the fake star distances along the constellation's direction;
    /// they feed the line material and the mesh bounds.
    /// </summary>
    private Vector3D constellationCenter = Vector3D.zero;
    private double constellationRadius;
    /// <summary>
    /// Point halfway between constellationCenter and the point at MagicDistance along the
    /// constellation direction; it also centers the background stars.
    /// </summary>
    [HideInInspector]
    public Vector3D rotationCenter = Vector3D.zero;
    
    private Graph<SW.Star> graph;
    /// <summary>
    /// Real star distances: min and max bracket the set, and the median splits it into two halves
    /// that FakeDistance maps linearly.
    /// </summary>
    private double minParsecDistance = Double.PositiveInfinity, maxParsecDistance, medianParsecDistance;
    private double distanceCoef1, distanceCoef2;
    private Dictionary<SW.Star, Vector3> starPos = new Dictionary<SW.Star, Vector3>();
    /// <summary>
    /// Extremes of the negated magnitude, so maxMagnitude belongs to the brightest star.
    /// </summary>
    private double minMagnitude = Double.PositiveInfinity, maxMagnitude = Double.NegativeInfinity;

    /// <summary>
    /// Corner UVs of one atlas cell, in the same corner order as the quad vertices.
    /// </summary>
    private Vector2[] uvTemplate = new[] {
        new Vector2(0, 0), new Vector2(0, 1),
        new Vector2(1, 0), new Vector2(1, 1) };

    /// <summary>
    /// AnimationTime caps the whole stepped reveal; StepTime caps each single step.
    /// </summary>
    private float AnimationTime = 1.5f, StepTime = 0.15f;
    /// <summary>
    /// Realtime stamps of when the graph became fully visible, and fully visible while selected; 0
    /// means not started.
    /// </summary>
    private float visibilityAnimationTime = 0, selectionAnimationTime = 0;
    private float stepTime;
    /// <summary>
    /// After Set, the highest reveal step given to any star.
    /// </summary>
    private int Depth;
    /// <summary>
    /// Reveal step per star, built first as a breadth-first level and then renumbered.
    /// </summary>
    private Dictionary<SW.Star, int> starOrder = new Dictionary<SW.Star, int>();

    /// <summary>
    /// Number of reveal steps that have already been accompanied by a sound.
    /// </summary>
    private int soundTrack = 0;
    
    public float starBaseScale = 5f;
    public float starSelectedScale = 20f;
    public float starInfoScale = 24f;
    
    public float lineBaseWidth = 1.5f;
    public float lineSelectedWidth = 3f;
    
    public float lineBaseAlpha = 0.4f;
    public float lineInfoAlpha = 0.2f;
    public float lineOffset = 4f;
    public float lineFade = 40f;
    
    public void Set(SW.Constellation constellation) {
        this.constellation = constellation;

        // Vertices are the stars; arcs are the star pairs drawn as lines.
        graph = SW.ObjectsDB.GetStarsPairs(constellation);
        Vertices = transform.Find("Vertices");
        Lines = transform.Find("Lines");
        FakeStars = transform.Find("FakeStars");

        int vertCount = graph.vertices.Count, arcsCount = graph.arcs.Count;

        // Reset so that a repeated Set starts from fresh extremes.
        minParsecDistance = Double.PositiveInfinity;
        maxParsecDistance = 0;
        minMagnitude = Double.PositiveInfinity;
        maxMagnitude = Double.NegativeInfinity;
        var parsecs = new List<double>();
        for (int i = 0; i != vertCount; i++) {
            var star = graph.vertices[i];
            var d = star.distance;
            minParsecDistance = Math.Min(minParsecDistance, d);
            maxParsecDistance = Math.Max(maxParsecDistance, d);
            parsecs.Add(d);

            var mag = -star.magnitude;
            minMagnitude = Math.Min(minMagnitude, mag);
            maxMagnitude = Math.Max(maxMagnitude, mag);
        }
        // Ascending sort. The median index below needs at least one vertex, since an empty list
        // has no element at vertCount / 2.
        parsecs.Sort((x, y) => Math.Sign(x - y));
        medianParsecDistance = parsecs[vertCount / 2];

        // Each half of the distance range, below and above the median, is stretched linearly onto
        // 2 × RadiusInScene. A span of 1 is used when a half is empty, to avoid dividing by zero.
        double lowerSpan = medianParsecDistance - minParsecDistance,
            upperSpan = maxParsecDistance - medianParsecDistance;
        var targetDistance = 2 * constellation.RadiusInScene;
        distanceCoef1 = targetDistance / (lowerSpan > 0 ? lowerSpan : 1);
        distanceCoef2 = targetDistance / (upperSpan > 0 ? upperSpan : 1);

        starPos.Clear();
        var dirs = new Dictionary<SW.Star, Vector3>();
        // Each star keeps its real direction from the graph's origin; only its distance is
        // replaced.
        for (int i = 0; i != vertCount; i++) {
            var star = graph.vertices[i];
            dirs[star] = (Vector3)star.direction;
            starPos[star] = dirs[star] * (float)FakeDistance(star.distance);
        }

        // With distances 10, 20 and 100, FakeDistance gives base, base + T and base + 2T (T = 2 ×
        // RadiusInScene). The center is therefore at base + T along the constellation direction,
        // and the radius is T.
        double closestPos = FakeDistance(minParsecDistance), furthestPos = FakeDistance(maxParsecDistance);
        Vector3D constDir = constellation.direction;
        constellationCenter = constDir * ((furthestPos + closestPos)/2);
        constellationRadius = (furthestPos - closestPos)/2;

        Vector3D endOfBead = constDir * SW.ConstellationGameObject.MagicDistance;
        rotationCenter = (endOfBead + constellationCenter)/2;

        // Assigned by hand to the star and line meshes, so culling uses this box, ten radii wide
        // per axis around the center; a zero radius collapses it to a point.
        var constellationBounds = new Bounds((Vector3)constellationCenter,
                                             (Vector3)(Vector3D.one * 10 * constellationRadius));

        SW.Star center = null;
        float centerAngle = float.PositiveInfinity;
        var target = (Vector3)constDir;
        // The squared chord between unit directions grows with the angle, so the smallest value
        // marks the star nearest the constellation's direction.
        foreach (var star in starPos.Keys) {
            var angle = (target - dirs[star]).sqrMagnitude;
            if (centerAngle > angle) {
                centerAngle = angle;
                center = star;
            }
        }

        starOrder.Clear();
        Depth = 0;
        // Ordering runs only with two or more stars.
        if (center != null && vertCount > 1) {
            starOrder[center] = 0;
            var ordered = 1;
            // Breadth-first layering over undirected arcs. Each pass gives Depth only to unordered
            // neighbours of stars from earlier passes, because stars assigned in this pass have
            // order equal to Depth, not below it. If a pass adds nothing, the graph is
            // disconnected, and the first unordered vertex in list order is seeded at Depth so the
            // loop always progresses.
            while(ordered < vertCount) {
                Depth++;
                foreach (var pair in graph.arcs) {
                    if (starOrder.ContainsKey(pair.Key) && starOrder[pair.Key] < Depth &&
                        !starOrder.ContainsKey(pair.Value)) {
                        starOrder[pair.Value] = Depth;
                    }
                    if (starOrder.ContainsKey(pair.Value) && starOrder[pair.Value] < Depth &&
                        !starOrder.ContainsKey(pair.Key)) {
                        starOrder[pair.Key] = Depth;
                    }
                }
                if (starOrder.Count == ordered) {
                    foreach (var star in graph.vertices) {
                        if (!starOrder.ContainsKey(star)) {
                            starOrder[star] = Depth;
                            break;
                        }
                    }
                }
                ordered = starOrder.Count;
            }
            // Vertices are now listed by level; the renumbering, the mesh order and GetStars all
            // use this order.
            graph.vertices.Sort((x, y) => Math.Sign(starOrder[x] - starOrder[y]));

            // The step advances at each new level and also whenever the integer proportion i ×
            // vert / (vertCount − 1) passes the current step, so the final step count is at least
            // min(8, vertCount − 1). With five stars at levels 0,1,1,1,1, vert is 4, the
            // proportion equals i, and the stars get steps 0,1,2,3,4.
            var vert = Math.Min(8, vertCount - 1);
            Depth = 0;
            for (int i = 0, last = 0; i != vertCount; i++) {
                var star = graph.vertices[i];
                var order = starOrder[star];
                float proportionalDepth = i * vert / (vertCount - 1);
                if (order > last || proportionalDepth > Depth) {
                    Depth++;
                }
                starOrder[star] = Depth;
                last = order;
            }
        }
        // Keeps the whole reveal within AnimationTime. With Depth 4 the limit is 1.5 / 5 = 0.3, so
        // StepTime 0.15 wins; with Depth 14 each step is 0.1.
        stepTime = Mathf.Min(StepTime, AnimationTime / (Depth + 1));
        visibilityAnimationTime = selectionAnimationTime = 0;
        soundTrack = 0;

        // An existing mesh is cleared and reused, so calling Set again replaces the geometry.
        var vertsFilter = Vertices.GetComponent<MeshFilter>();
        if (vertsFilter.mesh == null) {
            vertsFilter.mesh = new Mesh();
        } else {
            vertsFilter.mesh.Clear();
        }
        var mv = new Vector3[4 * vertCount];
        var mn = new Vector3[4 * vertCount];
        var muv = new Vector2[4 * vertCount];
        var mi = new int[6 * vertCount];
        // Each star is a quad of four vertices at the same position. The corner sign and size go
        // into the normal's x and y, and the star's reveal delay goes into z.
        for (int i = 0; i != vertCount; i++) {
            var star = graph.vertices[i];

            var v = starPos[star];
            mv[i * 4 + 0] = v;
            mv[i * 4 + 1] = v;
            mv[i * 4 + 2] = v;
            mv[i * 4 + 3] = v;
            

            // Size runs from 0.5 for the dimmest star to 1.5 for the brightest, and is 1 when all
            // magnitudes are equal.
            var scale = 1f;
            if (maxMagnitude > minMagnitude) {
                scale = (float) (0.5f + (-star.magnitude - minMagnitude) / (maxMagnitude - minMagnitude));
            }

            // At step 2 with stepTime 0.15, the star appears after 0.45.
            var offset = (starOrder[star] + 1) * stepTime;
            mn[i * 4 + 0] = new Vector3(-scale, -scale, offset);
            mn[i * 4 + 1] = new Vector3(-scale, scale, offset);
            mn[i * 4 + 2] = new Vector3(scale, -scale, offset);
            mn[i * 4 + 3] = new Vector3(scale, scale, offset);

            // The B−V color picks one cell of an atlas two cells wide and four tall; u is halved
            // and v quartered around the corner template.
            var cindex = SW.SkyUtils.ColorIndexFromBV(star.bv)/16;
            for (int j = 0; j != 4; j++) {
                muv[i * 4 + j] = new Vector2(
                    0.5f * (uvTemplate[j].x + cindex / 4),
                    0.25f * (uvTemplate[j].y + 3 - cindex % 4));
            }
        }
        // Two triangles per quad, (0,1,2) and (2,1,3), share the 1–2 diagonal.
        for (int i = 0; i != vertCount; i++) {
            mi[6 * i + 0] = 4 * i + 0;
            mi[6 * i + 1] = 4 * i + 1;
            mi[6 * i + 2] = 4 * i + 2;
            mi[6 * i + 3] = 4 * i + 2;
            mi[6 * i + 4] = 4 * i + 1;
            mi[6 * i + 5] = 4 * i + 3;
        }
        vertsFilter.mesh.vertices = mv;
        vertsFilter.mesh.normals = mn;
        vertsFilter.mesh.uv = muv;
        vertsFilter.mesh.triangles = mi;
        vertsFilter.mesh.bounds = constellationBounds;

        var linesFilter = Lines.GetComponent<MeshFilter>();
        if (linesFilter.mesh == null) {
            linesFilter.mesh = new Mesh();
        } else {
            linesFilter.mesh.Clear();
        }
        var lv = new Vector3[4 * arcsCount];
        var ln = new Vector3[4 * arcsCount];
        var luv = new Vector2[4 * arcsCount];
        var luv2 = new Vector2[4 * arcsCount];
        var li = new int[6 * arcsCount];
        for (int i = 0; i != arcsCount; i++) {
            var from = graph.arcs[i].Key;
            var to = graph.arcs[i].Value;

            // Orients each line from the star revealed earlier to the later one, so lines grow
            // outward.
            if (starOrder[from] > starOrder[to]) {
                from = graph.arcs[i].Value;
                to = graph.arcs[i].Key;
            }

            // The start point goes in the position and the end point in the normal. The corner
            // signs go in the first UV set and both endpoints' reveal delays in the second.
            var v = starPos[from];
            lv[i * 4 + 0] = v;
            lv[i * 4 + 1] = v;
            lv[i * 4 + 2] = v;
            lv[i * 4 + 3] = v;

            var m = starPos[to];
            ln[i * 4 + 0] = m;
            ln[i * 4 + 1] = m;
            ln[i * 4 + 2] = m;
            ln[i * 4 + 3] = m;

            luv[i * 4 + 0] = new Vector2(-1, -1);
            luv[i * 4 + 1] = new Vector2(-1, 1);
            luv[i * 4 + 2] = new Vector2(1, -1);
            luv[i * 4 + 3] = new Vector2(1, 1);
            
            var offset = new Vector2(starOrder[from] + 1, starOrder[to] + 1) * stepTime;
            luv2[i * 4 + 0] = offset;
            luv2[i * 4 + 1] = offset;
            luv2[i * 4 + 2] = offset;
            luv2[i * 4 + 3] = offset;
        }
        for (int i = 0; i != arcsCount; i++) {
            li[6 * i + 0] = 4 * i + 0;
            li[6 * i + 1] = 4 * i + 1;
            li[6 * i + 2] = 4 * i + 2;
            li[6 * i + 3] = 4 * i + 2;
            li[6 * i + 4] = 4 * i + 1;
            li[6 * i + 5] = 4 * i + 3;
        }
        linesFilter.mesh.vertices = lv;
        linesFilter.mesh.normals = ln;
        linesFilter.mesh.uv = luv;
        linesFilter.mesh.uv1 = luv2;
        linesFilter.mesh.triangles = li;
        linesFilter.mesh.bounds = constellationBounds;

        var fakeStarsFilter = FakeStars.GetComponent<MeshFilter>();
        if (fakeStarsFilter.mesh == null) {
            fakeStarsFilter.mesh = new Mesh();
        } else {
            fakeStarsFilter.mesh.Clear();
        }
        // A hundred quads are scattered uniformly in a cube of half-size 0.75 × the center's
        // distance, around rotationCenter. Each Set makes a new random layout.
        var fdist = constellationCenter.magnitude * 0.75;
        var fsv = new Vector3[100 * 4];
        var fsuv = new Vector2[100 * 4];
        var fsi = new int[100 * 6];
        var fspos = (Vector3)rotationCenter;
        for (int i = 0; i != 100; i++) {
            var rand = new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f));

            var v = rand * (float)fdist + fspos;
            fsv[i * 4 + 0] = v;
            fsv[i * 4 + 1] = v;
            fsv[i * 4 + 2] = v;
            fsv[i * 4 + 3] = v;

            // The fourth power skews sizes small: random values below about 0.67, roughly two
            // thirds, fall under the 0.2 floor and get the minimum size.
            var rNum = Mathf.Pow(Random.Range(0f, 1f), 4);
            var scale = starInfoScale * Mathf.Clamp(rNum, 0.2f, 1);
            fsuv[i * 4 + 0] = new Vector2(-scale, -scale);
            fsuv[i * 4 + 1] = new Vector2(-scale, scale);
            fsuv[i * 4 + 2] = new Vector2(scale, -scale);
            fsuv[i * 4 + 3] = new Vector2(scale, scale);
        }
        for (int i = 0; i != 100; i++) {
            fsi[6 * i + 0] = 4 * i + 0;
            fsi[6 * i + 1] = 4 * i + 1;
            fsi[6 * i + 2] = 4 * i + 2;
            fsi[6 * i + 3] = 4 * i + 2;
            fsi[6 * i + 4] = 4 * i + 1;
            fsi[6 * i + 5] = 4 * i + 3;
        }
        fakeStarsFilter.mesh.vertices = fsv;
        fakeStarsFilter.mesh.uv = fsuv;
        fakeStarsFilter.mesh.triangles = fsi;
        // Unlike the other two meshes, these bounds come from the vertex positions.
        fakeStarsFilter.mesh.RecalculateBounds();
    }

    /// <summary>
    /// Piecewise-linear map. The part of the distance up to the median is shifted by the minimum
    /// and scaled by distanceCoef1; the part above the median is scaled by distanceCoef2. A base of
    /// MagicDistance × (1 + 0.25 × scale) is then added. For 100 with a median of 20 and a minimum
    /// of 10, x = 10 × T/10 = T and y = 80 × T/80 = T.
    /// </summary>
    private double FakeDistance(double distance) {
        double x = Math.Min(distance, medianParsecDistance), y = distance - x;
        x -= minParsecDistance;
        x *= distanceCoef1;
        y *= distanceCoef2;
        double bead = 1 + constellation.scale * 0.25;
        return x + y + SW.ConstellationGameObject.MagicDistance * bead;
    }

    /// <summary>
    /// The owner calls this each frame with 1 or 0; the step passed to MathEx.go_to is the frame
    /// time floored at 0.05.
    /// </summary>
    public void UpdateBrightness(float target) {
        MathEx.go_to(ref alpha, target, Mathf.Max(0.05f, Time.deltaTime));
    }

    // Update is called once per frame
    void Update () {
        // Keeps the graph's origin on the observer, since the star positions are laid out along
        // sky directions from that origin.
        transform.position = (Vector3) SW.SkyCore.navigator.GetObserverPosition();

        Color color = SW.States.IsNightMode ? Color.red : Color.white;
        
        // Maps a field of view of 0.01…1 onto 0…1 (0.505 gives 0.5), then scales by alpha.
        float fadeByFOV = Mathf.Clamp01((float)((SW.SkyCore.skyViewer.UniversalFieldOfView - 0.01)/0.99)) *
            alpha;
        float fadeByStars = constellation.ScaleBrightness * alpha;
        float fadeFakeStars = 0;
        // While the info view opens on this constellation, stars and lines blend toward full
        // strength and the background stars toward 0.8 as infoFade falls. Elsewhere the fades are
        // multiplied by infoFade⁴, so an infoFade of 0.5 leaves 0.0625.
        if (SW.States.infoFade < 1 && SW.SkyCore.infoCamera.skyObject == constellation) {
            fadeByFOV = fadeByFOV * SW.States.infoFade + 1 - SW.States.infoFade;
            fadeByStars = fadeByStars * SW.States.infoFade + 1 - SW.States.infoFade;
            fadeFakeStars = 0.8f * (1 - SW.States.infoFade);
        } else {
            var curve = Mathf.Pow(SW.States.infoFade, 4);
            fadeByFOV *= curve;
            fadeByStars *= curve;
        }

        var selected = constellation == SW.SkyCore.selection.GetSelectedObject;
        // Clocks start once alpha is exactly 1 and are cleared at exactly 0, or for selection when
        // deselected, so they restart on every full fade-in.
        if (alpha == 1 && selected && selectionAnimationTime == 0) {
            selectionAnimationTime = Time.realtimeSinceStartup;
        } else if((alpha == 0 || !selected) && selectionAnimationTime > 0) {
            selectionAnimationTime = 0;
        }
        if (alpha == 1 && visibilityAnimationTime == 0) {
            visibilityAnimationTime = Time.realtimeSinceStartup;
        } else if(alpha == 0 && visibilityAnimationTime > 0) {
            visibilityAnimationTime = 0;
        }

        // With images shown, the animations start 0.25 s later. Elapsed times can be negative at
        // first, and the width formulas treat negative values like zero.
        var imageDelay = SW.States.isConstellationImageVisible ? 0.25f : 0;
        var visibilityTime = (visibilityAnimationTime > 0 ?
                              Time.realtimeSinceStartup - visibilityAnimationTime - imageDelay : 0);
        var selectionTime = (selectionAnimationTime > 0 ?
                             Time.realtimeSinceStartup - selectionAnimationTime - imageDelay : 0);

        // The brightest star's negated magnitude, clamped to −1…1, sets a size factor from 1
        // (magnitude 1 or fainter) to 1.25 (magnitude −1 or brighter).
        var scaleMag = MathEx.clamp(maxMagnitude, -1, 1);
        var scale = 1.25 * (scaleMag + 1) + 1 * (1 - scaleMag);
        scale /= 2;
        var pixelScale = (1 + 2.5 * SW.SkyCore.skyViewer.Scale) * Utils.PixelScale(1);
        scale *= pixelScale * (1 + 0.25f * SW.States.magnitude);

        var baseScaleVal = starBaseScale * scale;
        var infoScaleVal = starSelectedScale * scale;
        var angleScale = starInfoScale * pixelScale;
        // Blends the selected star size at infoFade 1 with the info-view size at infoFade 0.
        var animScale = infoScaleVal * SW.States.infoFade + angleScale * (1 - SW.States.infoFade);
        Vertices.renderer.material.SetFloat("_BaseScale", (float)baseScaleVal);
        Vertices.renderer.material.SetFloat("_SelectedScale", (float)animScale);
        Vertices.renderer.material.SetFloat("_MinStar", SW.States.infoFade);
        Vertices.renderer.material.SetFloat("_AnimationTime", selectionTime);
        Vertices.renderer.material.SetColor("_Color", color * fadeByFOV);

        // Widths start wide and settle. The base factor is 1.75 as the clock starts, 1.375 after
        // one second, and tends to 1; the selected factor runs 2.25, then 1.625, toward 1.
        var bw = lineBaseWidth * (visibilityTime > 0 ? (1.75f + visibilityTime)/(1 + visibilityTime) : 1);
        var sw = lineSelectedWidth * (selectionTime > 0 ? (2.25f + selectionTime) / (1 + selectionTime) : 1);
        Lines.renderer.material.SetFloat("_BaseWidth", bw * Utils.PixelScale(1));
        Lines.renderer.material.SetFloat("_SelectedWidth", sw * Utils.PixelScale(1));
        Lines.renderer.material.SetFloat("_StarOffset", lineOffset * Utils.PixelScale(1));
        Lines.renderer.material.SetFloat("_StarFade", lineFade * Utils.PixelScale(1));

        Vector3 dir = (Vector3)SW.SkyCore.skyViewer.ObserverDirection;
        Lines.renderer.material.SetVector("_CameraDir", dir);
        Lines.renderer.material.SetVector("_Center", (Vector3)constellationCenter);
        Lines.renderer.material.SetFloat("_Radius", (float)constellationRadius);
        Lines.renderer.material.SetFloat("_InfoFade", SW.States.infoFade);
        Lines.renderer.material.SetFloat("_Alpha", lineBaseAlpha * SW.States.infoFade +
                                                   lineInfoAlpha * (1 - SW.States.infoFade));
        Lines.renderer.material.SetFloat("_VisibilityTime", visibilityTime);
        Lines.renderer.material.SetFloat("_SelectionTime", selectionTime);
        Lines.renderer.material.SetColor("_Color", color * fadeByStars);

        FakeStars.renderer.material.SetFloat("_Scale", (float)pixelScale);
        FakeStars.renderer.material.SetColor("_Color", color * fadeFakeStars);

        // Counts how many steps of stepTime the selection animation has passed, capped at Depth +
        // 1. One sound plays whenever that count rose since the last frame, so several steps in
        // one frame still give one sound.
        if (selectionTime > 0 && stepTime > 0) {
            int newSoundTrack = Math.Min((int) (selectionTime / stepTime), Depth + 1);
            if (soundTrack < newSoundTrack) {
                Audio.PlayOneOfCategory("Stars");
            }
            soundTrack = newSoundTrack;
        }
    }

    /// <summary>
    /// Treats ray as a unit direction from rotationCenter, so dot is the distance along it to the
    /// point nearest constellationCenter. The square root adds a chord derived from the center's
    /// distance from the origin. The result is capped at 1.25 × rotationCenter's distance from the
    /// origin.
    /// </summary>
    public double FunCameraDistance(Vector3D ray) {
        var len = constellationCenter.magnitude;
        var dot = Vector3D.Dot(constellationCenter - rotationCenter, ray);
        var pos = rotationCenter + dot * ray;
        var distToCenter = (constellationCenter - pos).sqrMagnitude;
        return Math.Min(rotationCenter.magnitude*1.25, dot + Math.Sqrt(len * len - distToCenter));
    }

    /// <summary>
    /// Returns the graph's own list, in step order after Set.
    /// </summary>
    public List<SW.Star> GetStars() {
        return graph.vertices;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a star that is not in this graph.
    /// </summary>
    public Vector3D GetStarPos(SW.Star s) {
        return (Vector3D)starPos[s];
    }

}
