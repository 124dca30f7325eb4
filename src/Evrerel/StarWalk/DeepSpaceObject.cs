/*
 * Describes a deep-space sky object for visibility tests, info panels and search. Visibility
 * combines a cheap direction check against the viewer with a size check that the object covers
 * enough pixels at the current resolution. It formats values for info-panel keys, and it builds
 * the localized title, comment and search terms lazily, caching each. Search terms include
 * catalogue numbers split from M and NGC tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class DeepSpaceObject : StaticObject, IInfoObject
	{
		/// <summary>
		/// Cache for MinVisibleKoef; zero means not yet computed.
		/// </summary>
		public float _minVisibleKoef;
		/// <summary>
		/// Minimum on-screen size of 20, scaled by the pixel scale.
		/// </summary>
		float _minPixelSize = 20.0f * Utils.PixelScale(1);

		public int objectType { get; set; }
		public InfoType infoType { get; set; }

		public float dimension { get; set; }
		public float axisX { get; set; }
		public float axisY { get; set; }
		public float axisZ { get; set; }
		public float angle { get; set; }

		public float MinPixelSize { get { return _minPixelSize; } }

		/// <summary>
		/// The resolution at which the object reaches MinPixelSize; e.g. 20 / 0.5 gives 40. A zero
		/// dimension gives infinity, so the object is never visible.
		/// </summary>
		private float MinVisibleKoef
		{
			get
			{
				if (_minVisibleKoef == 0.0f)
				{
					_minVisibleKoef = MinPixelSize / dimension;
				}
				return _minVisibleKoef;
			}
		}

		public bool IsVisibleFunc(float pixelInDeg)
		{
			if (pixelInDeg < MinVisibleKoef) return false;
			// Called only after the resolution test passes, with the object's current pixel size.
			return SkyCore.skyViewer.IsVisible(direction, PixelSize);
		}

		/// <summary>
		/// Compares the dot product of the viewer and object directions against the viewer's
		/// threshold, with no size test.
		/// </summary>
		public bool IsFastVisible { get { return Vector3D.Dot(SkyCore.skyViewer.ObserverDirection, direction) >= SkyCore.skyViewer.UniversalDot; } }
		
		public bool IsVisible { get { return IsVisibleFunc(SkyCore.skyViewer.Height / SkyCore.skyViewer.FieldOfView); } }
        
		/// <summary>
		/// Resolution times dimension; e.g. 20 × 0.5 gives 10 pixels.
		/// </summary>
		public float PixelSize { get { return SkyCore.skyViewer.Height / SkyCore.skyViewer.FieldOfView * dimension; } }

		public enum InfoType : int
		{
			NoModel,
			Tomography,
			Globular,
			Galaxy,
		}

		public override SkyObjectType type { get { return SkyObjectType.DeepSpace; } }
		/// <summary>
		/// Zooming to an object frames it at twice its dimension.
		/// </summary>
		public override double TargetFov { get { return dimension * 2.0; } }

		public string[] GetFactsIdentifiers()
		{
			return new string[] { tag, "Mtype" + objectType };
		}

		public string GetFiguresKind()
		{
			return "dso";
		}

		/// <summary>
		/// Unknown keys, and a missing constellation, return null.
		/// </summary>
		public string GetValueForKey(string key)
		{
			switch (key)
			{
				case "RA": return FormatUtils.HourToString(ra);
				case "DEC": return FormatUtils.DegreeToString(dec, true);
				case "VISUAL_MAGNITUDE": return magnitude.ToString();
				case "AZM": return FormatUtils.DegreeToString(azm, true);
				case "ALT": return FormatUtils.DegreeToString(alt, true);
				case "CONSTELLATION": return constellation != null ? Localization.Localize("name_" + constellation, "name") : null;
				case "DISTANCE_FROM_SUN": return FormatUtils.FormatDistancePC(distance);
				case "DSO_TYPE": return Localization.Localize("Mtype" + objectType, "name");
				default: return null;
			}
		}

		public string galleryTag { get { return tag; } }
		public bool Allowed3D { get { return infoType != DeepSpaceObject.InfoType.NoModel; } }

        public bool AtlasAvailability { get { return false; } }

		public List<string> Missions { get { return null; } }

		public override string Title
		{
			get
			{
				if (title == null)
				{
					string key = "name_" + tag;
					var loc = Localization.Localize(key, "name");
					// When localization returns the tag or the key itself, there is no
					// translation, so the tag is used as the title.
					if (loc == tag || loc == key) loc = tag;
					title = loc;
				}
				return title;
			}
		}

		public override string Comment { get { return comment ?? (comment = Localization.Localize("Mtype" + objectType, "name")); } }

		public override IList<string> Search
		{
			get
			{
				if (search == null)
				{
					search = new List<string>();
					search.Add(Title);
					search.Add(Comment);
					search.Add(tag);

					// E.g. "M31" adds "31" and "M 31", and "NGC224" adds "224" and "NGC 224"; any
					// tag starting with M is split after one letter.
					if (tag.StartsWith("M"))
					{
						string digitAfterPrefix = tag.Substring(1);
						search.Add(digitAfterPrefix);
						search.Add("M " + digitAfterPrefix);
					}
					else if (tag.StartsWith("NGC"))
					{
						string digitAfterPrefix = tag.Substring(3);
						search.Add(digitAfterPrefix);
						search.Add("NGC " + digitAfterPrefix);
					}
				}
				return search;
			}
		}

		public override Texture Icon
		{
			get
			{
				// Retina-scale icons use the @2x suffix; the texture is loaded again on every get.
				var scale = Utils.PixelScale(1) >= 2f ? "@2x" : string.Empty;
				return Resources.Load("Textures/Interface/Search/DSO/" + tag + scale) as Texture;
			}
		}
	}
}
