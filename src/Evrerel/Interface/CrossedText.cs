/*
 * Text with a strike line: setting Text sizes the control to the text's width and lays the Line
 * sprite diagonally across it. OnLayout hands colors to both children.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class CrossedText : Colored
	{
		private SpriteText _text;
		private Sprite _line;
		
		public CrossedText() {}
		
		public override void Awake()
		{
			base.Awake();
			_text = this.GetChild<SpriteText>("Text");
			_line = this.GetChild<Sprite>("Line");
		}
	
		public string Text
		{
			get
			{
				return _text.Text;
			}
			set
			{
                DesignSize.x = _text.GetTextWidthForCharacterSize(value, _text.BaseCharacterSize);
                // The line spans a box 1.2 character sizes high. Character size 10 over width 100
                // gives atan(0.12), about 6.8 degrees, and a length of about 100.7.
                float angle = Mathf.Atan(1.2f * _text.BaseCharacterSize / DesignSize.x);
                _line.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
                _line.DesignSize.x = DesignSize.x / Mathf.Cos(angle);
				_text.Text = value;
			}
		}

		public void SetCharacterSize(float chSize)
		{
			_text.BaseCharacterSize = chSize;
			// Re-assigns the current text so the width and the line are recomputed.
			Text = _text.Text;
		}

		public override void OnLayout()
		{
			StoreUtils.ColorizeIfUpdated(this, _text);
			StoreUtils.ColorizeIfUpdated(this, _line);
		}
	}
}
