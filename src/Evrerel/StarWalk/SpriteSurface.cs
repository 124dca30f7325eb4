/*
 * Draws a body as a sprite scaled to the screen. It loads nothing, so it is always ready and
 * updates its material every frame.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SpriteSurface : BaseSurface
    {
        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            float size = SkyCore.selection.GetSelectedObject == solarObject
                             ? solarObject.MaxDefaultSize
                             : solarObject.PixelSize;
            // The scale is a fraction of screen height: 54 pixels on a 1080-pixel screen gives
            // 0.05. The selected object uses its maximum default size.
            renderer.material.SetFloat("_Scale", size/Screen.height);
            Color col = mainColor;
            // Unlike the solid surfaces, the info animation alpha always applies here.
            col.a *= opacity*solarObject.InfoAnimationAlpha;
            renderer.material.SetColor("_Color", col);
        }

        #region IsReady
        public override bool IsReady
        {
            get { return true; }
            protected set { }
        }
        #endregion
    }
}
