/*
 * A bordered text button whose width follows its caption, with an optional icon chosen by unlock
 * mode. Awake finds the Text, Border and Icon children and then sets the unlock mode to Buy, which
 * hides the icon. Changing Text, CharacterSize or UnlockMode calls UpdateWidth. That sets Width to
 * the text width plus 16 of padding plus any active icon's size, never below MinWidth. OnLayout
 * reserves room right of the text for an active icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class TextButton : Button
    {
#region Constants

        private const float BORDERS = 16;
        private const float V_OFFSET = 320;

        /// <summary>
        /// Left UV coordinate in the icon atlas for each unlock mode. A mode other than Buy that is
        /// missing from this table makes the UnlockMode setter throw KeyNotFoundException when the
        /// button has an icon.
        /// </summary>
        private static readonly Dictionary<UnlockMode, float> U_OFFSETS = new Dictionary<UnlockMode, float> {
            { UnlockMode.Buy, 0 },
            { UnlockMode.Facebook, 128 },
            { UnlockMode.Twitter, 160 },
            { UnlockMode.Subscribe, 192 }
        };

#endregion


#region Properties

        public float MinWidth { get; set; }

#endregion


#region Internal variables

        private UnlockMode _mode;

        private SpriteText _text;
        private SpriteBase _border;
        private SpriteBase _iconSprite;

#endregion


#region ControlBase Methods

        public TextButton() : base()
        {
        }

        public override void Awake()
        {
            base.Awake();

            _text = this.GetChild<SpriteText>("Text");
            _border = this.GetChild<SpriteBase>("Border");
            _iconSprite = this.GetChild<SpriteBase>("Icon");
            
            // Clean up the screen.
            UnlockMode = UnlockMode.Buy;
        }

        private void Start()
        {
            UpdateWidth();
        }
#endregion


#region Public methods

        public string Text
        {
            get {
                return _text.Text;
            }
            set {
                _text.Text = value;
                UpdateWidth();                
            }
        }

        public Color Color
        {
            get {
                return _text.color;
            }
            set {
                _text.color = value;
                _border.color = value;
                if (HasIcon) {
                    _iconSprite.color = value;
                }
            }
        }

        public UnlockMode UnlockMode
        {
            get {
                return _mode;
            }
            set {
                _mode = value;
                // Without an icon sprite, only the mode is stored and the width is not recomputed.
                if (_iconSprite != null) {
                    if (_mode == UnlockMode.Buy) {
                        _text.BorderMax.x = 0;
                        _iconSprite.SetActive(false);
                    }
                    else {
                        _iconSprite.SetActive(true);
                        // The atlas region is changed first, and then UpdateMesh redraws the
                        // sprite with it.
                        _iconSprite.uv_left = U_OFFSETS[value];
                        _iconSprite.uv_top = V_OFFSET;
                        _iconSprite.UpdateMesh();
                    }
                    UpdateWidth();
                }
            }
        }
#endregion

#region Override methods
        
        public override void OnLayout()
        {
            // An active icon takes a width equal to the character size. An inactive icon takes 0,
            // giving that space back to the text.
            var iconSize = IsIconActive ? IconSize : 0;
            _text.BorderMax.x = iconSize;
            if (HasIcon) {
                _iconSprite.DesignSize.x = iconSize;
            }
        }
#endregion
#region Private Methods

        private void UpdateWidth()
        {
            Width = DesiredWidth;
        }
#endregion


#region Properties

        public float IconSize
        {
            get {
                // The icon is as wide as the font is tall, and 0 when the button has no icon
                // sprite.
                return HasIcon ? CharacterSize : 0;
            }
        }

        public float DesiredWidth
        {
            get {
                return GetDesiredWidth(Text, IsIconActive);
            }
        }

        public float TextAlpha
        {
            get {
                return _text.alpha;
            }
            set {
                _text.alpha = value;
                if (HasIcon) {
                    _iconSprite.alpha = value;
                }
            }
        }

        public float BorderAlpha
        {
            get {
                return _border.alpha;
            }
            set {
                _border.alpha = value;
            }
        }

        public float Width
        {
            get {
                return DesignSize.x;
            }
            set {
                // Trims the width down to a multiple of 4 and then applies MinWidth. Example: 171
                // becomes 168, then rises to 170 if MinWidth is 170. MinWidth itself is not
                // rounded.
                DesignSize.x = Mathf.Max(MinWidth, value - (value % 4));
            }
        }

        public float Height
        {
            get {
                return DesignSize.y;
            }
            set {
                DesignSize.y = value;
            }
        }

        public float CharacterSize 
        {
            get {
                return _text.BaseCharacterSize;
            }
            set {
                _text.BaseCharacterSize = value;
                UpdateWidth();
            }
        }
        
        protected float GetTextWidth(string text)
        {
            return EvenSize(_text.GetTextWidth(text));
        }
        
        protected float GetDesiredWidth(string text, bool hasIcon)
        {
            // Example: text measuring 100 with an active icon of size 24 gives 100 + 16 + 24 =
            // 140, unless MinWidth is larger.
            return Math.Max(MinWidth, GetTextWidth(text) + GetBorders(hasIcon));
        }
        
        private float GetBorders(bool hasIcon)
        {
            return BORDERS + (hasIcon ? IconSize : 0);
        }

        public bool HasIcon
        {
            get {
                return _iconSprite != null;
            }
        }

        public bool IsIconActive
        {
            get {
                // True only when the icon sprite exists and its own GameObject is active,
                // regardless of its parents.
                return HasIcon && _iconSprite.gameObject.activeSelf;
            }
            protected set {
                _iconSprite.SetActive(value);
            }
        }
#endregion
    }
}
