/*
 * Shows one object through its own camera inside a UI control. Pointer input goes to an
 * ObjectViewer, and every frame the viewer's rotation, distance and field of view are copied onto
 * the camera, which OnLayout confines to the control's screen rectangle. SetObject chooses what
 * the camera draws and resets the view, and the camera's active state follows the control's.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Lib;

public class ObjectViewerControl : Evrerel.Interface.Control
{
    // Inspectorからセットされるフィールド
    public GameObject targetObject;
    public Camera targetCamera;

    ObjectViewer viewer = new ObjectViewer();

    public ObjectViewerControl()
    {
    }

    /// <summary>
    /// SetObject uses targetCamera without a null check, so the camera must be assigned before
    /// Awake.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        mouseControl = true;
        SetObject(targetObject);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The camera follows the control's enabled state, so a hidden control leaves no camera
        // rendering; without a target it stays off, as SetObject left it.
        if (targetCamera != null && targetObject != null && !targetCamera.gameObject.activeSelf)
            targetCamera.gameObject.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (targetCamera != null && targetCamera.gameObject.activeSelf)
            targetCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the camera's whole GameObject along with the control.
    /// </summary>
    void OnDestroy()
    {
        if (targetCamera)
        {
            if (targetCamera.gameObject.activeSelf)
                targetCamera.gameObject.SetActive(false);

            GameObject.Destroy(targetCamera.gameObject);
            targetCamera = null;
        }
    }

    public override void OnLayout()
    {
        targetCamera.pixelRect = Evrerel.Interface.ClippingPanel.ScreenClipping(position, size);
    }

    public int DefaultLayer
    {
        get
        {
            return LayerMask.NameToLayer("ObjectViewer");
        }
    }

    /// <summary>
    /// Resets rotation and zoom and sets the distance to 1.5 radii divided by viewer.Tan; for
    /// radius 2 that is 3 divided by viewer.Tan. A null object deactivates the camera, and
    /// ApplyViewer then leaves it untouched.
    /// </summary>
    public void SetObject(GameObject obj, double radius = 1)
    {
        targetObject = obj;

        // 描画するレイヤー
        targetCamera.cullingMask = 1 << (targetObject == null ? DefaultLayer : targetObject.layer);
        // 表示切り替え
        targetCamera.gameObject.SetActive(targetObject != null);

        // Camera
        viewer.userRotation = QuaternionD.identity;
        viewer.UserTan = 1;
        viewer.baseFov = 45;

        viewer.CameraDistance = 1.5 * radius / viewer.Tan;
        viewer.ColliderRadius = radius;

        ApplyViewer();
    }

    public void Update()
    {
        // The viewer advances, then the camera is placed, then the viewport is clipped again.
        viewer.Update();
        ApplyViewer();
        Layout();

        MouseManager.Update();
    }

    void ApplyViewer()
    {
        if (targetObject == null)
            return;

        // Camera
        targetCamera.fieldOfView = (float)viewer.FieldOfView;
        QuaternionD r = viewer.Rotation;
        // The camera takes the viewer rotation and sits that distance along the rotated back
        // vector from the object, so it faces the object.
        targetCamera.transform.rotation = (Quaternion)r;
        targetCamera.transform.position = targetObject.transform.position
         + (Vector3)(r * Vector3D.back * viewer.CameraDistance);
    }

    public override void OnBegin(Vector2 pos)
    {
        viewer.OnBegin(pos);
    }
    public override void OnEnd()
    {
        viewer.OnEnd();
    }
    public override void OnMove(Vector2 pos, Vector2 deltaPos)
    {
        viewer.OnMove(pos, deltaPos);
    }
    public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
    {
        viewer.OnMove2(pos, deltaPos);
    }
    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
    {
        // deltaTime is not passed on to the viewer.
        viewer.OnSlide(pos, deltaPos);
    }
    public override void OnWheel(float wheel)
    {
        viewer.OnWheel(wheel);
    }
}
