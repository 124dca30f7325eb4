// A roll of items laid along a curve: item i stands at progress (i - scrollPosition) / VisibleCount, where the
// subclass's CurveOffset gives its centre and CurveSize its size. Dragging along the curve turns the roll, which
// then comes to rest on a whole position; a tap on an item calls OnItemClick.
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// An item that wants to know where on the curve it is.
	/// </summary>
	public interface ICurveRollItem
	{
		void VisualProgressDidChanged(float visualProgress);
	}

	public class CurveRoll : Control
	{
		const float Deceleration = 4f;

		public int VisibleCount = 5;
		public float scrollPosition;

		readonly Dictionary<int, Control> items = new Dictionary<int, Control>();
		float speed;
		float target;
		bool touching;
		bool hasTarget;

		public CurveRoll()
		{
			mouseControl = true;
		}

		public virtual Control CreateItem(int index)
		{
			return null;
		}

		public virtual void OnItemClick(int index)
		{
		}

		/// <summary>
		/// The centre of an item at progress, in design units from the bottom left of the roll.
		/// </summary>
		public virtual Vector2 CurveOffset(float progress)
		{
			return new Vector2(progress * size.x, size.y / 2);
		}

		public virtual Vector2 CurveSize(float progress)
		{
			return Vector2.one * size.y;
		}

		public Control GetItem(int index)
		{
			Control c;
			return items.TryGetValue(index, out c) ? c : null;
		}

		public void ResetContent()
		{
			foreach (Control c in items.Values)
				if (c != null)
					Destroy(c.gameObject);
			items.Clear();
		}

		public void ScrollToItem(int index, bool animated)
		{
			speed = 0;
			target = index;
			hasTarget = animated;
			if (!animated)
				scrollPosition = index;
		}

		public virtual void Update()
		{
			float dt = Time.deltaTime;
			if (touching)
				return;
			if (speed != 0)
			{
				scrollPosition += speed * dt;
				speed *= Mathf.Max(0, 1 - Deceleration * dt);
				if (Mathf.Abs(speed) < 0.5f)
				{
					speed = 0;
					hasTarget = true;
					target = Mathf.Round(scrollPosition);
				}
			}
			else if (hasTarget && Evrerel.Lib.MathEx.go_to(ref scrollPosition, target, Mathf.Max(Mathf.Abs(target - scrollPosition) * 8, 1) * dt))
				hasTarget = false;
		}

		/// <summary>
		/// Makes the items in view, puts them on the curve and lets the others go.
		/// </summary>
		public override void OnLayout()
		{
			int first = Mathf.FloorToInt(scrollPosition);
			var inView = new HashSet<int>();
			for (int index = first; index <= first + VisibleCount; index++)
			{
				Control c = GetItem(index);
				if (c == null)
				{
					c = CreateItem(index);
					if (c == null)
						continue;
					items[index] = c;
					c.transform.parent = transform;
				}
				inView.Add(index);
				float progress = (index - scrollPosition) / VisibleCount;
				Vector2 itemSize = CurveSize(progress);
				c.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.MIN_SIDE };
				c.DesignSize = itemSize;
				c.BorderMin = CurveOffset(progress) - itemSize / 2;
				var item = c as ICurveRollItem;
				if (item != null)
					item.VisualProgressDidChanged(progress);
			}
			foreach (int index in new List<int>(items.Keys))
				if (!inView.Contains(index))
				{
					if (items[index] != null)
						Destroy(items[index].gameObject);
					items.Remove(index);
				}
		}

		#region Touches

		/// <summary>
		/// The turn of the roll for a finger movement: the movement along the curve where the roll stands.
		/// </summary>
		float Turn(Vector2 delta)
		{
			float p = (Mathf.Round(scrollPosition) + 1 - scrollPosition) / VisibleCount;
			Vector2 tangent = (CurveOffset(p + 0.01f) - CurveOffset(p)) / 0.01f;
			if (tangent.sqrMagnitude == 0)
				return 0;
			return -(delta.x * tangent.x + delta.y * tangent.y) / PixelScale / tangent.sqrMagnitude * VisibleCount;
		}

		public override void OnBegin(Vector2 pos)
		{
			touching = true;
			speed = 0;
			hasTarget = false;
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			scrollPosition += Turn(deltaPos);
		}

		public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
		{
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			if (deltaTime > 0)
				speed = Turn(deltaPos) / deltaTime;
		}

		public override void OnEnd()
		{
			touching = false;
			// A tap on an item has already set the roll turning to it.
			if (speed == 0 && !hasTarget)
			{
				hasTarget = true;
				target = Mathf.Round(scrollPosition);
			}
		}

		public override void OnClick(Vector2 pos)
		{
			foreach (KeyValuePair<int, Control> pair in items)
				if (pair.Value != null && pair.Value.Contains(pos))
				{
					OnItemClick(pair.Key);
					return;
				}
		}

		#endregion
	}
}
