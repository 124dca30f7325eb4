// A screen of the interface that a panel manager opens and closes with an animation: it is told when it will open,
// did open, will close and did close, and how far its appearance has got.
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// What a panel asks of the manager that owns it.
	/// </summary>
	public interface IPanelManager
	{
		void ClosePanel(Panel panel);
	}

	/// <summary>
	/// A rectangle of the screen in pixels from the bottom left that a panel covers, with its appearance progress.
	/// </summary>
	public class RectInfo
	{
		public float x, y, width, height, progress;

		public RectInfo(float x, float y, float width, float height, float progress)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
			this.progress = progress;
		}
	}

	/// <summary>
	/// A panel is open from WillOpen to WillClose and closing from WillClose to DidClose. It takes the touches that land
	/// on it and passes none to the controls behind it.
	/// </summary>
	public class Panel : Control
	{
		/// <summary>
		/// Custom: the panel moves itself as it appears; Center: it fades in where it stands.
		/// </summary>
		public enum PanelAnchorType { Custom, Center }

		bool opened;
		bool closing;
		static int opens;
		/// <summary>
		/// The later a panel was opened, the higher: the panel opened last stands in front of the others.
		/// </summary>
		internal int openOrder;

		public IPanelManager Owner { get; set; }

		public Panel()
		{
			mouseControl = true;
		}

		public virtual PanelAnchorType PanelAnchorX
		{
			get { return PanelAnchorType.Center; }
		}

		public bool IsOpen()
		{
			return opened;
		}

		public bool IsClosing
		{
			get { return closing; }
		}

		public virtual void WillOpen()
		{
			opened = true;
			closing = false;
			openOrder = ++opens;
		}

		public virtual void DidOpen()
		{
		}

		public virtual void WillClose()
		{
			opened = false;
			closing = true;
		}

		public virtual void DidClose()
		{
			closing = false;
		}

		/// <summary>
		/// Asks the owner to close this panel.
		/// </summary>
		public void Close()
		{
			if (Owner != null)
				Owner.ClosePanel(this);
		}

		/// <summary>
		/// Lays the panel out again for a new screen size.
		/// </summary>
		public void InitSize()
		{
			Layout(get_parent());
		}

		/// <summary>
		/// 0 is hidden and 1 fully shown.
		/// </summary>
		public virtual void UpdateAppearanceProgress(float animationState)
		{
			if (PanelAnchorX != PanelAnchorType.Custom)
				alpha = animationState;
		}

		/// <summary>
		/// Whether what lies under the panel has to be drawn again at this state of the animation.
		/// </summary>
		public virtual bool NeedRedraw(float animationState)
		{
			return false;
		}

		public virtual RectInfo[] Rects()
		{
			Vector2 pixels = get_size(false);
			Vector2 min = position + new Vector2(Screen.width, Screen.height) / 2 - pixels / 2;
			return new[] { new RectInfo(min.x, min.y, pixels.x, pixels.y, alpha) };
		}

		#region Touches

		public override void OnBegin(Vector2 pos)
		{
		}

		public override void OnEnd()
		{
		}

		public override void OnClick(Vector2 pos)
		{
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
		}

		public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
		{
		}

		public override void OnWheel(float wheel)
		{
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
		}

		#endregion
	}
}
