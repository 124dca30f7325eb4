/*
 * Places text captions for sky objects and fades them in and out. Update refreshes the candidate
 * set at most once per second through RefreshInScreenList, which fills the shared want map (0 =
 * show, -1 = leaving, positive = covered) and returns unneeded captions to a pool. Every frame
 * OnLayoutFromUpdate runs RecalculateCaptions, CalculateIntersections and PutCaptions in that
 * order. The first projects each wanted object to a caption center and builds the sorted list, the
 * second raises want for captions that overlap a higher-ranked one, and the third moves each
 * caption's alpha toward its target. A cache of float directions, refreshed a few objects per
 * frame, keeps the in-screen test cheap.
 */
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Lib;
using Evrerel.StarWalk;
using UnityEngine;

public class CaptionsScript : Control
{
    SkyViewerScript skyViewer;
    SelectionScript selection;
    /// <summary>
    /// Live captions keyed by their object; entries leave only in RefreshInScreenList, which
    /// detaches their captions and puts them in captionsCache.
    /// </summary>
    Dictionary<SkyObject, Caption> captions = new Dictionary<SkyObject, Caption>();
    /// <summary>
    /// Per-object state shared by all passes: 0 means shown, a positive value is an overlap score
    /// and anything above intersectionLimit hides the caption, -1 means fading out or about to be
    /// recycled.
    /// </summary>
    Dictionary<SkyObject, int> want = new Dictionary<SkyObject, int>();

    DSOScript dsoScript;
    List<SkyObject> dsoObjects;
    List<SkyObject> starObjects;
    /// <summary>
    /// With 0, a single overlap lost to a higher-ranked caption is enough to hide a caption.
    /// </summary>
    int intersectionLimit = 0;
    /// <summary>
    /// unitOffset points along the caption's vertical axis for the current zAngle; orthUnitOffset
    /// is perpendicular to it.
    /// </summary>
    Vector2 unitOffset;
    Vector2 orthUnitOffset;
    /// <summary>
    /// Per-type screen offsets from an object to its caption center, indexed by (int)SkyObjectType
    /// and rewritten each frame by OnLayoutFromUpdate.
    /// </summary>
    List<Vector2> offsetFloat = new List<Vector2>();
    List<string> ctag = new List<string>();
    List<int> priority = new List<int>();
    /// <summary>
    /// Bordered screen rectangle that captions must fall inside; it stays zero until the first
    /// OnLayoutFromUpdate.
    /// </summary>
    Vector2 leftTop = Vector2.zero;
    Vector2 rightBottom = Vector2.zero;
    /// <summary>
    /// Captions built this frame, ordered by the projection of their center on unitOffset.
    /// </summary>
    List<Caption> sorted = new List<Caption>();
    /// <summary>
    /// Pool of detached captions that is used before any new prefab is instantiated.
    /// </summary>
    List<Caption> captionsCache = new List<Caption>();
    List<SkyObject> toRemove = new List<SkyObject>();
    float zAngle;

    /// <summary>
    /// Float copies of object directions. CalculateCaptionFloat fills missing entries and
    /// UpdateCache refreshes them round-robin, so candidates that are not yet captioned can be
    /// tested against an older direction.
    /// </summary>
    Dictionary<SkyObject, Vector3> cacheDirectionFloat = new Dictionary<SkyObject, Vector3>();

    /// <summary>
    /// Round-robin cursors that UpdateCache advances through each list.
    /// </summary>
    int planetUpdateIndex = 0;
    int meteorUpdateIndex = 0;
    int satelliteUpdateIndex = 0;

    /// <summary>
    /// Time of the last refresh.
    /// </summary>
    float refreshTime = 0f;

    /// <summary>
    /// Edge margin in design units; it is multiplied by PixelScale wherever pixels are needed.
    /// </summary>
    private Vector2 Border = new Vector2(12f, 12f);
    private float captionSizeYForPositioning = 12f;

    public Dictionary<SkyObject, Caption> Captions
    {
        get { return captions; }
    }

