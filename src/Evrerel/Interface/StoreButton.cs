/*
 * A caption button whose width follows its text. SetCaption measures the text, sizes the caption
 * to it and sizes the button to what its content needs. Update repeats this whenever the caption's
 * base character size changes. Clicks are forwarded to Clicked. A suffix can be appended to, or
 * stripped from, the color tags of the caption and of both button sprites.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreButton : Button
    {
        public SpriteText Caption;

        public Action<StoreButton> Clicked;

        private SpriteBase _background;
        private SpriteBase _iconSprite;
        private float lastCharacterSize;
        private float targetWidth;

        public StoreButton() : base()
        {
        }

        public override void Awake()
        {
            base.Awake();

            // Register events.
            OnButtonClick = delegate(Button _) { OnClick(); };
        }
        
        private void Update()
        {
            // lastCharacterSize is written only by SetCaption, so any change in font size since
            // the last call triggers a re-layout with the current text.
            if (lastCharacterSize != this.Caption.BaseCharacterSize)
            {
                SetCaption(this.Caption.Text, true);
            }
        }

        public void SetCaption(string newCaption, bool immediately)
        {
            // Rich text is enabled only when the caption contains "color", so color markup in the
            // text is interpreted. A null caption leaves rich text off.
            this.Caption.RichText = newCaption != null && newCaption.Contains("color");
            this.Caption.Text = newCaption;
            float length = this.Caption.GetTextWidth(this.Caption.Text);
            // The measured width is passed through WholePixel and then EvenSize before it becomes
            // the caption width.
            targetWidth = EvenSize(WholePixel(length));
            this.Caption.DesignSize.x = targetWidth;
            // The button width comes from get_sufficient_size, which runs after the caption has
            // its new width, so this line must stay after the caption resize.
            this.DesignSize.x = this.get_sufficient_size(false, true).x;
            lastCharacterSize = this.Caption.BaseCharacterSize;
        }

        private void OnClick()
        {
            if (Clicked!= null)
            {
                Clicked(this);
            }
        }
        
        public void AddColorTagSuffix(string suffix)
        {
            // The suffix is appended unconditionally, so adding the same suffix twice requires two
            // removals.
            this.Caption.colorTag += suffix;
            this.normal.GetComponent<Sprite9>().colorTag += suffix;
            this.pressed.GetComponent<Sprite9>().colorTag += suffix;
        }
        
        public void RemoveColorTagSuffix(string suffix)
        {
            // Each of the three elements is trimmed only if its tag currently ends with the
            // suffix. Removing a suffix that was never added leaves that tag unchanged.
            if (this.Caption.colorTag.EndsWith(suffix))
            {
                this.Caption.colorTag = this.Caption.colorTag.Substring(0, this.Caption.colorTag.Length - suffix.Length);
            }

            if (this.normal.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                this.normal.GetComponent<Sprite9>().colorTag = this.normal.GetComponent<Sprite9>().colorTag.Substring(0, this.normal.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
            }

            if (this.pressed.GetComponent<Sprite9>().colorTag.EndsWith(suffix))
            {
                this.pressed.GetComponent<Sprite9>().colorTag = this.pressed.GetComponent<Sprite9>().colorTag.Substring(0, this.pressed.GetComponent<Sprite9>().colorTag.Length - suffix.Length);
            }
        }
    }
}
