/*
 * Clipping panel whose camera image can be blitted through a material built from fadeShader, with
 * the four edge fades passed to that shader. The material is created on first use. Which fade
 * pairs get set depends on the properties the shader declares.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class FadeClippingPanel : ClippingPanel
	{
        private RenderTexture renderTexture;
		public Shader  fadeShader;

		public FadeClippingPanel() : base() {}

        protected Material material {
            get {
                if (m_Material == null && fadeShader != null) {
                    m_Material = new Material(fadeShader);
                    m_Material.hideFlags = HideFlags.DontSave;
                    // These flags are set only here, when the material is built. OnRenderImage
                    // reads material before testing them, so they are current by then.
                    hasVertical = m_Material.HasProperty("_FadeTop") &&
                        m_Material.HasProperty("_FadeBottom");
                    hasHorizontal = m_Material.HasProperty("_FadeLeft") && 
                        m_Material.HasProperty("_FadeRight");
                }
                return m_Material;
            }
        }

        public float topFade;
        public float bottomFade;
        public float leftFade;
        public float rightFade;
        
        private Material m_Material;
        private bool hasVertical;
        private bool hasHorizontal;

        public override void Awake()
		{
			base.Awake();
			// Clears to fully transparent black, so pixels the panel's content does not draw stay
			// transparent.
			clippingCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
			clippingCamera.clearFlags = CameraClearFlags.SolidColor;
		}

        public override void OnDestroy()
        {
            // A DontSave material is not freed with the scene; it goes with its panel.
            if (m_Material != null)
                DestroyImmediate(m_Material);
            base.OnDestroy();
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest) {
            if (material != null) {
                if (hasVertical) {
                    // Fades are in design units, turned into a fraction of the source image:
                    // topFade 20 with PixelScale 2 on a 400-pixel-high source gives 0.1.
                    material.SetFloat("_FadeTop", topFade * PixelScale / src.height);
                    material.SetFloat("_FadeBottom", bottomFade * PixelScale / src.height);
                }
                if (hasHorizontal) {
                    material.SetFloat("_FadeLeft", leftFade * PixelScale / src.width);
                    material.SetFloat("_FadeRight", rightFade * PixelScale / src.width);
                }
                Graphics.Blit(src, dest, material);
            } else {
                // Without a shader the image is copied unchanged.
                Graphics.Blit(src, dest);
            }
        }
    }
}