    public override void Awake()
    {
        base.Awake();

        // The lists are indexed by (int)SkyObjectType, so every type used below must cast to a
        // value under 12. Types that are not assigned keep a null tag and priority 0.
        for (int i = 0; i < 12; i++) {
            offsetFloat.Add(Vector2.zero);
            priority.Add(0);
            ctag.Add(null);
        }

        ctag[(int)SkyObjectType.Constellation] = "objectConstellationText";
        ctag[(int)SkyObjectType.Star] = "objectStarText";
        ctag[(int)SkyObjectType.DeepSpace] = "objectDSOText";
        ctag[(int)SkyObjectType.Asteroid] = "objectPlanetText";
        ctag[(int)SkyObjectType.Nebula] = "objectPlanetText";
        ctag[(int)SkyObjectType.Comet] = "objectPlanetText";
        ctag[(int)SkyObjectType.MeteorShower] = "objectMeteorText";
        ctag[(int)SkyObjectType.Planet] = "objectPlanetText";
        ctag[(int)SkyObjectType.Satellite] = "objectSatelliteText";

        // A lower number wins an overlap in IsCloser: constellations first, then planets,
        // satellites, stars, deep-space objects, and 5 for the rest.
        priority[(int)SkyObjectType.Constellation] = 0;
        priority[(int)SkyObjectType.DeepSpace] = 4;
        priority[(int)SkyObjectType.Star] = 3;
        priority[(int)SkyObjectType.Asteroid] = 5;
        priority[(int)SkyObjectType.Nebula] = 5;
        priority[(int)SkyObjectType.Comet] = 5;
        priority[(int)SkyObjectType.MeteorShower] = 5;
        priority[(int)SkyObjectType.Planet] = 1;
        priority[(int)SkyObjectType.Satellite] = 2;
    }

    void Start()
    {
        skyViewer = SkyCore.skyViewer;
        selection = SkyCore.selection;

        InfoCameraScript infoCamera = SkyCore.infoCamera;
        // Zooming out the info camera triggers a refresh at once instead of waiting up to a
        // second.
        infoCamera.infoCameraZoomedOut += () =>
        {
            RefreshInScreenList();
        };

        dsoScript = GameObject.Find("Sky/DeepSpaceObjects").GetComponent<DSOScript>();
        dsoObjects = new List<SkyObject>(SkyCore.objects.map[SkyObjectType.DeepSpace]);
        // Largest dimension first, so the capped deep-space pass in RefreshInScreenList labels the
        // biggest visible objects. The casts require every deep-space entry to be a
        // DeepSpaceObject.
        dsoObjects.Sort((x, y) => ((DeepSpaceObject)y).dimension.CompareTo(((DeepSpaceObject)x).dimension));

        starObjects = new List<SkyObject>(SkyCore.objects.map[SkyObjectType.Star]);
        // Ascending magnitude, so the star pass in RefreshInScreenList reaches the brightest stars
        // first.
        starObjects.Sort((x, y) => ((Star)x).magnitude.CompareTo(((Star)y).magnitude));
    }

    /// <summary>
    /// Rotates a unit direction into camera space and divides by the visible height at its depth.
    /// Points behind the camera return Vector3.back (z = -1). Example: tan 0.577 (60° field of
    /// view), p = (0.1, 0, 1), screen height 1000 gives viewHeight 1.155, so x lands 86.6 px right
    /// of center.
    /// </summary>
    Vector3 ScreenPointFloat(Vector3 obj, Quaternion inverseCamera, float tan, int screenWidth, int screenHeight)
    {
        Vector3 p = inverseCamera * obj;
        if (p.z <= 0)
            return Vector3.back;
        float viewHeight = 2 * tan * p.z;
        if (viewHeight <= 0)
            return Vector3.back;
        return new Vector3(p.x * screenHeight / viewHeight + screenWidth / 2,
            p.y * screenHeight / viewHeight + screenHeight / 2, 1);
    }

