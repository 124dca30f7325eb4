// Stand-in for UnityEngine.Camera (the engine's renderer is not available here): a camera's projection settings;
// nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;

        float? aspectSet;
        public float aspect { get { return aspectSet ?? (Screen.height == 0 ? 1f : (float)Screen.width / Screen.height); } set { aspectSet = value; } }

        public Color backgroundColor;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public Rect pixelRect;

        public RenderTexture targetTexture;

        /// <summary>Renders into targetTexture; nothing is drawn here, but Rendered is told.</summary>
        public void Render() { if (Rendered != null) Rendered(this); }

        /// <summary>The camera rendering now; no rendering runs here, so none.</summary>
        public static Camera current;

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>Told of each camera rendered by Render, so a host can see what stood in the scene then.</summary>
        public static event System.Action<Camera> Rendered;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>A material a part of the mesh; the first is the renderer's material.</summary>
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length > 0) sharedMaterials[0] = value; else sharedMaterials = new[] { value }; }
        }

        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }
    }
}
