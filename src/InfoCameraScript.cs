/*
 * Runs the camera that flies from the sky view to a chosen sky object, lets the user orbit it, and
 * flies back. Show saves the previous and new objects, finds the scene object and sets up the
 * ObjectViewer for that type in InitViewer. It then passes a progress callback to
 * skyViewer.SetObserverCamera, and that callback moves the camera through FlyToObject and fades
 * the scene layers. While States.isInfoMode is on, LateUpdate advances the viewer and Update
 * copies its rotation, distance and field of view into skyViewer through ApplyViewer. Hide resets
 * the viewer and then runs ZoomOut, which plays the same flight backward. The fields skyObject,
 * prevSkyObject, the last* snapshot taken in Show and _isAnimating are shared by all these steps.
 */
using UnityEngine;
using Evrerel.Lib;
using Evrerel.StarWalk;
using System;


public class InfoCameraScript : MonoBehaviour {

  /// <summary>
  /// For landing mission objects, InitViewer sets the camera distance to this many collider radii,
  /// so the default is 7 radii.
  /// </summary>
  public static double MagicMissionDistance = 7;

  /// <summary>
  /// Base field of view, in degrees. At or above it, the galaxy layer stays fully visible and stars
  /// keep at least 0.6 fade in UpdateSceneObjectsInfoFade.
  /// </summary>
  private const double GalaHidingThreshold = 15;

  private SkyViewerScript skyViewer;
  private SelectionScript selection;
  private ConstellationsScript constelations;
  private TOD_Sky todSky;
  private GalaScript galaScript;
  /// <summary>
  /// Holds the orbit state: base and user rotation, distance, field of view and user tan limits.
  /// InitViewer sets it up again for each object that is shown.
  /// </summary>
  private ObjectViewer viewer = new ObjectViewer();

  public SkyObject skyObject;
  /// <summary>
  /// Object shown before the current one. When it is non-null, the flight starts from another
  /// object's info view instead of from the sky. ZoomOut clears it.
  /// </summary>
  public SkyObject prevSkyObject;
  public StarSurface starSurface;

  /// <summary>
  /// Set by GetGameObject. It stays null for types that GetGameObject does not map, such as meteor
  /// showers and satellites.
  /// </summary>
  private GameObject infoObject;
  public GameObject InfoObject {
    get { return infoObject; }
  }

  /// <summary>
  /// lastScale, lastPos and lastRotation are read from skyViewer at the start of Show. They give
  /// the zoom-out target scale, the start point of object-to-object flights and the start of the
  /// constellation slerp.
  /// </summary>
  private float lastScale;
  private Vector3D lastPos = Vector3D.zero;
  private QuaternionD lastRotation = QuaternionD.identity;

  public Action infoCameraUserAction;
  public Action infoCameraZoomedOut;
  public Action infoCameraZoomedIn;

  /// <summary>
  /// Radius of the star sphere in the info view. With the camera distance set to 1, it sets the
  /// star's base field of view.
  /// </summary>
  private double fakeStarSize = 0.001;

  /// <summary>
  /// Started by ResetDistance and stopped by Show. While it runs, Update writes its value into
  /// viewer.CameraDistance.
  /// </summary>
  private AnimatedDouble animatedDistance = new AnimatedDouble();


