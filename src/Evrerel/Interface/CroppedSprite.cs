/*
 * Fits a texture into a control by choosing which centred part of it the child Sprite shows, and
 * at what design size, according to CropMode. OnLayout crops again after a size change, a mode
 * change or SetTexture. It waits until the sprite's material has a texture, retrying on later
 * layouts until then. Crop reads the texture size stored by PrepareTextureSize and writes UV
 * offsets, UV sizes and DesignSize to the sprite.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public enum CropMode {
		Square,
		CropY,
		CropX,
		HorizontalBanner,
	};

	public class CroppedSprite : Control
	{
       	public CropMode CropMode;
		private CropMode LastCropMode;
        
		private bool cropRequired = true; 
		private float _tWidth;    
        private float _tHeight;
        private string _textureFolder;
        private string _textureName;
        private Sprite _sprite;
		
		public CroppedSprite() {}
		
		public override void Awake()
		{
			base.Awake();
			_sprite = this.GetChild<Sprite>("Sprite");
			_sprite.uv_size = new Vector2(1f, 1f);
		}

		private Vector2 _prevSize = Vector2.zero;
		
		public override void OnLayout()
		{
			Vector2 curSize = this.size;
			if (_prevSize != curSize || CropMode != LastCropMode) {
                cropRequired = true;
				_prevSize = curSize;
			}
            // PrepareTextureSize must succeed first, since Crop divides by the texture width and
            // height it stores.
            if (cropRequired && PrepareTextureSize()) {
				Crop();
                cropRequired = false;
            	LastCropMode = CropMode;
			}
		}
		
		private bool PrepareTextureSize() {
            Texture tex = _sprite.renderer.material.mainTexture;
            if (tex != null) {
                _tWidth = tex.width;
                _tHeight = tex.height;
                return true;
            }
			return false;
		}

        public bool SetTexture(string folder, string name)
        {
            cropRequired = true;
            return _sprite.SetTexture(folder, name);
        }
		
		private void Crop() {
            float width = 0,
                height = 0,
                designWidth = 0,
                designHeight = 0;
            if (CropMode == CropMode.Square) {
                // Square shows texels at PixelScale per design unit, clipped to the control. A
                // 200x100 texture, PixelScale 2 and an 80x80 control give 160x100 texels at design
                // size 80x50.
                width = Mathf.Min(_tWidth, PixelScale * this.size.x);
                height = Mathf.Min(_tHeight, PixelScale * this.size.y);
                designWidth = width / PixelScale;
                designHeight = height / PixelScale;
            } else if (CropMode == CropMode.CropY) {
                designWidth = this.size.x;
                var controlHeight = this.size.y;
                var textureAspect = _tWidth / _tHeight;
                // Keeps the full texture width and cuts the height to fit the control. A 400x300
                // texture in a 100x50 control gives design size 100x50 and the middle 200 texel
                // rows.
                designHeight = Mathf.Min(controlHeight, designWidth / textureAspect);
                height = designHeight / designWidth * _tWidth;
                width = _tWidth;
            } else if (CropMode == CropMode.CropX) {
                designHeight = this.size.y;
                var controlWidth = this.size.x;
                var textureAspect = _tWidth / _tHeight;
                designWidth = Mathf.Min(controlWidth, designHeight * textureAspect);
                width = designWidth / designHeight * _tHeight;
                height = _tHeight;
            } else if (CropMode == CropMode.HorizontalBanner) {
                designHeight = this.size.y;
                designWidth = this.size.x;
                // Taking the larger scale makes the texture cover the control. 400x100 into
                // 200x100 gives scale 1, the middle 200x100 texels, and the control's size as
                // design size.
                var scale = Mathf.Max(designHeight / _tHeight, designWidth / _tWidth);
                height = designHeight / scale;
                width = designWidth / scale;
            }

			// Centres the chosen region as fractions of the texture. In the CropY example uv_top
			// is (300 - 200) / 600 = 1/6 and uv_height is 2/3.
			_sprite.uv_top = (_tHeight - height) / (2 * _tHeight);
			_sprite.uv_height = height / _tHeight;
			_sprite.uv_left = (_tWidth - width) / (2 * _tWidth);
			_sprite.uv_width = width / _tWidth;
            _sprite.DesignSize = new Vector2(designWidth, designHeight);
		}

        public Vector2 ImageSize {
            get {
                return _sprite.DesignSize;
            }
        }
    }
}
