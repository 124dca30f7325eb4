// Reads the touches (or the mouse) from Input once a frame and hands each gesture to the control under the finger
// where it began: OnBegin, then OnMove once the finger has gone past the control's ClickLimit (OnMove2 while two
// fingers are down), and at the end OnClick for a tap or OnSlide for a flick, then OnEnd. The wheel goes to the
// control under the pointer.
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public static class MouseManager
	{
		const int MouseFinger = -1;

		static Control target;
		static bool active, dragging, twoFingers;
		static int finger;
		static Vector2 beginPos, lastPos, movedTo, lastDelta;
		static float lastDeltaTime;
		static int lastFrame = -1;

		/// <summary>
		/// Where the finger is from where the gesture began, in pixels.
		/// </summary>
		public static Vector2 Track { get; private set; }

		/// <summary>
		/// The control being dragged, while it is.
		/// </summary>
		public static Control ScrolledControl { get; private set; }

		/// <summary>
		/// Called by the interface every frame; a second call in the same frame does nothing.
		/// </summary>
		public static void Update()
		{
			if (lastFrame == Time.frameCount)
				return;
			lastFrame = Time.frameCount;
			if (active && target == null)
				active = false;

			Touch[] touches = Input.touches;
			if (touches.Length == 0 && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
				touches = new[] { MouseTouch() };
			if (touches.Length > 0)
				Handle(touches);
			else if (active)
				Finish(lastPos);

			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel != 0)
			{
				Control c = ControlAt(Input.mousePosition);
				if (c != null)
					c.OnWheel(wheel);
			}
		}

		static Touch MouseTouch()
		{
			Vector2 pos = Input.mousePosition;
			var t = new Touch { fingerId = MouseFinger, position = pos, deltaTime = Time.deltaTime };
			if (Input.GetMouseButtonDown(0))
				t.phase = TouchPhase.Began;
			else if (Input.GetMouseButtonUp(0))
				t.phase = TouchPhase.Ended;
			else
				t.phase = pos != lastPos ? TouchPhase.Moved : TouchPhase.Stationary;
			t.deltaPosition = active ? pos - lastPos : Vector2.zero;
			return t;
		}

		static bool Live(Touch t)
		{
			return t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
		}

		static void Handle(Touch[] touches)
		{
			var live = new List<Touch>();
			foreach (Touch t in touches)
				if (Live(t))
					live.Add(t);

			if (!active)
			{
				if (live.Count > 0)
					Begin(live[0]);
				return;
			}

			Touch primary = default(Touch);
			bool found = false;
			foreach (Touch t in touches)
				if (t.fingerId == finger)
				{
					primary = t;
					found = true;
				}
			if (!found)
			{
				Finish(lastPos);
				return;
			}

			if (live.Count >= 2)
			{
				twoFingers = dragging = true;
				ScrolledControl = target;
				Vector2[] pos = { live[0].position, live[1].position };
				Vector2[] delta = { live[0].deltaPosition, live[1].deltaPosition };
				if (delta[0] != Vector2.zero || delta[1] != Vector2.zero)
					target.OnMove2(pos, delta);
				lastPos = movedTo = primary.position;
				lastDelta = Vector2.zero;
			}
			else
				Move(primary);

			if (!Live(primary) && target != null)
				Finish(primary.position);
		}

		static void Begin(Touch t)
		{
			target = ControlAt(t.position);
			if (target == null)
				return;
			active = true;
			dragging = twoFingers = false;
			finger = t.fingerId;
			beginPos = lastPos = movedTo = t.position;
			lastDelta = Vector2.zero;
			Track = Vector2.zero;
			target.OnBegin(t.position);
		}

		static void Move(Touch t)
		{
			Vector2 delta = t.position - lastPos;
			lastPos = t.position;
			lastDelta = delta;
			lastDeltaTime = t.deltaTime > 0 ? t.deltaTime : Time.deltaTime;
			if (delta == Vector2.zero)
				return;
			Track = t.position - beginPos;
			if (!dragging && Track.magnitude > target.ClickLimit())
			{
				dragging = true;
				ScrolledControl = target;
			}
			if (dragging)
			{
				target.OnMove(t.position, t.position - movedTo);
				movedTo = t.position;
			}
		}

		static void Finish(Vector2 pos)
		{
			Control c = target;
			bool tap = !dragging;
			bool slide = dragging && !twoFingers && lastDelta != Vector2.zero;
			active = dragging = false;
			target = null;
			ScrolledControl = null;
			if (c == null)
				return;
			if (tap)
				c.OnClick(pos);
			else if (slide)
				c.OnSlide(pos, lastDelta, lastDeltaTime);
			if (c != null)
				c.OnEnd();
		}

		/// <summary>
		/// The control that takes touches at the screen point: of the active controls with mouse control whose
		/// rectangle holds the point (and the rectangles of the lists around them), inside the panel opened last there
		/// if any, the nearest to the camera (lowest z, a control standing no further back than those it lies in),
		/// then the deepest in the tree, then the latest made.
		/// </summary>
		public static Control ControlAt(Vector2 screenPoint)
		{
			Control best = null;
			float bestZ = 0;
			int bestDepth = 0;
			Control.all.RemoveAll(c => c == null);
			Panel top = null;
			foreach (Control c in Control.all)
			{
				Panel p = c as Panel;
				if (p != null && p.mouseControl && p.IsOpen() && p.isActiveAndEnabled && p.Contains(screenPoint) && (top == null || p.openOrder > top.openOrder))
					top = p;
			}
			foreach (Control c in Control.all)
			{
				if (!c.mouseControl || !c.isActiveAndEnabled || !c.Contains(screenPoint) || !InsideLists(c, screenPoint)
					|| (top != null && !c.transform.IsChildOf(top.transform)))
					continue;
				float z = c.transform.position.z;
				for (Control p = c.get_parent(); p != null; p = p.get_parent())
					z = Mathf.Min(z, p.transform.position.z);
				int depth = Depth(c.transform);
				if (best == null || z < bestZ - 1e-4f || (Mathf.Abs(z - bestZ) <= 1e-4f && depth >= bestDepth))
				{
					best = c;
					bestZ = z;
					bestDepth = depth;
				}
			}
			return best;
		}

		static bool InsideLists(Control c, Vector2 screenPoint)
		{
			for (Control p = c.get_parent(); p != null; p = p.get_parent())
				if (p is ListControl && !p.Contains(screenPoint))
					return false;
			return true;
		}

		static int Depth(Transform t)
		{
			int depth = 0;
			for (; t.parent != null; t = t.parent)
				depth++;
			return depth;
		}
	}
}
