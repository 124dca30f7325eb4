/*
 * Shows the detail page of a store item: a 4:3 movie frame, a description, a main action button, a
 * bundle action button with its message, and a remove button. Awake creates the buttons from
 * prefabs and finds the child controls before the base Awake runs. LoadData binds the view to an
 * entry and its enabled parent bundle through ResetStoreEntryDelegates; after that, entry events
 * update the buttons. OnLayout sizes everything from the screen through SetMovieBorderSize. It
 * then places the movie beside the description in landscape, or stacks them centered in portrait.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreDescriptionView: StoreDescriptionViewBase
    {
        private StoreActionButton actionButton;
        private StoreActionButton actionButtonBundle;
        private Control movieBorder;

        /// <summary>
        /// Recomputed by SetMovieBorderSize on every layout, so the initial 0 is replaced before
        /// any use.
        /// </summary>
        public float MOVIE_SCREEN_WIDTH = 0;
        public float MOVIE_SCREEN_HEIGHT = 0;

        public float MOVIE_BORDER = 4;
        public int TEXT_BORDER_TOP_PORTRAIT = 8;
        public int BUTTON_BORDER_TOP_PORTRAIT = 8;
        public int BUNDLE_BORDER_BOTTOM = 4;

        /// <summary>
        /// Fraction of the longer screen side used for the movie width when the movie is sized from
        /// that side.
        /// </summary>
        private static float MOVIE_WIDTH_COEF_PHONE = 0.47f;
        private static float MOVIE_WIDTH_COEF_TABLET = 0.44f;

        private static float BUY_BUNDLE_FONT_COEF = 0.6f;
        private static float BUTTON_FONT_COEF = 0.8f;
        
        /// <summary>
        /// Two thirds of the space left of a centered movie. On a phone: (0.5 - 0.47) * 2 / 3 =
        /// 0.02 of the screen width; on a tablet: (0.5 - 0.44) * 2 / 3 = 0.04.
        /// </summary>
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE = (0.5f - MOVIE_WIDTH_COEF_PHONE) * 2 / 3;
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET = (0.5f - MOVIE_WIDTH_COEF_TABLET) * 2 / 3;

        private static float DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_PHONE = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE;
        private static float DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_TABLET = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET;

        /// <summary>
        /// Left margin plus movie width plus a double margin as the gap. Phone: 0.02 + 0.47 + 0.04
        /// = 0.53. Tablet: 0.04 + 0.44 + 0.08 = 0.56. With the 0.02 right border on a phone, the
        /// description column spans 0.45 of the screen width.
        /// </summary>
        private static float DESCRIPTION_BORDER_LEFT_COEF_PHONE = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE + MOVIE_WIDTH_COEF_PHONE + 2 * MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE;
        private static float DESCRIPTION_BORDER_LEFT_COEF_TABLET = MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET + MOVIE_WIDTH_COEF_TABLET + 2 * MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET;

        private static float ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION = 30;

        private static float BUNDLE_BUTTON_CORNER_BORDER = 4;

        private static float NAVIGATION_HEIGHT = 32;

        /// <summary>
        /// Multiplies the bundle button's character size to give the description font: 0.5 on
        /// portrait phones, 0.6 everywhere else.
        /// </summary>
        private float DescriptionFontCoef
        {
            get {
                if (!StoreUtils.IsTablet && StoreUtils.IsPortrait)
                {
                    return 0.5f;
                }
                return 0.6f;
            }
        }

        public override void Awake ()
        {
            // Both action buttons are instantiated from this same prefab. Only the main one gets
            // its anchor and Open text here.
            UnityEngine.Object prefab = Resources.Load("Prefabs/Interface/Store/StoreActionButton");
            var buttonObject = (GameObject)Instantiate(prefab);
            buttonObject.transform.parent = transform;
            actionButton = buttonObject.GetComponent<StoreActionButton>();
            actionButton.Anchor = new Control.anchor[2]{Control.anchor.CENTER, Control.anchor.MIN_SIDE};
            actionButton.OpenText = Localization.Localize("Open", "store");
            actionButton.MinWidth = 170;
            actionButton.name = "ActionButton";
            
            buttonObject = (GameObject)Instantiate(prefab);
            buttonObject.transform.parent = transform;
            actionButtonBundle = buttonObject.GetComponent<StoreActionButton>();
            actionButtonBundle.MinWidth = 170;
            actionButtonBundle.name = "ActionButtonBundle";

            prefab = Resources.Load("Prefabs/Interface/Buttons/TextButton");
            buttonObject = (GameObject)Instantiate(prefab);
            buttonObject.transform.parent = transform;
            removeButton = buttonObject.GetComponent<TextButton>();
            // The remove button starts with the bundle button's anchor. OnLayout copies that
            // anchor again at its end, after the bundle anchors have been set for the orientation.
            removeButton.Anchor = actionButtonBundle.Anchor;
            ((TextButton)removeButton).Text = Localization.Localize("Remove", "store");
            ((TextButton)removeButton).Color = new Color(0, 1, 1, 1);
                
            movieBorder = this.GetChild<Control>("MovieBorder");
            itemImage = movieBorder.GetChild<Sprite>("MovieTexture");
            itemDescription = this.GetChild<SpriteText>("ItemDescription");

            // The base Awake runs last, after itemImage, itemDescription and removeButton have
            // been assigned.
            base.Awake();
        }
        
        private void StateChanged(StoreEntry se)
        {
            // One handler serves both entries, and these comparisons route each event to the
            // matching button. Only the main entry refreshes the remove button.
            if (se == _se)
            {
                StoreUtils.UpdateActionButton(actionButton, _se, false);
                UpdateRemove();
            }
            if (se == _se_bundle)
            {
                StoreUtils.UpdateActionButton(actionButtonBundle, _se_bundle, false);
            }
        }
        
        private void ProgressChanged(StoreEntry se, float progress)
        {
            // Only the main entry's progress reaches a button. The bundle entry is never
            // subscribed to progress events.
            if (se == _se)
            {
                actionButton.Progress = progress;
            }
        }
        
        private void SellPriceChanged(StoreEntry se)
        {
            StoreActionButton button = null;
            if (se == _se)
            {
                button = actionButton;
            }
            else if (se == _se_bundle)
            {
                button = actionButtonBundle;
            }
            
            if (button == null)
            {
                return;
            }
            
            // The price is copied only for entries unlocked by buying; other unlock modes keep
            // their own caption.
            if (se.UnlockMode == UnlockMode.Buy)
            {
                button.BuyText = se.SellPrice;
            }
        }
        
        protected override void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newBundleEntry)
        {
            // remove all listeners
            if(_se != null)
            {
                // Unsubscribing before _se is replaced stops the old entry from driving this view
                // after the swap. OnRemoveClick is removed and added under the same null checks,
                // so its subscriptions stay paired with the entry.
                actionButton.Clicked -= _se.PerformAction;
                _se.ProgressChanged -= ProgressChanged;
                _se.StateChanged -= StateChanged;
                _se.SellPriceChanged -= SellPriceChanged;
                removeButton.OnButtonClick -= OnRemoveClick;
            }
            _se = newEntry;
            // add all listeners
            if(_se != null)
            {
                actionButton.Clicked += _se.PerformAction;
                _se.ProgressChanged += ProgressChanged;
                _se.StateChanged += StateChanged;
                _se.SellPriceChanged += SellPriceChanged;
                removeButton.OnButtonClick += OnRemoveClick;
            }
            if(_se_bundle != null)
            {
                // The bundle entry gets state and price events only. Passing null for either entry
                // just detaches the old one.
                actionButtonBundle.Clicked -= _se_bundle.PerformAction;
                _se_bundle.StateChanged -= StateChanged;
                _se_bundle.SellPriceChanged -= SellPriceChanged;
            }
            _se_bundle = newBundleEntry;
            if(_se_bundle != null)
            {
                actionButtonBundle.Clicked += _se_bundle.PerformAction;
                _se_bundle.StateChanged += StateChanged;
                _se_bundle.SellPriceChanged += SellPriceChanged;
            }
        }

        public override void LoadData (StoreEntry data)
        {
            StoreEntry bundle = null;
            // A parentIndex of -1 means the item has no bundle. A bundle that is found but
            // disabled is treated the same way.
            if (data.parentIndex != -1)
            {
                bundle = StoreProvider.Instance.GetStoreEntryByIndex (data.parentIndex);
                if (bundle.enabled == false)
                {
                    bundle = null;
                }
            }
            
            // This must run first, because the following lines read _se and _se_bundle. data is
            // already dereferenced above, so it must not be null.
            this.ResetStoreEntryDelegates(data, bundle);
            itemDescription.Text = FormatString (_se.description);
            StoreUtils.SetStoreButtonWithStoreEntry(actionButton, _se);
            // Setting Progress refills the Download and Pause captions from the entry's current
            // progress.
            actionButton.Progress = data.Progress;
            actionButton.Color = data.color;
            actionButtonBundle.SetActive (_se_bundle != null);
            if (_se_bundle != null) {
                StoreUtils.SetStoreButtonWithStoreEntry (actionButtonBundle, _se_bundle);
                buyBundleMessage.Text = Localization.Localize ("BUNDLE_BUTTON", "store")
                    .Replace ("%bundle_name%", _se_bundle.title);
                actionButtonBundle.Color = _se.bundleColor;
            }
            // The skeleton background is shown only when SetTexture reports success for this
            // item's id.
            skeletonBackground.gameObject.SetActive (skeletonBackground.SetTexture ("Textures/Interface/Store/Skeletons", data.inappID));
            UpdateRemove ();
            LoadMovie ();
            bool unsupportedByDevice = StoreProvider.Instance.UnsupportedByDevice(this._se.inappID);
            // Combining with activeSelf means this line can only hide the button, never show one
            // that an earlier step hid.
            actionButton.SetActive (!unsupportedByDevice && actionButton.gameObject.activeSelf);
        }
        
        private void SetMovieBorderSize()
        {
            // Landscape screens, and tablets in any orientation, size the movie from the longer
            // screen side; portrait phones use 96% of the shorter side. Example: a 1920 x 1080
            // phone in landscape with PixelScale 2 gives 0.47 * 1920 / 2 = 451.2 wide.
            if (!StoreUtils.IsPortrait || StoreUtils.IsTablet)
            {
                MOVIE_SCREEN_WIDTH = (StoreUtils.IsTablet ?
                    MOVIE_WIDTH_COEF_TABLET : MOVIE_WIDTH_COEF_PHONE) *
                                    Mathf.Max(Screen.width, Screen.height) / PixelScale;
            }
            else
            {
                //for portrait phones using more screen area.
                MOVIE_SCREEN_WIDTH = 0.96f * Mathf.Min(Screen.width, Screen.height) / PixelScale;
            }
            // Height keeps a 4:3 ratio; for example, 451.2 wide gives 338.4 tall.
            MOVIE_SCREEN_HEIGHT = 3 * MOVIE_SCREEN_WIDTH / 4;
            // The frame adds MOVIE_BORDER on every side, which is 8 units per dimension with the
            // default of 4.
            movieBorder.DesignSize.y = WholePixel (MOVIE_SCREEN_HEIGHT + 2 * MOVIE_BORDER);
            movieBorder.DesignSize.x = WholePixel (MOVIE_SCREEN_WIDTH + 2 * MOVIE_BORDER);
            // Gap after subtracting NAVIGATION_HEIGHT: 38 on portrait tablets, 2 on portrait
            // phones, 28 on landscape tablets and 0 on landscape phones.
            movieBorder.BorderMax.y = (StoreUtils.IsPortrait ? (StoreUtils.IsTablet ? 70 : 34) : (StoreUtils.IsTablet ? 60 : 32)) - NAVIGATION_HEIGHT;
            
            actionButton.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            // Minimum width is three times the height, so 90 for a height of 30. The font is 0.8
            // of the height, which is 24 before WholePixel.
            actionButton.MinWidth = 3 * actionButton.DesignSize.y;
            actionButton.CharacterSize = WholePixel (BUTTON_FONT_COEF * actionButton.DesignSize.y);
            
            actionButtonBundle.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            actionButtonBundle.MinWidth = 3 * actionButtonBundle.DesignSize.y;
            actionButtonBundle.CharacterSize = WholePixel (BUTTON_FONT_COEF * actionButtonBundle.DesignSize.y);
            
            ((TextButton)removeButton).Height = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            ((TextButton)removeButton).MinWidth = 3 * ((TextButton)removeButton).Height;
            ((TextButton)removeButton).CharacterSize = WholePixel (BUTTON_FONT_COEF * ((TextButton)removeButton).Height);


            buyBundleMessage.DesignSize.x = movieBorder.DesignSize.x;
            // The message and description fonts derive from the bundle button's CharacterSize, so
            // these lines must follow the assignment that sets it.
            buyBundleMessage.BaseCharacterSize = WholePixel (BUY_BUNDLE_FONT_COEF * actionButtonBundle.CharacterSize);
            
            itemDescription.BaseCharacterSize = WholePixel (DescriptionFontCoef * actionButtonBundle.CharacterSize);
        }

        public override void OnLayout ()
        {
            // The bundle button and its message appear only when both entries are in the Stored
            // state and the main action button is active.
            bool hasBundleButton = (_se_bundle != null && _se_bundle.State == StoreItemState.Stored)
                && _se.State == StoreItemState.Stored && actionButton.gameObject.activeSelf;

            actionButtonBundle.SetActive (hasBundleButton);
            buyBundleMessage.SetActive (hasBundleButton);
            
            itemImage.BorderMax = new Vector2 (MOVIE_BORDER,MOVIE_BORDER);
            itemImage.BorderMin = new Vector2 (MOVIE_BORDER,MOVIE_BORDER);
            // Must run before placement, because every position below reads the sizes set there.
            SetMovieBorderSize ();
            // Example: a frame 459 wide is cut to 456.
            if (movieBorder.DesignSize.x % 4 != 0) {
                movieBorder.DesignSize.x -= movieBorder.DesignSize.x % 4;
                //should be aligned with texture width for clipping
            }
            
            if (!StoreUtils.IsPortrait)
            {
                movieBorder.Anchor[0] = Control.anchor.MIN_SIDE;
                movieBorder.BorderMin.x = WholePixel ((StoreUtils.IsTablet ?
                    MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET : MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE) * Screen.width / PixelScale);
                
                itemDescription.Anchor[0] = Control.anchor.BOTH_SIDE;
                itemDescription.BorderMin.x = WholePixel((StoreUtils.IsTablet ?
                    DESCRIPTION_BORDER_LEFT_COEF_TABLET : DESCRIPTION_BORDER_LEFT_COEF_PHONE) * Screen.width / PixelScale);
                
                itemDescription.BorderMax.x = WholePixel ((StoreUtils.IsTablet ?
                    DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_TABLET : DESCRIPTION_BORDER_RIGHT_LANDSCAPE_COEF_PHONE) * Screen.width / PixelScale);
                
                itemDescription.BorderMax.y = movieBorder.BorderMax.y;
                itemDescription.DesignSize.y = WholePixel (itemDescription.DesignSize.y);
                
                actionButton.Anchor[0] = Control.anchor.MAX_SIDE;
                actionButton.Anchor[1] = Control.anchor.MIN_SIDE;
                // The main action button is centered in whatever height the movie frame and its
                // top gap leave, using (view height - frame height - frame gap - button height) /
                // 2.
                actionButton.BorderMin.y = WholePixel ((this.get_size (true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y
                    - actionButton.DesignSize.y) / 2);
                // Horizontally, this right border centers the button over the description column:
                // the description's right border plus half its width, minus half the button width.
                actionButton.BorderMax.x = WholePixel (itemDescription.BorderMax.x + itemDescription.get_size (true).x / 2 - actionButton.DesignSize.x / 2);
                
                actionButtonBundle.Anchor[0] = Control.anchor.MIN_SIDE;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                actionButtonBundle.BorderMin.y = WholePixel ((this.get_size (true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y
                    - actionButtonBundle.DesignSize.y) / 2);
                // The bundle button is centered under the movie: frame left border plus half the
                // frame width, minus half the button width. The remove button below uses the same
                // formula.
                actionButtonBundle.BorderMin.x =  WholePixel (movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2 - actionButtonBundle.get_size (true).x / 2);

                removeButton.BorderMin.y = WholePixel ((this.get_size (true).y - movieBorder.DesignSize.y - movieBorder.BorderMax.y
                    - removeButton.DesignSize.y) / 2);
                removeButton.BorderMin.x = WholePixel (movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2 - removeButton.get_size (true).x / 2);

                buyBundleMessage.multiline = false;
                buyBundleMessage.ShouldResizeToFit = true;
                buyBundleMessage.Anchor[0] = Control.anchor.MIN_SIDE;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = WholePixel (movieBorder.BorderMin.x);
                // The message sits past the bundle button, separated by BUNDLE_BORDER_BOTTOM.
                buyBundleMessage.BorderMin.y = WholePixel (actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM);
                buyBundleMessage.DesignSize.x = WholePixel (movieBorder.DesignSize.x);
            }
            else
            {
                movieBorder.Anchor[0] = Control.anchor.CENTER;
                movieBorder.BorderMin.x = 0;
                
                itemDescription.Anchor[0] = Control.anchor.CENTER;
                itemDescription.BorderMin.x = 0;
                itemDescription.BorderMax.x = 0;
                itemDescription.Anchor[1] = Control.anchor.MAX_SIDE;
                // In portrait, the description begins after the frame, its top gap and
                // TEXT_BORDER_TOP_PORTRAIT, and matches the frame's width.
                itemDescription.BorderMax.y = movieBorder.DesignSize.y + movieBorder.BorderMax.y + TEXT_BORDER_TOP_PORTRAIT;
                itemDescription.DesignSize.x = movieBorder.DesignSize.x;
                
                actionButton.Anchor[0] = Control.anchor.CENTER;
                actionButton.BorderMin.x = 0;
                actionButton.BorderMax.x = 0;
                actionButton.Anchor[1] = Control.anchor.MAX_SIDE;
                // Estimated height of the navigation menu, for example 2.83 * 32 = 90.56 on
                // phones.
                float navigationMenuHeight = (StoreUtils.IsTablet ? 3.37f : 2.83f) * NAVIGATION_HEIGHT;
                // The button goes past whichever ends further: the description plus
                // BUTTON_BORDER_TOP_PORTRAIT, or the frame plus the navigation menu height.
                actionButton.BorderMax.y = Mathf.Max (
                    WholePixel (itemDescription.get_size (true).y + itemDescription.BorderMax.y + BUTTON_BORDER_TOP_PORTRAIT)
                    , movieBorder.DesignSize.y + movieBorder.BorderMax.y + navigationMenuHeight);
                
                actionButtonBundle.Anchor[0] = Control.anchor.CENTER;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                // In portrait, the bundle and remove buttons are centered and kept
                // BUNDLE_BUTTON_CORNER_BORDER from the min-side edge.
                actionButtonBundle.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                actionButtonBundle.BorderMin.x = 0;

                removeButton.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                removeButton.BorderMin.x = 0;
                
                buyBundleMessage.multiline = true;
                buyBundleMessage.ShouldResizeToFit = false;
                buyBundleMessage.Anchor[0] = Control.anchor.CENTER;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = 0;
                buyBundleMessage.BorderMin.y = actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM;
            }
            
            if (skeletonBackground.gameObject.activeSelf) {
                // The skeleton is a square matching the shorter screen side, converted with the
                // skeleton's own pixel scale.
                float size = Mathf.Min(Screen.width, Screen.height) / skeletonBackground.PixelScale;
                skeletonBackground.DesignSize = new Vector2(size, size);
            }

            // In both orientations, the remove button ends with the bundle button's anchors and so
            // uses the offsets computed for its own position above.
            removeButton.Anchor = actionButtonBundle.Anchor;
        }
    }
}
