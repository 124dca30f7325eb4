/*
 * Lays out gallery thumbnails as a vertical list of rows, each row holding PicsInRow pictures
 * spread across the control's width. ItemCount caches the per-row count in _picsInRow, and
 * CreateItem, GetPicturePos and ThumbUpdate all reuse that cached value. CreateItem records each
 * picture's flat index in imageIndices and names its child "thumb_<index>". PictureClicked and
 * ThumbUpdate later use those indices and names to reach the picture again. When the control's
 * size changes, OnLayout rebuilds every row so the count per row matches the new width.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using Evrerel.Network;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Lib;
using System.Linq;
using Evrerel.StarWalk;

namespace Evrerel.StarWalk {
	public class GalleryVList : ListControl
	{
		/// <summary>
		/// Maps an image id to its flat position in infoProvider.galleryDescription. It is filled
		/// as rows are created and read by PictureClicked and ThumbUpdate.
		/// </summary>
		private Dictionary<string, int> imageIndices;
		private Material dummyMaterial;

		private float X_SPACE = 6.0f;
        private float X_BORDER_SPACE = 60.0f;
        private int _picsInRow;
        private float thumbSizeX;

		public InfoProvider infoProvider = InfoProvider.Instance;
		
		public override void Awake()
		{
			base.Awake();
			imageIndices = new Dictionary<string, int>();
			// Instantiated once and shared by every picture in this list as its placeholder before
			// a thumbnail loads.
			dummyMaterial = (Material)Material.Instantiate(Resources.Load("Materials/SimpleColoredAlpha"));
			string dummyResource = GalleryProvider.dummyResourcePath(true);
			dummyMaterial.mainTexture = (Texture2D)Resources.Load(dummyResource);
		}
		
		public override int ItemCount(int section)
		{
            _picsInRow = PicsInRow;
			// Ceiling division gives the row count, e.g. 7 pictures at 3 per row give (7+2)/3 = 3
			// rows. PicsInRow is at least 1, so the division is always defined.
			return (infoProvider.galleryDescription.Count + _picsInRow - 1 ) / _picsInRow;
		}
		
		public override Control CreateItem(int section, int index)
		{
			GameObject gameObject = new GameObject();
			Control ctrl = gameObject.AddComponent<Control>();
            gameObject.transform.parent = this.gameObject.transform;
            ctrl.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };

            // The left offset centres the block of pictures in the row. With width 400, picture 98
            // and 3 per row, landscape gives (400-312-60)/2 = 14 and portrait gives (400-312)/2 =
            // 44. The (int) cast truncates before the halving, and only landscape clamps the
            // result at zero.
            float one_size_plus_space = PictureSize.x + X_SPACE;
            float abs_dist_to_items = 0.0f;
            if (Screen.width > Screen.height)
            {
                // if landscape.
                abs_dist_to_items = Math.Max((int)(this.size.x - one_size_plus_space * _picsInRow - X_BORDER_SPACE) / 2, 0);
            }
            else
            {
                // if portrait.
                abs_dist_to_items = (int)(this.size.x - one_size_plus_space * _picsInRow) / 2;
            }

            for (int i = 0; i < _picsInRow; i++)
            {
                // This is the last row's exit point: it stops early once the flat index passes the
                // end, so the last row may hold fewer pictures.
                int current_index = _picsInRow * index + i;

                if (current_index >= infoProvider.galleryDescription.Count)
                    break;

				string imageId = infoProvider.galleryDescription[current_index].id;
				imageIndices[imageId] = current_index;

				GameObject template = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/GalleryPicture"));
				// ThumbUpdate finds the picture again by this exact name.
				template.name = "thumb_" + current_index;
                template.transform.parent = gameObject.transform;

                GalleryPicture pic = template.GetComponent<GalleryPicture>();
                pic.ImageMode = ScaleMode.ASPECT_FILL;
                pic.IsThumb = true;
                pic.DummyMaterial = dummyMaterial;
                pic.ImageMaterial = (Material) Material.Instantiate(Resources.Load("Materials/SimpleColored"));
                pic.ImageId = imageId;
                pic.OnPictureClick = PictureClicked;
                pic.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.CENTER };
                // Each picture is spaced one picture-plus-gap apart, with half a gap before the
                // first. For example, i=1 with offset 14 gives 14+104+3 = 121.
                pic.BorderMin.x = abs_dist_to_items + i * one_size_plus_space + X_SPACE / 2;
                pic.DesignSize = PictureSize;
			}
			
			return ctrl;
		}

        /// <summary>
        /// Repeats CreateItem's offset arithmetic, so both must change together or the returned
        /// position drifts from the drawn picture.
        /// </summary>
        public Vector2 GetPicturePos(int index)
        {
            Control row = GetItem(0, index / this._picsInRow);
            int i = index % this._picsInRow;

            float one_size_plus_space = PictureSize.x + X_SPACE;
            float abs_dist_to_items = 0.0f;
            if (Screen.width > Screen.height)
            {
                // if landscape.
                abs_dist_to_items = Math.Max((int)(this.size.x - one_size_plus_space * _picsInRow - X_BORDER_SPACE) / 2, 0);
            }
            else
            {
                // if portrait.
                abs_dist_to_items = (int)(this.size.x - one_size_plus_space * _picsInRow) / 2;
            }

                Vector2 size = row.size_in_pixels;
                Vector2 position = row.position;
                Vector2 centerScreen = new Vector2(Screen.width, Screen.height) * 0.5f;
                // Converts the row's position to design units by adding half the screen,
                // subtracting half the row's pixel size and dividing by PixelScale. It then adds
                // the same horizontal offset the picture was given.
                return (position + centerScreen - size * 0.5f) / PixelScale + new Vector2(abs_dist_to_items + i * one_size_plus_space + X_SPACE / 2, 0);
        }

		private void PictureClicked(string imageId) {
			GameObject infoView = GameObject.Find("InfoView");
			if ( infoView != null) {
				InfoView info_view_component = infoView.GetComponent<InfoView>();
				info_view_component.ShowBigGallery(imageIndices[imageId]);
			}
		}

		public override float GetItemSpace(int section, int index)
		{
			// The row height reuses the horizontal gap as the vertical gap.
			return PictureSize.y + X_SPACE;
		}

		public override void OnItemClick(int section, int index)
		{
		}
		
		public void ThumbUpdate(string imageId) {
			if (imageIndices == null || (!imageIndices.ContainsKey(imageId)))
				return;

			int index = imageIndices[imageId];
			// Uses the cached per-row count of the laid-out rows, as GetPicturePos does.
			Control ctrl = GetItem(0, index / this._picsInRow);
			
			if (ctrl != null)
			{
				GameObject obj = ctrl.gameObject;
				// This lookup depends on the row still holding a child named as in CreateItem.
				Sprite sprite = obj.transform.Find("thumb_" + index).GetComponent<Sprite>();
				
				// This reads only the final cached thumbnail path, not the temporary one, so it
				// does nothing until a download has been moved into place.
				string path = GalleryProvider.imagePath(imageId, true, false);
				if (File.Exists(path)) {
					// The callback applies the texture only if both the texture and the sprite are
					// non-null.
					TextureLoader.LoadTextureDirect("file://" + path, delegate(Texture2D texture) {
						if (texture != null && sprite != null) {
							Material mat = (Material)Material.Instantiate(Resources.Load("Materials/SimpleColored"));
							sprite.SetMaterial(mat);
							texture.wrapMode = TextureWrapMode.Clamp;
							sprite.SetTexture(texture);
						}
					});
				}
			}
		}
		
		private Vector2 prevSize = Vector2.zero;
		public override void OnLayout ()
		{
			Vector2 size2 = this.size;
			if ( prevSize != size2) {
				prevSize = size2;
				// The pictures per row depend on the width, so every row is rebuilt and the list
				// is scrolled back to the top.
				ResetContent();
				ScrollToItem(0, 0, false);
			}
			base.OnLayout ();
		}
		
		public int PicsInRow {
			get {
                if (this.size.x > 0)
                {
                    // One spacing is added to the width because n pictures need only n-1 gaps,
                    // e.g. (400+6)/(98+6) gives 3 per row; a row holds at least one.
                    return Mathf.Max(1, Mathf.FloorToInt((this.size.x + X_SPACE) / (PictureSize.x + X_SPACE)));
                }
                else 
                {
                    // A zero or negative width, such as before the first layout, still yields one
                    // picture per row.
                    return 1;
                }
			} 
		}
		
		#region When our control is turned on/off turn on clipping
		public override void OnEnableImplEvrerel ()
		{
			// The clipping panel is switched on and off together with this control.
			clippingPanel.SetActive(true);
			base.OnEnableImplEvrerel ();
		}
		
		public override void OnDisableImplEvrerel ()
		{
			clippingPanel.SetActive(false);
			base.OnDisableImplEvrerel ();
		}
		#endregion
		
		private Vector2? pictureSize = null;
		public Vector2 PictureSize {
			get {
				if (pictureSize == null) {
					// This is taken once from the provider's thumb size, 119 on tablets and 98
					// otherwise, and the cached value is kept afterwards.
					pictureSize = GalleryProvider.ThumbSize;
				}
				return (Vector2)pictureSize;
			}
		}
	}
}
