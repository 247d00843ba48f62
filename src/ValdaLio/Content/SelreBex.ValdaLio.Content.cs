/*
 * JSON models for app text and categories: AppStringsModel reads the shareSubject and shareMessage
 * keys into its email fields, and CategoryModel adds a type and a render order to BaseModel.
 */
using SelreBex.SyveTo;
using SelreBex.MiscUtilsXamarin;
using Newtonsoft.Json;

namespace SelreBex.ValdaLio.Content
{
    [Preserve(AllMembers = true)]
    public class AppStringsModel
    {
        public string shareCaption;

        [JsonProperty("shareSubject")]
        public string shareEmailSubject;

        [JsonProperty("shareMessage")]
        public string shareEmailBody;
    }

    [Preserve(AllMembers = true)]
    public class CategoryModel : BaseModel
    {
        public string type;
        public int renderOrder;
    }
}
