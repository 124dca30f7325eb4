/*
 * Describes a request to open or close a named surface. Two actions are equal when name and open
 * flag match; priority and Playing are ignored.
 */
using System;

namespace Evrerel.StarWalk
{
    public class SurfaceAction
    {
        public SurfaceAction(string name, bool open)
        {
            SurfaceName = name;
            Open = open;
            Playing = false;
        }

        public string SurfaceName { get; private set; }

        public bool Open { get; private set; }

        #region Equals

        public override bool Equals(object obj)
        {
            // Types must match exactly, so a derived-class instance never equals a base one.
            if (obj == null || GetType() != obj.GetType())
                return false;

            var action = (SurfaceAction)obj;
            return SurfaceName == action.SurfaceName && Open == action.Open;
        }

        public override int GetHashCode()
        {
            // Adds 1 for an open action, so opening and closing the same surface hash differently.
            return SurfaceName.GetHashCode() + Convert.ToInt16(Open);
        }
        #endregion

        public string Description
        {
            // Prints the bool as True or False, for example "/ Rings True /".
            get { return "/ " + SurfaceName + " " + Open + " /"; }
        }

        public int priority;

        public bool Playing;
    }
}
