/*
 * Draws the ecliptic with a dash texture and fades its style color as sky scale grows.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class EclipticScript : MonoBehaviour
    {
        SkyViewerScript skyViewer;

        void Start()
        {
            skyViewer = SkyCore.skyViewer;
            renderer.material.SetTexture("_MainTex", TextureProvider.Instance().getDashTexture());
        }

        void Update()
        {
            // Scale 0.25 gives alpha 0.75; scale 0.75 or more gives 0.
            float alpha = Mathf.Clamp01((0.75f - skyViewer.Scale) * 1.5f);
            Color c = Styles.Instance.ColorByKey("ecliptic");
            c.a *= alpha;
            renderer.material.SetColor("_Color", c);
        }
    }
}