  // Use this for initialization
  void Start () {
    skyViewer = SkyCore.skyViewer;
    selection = SkyCore.selection;
    constelations = GameObject.Find("Constellations").GetComponent<ConstellationsScript>();
    todSky = GameObject.Find("/Sky Dome").GetComponent<TOD_Sky>();
    galaScript = GameObject.Find("/Sky/Gala").GetComponent<GalaScript>();

    // When the new object is the parent of the current solar object, the viewer first turns to
    // face from the current object toward the parent, and Show runs once that turn ends. Otherwise
    // Show runs at once. _isAnimating is set first so SetRotationAndZoom ignores input during the
    // turn.
    InfoProvider.OnChangeInfoObject = (IInfoObject i) => {
      SolarObject a = i as SolarObject;
      SolarObject b = skyObject as SolarObject;
      if (a != null && b != null && b.baseObject.parent == a.baseObject) {
        _isAnimating = true;
        Vector3D dir = (a.position - b.position).normalized;
        QuaternionD rot = QuaternionD.LookRotation(dir, skyViewer.ObserverUp);
        double time = viewer.CalcTime(rot, 1);
        viewer.AnimatedRotationAndZoom(rot, 1, (float)time, () => {
          Show(i as SkyObject);
        });
        return;
      }

      Show(i as SkyObject);
    };
    // Clears the orbit axis unless the current object is a landing mission. MinUserTan is reset
    // for every object type, and 0.025 in Atlas allows ten times closer zoom than 0.25.
    InfoProvider.OnInfoModeChanged += (string infoMode) => {
      SolarObject baseObject = skyObject as SolarObject;
      if (baseObject == null || !(baseObject.baseObject is BaseLandingMissionObject)) {
        viewer.Axis = null;
      }

      if (baseObject != null) {
        // Any named mode other than Missions animates the distance back to its default.
        if (infoMode != null && infoMode != "Missions")
          ResetDistance();

        if (infoMode == "Interior") {
          QuaternionD rot = InfoObjectRotation();
          // Interior view: turn 20 degrees about the object's up axis, then -40 degrees about its
          // right axis, both relative to its local rotation.
          rot = QuaternionD.AngleAxis(20.0 * MathEx.degToRad, rot * Vector3D.up) *
                QuaternionD.AngleAxis(-40.0 * MathEx.degToRad, rot * Vector3D.right) * rot;
          viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot), null);
        } else if (infoMode == "Atlas") {
          QuaternionD rot = baseObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);
          viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot, 1), null);
          // Atlas locks orbiting to the object's up axis and removes the minimum camera lift.
          viewer.Axis = rot * Vector3D.up;
          viewer.MinCameraLift = null;
        } else if (!IsAnimating)
          viewer.AnimatedZoom(1, viewer.CalcTime(1), null);
      }

      viewer.MinUserTan = infoMode == "Atlas" ? 0.025 : 0.25;
    };
    InfoProvider.OnSelectObject = (IInfoObject i) => {
      OnSelectObject(i as SolarObject);
    };

  }



  // Update is called once per frame
  void Update () {
    if (FeatureAvailability.SupportPreloadSelectedObject)
      PreloadSelectedStar();

    // Runs before ApplyViewer so this frame already uses the animated distance.
    if (animatedDistance.Processing)
      viewer.CameraDistance = animatedDistance.Update(Time.deltaTime);

    ApplyViewer(skyObject);
  }

  /// <summary>
  /// Loads the star surface when a star is selected and it is not ready, and unloads it when the
  /// selection is not a star and it is ready. Otherwise it does nothing.
  /// </summary>
  private void PreloadSelectedStar() {
    SkyObject selected = selection.GetSelectedObject;
    bool shouldBeLoaded = selected != null && selected.type == SkyObjectType.Star;
    if (shouldBeLoaded && !starSurface.IsReady)
      starSurface.LoadResources();
    else if (!shouldBeLoaded && starSurface.IsReady)
      starSurface.UnloadResources();
  }

  void LateUpdate() {
    // Same guard as ApplyViewer, so the viewer advances only when its result is applied.
    if (States.isInfoMode && !skyViewer.IsAnimating)
      viewer.Update();
  }

  /// <summary>
  /// Finds the scene object by type and tag. Stars reuse the single starSurface object, with its
  /// size reset to 0 so FlyToObject can grow it. Unmapped types return null.
  /// </summary>
  private GameObject GetGameObject(SkyObject obj) {
    if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Asteroid ||
        obj.type== SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf)
      return GameObject.Find("/Sky/Solar/" + obj.tag);
    if (obj.type == SkyObjectType.UFO) {
      Debug.Log("Get UFO: /Sky/" + obj.tag);
      return GameObject.Find("/Sky/" + obj.tag);
    }

    if (obj.type == SkyObjectType.Constellation)
      return GameObject.Find("/Sky/Constellations/" + obj.tag);

    if (obj.type == SkyObjectType.DeepSpace)
      return GameObject.Find("/Sky/DeepSpaceObjects/" + obj.tag);
    
    if (obj.type == SkyObjectType.Star) {
      starSurface.skyObject = obj;
      starSurface.color = (obj as Star).color;
      starSurface.Size = 0;
      starSurface.gameObject.SetActive(true);
      SetInfoStar();

      return starSurface.gameObject;
    }

    return null;
  }

  /// <summary>
  /// Point the camera orbits. Deep space objects and stars need infoObject to be set already,
  /// because their center is its position.
  /// </summary>
  private Vector3D RotationCenter(SkyObject obj) {
    if (obj.type == SkyObjectType.Constellation)
      return constelations.starGraphs[obj as Constellation].rotationCenter + SkyCore.navigator.GetObserverPosition();
    if (obj.type == SkyObjectType.DeepSpace || obj.type == SkyObjectType.Star)
      return infoObject.transform.position;

    return obj.position;
  }

  /// <summary>
  /// 1.5 times the ratio of the long screen side to the short one. For example, 1920x1080 gives
  /// about 2.67, and a square screen gives 1.5.
  /// </summary>
  public static double ScreenGap() {
    return 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
  }

  /// <summary>
  /// Distance at which radius times gap fills the half-angle tangent of baseFov, given in degrees.
  /// For example, radius 1, fov 45 and gap 2.67 give tan 22.5° ≈ 0.414, so the distance is about
  /// 6.44.
  /// </summary>
  public static double SolarCameraDistance(double radius, double baseFov, double gap) {
    return radius * gap / Math.Tan(baseFov / 2 * MathEx.degToRad);
  }

  /// <summary>
  /// Stops any animation and resets the user zoom to tan 1 with range 0.25 to 2.5. It then sets
  /// rotation, fov, distance and collider for each type. Fields a type does not set keep their
  /// earlier values.
  /// </summary>
  private void InitViewer(SkyObject obj) {
    viewer.StopAnimation();
    viewer.Axis = null;

    viewer.UserTan = 1;
    viewer.MinUserTan = 0.25;
    viewer.MaxUserTan = 2.5;

    if (obj.type == SkyObjectType.Constellation) {
      viewer.baseRotation = infoObject.transform.rotation;
      viewer.baseFov = obj.TargetFov;
      viewer.MaxUserTan = ObjectViewer.MaxGoodTan(2.5, viewer.baseFov);
      viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.GetObserverPosition());
      viewer.ColliderRadius = constelations.starGraphs[obj as Constellation].rotationCenter.magnitude -
                              ConstellationGameObject.MagicDistance;
    }

    double gap = ScreenGap();
    if (obj.type == SkyObjectType.Planet || obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Asteroid ||
        obj.type == SkyObjectType.Comet || obj.type == SkyObjectType.Dwarf) {
      SolarObject solar = obj as SolarObject;
      viewer.baseRotation = skyViewer.Rotation;
      viewer.ColliderRadius = solar.SurfaceRadiusAtMaximalZoom;


      if (!(solar.baseObject is BaseLandingMissionObject)) {
        // The fov follows the current sky zoom, clamped to 3 to 45 degrees. The distance never
        // starts closer than MissionGap from the previous object.
        viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 3, 45);
        viewer.CameraDistance = Math.Max(SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, gap),
                                         MissionGap(prevSkyObject));
      } else {
        viewer.CameraDistance = MagicMissionDistance * viewer.ColliderRadius;
        // Half-angle tan is gap/7. For gap 1.5 this is atan(0.214)·2 ≈ 24.2 degrees.
        viewer.baseFov = Math.Atan2(gap * viewer.ColliderRadius, viewer.CameraDistance) * 2 * MathEx.radToDeg;
        // Orbit axis is the object's normalized ecliptic position at the navigator's JD, with a
        // minimum lift of 3 degrees.
        viewer.Axis = solar.baseObject.GetEclipticPosition(SkyCore.navigator.JD).normalized;
        viewer.MinCameraLift = 3 * MathEx.degToRad;
        viewer.MaxUserTan = 1.5;
      }
    }

    if (obj.type == SkyObjectType.UFO) {
      viewer.baseRotation = skyViewer.Rotation;
      viewer.baseFov = obj.TargetFov;
      viewer.ColliderRadius = obj.SurfaceRadius;
      viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), SkyCore.navigator.GetObserverPosition());
    }

    if (obj.type == SkyObjectType.MeteorShower) {
      viewer.baseRotation = skyViewer.Rotation;
      viewer.baseFov = obj.TargetFov;
    }

    if (obj.type == SkyObjectType.Satellite) {
      viewer.baseRotation = skyViewer.Rotation;
      viewer.baseFov = MathEx.clamp(skyViewer.UniversalFieldOfView, 0.5, 45);
      viewer.ColliderRadius = obj.SurfaceRadius;
      viewer.CameraDistance = viewer.ColliderRadius * gap / Math.Tan(viewer.baseFov / 2 * MathEx.degToRad);
    }

    if (obj.type == SkyObjectType.DeepSpace) {
      // Deep space objects are rotated themselves instead of the camera, so the base rotation is
      // the object's inverse rotation expressed in the sky viewer's frame.
      viewer.baseRotation = QuaternionD.Inverse(skyViewer.Rotation) * QuaternionD.Inverse(infoObject.transform.rotation) * skyViewer.Rotation;
      viewer.baseFov = obj.TargetFov;
      viewer.CameraDistance = Vector3D.Distance(RotationCenter(obj), skyViewer.ObserverCameraPosition);
      // Half of the angular size (in degrees) projected to the camera distance.
      viewer.ColliderRadius = Math.Tan(((DeepSpaceObject) obj).dimension / 2 * MathEx.degToRad) * viewer.CameraDistance;
    }

    if (obj.type == SkyObjectType.Star) {
      viewer.baseRotation = QuaternionD.identity;
      // A sphere of radius fakeStarSize at distance 1 gives fov = 2·atan(gap·0.001). For gap 1.5
      // this is about 0.17 degrees.
      viewer.baseFov = Math.Atan(gap * fakeStarSize) * 2 * MathEx.radToDeg;
      viewer.CameraDistance = 1;
      viewer.ColliderRadius = fakeStarSize;
    }

    viewer.userRotation = QuaternionD.identity;

    viewer.baseSpeed = 0;
    // Only stars spin on their own, at 12 degrees converted to radians. Constellations slow down
    // faster, with a factor of 0.9 instead of 0.95.
    if (obj.type == SkyObjectType.Star)
      viewer.baseSpeed = 12 * MathEx.degToRad;
    viewer.speedDecrease = 0.95;
    if (obj.type == SkyObjectType.Constellation)
      viewer.speedDecrease = 0.9;
  }

  private void ApplyViewer(SkyObject obj) {
    // Skips the frame during fly-in and fly-out, because skyViewer is animating and the progress
    // callbacks move the camera then.
    if (obj == null || !States.isInfoMode || skyViewer.IsAnimating)
      return;

    skyViewer.UniversalFieldOfView = (float) viewer.FieldOfView;

    // Meteor showers only take the field of view.
    if (obj.type == SkyObjectType.MeteorShower)
      return;
    
    if (obj.type == SkyObjectType.DeepSpace) {
      infoObject.GetComponent<DeepSpaceGameObject>().Rotate(skyViewer.Rotation * QuaternionD.Inverse(viewer.Rotation) * QuaternionD.Inverse(skyViewer.Rotation));
    } else if (obj.type == SkyObjectType.Star) {
      SetInfoStar();
    } else {
      Vector3D rotationC = RotationCenter(obj);

      // After flying in from the sky, the base rotation is rebuilt each frame from the direction
      // from Earth, so the view follows the object as it moves.
      if (prevSkyObject == null && obj.type != SkyObjectType.Constellation)
        viewer.baseRotation = QuaternionD.LookRotation(obj.directionFromEarth, SkyCore.navigator.GetObserverUpDirection());
      
      Constellation constellation = skyObject as Constellation;
      // A constellation's distance depends on the current view direction through its star graph,
      // which overrides the viewer's own value.
      if (constellation != null && constelations.starGraphs.ContainsKey(constellation))
        viewer.CameraDistance =
          constelations.starGraphs[constellation].FunCameraDistance(skyViewer.Rotation * -Vector3D.forward);
       

      skyViewer.Rotation = viewer.Rotation;
      // Puts the camera CameraDistance behind the rotation center, along the view direction.
      skyViewer.ObserverCameraPosition = rotationC - skyViewer.ObserverDirection * viewer.CameraDistance;
    }
  }

  /// <summary>
  /// Progress runs from 0 to 1 while flying in. ZoomOut passes 1 - progress to play the flight
  /// backward. Meteor showers and deep space objects do not move the camera here.
  /// </summary>
  private void FlyToObject(SkyObject obj, float progress) {
    if (obj.type == SkyObjectType.MeteorShower || obj.type == SkyObjectType.DeepSpace)
      return;

    if (obj.type == SkyObjectType.Constellation) {
      QuaternionD rotation = viewer.baseRotation;
      // The camera stays at the observer and only rotates, slerping from lastRotation.
      skyViewer.Rotation = QuaternionD.Slerp(lastRotation, rotation, progress);
      skyViewer.ObserverCameraPosition = SkyCore.navigator.GetObserverPosition();
    }
    else if (obj.type == SkyObjectType.Star) {
      double surfaceTan = Math.Tan(viewer.baseFov / 2 * MathEx.degToRad);
      double currentTan = skyViewer.UniversalTan;
      double minSize = 0.001;
      double maxSize = fakeStarSize / surfaceTan;
      // Progress^10 keeps the star tiny for most of the flight. At progress 0.5, x ≈ 0.001. The
      // size is scaled by the current zoom tan.
      double x = Math.Pow(progress, 10);
      double size = minSize + (maxSize - minSize) * x;
      starSurface.Size = (float) (size * currentTan);
      SetInfoStar();
    }
    else {
      // Interpolates 1/(tan·distance), which is the object's on-screen scale, between the start of
      // the flight from Earth and the target view. When the scale grows, progress^10 puts the
      // approach near the end. The length is then recovered from the interpolated value.
      if (prevSkyObject == null) {
        Vector3D earthPosition = SkyCore.navigator.GetObserverPosition();
        Vector3D objPosition = obj.position;
        Vector3D objDir = (objPosition - earthPosition).normalized;

        var screenTan = Math.Tan(SkyViewerScript.FovByScale(lastScale) / 2 * MathEx.degToRad);
        var fromTan = 1 / (screenTan * Vector3D.Distance(ref objPosition, ref earthPosition));

        var toTan = Math.Tan(viewer.baseFov / 2 * MathEx.degToRad);
        var toLen = viewer.CameraDistance;
        var t = 1 / (toTan * toLen);

        var curvedProgress = Math.Pow(progress, fromTan < t ? 10 : 1);
        var tan = (fromTan + (t - fromTan) * curvedProgress);
        var len = 1 / tan / skyViewer.UniversalTan;


        // Keeps the camera at Earth while the computed length is still beyond the object.
        skyViewer.ObserverCameraPosition = len < Vector3D.Distance(objPosition, earthPosition)
                                             ? objPosition - objDir * len
                                             : earthPosition;
        skyViewer.ObserverCamera.nearClipPlane = (float) Math.Min(0.03, len / 2);
        viewer.baseRotation = QuaternionD.LookRotation(objDir, SkyCore.navigator.GetObserverUpDirection());
      } else {
        double distance = Vector3D.Distance(prevSkyObject.position, lastPos);
        var toLen = Math.Max(viewer.CameraDistance, MissionGap(prevSkyObject));
        // The curve exponent is |distance - toLen|/10, clamped to 1 to 10. For example, distance
        // 50 and toLen 5 give 4.5. Moving in uses an ease-out curve and moving out uses an ease-in
        // curve.
        var s = MathEx.clamp(Math.Abs(distance - toLen) / 10, 1, 10);

        double coef = distance > toLen
                        ? 1 - Math.Pow(1 - progress, s)
                        : Math.Pow(progress, s);

        Vector3D cameraPos = prevSkyObject.position * (1 - coef) + skyObject.position * coef;
        double coefLen = distance * (1 - coef) + toLen * coef;
        skyViewer.ObserverCameraPosition =
          cameraPos - skyViewer.ObserverDirection * coefLen;


        var so = skyObject as SolarObject;
        // Landing missions use a near plane of the length divided by 10, other objects the length
        // divided by 2, and both are capped at 0.03.
        var nearClipCoef = so != null && so.baseObject is BaseLandingMissionObject ? 10 : 2;
        skyViewer.ObserverCamera.nearClipPlane = (float) Math.Min(0.03, coefLen / nearClipCoef);
        var toRot = QuaternionD.LookRotation(obj.directionFromEarth, SkyCore.navigator.GetObserverUpDirection());
        // Stores the camera's remaining offset from the new look-at rotation as the user rotation.
        viewer.userRotation = skyViewer.Rotation * QuaternionD.Inverse(toRot);
        viewer.baseRotation = toRot;
      }
    }
  }

  /// <summary>
  /// Returns 1.5 times the separation when a's base object has the current object's base object as
  /// parent, and 0 otherwise. For example, a child 10 units away gives 15.
  /// </summary>
  private double MissionGap(SkyObject a) {
    SolarObject child = a as SolarObject;
    SolarObject b = skyObject as  SolarObject;
    if (child != null && b != null && child.baseObject.parent == b.baseObject)
      return 1.5 * Vector3D.Distance(child.position, b.position);
    
    return 0;
  }

  /// <summary>
  /// Animates between the current distance and the default SolarCameraDistance over 1 unit of time,
  /// on a non-linear curve.
  /// </summary>
  private void ResetDistance() {
    double toLen = SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, ScreenGap());
    animatedDistance.StartAnimation(toLen, viewer.CameraDistance, Curve.NonLinear, 1);
  }

  /// <summary>
  /// In info mode, gives the flight rotation for a move between a parent and its child. Moving to a
  /// child looks back at the parent, and landing missions tilt this view by 72 degrees. Moving to
  /// the parent looks from the child toward it. In every other case it returns false and leaves rot
  /// unchanged.
  /// </summary>
  public bool FlyRotation(ref QuaternionD rot, Vector3D up) {
    if (States.isInfoMode) {
      SolarObject obj = skyObject as SolarObject;
      SolarObject prev = prevSkyObject as SolarObject;

      if (obj != null && prev != null) {
        if (obj.baseObject.parent == prev.baseObject) {
          rot = QuaternionD.LookRotation((prev.position - obj.position).normalized, up);
          
          BaseLandingMissionObject spacecraft = obj.baseObject as BaseLandingMissionObject;
          if (spacecraft != null) {
            rot = QuaternionD.AngleAxis(72*MathEx.degToRad, rot*Vector3D.left)*rot;
          }
          
          return true;
        }
        if (prev.baseObject.parent == obj.baseObject) {
          rot = QuaternionD.LookRotation((obj.position - prev.position).normalized, up);
          return true;
        }
      }
    }
    return false;
  }


  /// <summary>
  /// The order matters. prevSkyObject is saved before it is overwritten, and infoObject is resolved
  /// before InitViewer reads it. The last* snapshot is also taken before the flight begins.
  /// </summary>
  public bool Show(SkyObject obj) {

    prevSkyObject = skyObject;
    skyObject = obj;

  

    infoObject = GetGameObject(skyObject);

    InitViewer(skyObject);

    animatedDistance.StopAnimation();

    lastPos = skyViewer.ObserverCameraPosition;
    lastScale = skyViewer.Scale;
    lastRotation = skyViewer.Rotation;

    SkyCore.HideTrajectories();

    selection.MarkAlpha = 0;
    UpdateSceneObjectsInfoFade(0);

    _isAnimating = true;
    skyViewer.SetObserverCamera(skyObject, SkyViewerScript.ScaleByFov(viewer.baseFov), (float progress) => {
      // infoFade only decreases while flying in.
      States.infoFade = Mathf.Min(States.infoFade, 1 - progress);
      UpdateSceneObjectsInfoFade(progress);
      FlyToObject(skyObject, progress);
    }, () => {
      var so = skyObject as SolarObject;
      var po = prevSkyObject as SolarObject;
      // Returning from a child to its parent keeps the child selected.
      if (so != null && po != null && po.baseObject.parent == so.baseObject) {
        selection.SetSelectedObject(po);
      }
        
      States.isInfoMode = true;
      UpdateSceneObjectsInfoFade(1);
      ApplyViewer(skyObject);
      _isAnimating = false;
      if (infoCameraZoomedIn != null)
        infoCameraZoomedIn();
    });

    return true;
  }

  /// <summary>
  /// Leaves info mode before flying so ApplyViewer and LateUpdate stop. It aims lastRotation at the
  /// object and clears prevSkyObject, so FlyToObject takes the sky path back to lastScale.
  /// </summary>
  private void ZoomOut() {
    ApplyViewer(skyObject);
    States.isInfoMode = false;
    lastRotation = QuaternionD.LookRotation(skyObject.directionFromEarth,
                                                    SkyCore.navigator.GetObserverUpDirection());
    prevSkyObject = null;
    UpdateSceneObjectsInfoFade(1);
    skyViewer.SetObserverCamera(skyObject, lastScale, (float progress) => {
      States.infoFade = progress;
      UpdateSceneObjectsInfoFade(1 - progress);
      FlyToObject(skyObject, 1 - progress);
    }, () => {
      selection.SetSelectedObject(skyObject);
      starSurface.gameObject.SetActive(false);
      UpdateSceneObjectsInfoFade(0);
      _isAnimating = false;
      if (infoCameraZoomedOut != null)
        infoCameraZoomedOut();
      // Both objects are cleared only once the flight back has finished.
      skyObject = prevSkyObject = null;
    });
  }

  /// <summary>
  /// Meteor showers keep every layer at 1. Otherwise the sky dome fades as infoFade^20, so 0.9
  /// already gives about 0.12. Wide views keep stars between 0.6 and 1 and the galaxy at 1.
  /// </summary>
  private void UpdateSceneObjectsInfoFade(float progress) {
    if (skyObject != null && skyObject.type == SkyObjectType.MeteorShower) {
      todSky.infoFade = 1;
      StarsScript.infoFade = 1;
      SolarScript.infoFade = 1;
    }
    else {
      todSky.infoFade = Mathf.Pow(States.infoFade, 20);
      StarsScript.infoFade = viewer.baseFov >= GalaHidingThreshold
                               ? 0.6f + States.infoFade*0.4f
                               : States.infoFade;
      SolarScript.infoFade = States.infoFade;
    }
    galaScript.infoFade = viewer.baseFov >= GalaHidingThreshold ? 1 : States.infoFade;
    States.flyProgress = progress;
  }

  public void Hide() {
    // Does nothing when no object is shown. Stars pass false to AnimatedReset, and ZoomOut runs
    // after the reset finishes.
    if (skyObject == null)
      return;
    _isAnimating = true;

    SkyCore.HideTrajectories();
    viewer.AnimatedReset(skyObject.type != SkyObjectType.Star, () => {
      ZoomOut();
    });
  }

  /// <summary>
  /// Points the camera from the selected object toward its parent. The selected object therefore
  /// needs a non-null baseObject.parent. The distance is set at once, and only the rotation is
  /// animated.
  /// </summary>
  public void OnSelectObject(SolarObject solar) {
    if (solar == null)
      return;

    Vector3D dir = solar.position - solar.baseObject.parent.GetPosition(SkyCore.navigator);
    QuaternionD rot = QuaternionD.LookRotation(-dir.normalized, skyViewer.ObserverUp);
    viewer.CameraDistance = Math.Max(SolarCameraDistance(viewer.ColliderRadius, viewer.baseFov, ScreenGap()),
                                     MissionGap(solar));
    viewer.AnimatedRotationAndZoom(rot, 1, viewer.CalcTime(rot, 1), null);
  }

  /// <summary>
  /// Set to true by Show, Hide and the parent transition, and back to false in the completion
  /// callbacks.
  /// </summary>
  private bool _isAnimating = false;

  /// <summary>
  /// For solar objects, uses their local rotation at the navigator's JD. Otherwise it uses the
  /// scene object's rotation, or identity when there is none.
  /// </summary>
  private QuaternionD InfoObjectRotation() {
    SolarObject obj = skyObject as SolarObject;
    return obj != null ? obj.baseObject.GetLocalRotation(SkyCore.navigator.JD)
             : (infoObject != null ? (QuaternionD) infoObject.transform.rotation : QuaternionD.identity);
  }

  public void SetRotation(double lon, double lat) {
    SetRotationAndZoom(lon, lat, viewer.UserTan);
  }

  public void SetRotationAndZoom(double lon, double lat, double tan) {
    if (IsAnimating) return;
    QuaternionD rotation = InfoObjectRotation();
    // Turns about the object's up axis by -lon-90 degrees, so lon 0 gives -90. It then turns about
    // the new right axis by lat.
    rotation = QuaternionD.AngleAxis((-lon - 90) * MathEx.degToRad, rotation * Vector3D.up) * rotation;
    rotation = QuaternionD.AngleAxis(lat * MathEx.degToRad, rotation * Vector3D.right) * rotation;
    viewer.AnimatedRotationAndZoom(rotation, tan, viewer.CalcTime(rotation, tan), null);
  }

  /// <summary>
  /// Turns the screen point into a vertex on the object, converts it into the object's local frame,
  /// and adds 90 to the longitude. On a miss it returns false with both values set to 0.
  /// </summary>
  public bool ScreenToLonLat(Vector3D pos, out double lon, out double lat) {
    Vector3D vertex;
    if (viewer.ScreenToVertex(pos, out vertex)) {
      QuaternionD rotation = InfoObjectRotation();
      MathEx.DecartToLonLatDeg(QuaternionD.Inverse(rotation) * vertex, out lon, out lat);
      lon = lon + 90;
      return true;
    }
    lon = lat = 0;
    return false;
  }

  private void SetInfoStar() {
    starSurface.transform.position = (Vector3)starSurface.skyObject.position + skyViewer.ObserverCamera.transform.position;
    starSurface.transform.localScale = starSurface.Size * Vector3.one;
    // Uses the same conjugated rotation as deep space objects, so the star turns while the camera
    // stays fixed.
    starSurface.transform.rotation = (Quaternion)(skyViewer.Rotation * QuaternionD.Inverse(viewer.Rotation) * QuaternionD.Inverse(skyViewer.Rotation));
  }

  public void OnBegin(Vector3 pos) {
    // At infoFade 0, a touch on a constellation stops its animation, and OnEnd turns it back
    // toward the base rotation.
    if (States.infoFade == 0 && skyObject.type == SkyObjectType.Constellation)
      viewer.StopAnimation();
    viewer.OnBegin(pos);
  }

  public void OnEnd() {
    if (States.infoFade == 0 && skyObject.type == SkyObjectType.Constellation)
      viewer.AnimatedRotation(viewer.baseRotation, 10);
    viewer.OnEnd();
  }

  public void OnMove(UnityEngine.Vector3 pos, UnityEngine.Vector3 deltaPos) {
    // Each input handler calls infoCameraUserAction first and then forwards the input to the
    // viewer.
    if (infoCameraUserAction != null)
      infoCameraUserAction();
    viewer.OnMove(pos, deltaPos);
  }

  public void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
    if (infoCameraUserAction != null)
      infoCameraUserAction();
    viewer.OnMove2(pos, deltaPos);
  }

  public void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
    if (infoCameraUserAction != null)
      infoCameraUserAction();
    viewer.OnSlide(pos, deltaPos);
  }

  public void OnWheel(float wheel) {
    if (infoCameraUserAction != null)
      infoCameraUserAction();
    viewer.OnWheel(wheel);
  }

  public bool IsAnimating {
    get { return _isAnimating; }
  }

  /// <summary>
  /// Distance from the observer to the object. While infoFade is below 1, the currently shown
  /// object's distance is capped at the viewer's distance.
  /// </summary>
  public double TargetDistance(SkyObject obj) {
    var toLen = Vector3D.Distance(obj.position, SkyCore.navigator.GetObserverPosition());
    if (States.infoFade < 1 && obj == skyObject)
      toLen = Math.Min(toLen, viewer.CameraDistance);

    return toLen;
  }

  /// <summary>
  /// Tan of half the base fov, times the clamped user tan raised to userCoef. For example, fov 90,
  /// user tan 2 and coef 0.5 give 1·1.414.
  /// </summary>
  public double SmartTan(double userCoef) {
    var toTan = Math.Tan(viewer.baseFov / 2 * MathEx.degToRad);
    var userTan = MathEx.clamp(viewer.UserTan, viewer.MinUserTan, viewer.MaxUserTan);
    return toTan * Math.Pow(userTan, userCoef);
  }
}
