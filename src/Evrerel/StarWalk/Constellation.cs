/*
 * Describes one constellation as a sky object for the star map, the search list, the info screen
 * and the web gallery. Stored fields (latin name, star count, image scale, image position and
 * angle) drive the scene values: RadiusInScene scales the image, and TargetFov, PixelSize,
 * IsVisible and ScaleBrightness are all built on that radius. GetValueForKey turns info-screen
 * keys into formatted text. Comment and Search are built on first use and kept in the inherited
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Lib;
using Evrerel.StarWalk;
using UnityEngine;
using Evrerel.Constellations;

namespace Evrerel.StarWalk
{
    public class Constellation : SkyObject, IInfoObject
    {
        public string latinName { get; set; }
        public int numberOfStars { get; set; }
        public float scale { get; set; }
        public float imageRa { get; set; }
        public float imageDec { get; set; }
        public float angle { get; set; }
        public string model { get; set; }

        /// <summary>
        /// Computed from imageRa and imageDec on each read, so it is not stored as a column.
        /// </summary>
        [SQLite.Ignore]
        public Vector3D imageDirection 
        {
            get
            {
                return SkyUtils.RaDecToWorld(imageRa, imageDec);
            }
        }

        [SQLite.Ignore] // NOTE: optional constellations works only with this flag
        public float brightness { get; set; }

        public override SkyObjectType type
        {
            get
            {
                return SkyObjectType.Constellation;
            }
        }

        /// <summary>
        /// Constellations have no real magnitude, so the getter always returns 10 and the setter
        /// discards any value, including one loaded from storage.
        /// </summary>
        [SQLite.Ignore]
        public override float magnitude
        {
            get
            {
                return 10f;
            }
            set { }
        }

        /// <summary>
        /// Image scale converted to scene units; TargetFov, PixelSize and ScaleBrightness all build
        /// on this radius.
        /// </summary>
        public double RadiusInScene
        {
            get
            {
                return scale * ConstellationGameObject.MagicScaleMultiplyier;
            }
        }


        /// <summary>
        /// Field of view, in degrees, at which the constellation fills the screen with a margin. w
        /// is 1.5 times the long-to-short screen ratio, so a 16:9 screen gives w ≈ 2.67, and the
        /// angle is twice atan(w·radius / distance).
        /// </summary>
        public override double TargetFov
        {
            get
            {
				double w = 1.5*Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
                return 2 * Math.Atan2((w)*RadiusInScene, ConstellationGameObject.MagicDistance) * Mathf.Rad2Deg;
            }
        }

        public float PixelSize
        {
            get
            {
                return SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, RadiusInScene, ConstellationGameObject.MagicDistance);
            }
        }

        /// <summary>
        /// True when the info camera is showing this constellation in info mode, even if it is off
        /// screen. Otherwise the viewer decides from the direction and the on-screen size.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (States.isInfoMode && SkyCore.infoCamera.skyObject == this)
                        || SkyCore.skyViewer.IsVisible(direction, PixelSize);
            }
        }

        public string[] GetFactsIdentifiers()
        {
            return new string[] { tag };
        }

        #region detailed infoscreen

        public string GetFiguresKind()
        {
            return "constellation";
        }

        /// <summary>
        /// Unknown keys return null. VISUAL_MAGNITUDE always gives "10", because magnitude is
        /// fixed.
        /// </summary>
        public string GetValueForKey(string key)
        {
            if (key == "RA")
            {            
                return FormatUtils.HourToString(this.ra);
            }
            else if (key == "DEC")
            {
                return FormatUtils.DegreeToString(this.dec, true);
            }
            else if (key == "VISUAL_MAGNITUDE")
            {
                return this.magnitude.ToString();
            }
            else if (key == "AZM")
            {
                return FormatUtils.DegreeToString(this.azm, true);
            }
            else if (key == "ALT")
            {
                return FormatUtils.DegreeToString(this.alt, true);
            }
            else if (key == "CONSTELLATION_LATIN_NAME")
            {
                return Localization.Localize(this.latinName);
            }
            else if (key == "CONSTELLATION_STAR_COUNT")
            {
                return this.numberOfStars.ToString();
            }

            return null;
        }

        #endregion

        #region web gallery

        public string galleryTag { get { return tag; } }

        public bool Allowed3D { get { return true; } }

        public bool AtlasAvailability { get { return false; } }

        public List<string> Missions { get { return null; } }

        #endregion

        #region searchable and searched list

        /// <summary>
        /// Looks up the localized key "syn_" + tag. When the lookup returns the key unchanged,
        /// there is no synonym and the result is null. A null result is not cached, so the lookup
        /// repeats on each read.
        /// </summary>
        public override string Comment
        {
            get
            {
                if (comment == null)
                {
                    string key = "syn_" + tag;
                    string loc = Localization.Localize(key, "name");
                    comment = (key == loc ? null : loc);
                }
                return comment;
            }
        }

        /// <summary>
        /// Built once: the title, plus the synonym when there is one.
        /// </summary>
        public override IList<string> Search
        {
            get
            {
                if (search == null)
                {
                    search = new List<string>();
                    search.Add(Title);
                    string comm = Comment;
                    if (comm != null)
                        search.Add(comm);
                }
                return search;
            }
        }

        public override Texture Icon {
            get {
                // Loads the "@2x" variant of the icon when the pixel scale is 2 or more.
                var scale = Utils.PixelScale() >= 2 ? "@2x" :string.Empty;
                return Resources.Load("Textures/Interface/Search/Constellations/" + tag + scale) as Texture;
            }
        }
        
        #endregion
        
        /// <summary>
        /// Maps the current field of view linearly onto 0..1 between targetFov/3 (gives 0) and
        /// targetFov/1.5 (gives 1). With targetFov 60 the bounds are 20 and 40, so fov 30 gives
        /// 0.5, fov 40 or more gives 1, and fov 20 or less gives 0.
        /// </summary>
        public float ScaleBrightness
        {
            get
            {
                var targetFov = TargetFov;
                var minTargetFov = targetFov / 1.5;
                var maxTargetFov = targetFov / 3;
                double fov = SkyCore.skyViewer.UniversalFieldOfView;
                return Mathf.Clamp01((float)((fov - maxTargetFov) / (minTargetFov - maxTargetFov))); 
            }
        }
    }
}
