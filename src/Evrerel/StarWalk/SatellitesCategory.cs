/*
 * Named group of satellites whose title is localized from localizedName.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.StarWalk
{
    public class SatellitesCategory
    {
        public string name;
        public string localizedName;
        public List<Satellite> satellites;

        public SatellitesCategory(string name, string localizedName)
        {
            this.name = name;
            this.localizedName = localizedName;
            satellites = new List<Satellite>();
        }

        public string Title
        {
            get { return Localization.Localize(localizedName, "name"); }
        }

        /// <summary>
        /// Compares names with string.Equals; because this does not override object.Equals, default
        /// collection comparers still use reference equality.
        /// </summary>
        public bool Equals(SatellitesCategory category)
        {
            if (category == null) return false;
            return name.Equals(category.name);
        }
    }
}
