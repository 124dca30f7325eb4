using System;
using System.Collections.Generic;
using SQLite;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class Star : SkyObject, IInfoObject, System.IComparable<Star>
	{
		public Star()
		{
		}

		public override float magnitude { get; set; }

		public float bv { get; set; }

		[Ignore] 
		public Color color {
			get {
				return SkyUtils.ColorFromBV(bv);
			}
		}

		public float distance { get; set; }

		public string constellation { get; set; }

		public string spectralType { get; set; }

		[Indexed] public int HR { get; set; }

		[Indexed] public int HIP { get; set; }

		[Indexed] public int HD { get; set; }

		/// <summary>
		/// Compares two Star instances using their name strings.
		/// </summary>
		/// <returns>The unary operator, from 1 to -1</returns>
		/// <param name="a">First Star to compare with</param>
		/// <param name="b">Second one</param>
		public static int Compare(Star a, Star b) {
			// Derived fields are built lazily because they need localization.
			if (a.priorityString == null) {
				a.UpdateDerivedFields();
			}
			if (b.priorityString == null) {
				b.UpdateDerivedFields();
			}
			return string.Compare(a.priorityString, b.priorityString);
		}

		/// <summary>
		/// If not needing new Apha rule using - sort with default rule
		/// </summary>
		/// <param name="other">instance to compare with</param>
		public int CompareTo(Star other) {
			if (other == null) {
				return 1;
			}
			return id.CompareTo (other.id);
		}

		public override SkyObjectType type {
			get {
				return SkyObjectType.Star;
			}
		}

		public override string tag {
			get {
				return "hr" + HR;
			}
		}

		public override double TargetFov {
			get {
				return 4d;
			}
		}

		/// <summary>
		/// Overriden to recalc direction and postison vectors via SkyUtils.RaDecToWorld
		/// on RA or Dec change
		/// </summary>
		public override float ra
		{
			get { return _ra; }
			set
			{
				_ra = value;
				// Either setter recomputes position from both ra and dec, so setting ra before dec
				// briefly uses the old dec.
				position = (Vector3D)(Vector3)SkyUtils.RaDecToWorld(ra, dec);
				this.direction = this.directionFromEarth = position.normalized;
			}
		}

		/// <summary>
		/// Overriden to recalc direction and postison vectors via SkyUtils.RaDecToWorld
		/// on RA or Dec change
		/// </summary>
		public override float dec
		{
			get { return _dec; }
			set
			{
				_dec = value;
				position = (Vector3D)(Vector3)SkyUtils.RaDecToWorld(ra, dec);
				this.direction = this.directionFromEarth = position.normalized;
			}
		}

		/// <summary>
		/// No additional data for star pages
		/// </summary>
		/// <returns></returns>
		public string[] GetFactsIdentifiers()
		{
			return new string[] { "Star" };
		}

		/**
		 * For star catalog page
		 */
		public string GetFiguresKind() {
			return "star";
		}

		[Ignore]
		public float MagnitudeIndex
		{
			get
			{
				// Brighter stars get larger values: magnitude 0 gives 50 clamped to 32, magnitude
				// 5 gives 5, magnitude 7 gives about 2.0, clamped at 2.
				return Mathf.Clamp((Mathf.Pow(10f, (-magnitude) / 5f)) * 50f, 2f, 32f);
			}
		}


		// IInfoObject

		public string GetValueForKey(string key) {
			if (key == "RA") {
				return FormatUtils.HourToString(ra);
			}
			if (key == "DEC") {
				return FormatUtils.DegreeToString(dec, true);
			}
			if (key == "VISUAL_MAGNITUDE") {
				return magnitude.ToString();
			}
			if (key == "AZM") {
				return FormatUtils.DegreeToString(azm, true);
			}
			if (key == "ALT") {
				return FormatUtils.DegreeToString(alt, true);
			}
			if (key == "CONSTELLATION") {
				return constellation != null ? Localization.Localize("name_" + constellation, "name") : null;
			}
			if (key == "DISTANCE_FROM_SUN") {
				return FormatUtils.FormatDistanceLY(FormatUtils.PC2LY * distance);
			}
			if (key == "OTHER_CATALOG") {
				// "Other catalog indentifiers"
				return Comment;
			}
			if (key == "SPECTRAL_CLASS") {
				// "Spectral class"
				return spectralType;
			}
			return null;
		}

		public string galleryTag
		{
			get
			{
				return tag;
			}
		}

		/// Allows movement for 2D version
		public bool Allowed3D
		{
			get
			{
				return true;
			}
		}

		/// Denies Atlas availability
		public bool AtlasAvailability
		{
			get
			{
				return false;
			}
		}

		/// Denies Missions
		public List<string> Missions
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Updates the derived fields - priority and title
		/// </summary>
		private void UpdateDerivedFields()
		{
			string key = "name_" + tag;
			string localized = Localization.Localize(key, "name");
			// Localize returns the key unchanged when no translation exists, which marks an
			// unnamed star.
			if (key == localized)
			{
				// 'temporary' name
				if (this.name == null)
				{
					// HR numbers are accepted only in 1..9999; other stars fall back to their HIP
					// number.
					if (HR > 0 && HR < 10000) {
						this.name ="HR " + HR;
					} else {
						this.name = "HIP " + HIP;
					}
					priorityString = this.name;
					this.title = this.name;
				}
				else
				{
					string con = Localization.Localize("name_"+constellation, "name");
					// 'unnamed' in try to get stars without name to search end
					// use ascii: number has smaller value than letters
					priorityString = " " + con + (name[0] > '9' ? " " : String.Empty) + name;
					this.title = this.name + " " + con;
				}
			}
			else
			{
				priorityString = "  " + localized;
				title = localized;
			}
		}

		/// <summary>
		/// Title for all programs, headers and search 
		/// </summary>
		public override string Title
		{
			get
			{
				if (title == null)
				{
					UpdateDerivedFields();
				}
				return title;
			}
		}

		/// <summary>
		/// Rentrieve search keys: title and catalog indexes 
		/// </summary>
		/// <value>The search.</value>
		public override IList<string> Search
		{
			get
			{
				if (search == null)
				{
					search = new List<string>();
					search.Add(this.Title);

					// Zero or negative catalog numbers mean the star has no entry in that catalog.
					if (HIP > 0)
					{
						search.Add(HIP.ToString());
						search.Add("HIP " + HIP);
					}
					if (HR > 0 && HR < 10000)
					{
						search.Add(HR.ToString());
						search.Add("HR " + HR);
					}		
					if (HD > 0)
					{
						search.Add(HD.ToString());
						search.Add("HD " + HD);
					}
				}
				return search;
			}
		}

		/// <summary>
		/// Gets the text in the Comment field on exit from Info Panel
		/// </summary>
		/// <value>The comment.</value>
		public override string Comment
		{
			get
			{
				if (comment == null)
				{
					if (HIP > 0)
					{
						comment = "HIP " + HIP;
						// Separators are added only when a later identifier will follow, e.g. HIP
						// 1, HD 2.
						if ((HR > 0 && HR < 10000) || HD > 0) {
							comment += ", ";
						}
					}
					if (HR > 0 && HR < 10000)
					{
						// If HIP is absent the null comment concatenates as empty, giving just "HR
						// n".
						comment += "HR " + HR;
						if (HD > 0) {
							comment += ", ";
						}
					}		
					if (HD > 0)
					{
						comment +=  "HD " + HD;
					}
				}
				return comment;
			}
		}

		/// <summary>
		/// This is made due performace reason to not call bunch GetStrings
		/// (localize, concat, format) to calculate search index
		/// </summary>
	    /// <value>The priority string.</value>
		[Ignore]
		public string priorityString { get; set; }

		/// <summary>
		/// To choose two icons with names without size in name
		/// </summary>
		/// <value>The icon.</value>
		public override Texture Icon {
			get {
				// Loads Star@2x on screens with pixel scale 2 or more; the texture is loaded on
				// every access.
				string suffix = Utils.PixelScale (1) >= 2f ? "@2x" : String.Empty;
					return Resources.Load("Textures/Interface/Search/Stars/Star" + suffix) as Texture;
			}
		}

		public override string ToString()
		{
			return string.Format("[Star: id={0}, constellation={1}, HR={2}, HIP={3}]", id, constellation, HR, HIP);
		}
	}
}
