/*
 * Json.NET converters and data models that turn a downloaded content manifest into linked objects.
 * LeagueModelConverter gives each LeagueModel an appStrings object from the injected factory
 * before the JSON values are applied. ManifestModelConverter fills a ManifestModel and then, in
 * PostProcess, resolves each look's mask ids to MaskModel instances across all packs, gives each
 * mask a weak link back to its pack, flags effect masks, and sorts categories, packs and masks by
 * order. MaskModel notifies listeners when its status or download progress is set, and TeamModel
 * turns its hex colour string into a Color once deserialization ends.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using SelreBex.ProductManagerXamarin;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using Serilog;

using SelreBex.MiscUtilsXamarin;
using SelreBex.SyveTo;

namespace SelreBex.ValdaLio.Content
{
    /// <summary>
    /// Builds the instance in ReadJson, so the target already holds the factory's appStrings when
    /// the JSON values are applied to it.
    /// </summary>
    public class LeagueModelConverter : CustomCreationConverter<LeagueModel>
    {
        readonly IAppStringsModelFactory _AppStringsFactory;

        public LeagueModelConverter(IAppStringsModelFactory appStringsFactory)
        {
            _AppStringsFactory = appStringsFactory;
        }

        /// <summary>
        /// ReadJson below creates the object itself and never reaches this hook, so calling it
        /// directly throws.
        /// </summary>
        public override LeagueModel Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Buffering the whole object as a JObject lets a fresh reader over it be handed to
            // Populate.
            var jObject = JObject.Load(reader);
            var target = new LeagueModel();
            target.appStrings = _AppStringsFactory.CreateAppStringsModel();

            serializer.Populate(jObject.CreateReader(), target);
            return target; 
        }
    }

    [Preserve(AllMembers = true)]
    public class ManifestModel
    {
        /// <summary>
        /// PostProcess reads both lists without null checks, so a manifest that lacks either key
        /// throws a NullReferenceException there.
        /// </summary>
        public System.Collections.Generic.List<ContentPackModel> contentPacks;
        public System.Collections.Generic.List<CategoryModel> categories;

        public TeamModel team;
    }

    public class ManifestModelConverter : CustomCreationConverter<ManifestModel>
    {
        public override ManifestModel Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var target = new ManifestModel();

            serializer.Populate(jObject.CreateReader(), target);
            // This runs after Populate because mask ids in one pack can point at masks in another,
            // so every pack must be loaded first.
            PostProcess(jObject, target);

            return target;
        }

        public void PostProcess(JObject jObject, ManifestModel target)
        {
            // Null when no category name contains the word; isEffect is then left at whatever
            // value deserialization gave it.
            CategoryModel effectCategory =
                target.categories.Find(IsEffectCategory);


            foreach (ContentPackModel pack in target.contentPacks)
            {
                // populate mask entities by using mask IDs from looks
                foreach (LookModel look in pack.looks)
                {
                    // prepare our target collection
                    look.masks = new System.Collections.Generic.List<MaskModel>();
                    
                    // For each id the packs are searched in JSON order, because sorting happens
                    // later, and the first match wins. Ids with no match are skipped, so masks can
                    // be shorter than maskIds, and a repeated id adds the same mask twice.
                    foreach (string maskId in look.maskIds)
                    {
                        foreach (ContentPackModel maskPack in target.contentPacks)
                        {
                            MaskModel model = maskPack.masks.Find(v => v.id == maskId);
                            if (model != null)
                            {
                                look.masks.Add(model);
                                break;
                            }
                        }
                    }
                }
                
                // The pack owns its masks, so the link back to the pack is held weakly; it can
                // yield null once the pack is collected.
                pack.masks.ForEach((mask) =>
                {
                    mask.pack = new WeakReference(pack);
                    if(effectCategory != null)
                    {
                        // For example, an effect category id "c7" and a mask category "c7" give
                        // true, while any other value gives false.
                        mask.isEffect = mask.category == effectCategory.id;
                    }
                });
            }

            // Sorts ascending by order: orders 2 and 5 compare as -3, so 2 comes first. List.Sort
            // is unstable, so items with equal order can come in any order.
            target.categories.Sort((c1, c2) => c1.order - c2.order);
            target.contentPacks.Sort((c1, c2) => c1.order - c2.order);

            target.contentPacks.ForEach((pack) =>
            {
                // OrderBy is stable, and masks with equal order are then sorted by name. The new
                // list still holds the same MaskModel objects, so the references in look.masks
                // stay valid.
                pack.masks = pack.masks
                    .OrderBy(mask => mask.order)
                    .ThenBy(mask => mask.name)
                    .ToList();
            });
        }

        /// <summary>
        /// A case-insensitive substring match, so a name such as "Beauty filters" also counts as
        /// the effect category.
        /// </summary>
        bool IsEffectCategory(CategoryModel category)
        {
            return category.name.IndexOf("Filters", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    [Preserve(AllMembers = true)]
    public class LookModel
    {
        [JsonProperty("_id")]
        public string id;
        /// <summary>
        /// The JSON key "variants" holds mask ids. masks is ignored by JSON and rebuilt from these
        /// ids by ManifestModelConverter.
        /// </summary>
        [JsonProperty("variants")]
        public System.Collections.Generic.List<string> maskIds;
        [JsonIgnore]
        public System.Collections.Generic.List<MaskModel> masks;
    }

    [Preserve(AllMembers=true)]
    public class MaskModel: BaseModel, IDownloadableContent, IInAppProduct
    {
        /// <summary>
        /// These are public delegate fields rather than events, so any holder of a mask can
        /// overwrite the whole callback list by assigning to them.
        /// </summary>
        public System.Action<ContentStatus> ContentStatusChanged;
        public System.Action<int> DownloadPercentageChanged;
        public System.Action<MaskModel> MaskStateChanged;

        /// <summary>
        /// One static instance, shared by every user of Empty, with all properties mutable.
        /// </summary>
        public static MaskModel Empty = new MaskModel();


        public string category { get; set; }
        public string tech { get; set; }
        public string techType { get; set; }
        public string filePath { get; set; }
        public WeakReference pack { get; set; }
        public bool isEffect { get; set; }

        /// <summary>
        /// Checks the disk each time it is read, so the result can change between reads.
        /// </summary>
        public bool IsTechFileReady
        {
            get { return !string.IsNullOrEmpty(filePath) && File.Exists(filePath); }
        }

        public System.Collections.Generic.List<TriggerModel> triggers { get; set; }

        public string productId { get; set; }
        [JsonProperty("packageType")]
        public ProductType productType { get; set; }
        public decimal price { get; set; }
        public string formattedPrice { get; set; }
        public string source { get; set; }

        private ContentStatus _contentStatus;
        /// <summary>
        /// Every assignment, including one made by the serializer, fires ContentStatusChanged and
        /// then MaskStateChanged, even when the value is unchanged.
        /// </summary>
        public ContentStatus contentStatus
        {
            get { return _contentStatus; }
            set
            {
                _contentStatus = value;
                if(ContentStatusChanged != null)
                {
                    ContentStatusChanged(_contentStatus);
                }
                if(MaskStateChanged != null)
                {
                    MaskStateChanged(this);
                }
            }
        }

        private int _downloadPercentage;
        /// <summary>
        /// Like contentStatus, every assignment notifies the progress listener first and then the
        /// general state listener.
        /// </summary>
        public int downloadPercentage
        {
            get { return _downloadPercentage; }
            set
            {
                _downloadPercentage = value;
                if(DownloadPercentageChanged != null)
                {
                    DownloadPercentageChanged(_downloadPercentage);
                }
                if(MaskStateChanged != null)
                {
                    MaskStateChanged(this);
                }
            }
        }
    }

    [Preserve(AllMembers = true)]
    public class TeamModel : BaseModel
    {
        public string code;
        /// <summary>
        /// Stays true when the JSON omits isReal.
        /// </summary>
        public bool isReal = true;
        public string school;
        public bool available;
        public string galleryThumbnail;

        public string shareCaption;
        [JsonProperty("shareSubject")]
        public string shareEmailSubject;
        [JsonProperty("shareMessage")]
        public string shareEmailBody;

        // json values
        [JsonProperty("backgroundColor")]
        public string backgroundColorStr;

        /// <summary>
        /// Never read from JSON. It is derived from backgroundColorStr in OnDeserializedMethod and
        /// remains Color.Empty when that string is null or empty.
        /// </summary>
        [JsonIgnore]
        public Color BackgroundColor;

        
        // team references conference, conference references team - use weak reference
        #region Conference Property

        [JsonIgnore]
        readonly WeakReference<ConferenceModel> weakConference = new WeakReference<ConferenceModel>(null);
        /// <summary>
        /// Returns null when no conference was ever set or after it has been collected.
        /// </summary>
        [JsonIgnore]
        public ConferenceModel conference
        {
            get
            {
                ConferenceModel target;
                weakConference.TryGetTarget(out target);

                return target;
            }
            set { weakConference.SetTarget(value); }
        }
        #endregion


        /// <summary>
        /// Json.NET calls this after the fields are filled, so backgroundColorStr is available.
        /// "FF1E90FF" exceeds Int32.MaxValue, but HexNumber parses it as a two's-complement
        /// negative int, which FromArgb accepts. Text that is not valid hex is caught, logged
        /// together with the team code, and replaced with Color.Blue.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // here have to handle brokenness of how we deserialize some values
            if(!string.IsNullOrEmpty(backgroundColorStr))
            {
                try
                {
                    // A six-digit string such as "#1E90FF" carries no alpha, so it is made opaque;
                    // only eight-digit AARRGGBB strings carry their own alpha.
                    string hex = backgroundColorStr.Replace("#", string.Empty).Trim();
                    BackgroundColor = Color.FromArgb(
                        Int32.Parse(
                            hex.Length == 6 ? "FF" + hex : hex,
                            System.Globalization.NumberStyles.HexNumber));
                }
                catch(Exception ex)
                {
                    Log.ForContext("TAG", "TeamModel", false)
                        .Error(ex, "Error parsing backgroundColorStr {0}, team code {1}", backgroundColorStr, code);
                    // Let's pick something from xamarin pallete
                    BackgroundColor = Color.Blue;
                }
            }
        }
    }
}

namespace SelreBex.ValdaLio
{
    [Preserve(AllMembers = true)]
    public class TriggerModel
    {
        /// <summary>
        /// Parameterless constructor so the serializer can create instances.
        /// </summary>
        public TriggerModel() { }

        /// <summary>
        /// The JSON key "_id" maps to triggerId.
        /// </summary>
        [JsonProperty("_id")]
        public string triggerId { get; set; }
        public string name { get; set; }
        public string text { get; set; }
    }
}
