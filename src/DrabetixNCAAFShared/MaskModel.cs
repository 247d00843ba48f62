/*
 * One mask from a pack. filePath is set after its pack downloads, and IsTechFileReady checks that
 * the file exists.
 */
using System;
namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class MaskModel : BaseModel
    {
        public string category;
        public string tech;
        public string filePath;
        public WeakReference pack;
        public bool isEffect;

        #region state
        public bool IsTechFileReady
        {
            get { return !String.IsNullOrEmpty (filePath) && System.IO.File.Exists (filePath); }
        }
        #endregion
    }
}