    /// <summary>
    /// When the caption center falls inside the bordered rectangle, sets want[obj] to 0 and returns
    /// true. The dot product first rejects directions outside the view cone given by cos, except
    /// when cos is exactly 1. The leftTop and rightBottom parameters shadow the fields.
    /// </summary>
    bool CalculateCaptionFloat(SkyObject obj, Vector2 offset, Vector2 leftTop, Vector2 rightBottom, Vector3 forward,
        float cos, float tan, Quaternion inverseCamera)
    {
        Vector3 direction;
        if (!cacheDirectionFloat.TryGetValue(obj, out direction))
        {
            direction = (Vector3)obj.direction;
            cacheDirectionFloat[obj] = direction;
        }
        float dot = Vector3.Dot(direction, forward);
        if (dot < cos && cos != 1.0)
        {
            return false;
        }
        Vector3 screenPos = ScreenPointFloat(direction, inverseCamera, tan, Screen.width, Screen.height);
        if (screenPos.z <= 0)
            return false;
        screenPos.x -= offset.x;
        screenPos.y -= offset.y;
        if (screenPos.x < leftTop.x || screenPos.x >= rightBottom.x)
            return false;
        if (screenPos.y < leftTop.y || screenPos.y >= rightBottom.y)
            return false;
        want[obj] = 0;
        return true;
    }

    bool PreferableID(int id)
    {
        return id < 10 || id == 91;
    }

    /// <summary>
    /// True means o1 keeps its caption. Tests in order: the lower priority number; for stars, the
    /// lower magnitude; for planets, a preferable id held by only one of the two; a constellation
    /// with positive brightness; and finally the nearer position, with ties going to o1.
    /// </summary>
    bool IsCloser(SkyObject o1, SkyObject o2)
    {
        int p1 = priority[(int)o1.type];
        int p2 = priority[(int)o2.type];
        if (p1 != p2)
            return p1 < p2;

        if (o1.type == SkyObjectType.Star)
            return o1.magnitude < o2.magnitude;

        if (o1.type == SkyObjectType.Planet)
        {
            bool p1q = PreferableID(o1.id);
            bool p2q = PreferableID(o2.id);
            if (p1q ^ p2q)
                return p1q;
        }

        if (o1.type == SkyObjectType.Constellation && ((Constellation)o1).brightness > 0)
            return true;
        if (o2.type == SkyObjectType.Constellation && ((Constellation)o2).brightness > 0)
            return false;

        return o1.position.sqrMagnitude <= o2.position.sqrMagnitude;
    }

    /// <summary>
    /// Refreshes count/100 cached directions per frame, clamped to 1..5, and wraps the index at the
    /// end. Example: 250 objects refresh 2 per frame, so each one is refreshed every 125 frames.
    /// </summary>
    void UpdateCache(List<SkyObject> list, ref int index)
    {
        int count = list.Count;
        if (count == 0)
            return;
        int eachFrameCount = Mathf.Clamp(count / 100, 1, 5);
        for (int i = 0; i < eachFrameCount; i++)
        {
            if (index >= count)
                index = 0;
            if (index < count)
            {
                SkyObject skyObject = list[index];
                cacheDirectionFloat[skyObject] = (Vector3)skyObject.direction;
                ++index;
            }
        }
    }

    void RefreshInScreenList()
    {
        // want is rebuilt only while the info layer is fully faded in.
        if (States.infoFade != 1)
        {
            return;
        }
        float fov = skyViewer.FieldOfView;
        float captionHeight = 12f;
        float scale = skyViewer.Scale;

        Vector3 forward = (Vector3)skyViewer.ObserverDirection;
        float cos = (float)skyViewer.UniversalDot;
        float tan = Mathf.Tan(fov / 2 * Mathf.Deg2Rad);

        Quaternion cam = Quaternion.Inverse(skyViewer.StarCamera.transform.rotation);

        zAngle = skyViewer.ZAngleForCaptions();
        unitOffset = new Vector2(Mathf.Sin(zAngle * Mathf.Deg2Rad), Mathf.Cos(zAngle * Mathf.Deg2Rad));
        orthUnitOffset = new Vector2(-unitOffset.y, unitOffset.x);
        SkyObject selected = selection.GetSelectedObject;

        want.Clear();

        // Calculate which captions are in-screen
        {
            // Existing captions start at -1 and are removed unless found again below. Star and
            // deep-space captions start at 0, so they stay.
            var enumerator = captions.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SkyObject obj = enumerator.Current;
                if (obj.type != SkyObjectType.Star && obj.type != SkyObjectType.DeepSpace)
                    want[obj] = -1;
                else
                    want[obj] = 0;
            }
        }

        Vector2 offset;

