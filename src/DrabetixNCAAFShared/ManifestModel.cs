/*
 * Deserializes a team manifest and then wires it together. ReadJson populates a ManifestModel from
 * the JSON object. PostProcess then links each look to its masks, gives each mask a weak reference
 * to its pack, flags effect masks, and sorts categories, packs and masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SelreBex.DrabetixNCAAFShared
{
    [Preserve(AllMembers = true)]
    public class ManifestModel
    {
        public List<ContentPackModel> contentPacks;
        public List<CategoryModel> categories;

        public AppModel app;
    }

    public class ManifestModelConverter : CustomCreationConverter<ManifestModel>
    {
        public override ManifestModel Create(Type objectType)
        {
            return new ManifestModel();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var manifest = new ManifestModel();
            serializer.Populate(jo.CreateReader(), manifest);
            PostProcess(jo, manifest);
            return manifest;
        }

        public void PostProcess(JObject jObject, ManifestModel target)
        {
            // The first category whose name contains "Filters", ignoring case, marks effect masks.
            // Without one, isEffect keeps its default.
            var effectCategory = target.categories.Find(IsEffectCategory);
            ApplicationManager app = ApplicationManager.Instance;
            // Every list here must be present in the JSON. A null categories, contentPacks, looks,
            // maskIds or masks throws, and the exception leaves the deserialize call.
            foreach (ContentPackModel pack in target.contentPacks)
            {
                foreach (LookModel look in pack.looks)
                {
                    look.masks = new List<MaskModel>();
                    foreach (string maskId in look.maskIds)
                    {
                        // A mask id is looked up across all packs, and the first pack holding it
                        // wins. An id found nowhere is skipped.
                        foreach (ContentPackModel p in target.contentPacks)
                        {
                            MaskModel mask = p.masks.Find((MaskModel v) => { return v.id == maskId; });
                            if (mask != null)
                            {
                                look.masks.Add(mask);
                                break;
                            }
                        }
                    }
                }

                pack.masks.ForEach((MaskModel mask) =>
                {
                    mask.pack = new WeakReference(pack);
                    if (effectCategory != null)
                        mask.isEffect = mask.category == effectCategory.id;
                });
            }

            // Sorting runs after linking, and masks are ordered by order, then by name, into new
            // lists. Looks hold the same mask objects, so their own order is unaffected.
            target.categories.Sort((CategoryModel c1, CategoryModel c2) => { return c1.order - c2.order; });
            target.contentPacks.Sort((ContentPackModel c1, ContentPackModel c2) => { return c1.order - c2.order; });

            target.contentPacks.ForEach((ContentPackModel pack) => {
                pack.masks = pack.masks.OrderBy((MaskModel mask) => mask.order).ThenBy((MaskModel mask) => mask.name).ToList();
            });
        }


        bool IsEffectCategory(CategoryModel category)
        {
            return category.name.IndexOf("Filters", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
