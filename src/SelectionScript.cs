// The selected sky object: a tap on the sky selects the object shown nearest to the finger (or clears the selection),
// and the info screen and the search select one by code.
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.StarWalk;

public class SelectionScript : MonoBehaviour
{
	/// <summary>
	/// The camera of the interface, which the screenshots also take.
	/// </summary>
	public Camera hudCamera;

	/// <summary>
	/// How far (design pixels) from the finger an object can be and still be picked.
	/// </summary>
	public float clickRadius = 30;

	/// <summary>
	/// The captions of the info screen, set while it is open.
	/// </summary>
	public InfoCaptions infoCaptions;

	SkyObject selected;

	public SkyObject GetSelectedObject { get { return selected; } }

	public SkyObjectType SelectedType { get { return selected == null ? SkyObjectType.None : selected.type; } }

	/// <summary>
	/// The alpha of the mark around the selected object.
	/// </summary>
	public float MarkAlpha { get; set; }

	public void SetSelectedObject(SkyObject obj)
	{
		selected = obj;
		MarkAlpha = 1;
	}

	public void Unselect()
	{
		selected = null;
	}

	/// <summary>
	/// Selects the object whose place on the screen is nearest to the tap, within the click radius; a tap on
	/// empty sky clears the selection.
	/// </summary>
	public void OnClick(Vector2 pos)
	{
		SkyViewerScript viewer = SkyCore.skyViewer;
		Vector3D tap = new Vector3D(pos.x - Screen.width / 2.0, pos.y - Screen.height / 2.0, 0);
		double best = clickRadius * Utils.PixelScale(1);
		SkyObject nearest = null;
		foreach (List<SkyObject> list in SkyCore.objects.map.Values)
			foreach (SkyObject obj in list)
			{
				Vector3D p = MathEx.WorldToScreenCenteredPoint(obj.direction, viewer.Rotation, viewer.Tan);
				if (p.z <= 0)
					continue;
				double d = Math.Sqrt((p.x - tap.x) * (p.x - tap.x) + (p.y - tap.y) * (p.y - tap.y));
				if (d < best && IsShown(obj))
				{
					best = d;
					nearest = obj;
				}
			}
		if (nearest == null)
			Unselect();
		else
			SetSelectedObject(nearest);
	}

	/// <summary>
	/// Whether the sky shows the object and it may be selected: a solar body the database marks selectable and
	/// drawn (the small bodies with their pack), a deep-sky object with its pack, an active meteor shower, a
	/// satellite while the satellites are shown.
	/// </summary>
	static bool IsShown(SkyObject obj)
	{
		SolarObject solar = obj as SolarObject;
		Meteor meteor = obj as Meteor;
		if (solar != null)
			return solar.IsSelectable && SkyCore.solar.GetSolarGameObject(solar.id) != null;
		if (meteor != null)
			return meteor.visible;
		if (obj.type == SkyObjectType.DeepSpace)
			return GameObject.Find("Sky/DeepSpaceObjects").GetComponent<DSOScript>().IsBought;
		return obj.type != SkyObjectType.Satellite || States.isSatellitesVisible;
	}
}