        offset = offsetFloat[(int)SkyObjectType.Planet];
        SkyCore.objects.solarObjects.ForEach(delegate(SolarObject obj)
            {
                if (obj.PixelSize > 1 && obj.IsFastVisible)
                {
                    if (obj.IsSelectable || obj.IsMoon)
                    {
                        // Solar objects use an offset that depends on their size. Example:
                        // PixelSize 20 with caption height 12 at PixelScale 1 gives 16 px along
                        // unitOffset. The lambda reassigns the captured offset variable.
                        offset = unitOffset * ((obj.PixelSize + captionHeight * PixelScale) / 2.0f);
                        CalculateCaptionFloat(obj, offset, leftTop, rightBottom, forward, cos, tan, cam);
                    }
                }
            });

        offset = offsetFloat[(int)SkyObjectType.Constellation];
        SkyCore.objects.constellations.ForEach(delegate(Constellation obj)
            {
                if (obj.IsVisible)
                    CalculateCaptionFloat(obj, offset, leftTop, rightBottom, forward, cos, tan, cam);
            });

        offset = offsetFloat[(int)SkyObjectType.MeteorShower];
        SkyCore.objects.meteorShowers.ForEach(delegate(Meteor obj)
            {
                // The selected meteor shower gets no caption.
                if (obj.visible && ((object)selected != (object)obj))
                {
                    CalculateCaptionFloat(obj, offset, leftTop, rightBottom, forward, cos, tan, cam);
                }
            });

        bool isCaptionsDSO = dsoScript.IsBought;
        if (isCaptionsDSO)
        {
            offset = offsetFloat[(int)SkyObjectType.DeepSpace];
            const int limit = 5;
            // The cap scales with sky scale: scale 2 allows 10. Only objects that pass
            // CalculateCaptionFloat are counted.
            int dsoCaptionsCount = (int)(limit * scale);

            for (int i = 0, count = 0; i != dsoObjects.Count && count < dsoCaptionsCount; ++i)
            {
                var dso = (DeepSpaceObject)dsoObjects[i];
                if (!dso.IsVisible)
                    continue;
                if (CalculateCaptionFloat(dsoObjects[i], offset, leftTop, rightBottom, forward, cos, tan, cam))
                    ++count;
            }
        }

        offset = offsetFloat[(int)SkyObjectType.Star];
        const int starCountLimit = 5;
        // Stops after five in-screen hits, which are the five brightest stars in the rectangle.
        for (int i = 0, count = 0; i != starObjects.Count && count < starCountLimit; ++i)
        {
            if (CalculateCaptionFloat(starObjects[i], offset, leftTop, rightBottom, forward, cos, tan, cam))
                ++count;
        }

        if (States.isSatellitesVisible)
        {
            offset = offsetFloat[(int)SkyObjectType.Satellite];
            SkyCore.objects.satellitesOnScreen.ForEach(delegate(Satellite obj)
                {
                    if (obj.IsValidTime)
                        CalculateCaptionFloat(obj, offset, leftTop, rightBottom, forward, cos, tan, cam);
                });
        }

