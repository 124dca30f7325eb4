/*
 * Describes a meteor shower as a sky object. It holds an activity window given as day numbers
 * within the year, plus speed, rating, constellation and the list of streaks currently drawn. Info
 * panels read it through GetValueForKey with string keys. It reports a fixed 45-degree target
 * field of view, no 3D view, no atlas and no missions. Search terms and the date-range comment are
 * built on first read and then cached. Each nested Light holds the positions, alpha and timing of
 * one streak, which the light scripts read every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;

namespace Evrerel.StarWalk
{
    public class Meteor : SkyObject, IInfoObject
    {
        public bool visible = false;
        public List<Light> lights;
        public float speed { get; set; }
        public int rating { get; set; }
        public int startDay { get; set; }
        public int finishDay { get; set; }
        public int peakDay { get; set; }

        /// <summary>
        /// A plain stored value that replaces the base magnitude and is reported under
        /// VISUAL_MAGNITUDE.
        /// </summary>
        public override float magnitude
        {
            get;
            set;
        }

        public string constellation { get; set; }
        public override SkyObjectType type
        {
            get
            {
                return SkyObjectType.MeteorShower;
            }
        }

        public override double TargetFov { get { return 45; } }

        /// <summary>
        /// Two identifiers: the shower's own tag and the fixed "Meteors" key.
        /// </summary>
        public string[] GetFactsIdentifiers()
        {
            return new string[] { tag, "Meteors" };
        }

        public string GetFiguresKind()
        {
            return "meteor";
        }

        /// <summary>
        /// Maps an info key to display text, and unknown keys give null. The constellation is
        /// localized under a "name_" prefix and is null when unset. The rating selects a
        /// localization key by number, e.g. rating 3 looks up "MeteorRating3".
        /// </summary>
        public string GetValueForKey(string key)
        {
            if (key == "RA")
                return FormatUtils.HourToString(ra);
            if (key == "DEC")
                return FormatUtils.DegreeToString(dec, true);
            if (key == "VISUAL_MAGNITUDE")
                return magnitude.ToString();
            if (key == "AZM")
                return FormatUtils.DegreeToString(azm, true);
            if (key == "ALT")
                return FormatUtils.DegreeToString(alt, true);
            if (key == "CONSTELLATION")
                return constellation != null ? Localization.Localize("name_" + constellation, "name") : null;
            if (key == "METEOR_BEGIN")
                return FormatUtils.FormatDay(startDay);
            if (key == "METEOR_END")
                return FormatUtils.FormatDay(finishDay);
            if (key == "METEOR_PEAK")
                return FormatUtils.FormatDay(peakDay);
            if (key == "METEOR_SPEED")
                return FormatUtils.FormatSpeed(speed);
            if (key == "METEOR_RATING")
                return Localization.Localize("MeteorRating" + rating);
            return null;
        }

        public string galleryTag { get { return tag; } }
        public bool Allowed3D { get { return false; } }
        public bool AtlasAvailability
        {
            get
            {
                return false;
            }
        }

        public List<string> Missions
        {
            get
            {
                return null;
            }
        }

        public override IList<string> Search
        {
            get
            {
                // Built only once, so later reads return the same list even if Title changes.
                if (search == null)
                {
                    search = new List<string>();
                    // A hyphen at index 1 means a one-character prefix, and both it and the hyphen
                    // are dropped, e.g. "X-Name" is searched as "Name". A hyphen anywhere else, or
                    // none, keeps the full title.
                    if (Title.IndexOf("-") == 1)
                    {
                        search.Add(Title.Substring(2, Title.Length - 2));
                    }
                    else
                        search.Add(Title);
                }
                return search;
            }
        }

        public override string Comment
        {
            get
            {
                // Cached on first read, so the year used stays the one that was current at that
                // moment.
                if (comment == null)
                {
                    // The year is taken from SkyCore.NowJD, and startDay and finishDay are added
                    // to January 1 of that year as day offsets, e.g. startDay 31 lands on February
                    // 1.
                    AstroDate currentMeteorDate = new AstroDate(SkyCore.NowJD, 0f);
                    AstroDate astroDataStart = new AstroDate(currentMeteorDate.year, 1, 1);
                    DateTime from = AstroConstants.LocalDate((double)astroDataStart + startDay);
                    DateTime to = AstroConstants.LocalDate((double)astroDataStart + finishDay);
                    // Day and month names only, e.g. "3 January - 12 January".
                    comment = from.ToString("d MMMM") + " - " + to.ToString("d MMMM");
                }
                return comment;
            }
        }

        /// <summary>
        /// Plain data for one streak, with no logic of its own.
        /// </summary>
        public class Light
        {
            /// <summary>
            /// Current tail start position.
            /// </summary>
            public Vector3 tailPosition;
            /// <summary>
            /// Current head position.
            /// </summary>
            public Vector3 headPosition;
            /// <summary>
            /// Position of the star.
            /// </summary>
            public Vector3 startPosition;
            /// <summary>
            /// Position where star will move towards.
            /// </summary>
            public Vector3 finishPosition;
            /// <summary>
            /// Direction from head to target. In unity coordinates.
            /// </summary>
            public Vector3 headToTargetDelta;
            /// <summary>
            /// Direction from tail to target . In unity coordinates.
            /// </summary>
            public Vector3 tailToTargetDelta;
            /// <summary>
            /// Flight alpha.
            /// </summary>
            public float alpha;
            /// <summary>
            /// Seconds passed since light creation.
            /// </summary>
            public float time;
            /// <summary>
            /// Speed of this single streak, separate from the shower-wide speed above.
            /// </summary>
            public float speed;
        }

        public override UnityEngine.Texture Icon
        {
            get
            {
                // Chooses the @2x texture when the pixel scale is at least 2; if the resource is
                // not found, the result is null.
                string suffix = Utils.PixelScale(1) >= 2f ? "@2x" : string.Empty;
                return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + suffix) as Texture;
            }
        }
    }
}
