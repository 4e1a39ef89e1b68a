/*
 * Reads and writes template settings that are kept as named dynamic properties on label entities:
 * prompt text with a matching italic hint document, placeholder and picklist flags, per-locale
 * picklist options, image flags, a prompt order and a primary-prompt flag. Most getters return
 * false or an empty value when a key is absent, so "unset" and "default" read the same. The prompt
 * order and primary flag are the exceptions, since they come back as null when absent. The mirror
 * methods find each non-container RichTextEntity in the source's region whose mirror-link IDs
 * include the source ID, and copy template state onto it.
 * AssignDefaultPromptOrderForTemplateObjects numbers the prompts across a design's printable
 * labels, renumbers them densely within each label, and picks one primary prompt for each shared
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
    /// <summary>
    /// This helper class is attached to a dynamic property, which is initialized from PE.UDF
    /// </summary>
    public static class TemplateObjectHelper
    {
        /// <summary>
        /// The dynamic properties values corresponding with static text fields:
        /// </summary>
        // This is a property used by picklist
        [Obsolete]
        public const string LOCALE = "LOCALE";
        // This is a property used to indicate whether static image object should be centered
        [Obsolete]
        public const string CENTER_IMAGE_FLAG = "CENTER_IMAGE";

        // This is a property used to indicate whether static image object should be centered
        [Obsolete]
        public static bool GetCenterImageFlag(EntityWithDynamicProperties entity)
        {
            // An absent key yields false, so an entity never given the flag reads as not centred.
            var retVal = false;
            if (entity.ContainsBooleanPropertyKey(CENTER_IMAGE_FLAG))
            {
                retVal = entity.GetBoolProperty(CENTER_IMAGE_FLAG);
            }

            return retVal;
        }

        public static bool IsTemplateText(EntityWithDynamicProperties entity)
        {
            // Only the presence of the prompt key counts, so an entity whose prompt was stored as
            // an empty string still reads as template text.
            return entity.ContainsStringPropertyKey("TEMPLATE_PROMPT");
        }

        public static bool IsPlaceholder(EntityWithDynamicProperties entity)
        {
            // Both the key and a true value are needed, so a missing key reads as "not a
            // placeholder" instead of failing the bool lookup.
            return entity.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder)
                   && entity.GetBoolProperty(DynamicPropertyConstants.Placeholder);
        }

        public static void SetIsPlaceholder(EntityWithDynamicProperties entity, bool value)
        {
            // Writes only this entity's flag; mirrors pick it up only when
            // SetMirroredEntityPlaceholderOrPickList is called.
            entity.SetProperty(DynamicPropertyConstants.Placeholder, value);
        }

        public static void SetMirroredEntityBackToStatic(EntityWithDynamicProperties entity)
        {
            if (entity == null)
            {
                // A null source is ignored without error.
                return;
            }


            // Mirrors are the non-container rich-text entities of the source's region that list
            // the source's ID among their mirror links; the same query is repeated in each mirror
            // method below.
            var mirroredEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities()
                                         .OfType<RichTextEntity>()
                                         .Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID));
            foreach (var richEntity in mirroredEntities)
            {
                // Both template flags and IsTemplate are cleared so the mirror stops acting as a
                // prompt. The LOCALE and PICKLIST_ option properties are left in place.
                richEntity.SetProperty("HAS_PICKLIST", false);
                richEntity.SetProperty(DynamicPropertyConstants.Placeholder, false);
                richEntity.IsTemplate = false;
            }
        }

        public static void SetMirroredEntityPlaceholderOrPickList(EntityWithDynamicProperties entity,
                                                                  IDictionary<string, IEnumerable<string>> pickOptions
                                                                      = null)
        {
            if (entity == null)
            {
                return;
            }

            var mirroredEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities()
                                         .OfType<RichTextEntity>()
                                         .Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID));
            foreach (var richEntity in mirroredEntities)
            {
                // Placeholder takes precedence over picklist. When the source is neither, or has a
                // picklist but pickOptions is null, the mirror's flags are left as they were.
                if (entity.IsPlaceholder())
                {
                    richEntity.SetProperty(DynamicPropertyConstants.Placeholder, true);
                    richEntity.SetProperty("HAS_PICKLIST", false);
                }
                else if (entity.HasPickList() && pickOptions != null)
                {
                    // HAS_PICKLIST is set here because SetPickList stores only the locale and
                    // option properties, never the flag itself.
                    richEntity.SetProperty("HAS_PICKLIST", true);
                    richEntity.SetProperty(DynamicPropertyConstants.Placeholder, false);

                    SetPickList(richEntity, pickOptions);
                }

                // This runs for every mirror, whichever branch was taken. For a source named
                // "Lot", the mirror is named the resource prefix followed by "Lot".
                richEntity.Name = UDF.Properties.Resources.DefaultMirroredObjectName + entity.Name;
                // Sources that are not rich text, and sources without hint text, give an empty
                // prompt. SetTemplatePrompt then rebuilds the mirror's hint document from that
                // prompt as well.
                var hintText = entity is RichTextEntity richText ? richText.HintText?.Text ?? string.Empty : string.Empty;
                SetTemplatePrompt(richEntity, hintText);
            }
        }

        public static void SetMirroredEntityReadonly(EntityWithDynamicProperties entity, bool isReadOnly)
        {
            // ToArray snapshots the matching mirrors before their text is changed in the loop.
            var mirroredEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities()
                                         .OfType<RichTextEntity>()
                                         .Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID))
                                         .ToArray();

            foreach (var richEntity in mirroredEntities)
            {
                richEntity.IsReadOnly = isReadOnly;
                // A read-only mirror shows the source's hint text, or an empty string if the
                // source has none. An editable mirror takes the source's current value text
                // instead. The source is treated as a RichTextEntity in both cases.
                if (isReadOnly)
                {
                    richEntity.Value.Text = (entity as RichTextEntity).HintText != null ? (entity as RichTextEntity).HintText.Text : "";
                }
                else
                {
                    richEntity.Value.Text = (entity as RichTextEntity).Value.Text;
                }
            }
        }

        public static void SetMirroredEntityCanPrint(EntityWithDynamicProperties entity, bool CanPrint)
        {
            var mirroredEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities()
                                         .OfType<RichTextEntity>()
                                         .Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID))
                                         .ToArray();

            foreach (var richEntity in mirroredEntities)
            {
                // Only the print flag is copied; the source's own CanPrint is neither read nor
                // changed.
                richEntity.CanPrint = CanPrint;
            }
        }

        public static string GetTemplatePrompt(EntityWithDynamicProperties entity)
        {
            if (entity.ContainsStringPropertyKey("TEMPLATE_PROMPT"))
            {
                return entity.GetStringProperty("TEMPLATE_PROMPT");
            }

            // A missing key gives an empty string, which is indistinguishable from a prompt stored
            // as empty.
            return string.Empty;
        }


        public static void SetTemplatePrompt(EntityWithDynamicProperties entity, string value)
        {
            // The string property is always written, even for an empty value. Only rich-text
            // entities also get a rebuilt hint document.
            entity.SetProperty("TEMPLATE_PROMPT", value);

            if (entity is RichTextEntity richEntity)
            {
                SetUpHintText(richEntity, value);
            }
        }

        public static void SetUpHintText(RichTextEntity entity, string value)
        {
            if (entity == null)
            {
                // A null entity is ignored and its hint text is left untouched.
                return;
            }

            //Set font from entity
            var fontIE = new UdfFont { Italic = true };
            // These are the runs of the value's first paragraph. The result is null when the
            // value, its paragraph list or its first paragraph is missing.
            var firstRun = entity.Value?.Paragraphs?.FirstOrDefault()?.Runs;
            if (firstRun != null)
            {
                // Falls back to the document-level font size when there are no runs, or when the
                // first run has no font or no size. Example: a first run at 8 pt gives an 8 pt
                // italic hint, while an empty run list takes the document's size.
                if (firstRun?.Count == 0 || firstRun is null || firstRun.FirstOrDefault().Font == null ||
                    firstRun.FirstOrDefault().Font.Size == null)
                {
                    fontIE.Size = entity.Value.Font.Size;
                }
                else
                {
                    //Constructor seems to default Size to 0, kind of bad when font is italic and 5 pts...
                    fontIE.Size = firstRun.FirstOrDefault().Font.Size;
                }
            }
            else
            {
                //Constructor seems to default Size to 0, kind of bad when font is italic and 5 pts...
                fontIE.Size = entity.Value.Font.Size;
            }

            //Build hint text
            var hintText = new RichTextDocument { Font = fontIE };
            // The hint is a single centred paragraph holding one run with the prompt text. The
            // document, paragraph and run are all assigned the same italic font object.
            var paragraph = new RichTextParagraph { TextAlignment = TextAlignment.Center, Font = fontIE };
            var hintRun = new RichTextRun()
            {
                Font = fontIE, 
                Text = value
            };

            paragraph.Runs.Add(hintRun);
            paragraph.Font = hintRun.Font;
            hintText.Paragraphs.Add(paragraph);

            // Replaces any previous hint document entirely rather than editing it.
            entity.HintText = hintText;
        }

        public static void SetTemplatePromptOrder(this EntityBase entity, int value)
        {
            // Entities without dynamic properties are skipped silently, so no order is stored on
            // them and GetTemplatePromptOrder keeps returning null for them.
            if (!(entity is EntityWithDynamicProperties entityWith))
            {
                return;
            }

            entityWith.SetProperty("TEMPLATE_PROMPT_ORDER", value);
        }

        public static int? GetTemplatePromptOrder(this EntityBase source)
        {
            // Null means no order has been assigned; GetEntitiesOfUnassignedPromptOrderId relies
            // on this to find entities that still need one.
            int? value = null;
            if (!(source is EntityWithDynamicProperties entityWith))
            {
                return value;
            }

            if (entityWith.ContainsIntPropertyKey("TEMPLATE_PROMPT_ORDER"))
            {
                return entityWith.GetIntProperty("TEMPLATE_PROMPT_ORDER");
            }

            return value;
        }

        public static void SetIsTemplatePrimaryPrompt(this EntityBase entity, bool? value)
        {
            // A null value is a no-op, so this method cannot clear a flag that is already stored.
            // An explicit false is stored like true.
            if (!value.HasValue)
            {
                return;
            }

            if (!(entity is EntityWithDynamicProperties entityWith))
            {
                return;
            }

            entityWith.SetProperty("IS_TEMPLATE_PRIMARY_PROMPT", value.Value);
        }

        public static bool? GetIsTemplatePrimaryPrompt(this EntityBase source)
        {
            // Three states are possible: true, false, or null when the flag was never set. The
            // primary-prompt pass only decides for entities that are still null.
            bool? value = null;
            if (!(source is EntityWithDynamicProperties entityWith))
            {
                return value;
            }

            if (entityWith.ContainsBooleanPropertyKey("IS_TEMPLATE_PRIMARY_PROMPT"))
            {
                return entityWith.GetBoolProperty("IS_TEMPLATE_PRIMARY_PROMPT");
            }

            return value;
        }

        public static bool GetHasPickList(EntityWithDynamicProperties entity)
        {
            var retVal = false;
            // An absent key reads as "no picklist".
            if (entity.ContainsBooleanPropertyKey("HAS_PICKLIST"))
            {
                retVal = entity.GetBoolProperty("HAS_PICKLIST");
            }

            return retVal;
        }

        public static void SetHasPickList(EntityWithDynamicProperties entity, bool value)
        {
            entity.SetProperty("HAS_PICKLIST", value);
        }

        public static IDictionary<string, IEnumerable<string>> GetPickList(EntityWithDynamicProperties entity)
        {
            // Returns an empty dictionary, never null, when the picklist flag is false or unset.
            var res = new Dictionary<string, IEnumerable<string>>();
            if (GetHasPickList(entity))
            {
                // LOCALE holds the locale keys joined by '|', and each locale's options sit in
                // PICKLIST_<locale>, joined the same way. Example: LOCALE "en|fr" with PICKLIST_en
                // "A|B" gives en → [A, B].
                var localizedLocale = entity.GetStringProperty(LOCALE);
                // Empty segments are dropped, so "en||fr" yields two locales and an option stored
                // as an empty string does not come back.
                string[] locales = localizedLocale.Split(new[]
                                                         {
                                                             '|'
                                                         },
                                                         StringSplitOptions.RemoveEmptyEntries);
                foreach (string locale in locales)
                {
                    string pickStr = entity.GetStringProperty($"PICKLIST_{locale}");
                    string[] options = pickStr.Split(new[]
                                                     {
                                                         '|'
                                                     },
                                                     StringSplitOptions.RemoveEmptyEntries);
                    // A locale listed twice simply overwrites its earlier entry with the same
                    // options.
                    res[locale] = options.ToList();
                }
            }

            return res;
        }

        public static void SetPickList(EntityWithDynamicProperties entity, IDictionary<string, IEnumerable<string>> value)
        {
            // A non-empty dictionary is written out. A null or empty one clears the picklist, but
            // only when the flag is currently true.
            if (value != null && value.Count > 0)
            {
                // Example: { en: [A, B], fr: [C] } stores LOCALE "en|fr", PICKLIST_en "A|B" and
                // PICKLIST_fr "C". The HAS_PICKLIST flag is not touched on this path.
                entity.SetProperty(LOCALE, string.Join("|", value.Keys.ToArray()));
                foreach (var locale in value.Keys)
                {
                    entity.SetProperty($"PICKLIST_{locale}", string.Join("|", value[locale].ToArray()));
                }
            }
            else if (GetHasPickList(entity))
            {
                // Remove pick list dynamic properties
                if (entity.ContainsBooleanPropertyKey(LOCALE))
                {
                    foreach (string locale in entity.GetStringProperty(LOCALE).Split('|'))
                    {
                        entity.RemoveStringProperty($"PICKLIST_{locale}");
                    }
                }

                // Clearing the flag and removing the locale list makes GetPickList return an empty
                // dictionary afterwards.
                entity.SetProperty("HAS_PICKLIST", false);
                if (entity.ContainsStringPropertyKey(LOCALE))
                {
                    entity.RemoveStringProperty(LOCALE);
                }
            }
        }

        public static string GetDefaultImagePath(EntityWithDynamicProperties entity)
        {
            var retVal = "";
            if (entity.ContainsStringPropertyKey("DEFAULT_IMAGE_PATH"))
            {
                // An absent key gives an empty path.
                retVal = entity.GetStringProperty("DEFAULT_IMAGE_PATH");
            }

            return retVal;
        }

        public static void SetDefaultImagePath(EntityWithDynamicProperties entity, string value)
        {
            entity.SetProperty("DEFAULT_IMAGE_PATH", value);
        }

        public static void SetCenterImageFlag(EntityWithDynamicProperties entity, bool value)
        {
            // Writes the same key that CENTER_IMAGE_FLAG names, so GetCenterImageFlag reads this
            // value back.
            entity.SetProperty("CENTER_IMAGE", value);
        }

        public static void SetMainRatioImageFlag(EntityWithDynamicProperties entity, bool value)
        {
            // Read back by GetMainRatioImageFlag, which gives false when this key was never
            // written.
            entity.SetProperty("MAINTAIN_ASPECT_RATIO_IMAGE", value);
        }

        public static bool GetMainRatioImageFlag(EntityWithDynamicProperties entity)
        {
            var retVal = false;
            if (entity.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE"))
            {
                retVal = entity.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE");
            }

            return retVal;
        }

        public static void AssignDefaultPromptOrderForTemplateObjects(Design design)
        {
            // First pass: collects the eligible entities that have no order, plus the highest
            // order already used anywhere in the design, so that new orders start above it.
            var entitiesOfUnassignedPromptOrderId = GetEntitiesOfUnassignedPromptOrderId(design, out var maxIdAssigned);

            // Maps each non-empty name to the first existing order met while walking regions and
            // label contents in sequence, so entities sharing a name also share a prompt.
            var nameToOrder = new Dictionary<string, int>(StringComparer.InvariantCulture);

            foreach (Region region in design.Regions)
            {
                foreach (LabelContent content in region.LabelContents)
                {
                    // Labels past the region's last printable label number are skipped in every
                    // pass, so their entities are never numbered.
                    if (content.LabelNumber > region.LabelContents.LastPrintableLabelNbr)
                    {
                        continue;
                    }

                    foreach (EntityBase e in content.LabelEntities.GetNonContainerEntities())
                    {
                        // Wiremark-generated rich text is excluded from prompt numbering in every
                        // pass.
                        if (e is RichTextEntity re && re.IsWiremarkGenerated())
                        {
                            continue;
                        }

                        if (!(e.IsPlaceholderOrHasPickList()))
                        {
                            continue;
                        }

                        int? order = e.GetTemplatePromptOrder();
                        // A later entity with the same name but a different order does not replace
                        // the first mapping.
                        if (order.HasValue && !(string.IsNullOrEmpty(e.Name)) && !(nameToOrder.ContainsKey(e.Name)))
                        {
                            nameToOrder[e.Name] = order.Value;
                        }
                    }
                }
            }

            var nameToAssignedOrder =
                new Dictionary<string, int>(StringComparer.InvariantCulture);

            // Example: with a highest existing order of 3 and an existing "Date" at 2, the
            // unassigned entities "Date", "Lot", "Lot" and an unnamed one, in that sequence, get
            // 2, 4, 4 and 5.
            foreach (EntityBase entity in entitiesOfUnassignedPromptOrderId)
            {
                string name = entity.Name ?? string.Empty;
                int assignedOrder;

                if (!(string.IsNullOrEmpty(name)) && nameToOrder.TryGetValue(name, out int existing))
                {
                    assignedOrder = existing;
                }
                else
                {
                    if (!(string.IsNullOrEmpty(name)) && nameToAssignedOrder.TryGetValue(name, out int nameAssignedOrder))
                    {
                        assignedOrder = nameAssignedOrder;
                    }
                    else
                    {
                        // Unnamed entities always get a fresh number of their own, because their
                        // names are never recorded.
                        assignedOrder = ++maxIdAssigned;
                        if (!(string.IsNullOrEmpty(name)))
                        {
                            nameToAssignedOrder[name] = assignedOrder;
                        }
                    }
                }

                SetTemplatePromptOrder(entity, assignedOrder);
            }

            // Orders are design-wide up to this point; flattening then renumbers them separately
            // within each label content.
            FlattenPromptOrders(design);

            foreach (Region region in design.Regions)
            {
                foreach (LabelContent content in region.LabelContents)
                {
                    if (content.LabelNumber > region.LabelContents.LastPrintableLabelNbr)
                    {
                        continue;
                    }

                    // Groups the eligible entities of one label content that share a prompt order.
                    // Only groups of two or more need a primary prompt.
                    var entitiesGroupedByPromptOrder = content.LabelEntities.GetNonContainerEntities()
                                                              .Where(e => {
                                                                          if (e is RichTextEntity re &&
                                                                              re.IsWiremarkGenerated())
                                                                          {
                                                                              return false;
                                                                          }
                                                                          return e.IsPlaceholderOrHasPickList();
                                                                      })
                                                              .GroupBy(e => e.GetTemplatePromptOrder())
                                                              .Where(g => g.Key != null && g.Count() > 1);


                    foreach (IGrouping<int?, EntityBase> group in entitiesGroupedByPromptOrder)
                    {
                        var subElements = group.ToList();
                        // The primary is an entity already marked primary, else the first one with
                        // a picklist, else the first in the group.
                        EntityBase value = subElements.FirstOrDefault(e => e.GetIsTemplatePrimaryPrompt() == true) ??
                                           subElements.FirstOrDefault(e => e.HasPickList()) ??
                                           subElements.FirstOrDefault();

                        foreach (EntityBase subElement in subElements)
                        {
                            // Entities with an explicit true or false keep it. Only unset entities
                            // are marked: true for the chosen entity and false for the rest.
                            if (subElement.GetIsTemplatePrimaryPrompt().HasValue)
                            {
                                continue;
                            }

                            subElement.SetIsTemplatePrimaryPrompt(ReferenceEquals(subElement, value));
                        }
                    }
                }
            }
        }

        private static IEnumerable<EntityBase> GetEntitiesOfUnassignedPromptOrderId(Design design, out int maxIdAssigned)
        {
            // Starting at 0 means the first new order on a design that has none is 1.
            maxIdAssigned = 0;
            // Built eagerly as a list so the caller's later order assignments cannot change which
            // entities it returns.
            var entitiesOfUnassignedPromptOrderId = new List<EntityBase>();
            foreach (Region region in design.Regions)
            {
                foreach (LabelContent content in region.LabelContents)
                {
                    if (content.LabelNumber > region.LabelContents.LastPrintableLabelNbr)
                    {
                        continue;
                    }

                    foreach (EntityBase e in content.LabelEntities.GetNonContainerEntities())
                    {
                        if (e is RichTextEntity re && re.IsWiremarkGenerated())
                        {
                            continue;
                        }

                        if (!(e.IsPlaceholderOrHasPickList()))
                        {
                            continue;
                        }

                        // Entities that already have an order only raise the maximum; entities
                        // without one are returned for numbering.
                        if (e.GetTemplatePromptOrder().HasValue)
                        {
                            maxIdAssigned = Math.Max(maxIdAssigned, e.GetTemplatePromptOrder().Value);
                        }
                        else
                        {
                            entitiesOfUnassignedPromptOrderId.Add(e);
                        }
                    }
                }
            }

            return entitiesOfUnassignedPromptOrderId;
        }


        // Re order prompts to remove duplicates and gaps.
        private static void FlattenPromptOrders(Design design)
        {
            foreach (Region region in design.Regions)
            {
                foreach (LabelContent content in region.LabelContents)
                {
                    if (content.LabelNumber > region.LabelContents.LastPrintableLabelNbr)
                    {
                        continue;
                    }

                    // A lazy query that is enumerated twice: once to build the mapping and again
                    // in the loop below.
                    var ordered = content.LabelEntities.GetNonContainerEntities()
                                         .Where(e => {
                                                         if (e is RichTextEntity re && re.IsWiremarkGenerated())
                                                         {
                                                             return false; 
                                                         }
                                                         return e.IsPlaceholderOrHasPickList();
                                                     })
                                         .OrderBy(e => e.GetTemplatePromptOrder());

                    // Maps each distinct old order to its dense 1-based rank. Example: orders 4,
                    // 7, 7, 12 become 1, 2, 2, 3, which keeps ties and closes gaps.
                    var mapping = ordered.Select(e => e.GetTemplatePromptOrder())
                                         .Distinct()
                                         .OrderBy(x => x)
                                         .Select((x, i) => (x, i))
                                         .ToDictionary(k => k.x, v => v.i + 1);

                    foreach (EntityBase entity in ordered)
                    {
                        // The mapping was built before any write, and each old order is read just
                        // before it is overwritten. Renumbering one entity therefore cannot change
                        // the lookup for another.
                        int old = entity.GetTemplatePromptOrder().GetValueOrDefault();
                        entity.SetTemplatePromptOrder(mapping[old]);
                    }
                }
            }
        }
    }
}