        if (States.infoFade == 1f)
        {
            toRemove.Clear();
            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // modified while its keys are enumerated.
            var wantEnumerator = want.Keys.GetEnumerator();
            while (wantEnumerator.MoveNext())
            {
                SkyObject key = wantEnumerator.Current;
                if (want[key] == -1 && captions.ContainsKey(key))
                {
                    Caption c = captions[key];
                    captionsCache.Add(c);
                    c.SetActive(false);
                    c.captionedObject = null;
                    toRemove.Add(key);
                }
            }
            var toRemoveEnumerator = toRemove.GetEnumerator();
            while (toRemoveEnumerator.MoveNext())
            {
                SkyObject key = toRemoveEnumerator.Current;
                captions.Remove(key);
                want.Remove(key);
            }
        }
    }

    /// <summary>
    /// Returns the caption's pixel center: the projected position minus an offset along unitOffset.
    /// Objects with a pixel size get an offset that grows with the disk. With h = 12, size 6 gives
    /// 9, size 18 gives 18 and size 30 gives 27; the clamp term adds up to one more h once the disk
    /// is twice h. Behind the camera, z stays -1 because the offset has z 0.
    /// </summary>
    Vector3 CalculateCaptionCenter(SkyObject obj, ref QuaternionD skyViewerRotation, ref QuaternionD skyViewerRotationInversed, ref double tan_half_fov)
    {
        Vector3 offset;
        float size = -1f;

        if (obj is SolarObject)
            size = ((SolarObject)obj).PixelSize;
        else if (obj is Satellite)
            size = ((Satellite)obj).PixelSize;
        else
            if (obj is DeepSpaceObject)
                size = ((DeepSpaceObject)obj).PixelSize;

        if (size != -1)
        {
            var h = captionSizeYForPositioning * PixelScale;
            offset = (Vector3)this.unitOffset * (size + h + Mathf.Clamp01((size - h) / h) * h) / 2.0f;
        }
        else
        {
            offset = offsetFloat[(int)obj.type];
        }

        Vector3D direction = obj.direction;
        cacheDirectionFloat[obj] = (Vector3)direction;
        return (Vector3)FastWorldToScreenPoint(ref direction, ref skyViewerRotation, ref skyViewerRotationInversed, tan_half_fov) - offset;
    }

    void RecalculateCaptions()
    {
        QuaternionD skyViewerRotation = skyViewer.Rotation;
        QuaternionD skyViewerRotationInversed = QuaternionD.Inverse(skyViewer.Rotation);
        double tan_half_fov = skyViewer.Tan;

        // When infoFade is 0, the previous sorted list is kept and only re-sorted.
        if (States.infoFade != 0)
        {
            sorted.Clear();

            Vector3 center;

            var wantEnumerator = want.Keys.GetEnumerator();
            while (wantEnumerator.MoveNext())
            {
                SkyObject obj = wantEnumerator.Current;
                center = CalculateCaptionCenter(obj, ref skyViewerRotation, ref skyViewerRotationInversed, ref tan_half_fov);

                float xborder = CalculateAlphaFromScreenPosition(Screen.width, center.x, Border.x);
                float yborder = CalculateAlphaFromScreenPosition(Screen.height, center.y, Border.y);
                float screenPosAlphaMultiplier = Mathf.Min(xborder, yborder);

                Caption caption = null;
                captions.TryGetValue(obj, out caption);

                // A caption is allocated only when the edge fade is non-zero, so objects in the
                // border band stay uncaptioned until they move inward.
                if (caption == null && screenPosAlphaMultiplier != 0f)
                {
                    // Pooled captions are taken from the front. Otherwise a new prefab instance is
                    // parented here and left inactive until PutCaptions gives it alpha.
                    if (captionsCache.Count > 0)
                    {
                        caption = captionsCache[0];
                        captionsCache.RemoveAt(0);
                    }
                    else
                    {
                        caption = ((GameObject)Instantiate(Resources.Load("Prefabs/CaptionText"))).GetComponent<Caption>();
                        caption.transform.parent = transform;
                        caption.transform.position = Vector3.zero;
                        caption.gameObject.SetActive(false);
                    }

                    caption.colorTag = ctag[(int)obj.type];
                    caption.characterSizeTag = caption.colorTag + "Size";
                    Utils.ChangeStyleRecursively(caption.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

                    caption.Text = obj.type != SkyObjectType.Constellation ? obj.Title : obj.Title.ToUpper();
                    // Starts transparent so that PutCaptions fades it in.
                    caption.alpha = 0;

                    captions[obj] = caption;
                }

                if (caption != null)
                {
                    caption.captionedObject = obj;
                    caption.center = center;
                    caption.screenPosAlphaMultiplier = screenPosAlphaMultiplier;
                    sorted.Add(caption);
                }
            }
        }

        // Ascending projection of the center on unitOffset; CalculateIntersections relies on this
        // order to stop its inner loop early.
        sorted.Sort(delegate(Caption x, Caption y)
            {
                float q = (x.center.x - y.center.x) * unitOffset.x + (x.center.y - y.center.y) * unitOffset.y;
                return q.CompareTo(0f);
            });
    }

    /// <summary>
    /// True means the selected obj1 ignores its overlap with obj2. It is ignored unless obj1 is a
    /// planet-type object at most 20 px wide and obj2 is planet-type too. Then the overlap counts
    /// for ids 91 and 92, for any obj2 that is not a moon, and for moons whose parent name matches
    /// obj1, but not for moons of other bodies.
    /// </summary>
    bool NotIntersectSelectedObject(SkyObject obj1, SkyObject obj2)
    {
        if (obj1.type != SkyObjectType.Planet)
            return true;
        if (((SolarObject)obj1).PixelSize > 20)
            return true;
        if (obj2.type != SkyObjectType.Planet)
            return true;
        if (obj1.id == 91 && obj2.id == 92)
            return false;

        if (((SolarObject)obj2).IsMoon && ((SolarObject)obj2).baseObject.ParentName != obj1.name)
            return true;

        return false;
    }

    void CalculateIntersections()
    {
        if (States.infoFade != 1f)
        {
            return;
        }

        SkyObject selected = selection.GetSelectedObject;

        // Each pair is compared once, with j > i.
        for (int i = 0; i < sorted.Count; ++i)
        {
            SkyObject obj1 = sorted[i].captionedObject;
            Vector3 center1 = sorted[i].center;
            int want1 = want[obj1];
            if (want1 == -1 || want1 > intersectionLimit)
                continue;

            Vector2 caption1HalfSize = sorted[i].HalfCaptionArea;
            for (int j = i + 1; j < sorted.Count; ++j)
            {
                SkyObject obj2 = sorted[j].captionedObject;
                Vector3 center2 = sorted[j].center;
                int want2 = want[obj2];
                if (want2 == -1 || want2 > intersectionLimit)
                    continue;
                if (selected == obj1 && NotIntersectSelectedObject(obj1, obj2))
                    continue;
                if (selected == obj2 && NotIntersectSelectedObject(obj2, obj1))
                    continue;

                Vector2 caption2HalfSize = sorted[j].HalfCaptionArea;
                Vector3 diff = (center1 - center2) / PixelScale;
                float alongUnitOffset = Mathf.Abs(Vector3.Dot(diff, unitOffset));
                // Because sorted is ordered along unitOffset, the separation along that axis only
                // grows with j. Once it exceeds the two half-heights, no later caption can
                // overlap.
                if (alongUnitOffset > caption1HalfSize.y + caption2HalfSize.y)
                    break;
                float alongOrthUnitOffset = Mathf.Abs(Vector3.Dot(diff, orthUnitOffset));
                if (alongOrthUnitOffset > caption1HalfSize.x + caption2HalfSize.x)
                    continue;
                // The loser's score grows by the winner's score (at least 1), plus 5 when the
                // other center lies inside the loser's box. Example: a star (priority 3)
                // overlapping a planet (1), both at 0, becomes 1, which is above the limit, so its
                // inner loop stops.
                if (IsCloser(obj1, obj2))
                {
                    want2 += Mathf.Max(want1, 1);
                    if (alongOrthUnitOffset < caption2HalfSize.x && alongUnitOffset < caption2HalfSize.y)
                        want2 += 5;
                    want[obj2] = want2;
                }
                else
                {
                    want1 += Mathf.Max(want2, 1);
                    if (alongOrthUnitOffset < caption1HalfSize.x && alongUnitOffset < caption1HalfSize.y)
                        want1 += 5;
                    want[obj1] = want1;
                }
                if (want1 > intersectionLimit)
                    break;
            }
        }
        HideCoveredObjects();
    }

    /// <summary>
    /// For each solar object at least 20 px wide, hides visible captions whose center lies within
    /// half its pixel size of its caption center and whose object is farther away. Comparing an
    /// object with itself never hides it, because the distance test is strict.
    /// </summary>
    void HideCoveredObjects()
    {
        for (int i = 0; i < sorted.Count; ++i)
        {
            SolarObject bigObj = sorted[i].captionedObject as SolarObject;
            if (bigObj == null)
                continue;
            if (bigObj.PixelSize < 20f)
                continue;
            float bigPixSize = bigObj.PixelSize;
            Vector3 bigCenter = sorted[i].center;
            for (int j = 0; j < sorted.Count; ++j)
            {
                SkyObject smallObj = sorted[j].captionedObject;
                if (want[smallObj] > intersectionLimit)
                    continue;
                Vector3 smallCenter = sorted[j].center;
                if ((bigCenter - smallCenter).sqrMagnitude < (bigPixSize * bigPixSize) / 4)
                {
                    if (bigObj.position.sqrMagnitude < smallObj.position.sqrMagnitude)
                        want[smallObj] = intersectionLimit + 1;
                }
            }
        }
    }

    void PutCaptions()
    {
        SkyObject selected = selection.GetSelectedObject;
        Quaternion rot = Quaternion.Euler(0, 0, -zAngle);

        for (int i = 0; i < sorted.Count; ++i)
        {

            Caption caption = sorted[i];
            SkyObject obj = caption.captionedObject;
            Vector3 center = caption.center;
            int want = this.want[obj];
            Vector2 size = caption.DesignSize;
            // Converts the pixel center into a top-left corner in design units.
            caption.BorderMin = new Vector2(center.x, center.y) / PixelScale - size / 2;
            // Activity follows the alpha from before this frame's fade step.
            caption.SetActive(caption.alpha > 0);
            caption.transform.localRotation = rot;
            // Position and rotation keep updating during a cross-fade, but alpha targets change
            // only when the layer is fully faded in.
            if (States.infoFade != 1f)
                continue;

            if (center.z < 0f)
            {
                caption.alpha = 0f;
                continue;
            }

            bool isSelected = obj == selected;
            float targetAlpha = 1.0f;
            // Selected objects, covered captions and leaving captions fade out.
            if (isSelected || (want > 0) || (want == -1))
            {
                targetAlpha = 0.0f;
            }

            float xHalf = (Mathf.Abs(Vector3.Dot(size, orthUnitOffset)) * PixelScale) / 2;
            float yHalf = (Mathf.Abs(Vector3.Dot(size, unitOffset)) * PixelScale) / 2;
            // A caption whose box reaches past the bordered rectangle is marked leaving; its
            // target alpha is only scaled by the edge fade below.
            if (center.x + xHalf < leftTop.x
                || center.x - xHalf >= rightBottom.x
                || center.y + yHalf < leftTop.y
                || center.y - yHalf >= rightBottom.y)
            {
                this.want[obj] = -1;
                want = -1;
            }

            if (targetAlpha != 0)
                targetAlpha *= caption.screenPosAlphaMultiplier;
            // Once alpha reaches 0, the caption is marked -1. RefreshInScreenList recycles it if
            // it is still -1 after want is rebuilt.
            MathEx.go_to(ref caption.alpha, targetAlpha, 2 * Time.deltaTime);
            if (caption.alpha == 0)
                this.want[obj] = -1;
        }
    }

    public void OnLayoutFromUpdate()
    {
        // Example: 1920×1080 at PixelScale 2 gives leftTop (24, 24) and rightBottom (1896, 1056).
        leftTop = Border * PixelScale;
        rightBottom = new Vector2(Screen.width, Screen.height) - leftTop;
        float scale = skyViewer.Scale;

        zAngle = skyViewer.ZAngleForCaptions();
        unitOffset = new Vector2(Mathf.Sin(zAngle * Mathf.Deg2Rad), Mathf.Cos(zAngle * Mathf.Deg2Rad));
        orthUnitOffset = new Vector2(-unitOffset.y, unitOffset.x);

        // Offsets grow with sky scale: at scale 0.5 and PixelScale 1, distToLetter is 1.5, so
        // stars sit 15 px and planets 37.5 px from their object.
        float distToLetter = (1 + scale) * PixelScale;
        offsetFloat[(int)SkyObjectType.Constellation] = Vector2.zero;
        offsetFloat[(int)SkyObjectType.Star] = unitOffset * distToLetter * 10;
        offsetFloat[(int)SkyObjectType.DeepSpace] = unitOffset * distToLetter * 10;
        offsetFloat[(int)SkyObjectType.Asteroid] = unitOffset * distToLetter * 20;
        offsetFloat[(int)SkyObjectType.Nebula] = unitOffset * distToLetter * 20;
        offsetFloat[(int)SkyObjectType.Comet] = unitOffset * distToLetter * 20;
        offsetFloat[(int)SkyObjectType.MeteorShower] = unitOffset * distToLetter * 20;
        offsetFloat[(int)SkyObjectType.Planet] = unitOffset * distToLetter * 25;
        offsetFloat[(int)SkyObjectType.Satellite] = unitOffset * distToLetter * 15;

        // The order matters: each pass reads what the one before wrote (centers and sorted, then
        // want).
        RecalculateCaptions();
        CalculateIntersections();
        PutCaptions();
    }

    /// <summary>
    /// Edge fade factor: 1 within 20% of screenSize from the center, 0 inside the border band,
    /// linear in between. Example: screenSize 1000, border 12, PixelScale 1: coordinate 844 (o =
    /// 344) gives 1 - 144/288 = 0.5.
    /// </summary>
    float CalculateAlphaFromScreenPosition(float screenSize, float coord, float border)
    {
        const float ratioLimit = 0.2f;

        float o = Mathf.Abs(coord - screenSize / 2);
        float edgeAlpha = 1;
        if (o >= screenSize / 2 - border * PixelScale)
            edgeAlpha = 0;
        else
        {
            float oLimit = screenSize * ratioLimit;
            if (o > oLimit)
            {
                float maxO = screenSize / 2 - border * PixelScale - oLimit;
                float val = o - oLimit;
                edgeAlpha = 1f - (val / maxO);
            }
        }
        return edgeAlpha;
    }

    /// <summary>
    /// Calculates screen position faster than the standard version.
    /// </summary>
    public static Vector3D FastWorldToScreenPoint(ref Vector3D world, ref QuaternionD cameraRotation, ref QuaternionD cameraRotationInversed, double tan_half_fov_rad)
    {
        // First product: inverse camera rotation times the direction taken as a pure quaternion; c
        // is its scalar part.
        double c = -cameraRotationInversed.x * world.x - cameraRotationInversed.y * world.y - cameraRotationInversed.z * world.z;
        double x_ = cameraRotationInversed.w * world.x + cameraRotationInversed.y * world.z - cameraRotationInversed.z * world.y;
        double y_ = cameraRotationInversed.w * world.y + cameraRotationInversed.z * world.x - cameraRotationInversed.x * world.z;
        double z_ = cameraRotationInversed.w * world.z + cameraRotationInversed.x * world.y - cameraRotationInversed.y * world.x;

        // The second product, with the camera rotation, gives camera-space coordinates. Depth is
        // computed first so that points behind the camera return Vector3D.back before any
        // division.
        double z__ = c * cameraRotation.z + z_ * cameraRotation.w + x_ * cameraRotation.y - y_ * cameraRotation.x;
        if (z__ <= 0)
            return Vector3D.back;
        double x__ = (c * cameraRotation.x + x_ * cameraRotation.w + y_ * cameraRotation.z - z_ * cameraRotation.y) / z__;
        double y__ = (c * cameraRotation.y + y_ * cameraRotation.w + z_ * cameraRotation.x - x_ * cameraRotation.z) / z__;

        float height = Screen.height;
        float width = Screen.width;

        // Both axes scale by height / (2 tan), so pixels are square and tan_half_fov sets the
        // vertical field of view.
        return new Vector3D(width / 2 + x__ / tan_half_fov_rad * height / 2, height / 2 + y__ / tan_half_fov_rad * height / 2, 1d);
    }

    void Update()
    {
        // Refreshes once more than a second has passed since the last refresh.
        if (refreshTime < Time.time - 1)
        {
            refreshTime = Time.time;
            RefreshInScreenList();
        }

        UpdateCache(SkyCore.objects.map[SkyObjectType.Planet], ref planetUpdateIndex);
        UpdateCache(SkyCore.objects.map[SkyObjectType.MeteorShower], ref meteorUpdateIndex);
        UpdateCache(SkyCore.objects.map[SkyObjectType.Satellite], ref satelliteUpdateIndex);

        OnLayoutFromUpdate();

        // Alpha of active captions is scaled by infoFade after PutCaptions has run.
        foreach(SpriteText label in captions.Values)
        {
            if (label.gameObject.activeSelf)
            {
                label.alpha *= States.infoFade;
            }
        }
        
        //captions
        foreach(Caption caption in Captions.Values)
        {
            caption.Layout(null);
        }
    }
    
    /// <summary>
    /// Left empty; caption layout is driven from Update.
    /// </summary>
    public override void Layout(Control parent)
    {
    }
}
