/*
 * Draws a text caption over each captioned sky object and fades captions in and out. SetProvider
 * must come first: it stores the provider and makes surface and info-mode changes call
 * RecreateCaptions. RecreateCaptions destroys the old captions and builds one per captioned
 * object. Each frame Update projects every caption to the screen and picks its target alpha. It
 * then sorts the captions so that earlier ones win overlaps, and eases each alpha toward its
 * target.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;
using System;
using Evrerel.StarWalk;
using System.Linq;
using Evrerel.Lib;

public class InfoCaptions : Control
{
	InfoProvider infoProvider = null;
	Vector3 captionLift;
    
	List<Caption> sorted = new List<Caption>();
	public void SetProvider(InfoProvider provider)
	{
		infoProvider = provider;
		// Each call to SetProvider subscribes another pair of handlers to these static events.
		BaseBody.OnSurfaceChanged += delegate(BaseBody arg1, string arg2) {
			RecreateCaptions();
		};
		InfoProvider.OnInfoModeChanged += delegate(string a) {
			RecreateCaptions();
		};
	}
	
	void Start ()
	{
		captionLift = new Vector3(0, 12*PixelScale, 0);
	}
    
    /// <summary>
    /// Recreates the captions.
    /// </summary>
	public void RecreateCaptions() {
		foreach (var caption in sorted) {
			UnityEngine.Object.Destroy(caption.gameObject);
		}
		sorted.Clear ();
		// While the info camera animates, the list is left empty until the next event recreates
		// it.
		if (SkyCore.infoCamera.IsAnimating)
			return;
		List<SkyObject> arr = infoProvider.GetCaptionedObjects();
		if (arr==null || arr.Count==0)
			return;
			
		foreach (SkyObject obj in arr) {
			Caption cc = ((GameObject)Instantiate((GameObject)Resources.Load("Prefabs/CaptionText"))).GetComponent<Caption>();
			cc.transform.parent = this.transform;
			cc.transform.position = Vector3.zero;
			cc.gameObject.SetActive(true);
			cc.Text = obj.Title;
			cc.colorTag = "infoCaption";
			Utils.ColorizeRecursively(cc.transform, Styles.Instance.ColorByKey);
			cc.Alpha = 0;
			cc.captionedObject = obj;
			sorted.Add(cc);
		}
		// Runs once right away so new captions get positions and target alphas before their first
		// frame.
		Update();
	}

    private void Update()
    {
		foreach (Caption caption in sorted) {
			SkyObject captionedObject = caption.captionedObject;
			Vector3D screen_xyz = CalculateCaptionCenter(captionedObject);
			Vector3 pt = (Vector3) screen_xyz - captionLift;
			caption.captionedObject = captionedObject;
			caption.center = pt;
			caption.dstAlpha = 1F;

			SolarObject solarCObj = captionedObject as SolarObject;
			if (solarCObj != null && !solarCObj.IsVisible) {
				caption.dstAlpha = 0F;
			}
			
			// A negative z from the projection hides the caption.
			if (pt.z < 0)
				caption.dstAlpha = 0F;
            if (pt.x < 0 || pt.y < 0 || pt.x > Screen.width || pt.y > Screen.height)
                caption.dstAlpha = 0;
			if (captionedObject == SkyCore.selection.GetSelectedObject) 
				caption.dstAlpha = 0;
            // Ajusting new position
            Vector2 designSize = caption.DesignSize;
            // Centres the caption on the point in design units. For example, pt (200,100) with
            // PixelScale 2 and DesignSize (40,10) gives (100,50)-(20,5) = (80,45).
            caption.BorderMin = new Vector2(pt.x, pt.y) / PixelScale - designSize / 2.0f;
		}
		
		// The comparison sets priority: a caption placed earlier can hide later ones that overlap
		// it.
		sorted.Sort(delegate(Caption x, Caption y) {
			return infoProvider.IsCloserCaptionedObject(x.captionedObject, y.captionedObject);
		});

		// Check overlapping.
		for (int i=0; i<sorted.Count; i++) {
			Vector3 x1 = sorted[i].center;
            float alpha1 = sorted[i].Alpha;
            // The overlap test uses the current alpha, so fully faded captions block none, and one
            // that is to stay hidden is not tested; dstAlpha decides whether an earlier caption hides
            // a later one, so a faded caption that overlaps stays hidden.
            if ( alpha1 == 0 && sorted[i].dstAlpha == 0)
                    continue;
            Vector2 half_d1 = sorted[i].HalfCaptionArea;
            
			for (int j=0; j<i; j++) {
				Vector3 x2 = sorted[j].center;
                float alpha2 = sorted[j].Alpha;
                if ( alpha2 == 0)
                    continue;
                Vector2 half_d2 = sorted[j].HalfCaptionArea;

                // Two captions overlap when their centres are closer than the sum of their
                // half-sizes on both axes. For example, half-widths 30 and 20 overlap at an x
                // distance of 45 but not at 55.
                Vector3 delta_pt = (x1 - x2) / PixelScale;
                float abs_y_pt = Mathf.Abs(delta_pt.y);
                if ( abs_y_pt  > half_d1.y + half_d2.y)
                     continue;
                float abs_x = Mathf.Abs(delta_pt.x);
                if ( abs_x  > half_d1.x + half_d2.x)
                     continue;
                
                if (sorted[j].dstAlpha != 0) {
					sorted[i].dstAlpha = 0;
					break;
				}
			}
		}

        foreach (Caption caption in sorted)
        {
            // Moves the shown alpha toward the target with a step of 2 × frame time, then re-lays
            // out the caption.
            MathEx.go_to(ref caption.alpha, caption.dstAlpha, 2F * Time.deltaTime);
            caption.Layout(null);
        }
	}

	Vector3D CalculateCaptionCenter(SkyObject obj) {
		Vector3D pt = infoProvider.GetCaptionedObjectDirection(obj);
		return SkyCore.skyViewer.WorldToScreenCenteredPoint(ref pt) + new Vector3D(Screen.width / 2, Screen.height / 2, 0);
	}
	
	public SkyObject FindCaptionedObject(Vector2 pos)
	{
		// Returns the first caption in the current sorted order whose area contains pos, or null
		// if there is none.
		foreach (Caption caption in sorted) {
			if (caption.Contains(pos)) {
				return caption.captionedObject;
			}
		}
		return null;
	}
}
