/*
 * Attribute applicable to any target; its two flags carry no behavior here.
 */
using System;

namespace SelreBex.DrabetixNCAAFShared
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : System.Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
