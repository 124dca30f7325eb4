/*
 * Control whose Text property reads and writes the SpriteText child named "Text", which Awake
 * looks up, so Text works only after Awake has run.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class Bubble : Control
    {
        private SpriteText _text;

        public Bubble()
        {
        }

        public override void Awake()
        {
            base.Awake();
			_text = this.GetChild<SpriteText>("Text");
        }

        public string Text {
            get {
                return _text.Text;
            }
            set {
                _text.Text = value;
            }
        }
    }
}
