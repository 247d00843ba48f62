/*
 * Holds a named look whose mask list lives inside a LookModel and allows one mask at a time.
 * AddMask replaces the list, copies the mask into the content manager's current mask, and then
 * notifies LookChangedCallback. The other editing methods throw NotSupportedException.
 */
using Serilog;
using System;
using System.Collections.Generic;
using SelreBex.ValdaLio.Content;
namespace SelreBex.DrabetixNCAAFShared
{
    public class UserLook
    {
        public string Name { get; set; }
        public string Thumbnail { get; set;}

        /// <summary>
        /// Reads and writes Look.masks directly, so it fails if Look is null.
        /// </summary>
        public List<MaskModel> Masks {
            set { this.Look.masks = value; }
            get { return Look.masks; }
        }

        public LookModel Look { get; set;}
        private static readonly string TAG = "UserLook";
        public Action<UserLook> LookChangedCallback;

        public UserLook() {
            // Look must exist before Masks is assigned, because the Masks setter writes into it.
            Look = new LookModel ();
            Masks = new List<MaskModel> ();
        }

        public void AddMask(MaskModel mask)
        {
            if (mask == null) {
                Log.ForContext("TAG", TAG)
                    .Error("Attemping to add null mask");
                return;
            }
			// Clearing first keeps at most one mask. Adding B after A leaves only B.
			Masks.Clear ();
            Masks.Add (mask);
            ApplicationManager.Instance.ContentManager.CurrentMask = mask;
            // Invoked after the content manager has been updated, so the callback can read the new
            // current mask there.
            if (LookChangedCallback != null) {
                LookChangedCallback (this);
            }
        }

        public void AddEffect(MaskModel mask)
        {
            throw new NotSupportedException ("Currently unallowed");
        }

        public void RemoveMask(MaskModel mask)
        {
            throw new NotSupportedException("Currently unallowed");
        } 

        public void Clear()
        {
            throw new NotSupportedException("Currently unallowed");
        }

        public MaskModel GetFilterMask()
        {
            return null;
        }
    }
}
