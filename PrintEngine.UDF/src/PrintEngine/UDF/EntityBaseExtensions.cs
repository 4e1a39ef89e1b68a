/*
 * Extension helpers over EntityBase that handle geometry, colours, text search and flags stored as
 * dynamic boolean and string properties. Most flag readers cast to EntityWithDynamicProperties and
 * return false, an empty string or Guid.Empty when the entity is not that type or the key is
 * absent, so any entity can be queried. Mirror links are kept as a comma-separated GUID string
 * under "MirrorLinksToEntities". The read and remove helpers parse and rewrite that string, and
 * the update and read-only helpers find partner entities through the entity's ParentRegion.
 * Object-copy helpers read copy IDs, layout type and step number from string properties, and
 * barcode helpers resolve HumanReadableEntities IDs to text entities in the same region.
 */
using PrintEngine.Common.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Stateless helpers; every method reads or writes only the entity, region or design passed in.
    /// </summary>
    public static class EntityBaseExtensions
    {
        /// <summary>
        /// The rectangle is unrotated: Position is its top-left corner and Width and Height its
        /// size, so Rotation and RotationAnchor are ignored here.
        /// </summary>
        public static Rect GetBounds(this EntityBase entity)
        {
            return new Rect(entity.Position, new Size(entity.Width, entity.Height));
        }

        /// <summary>
        /// Same rectangle as GetBounds, passed through InchesToDots.
        /// </summary>
        public static Rect GetBoundsInDots(this EntityBase entity)
        {
            return entity.GetBounds().InchesToDots();
        }

        /// <summary>
        /// Inverse of GetBounds: writes only Position, Width and Height and leaves Rotation and the
        /// anchor as they are.
        /// </summary>
        public static void SetBounds(this EntityBase entity, Rect value)
        {
            entity.Position = value.Location;
            entity.Width = value.Width;
            entity.Height = value.Height;
        }

        /// <summary>
        /// Changes which point the entity rotates around while keeping its drawn position. The
        /// current top-left and the new anchor are both rotated by Rotation around the old anchor,
        /// which gives where they appear on screen. The on-screen top-left is then rotated back by
        /// -Rotation around the on-screen new anchor. Example at Rotation 90 with the old anchor at
        /// (0,0) and the new one at (2,0): the top-left stays (0,0), the new anchor maps to (0,2),
        /// and rotating back gives Position (-2,2).
        /// </summary>
        public static void SetRotationAnchorPointAndReposition(this EntityBase entity, PositionPoint value)
        {
            // When the anchor is unchanged, nothing moves and nothing is set.
            if (value != entity.RotationAnchor)
            {
                Rect originalRect = entity.GetBounds();
                Point origLocation = entity.Position;
                // This reads entity.RotationAnchor, so it must run before SetRotationAnchorPoint
                // replaces the anchor.
                Point origRotnPt = originalRect.GetRotationAncorPoint(entity.RotationAnchor);
                Point newRotnPt = originalRect.GetRotationAncorPoint(value);
                // WPF RotateTransform turns by the angle in degrees around the given centre.
                RotateTransform toRotnTform = new RotateTransform(entity.Rotation, origRotnPt.X, origRotnPt.Y);
                Point newLocationPt = toRotnTform.Transform(origLocation);
                Point newRotnPtMappedToZeroTform = toRotnTform.Transform(newRotnPt);
                // The negative angle undoes the rotation, but around the new anchor's on-screen
                // position, so rotating the result forward around the new anchor lands on the same
                // screen point.
                RotateTransform fromRotnTform = new RotateTransform(-entity.Rotation,
                    newRotnPtMappedToZeroTform.X, newRotnPtMappedToZeroTform.Y);
                Point finalLocation = fromRotnTform.Transform(newLocationPt);
                // The position is written before the anchor so both describe the same drawn
                // placement once the anchor changes.
                entity.Position = finalLocation;
                entity.SetRotationAnchorPoint(value);
            }
        }

        /// <summary>
        /// Returns all the label numbers for all the entities
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetLabelNumbers(this IEnumerable<EntityBase> entities)
        {
            // The HashSet drops a label number that several contents share. The result has no set
            // order, and empty input gives an empty set.
            HashSet<int> labelNumbers = new HashSet<int>();
            foreach (EntityBase entity in entities)
            {
                foreach (LabelContent content in entity.Contents)
                {
                    labelNumbers.Add(content.LabelNumber);
                }
            }

            return labelNumbers;
        }

        /// <summary>
        /// Gets all the original (non wiremark generated) elements for the entity list
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static IEnumerable<EntityBase> GetOriginalEntities(this IEnumerable<EntityBase> entities)
        {
            // Only rich text entities are tested for wiremark generation; every other entity type
            // is always kept. Input order is preserved.
            List<EntityBase> originalEntities = new List<EntityBase>();
            foreach (EntityBase entity in entities)
            {
                if (entity is RichTextEntity rt)
                {
                    if (!rt.IsWiremarkGenerated())
                    {
                        originalEntities.Add(rt);
                    }
                }
                else
                {
                    originalEntities.Add(entity);
                }
            }

            return originalEntities;
        }


        /// <summary>
        /// Image, rich text and barcode entities report their colours through their own GetColors.
        /// Any other entity contributes only its BackColor. A null source gives an empty array.
        /// </summary>
        public static IEnumerable<Color> GetColors(this EntityBase source)
        {
            if (source == null)
                return new Color[] { };

            List<Color> colors = new List<Color>();
            if (source is ImageEntity)
                colors.AddRange(((ImageEntity)source).GetColors());
            else if (source is RichTextEntity)
                colors.AddRange(((RichTextEntity)source).GetColors());
            else if (source is BarcodeEntity)
                colors.AddRange(((BarcodeEntity)source).GetColors());
            else
                colors.Add(source.BackColor);

            // Distinct is deferred, so duplicates are removed when the caller enumerates the
            // result.
            return colors.Distinct();
        }

        /// <summary>
        /// Each element goes through the single-entity GetColors. A null element contributes
        /// nothing because that overload returns an empty array for null. Colours repeated across
        /// entities appear once.
        /// </summary>
        public static IEnumerable<Color> GetColors(this IEnumerable<EntityBase> source)
        {
            if (source == null)
                return new Color[] { };

            List<Color> colors = new List<Color>();
            foreach (EntityBase entity in source)
                colors.AddRange(entity.GetColors());

            return colors.Distinct();
        }

        /// <summary>
        /// Case-insensitive search. The value is checked before the source, so when both are bad
        /// the error names "value".
        /// </summary>
        public static IEnumerable<int> Find(this EntityBase source, string value)
        {
            if (!value.IsValid())
            {
                throw new ArgumentNullException("value");
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return source.Find(value, false);
        }

        /// <summary>
        /// Only a RichTextEntity whose text passes IsValid is searched, and the result is the
        /// indices reported by IndicesOf. Any other entity, or empty text, gives an empty list.
        /// </summary>
        public static IEnumerable<int> Find(this EntityBase source, string value, bool matchCase)
        {
            if (!value.IsValid())
            {
                throw new ArgumentNullException("value");
            }

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Only RichTextEntity should be searched
            if (source is RichTextEntity entity)
            {
                if (entity.Value.Text.IsValid())
                {
                    return entity.IndicesOf(value, matchCase);
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// True only when the boolean key exists and holds true. A missing key, a false value or an
        /// entity without dynamic properties all give false. The readers below follow the same
        /// pattern with their own keys.
        /// </summary>
        public static bool IsMaintainAspectRatio(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE")
                && entity.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same key-present-and-true check, for "PREVENT_RECOLORING".
        /// </summary>
        public static bool PreventRecoloring(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsBooleanPropertyKey("PREVENT_RECOLORING")
                && entity.GetBoolProperty("PREVENT_RECOLORING"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check, for "CENTER_IMAGE".
        /// </summary>
        public static bool IsImageCentered(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsBooleanPropertyKey("CENTER_IMAGE")
                && entity.GetBoolProperty("CENTER_IMAGE"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check, for the "IsPrePrintedImage" key, whose spelling differs from the method
        /// name.
        /// </summary>
        public static bool IsPreprintedGraphic(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsBooleanPropertyKey("IsPrePrintedImage")
                && entity.GetBoolProperty("IsPrePrintedImage"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Same check, for "DynamicallyGeneratedImageHasError".
        /// </summary>
        public static bool IsDynamicallyGeneratedImageInErrorState(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsBooleanPropertyKey("DynamicallyGeneratedImageHasError")
                && entity.GetBoolProperty("DynamicallyGeneratedImageHasError"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the error flag only when it exists; entities without dynamic properties are left
        /// untouched.
        /// </summary>
        public static void RemoveIsDynamicallyGeneratedImageInErrorState(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return;
            if (entity.ContainsBooleanPropertyKey("DynamicallyGeneratedImageHasError"))
            {
                entity.RemoveBoolProperty("DynamicallyGeneratedImageHasError");
            }
        }

        /// <summary>
        /// Returns the stored error-state string, or an empty string when the key or dynamic
        /// properties are absent.
        /// </summary>
        public static string GetDynamicallyGeneratedImageErrorStateEnum(this EntityBase source)
        {
            string value = string.Empty;
            if (!(source is EntityWithDynamicProperties entity)) return value;
            if (entity.ContainsStringPropertyKey("DynamicallyGeneratedImageErrorStateEnum"))
            {
                value = entity.GetStringProperty("DynamicallyGeneratedImageErrorStateEnum");
            }
            return value;
        }

        /// <summary>
        /// Sets a string dynamic property (e.g. the mirror link between two entities); an entity
        /// without dynamic properties keeps none.
        /// </summary>
        public static void SetProperty(this EntityBase source, string key, string value)
        {
            if (!(source is EntityWithDynamicProperties entity)) return;
            entity.SetProperty(key, value);
        }

        /// <summary>
        /// String-property counterpart of RemoveIsDynamicallyGeneratedImageInErrorState; it clears
        /// the error-state value rather than the error flag.
        /// </summary>
        public static void RemoveDynamicallyGeneratedGraphicErrorStateEnum(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return;
            if (entity.ContainsStringPropertyKey("DynamicallyGeneratedImageErrorStateEnum"))
            {
                entity.RemoveStringProperty("DynamicallyGeneratedImageErrorStateEnum");
            }
        }

        /// <summary>
        /// An exact, case-sensitive match on Name against the two frame names.
        /// </summary>
        public static bool IsFrame(this EntityBase source)
        {
            if (source.Name == "RoundedRectangleFrame" || source.Name == "RectangleFrame")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored value, so a key that exists but holds false still gives false.
        /// </summary>
        public static bool HasPickList(this EntityBase source)
        {
            bool hasPicklist = false;
            if (!(source is EntityWithDynamicProperties entity)) return hasPicklist;

            if (entity.ContainsBooleanPropertyKey("HAS_PICKLIST"))
            {
                hasPicklist = entity.GetBoolProperty("HAS_PICKLIST");
            }
            return hasPicklist;
        }

        /// <summary>
        /// Reads the boolean under DynamicPropertyConstants.Placeholder and returns false when it
        /// is absent.
        /// </summary>
        public static bool IsPlaceholder(this EntityBase source)
        {
            bool isPlaceholder = false;
            if (!(source is EntityWithDynamicProperties entity)) return isPlaceholder;

            if (entity.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder))
            {
                return entity.GetBoolProperty(DynamicPropertyConstants.Placeholder);
            }

            return isPlaceholder;
        }

        /// <summary>
        /// Either condition is enough; the placeholder check runs first.
        /// </summary>
        public static bool IsPlaceholderOrHasPickList(this EntityBase entity)
        {
            return entity.IsPlaceholder() || entity.HasPickList();
        }

        /// <summary>
        /// Uses an "as" check instead of pattern matching, with the same result: the stored value
        /// when the key exists, otherwise false.
        /// </summary>
        public static bool IsCopiedToAllLabels(this EntityBase source)
        {
            if (source as EntityWithDynamicProperties != null)
            {
                if (((EntityWithDynamicProperties)source).ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    return ((EntityWithDynamicProperties)source).GetBoolProperty("CopyToAllLabels");
                }
            }

            return false;
        }

        /// <summary>
        /// Check Link To Entity Key exists
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool HasMirrorLinkedEntitiesKey(this EntityBase source)
        {
            // True whenever the string key exists, even when its value is empty and so lists no
            // IDs.
            if (!(source is EntityWithDynamicProperties entity)) return false;

            if (entity.ContainsStringPropertyKey("MirrorLinksToEntities"))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Splitting with RemoveEmptyEntries means an empty value or stray commas such as "a,,b"
        /// produce no empty tokens. Guid.Parse throws FormatException on a token that is not a
        /// GUID. Parsing is deferred until the result is enumerated.
        /// </summary>
        public static IEnumerable<Guid> GetMirrorLinkedEntityIds(this EntityBase source)
        {
            if (!source.HasMirrorLinkedEntitiesKey())
                return Enumerable.Empty<Guid>();

            return ((EntityWithDynamicProperties)source)
                .GetStringProperty("MirrorLinksToEntities")
                .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Guid.Parse);
        }

        /// <summary>
        /// The IDs are parsed eagerly into a list. List.Remove drops only the first matching ID,
        /// and the property is rewritten even when the ID was not present. The remaining IDs are
        /// returned in their stored order.
        /// </summary>
        public static IEnumerable<Guid> RemoveMirrorLinkedEntityId(this EntityBase source, Guid idToRemove)
        {
            if (!source.HasMirrorLinkedEntitiesKey())
                return Enumerable.Empty<Guid>();

            List<Guid> linkEntitiesToRemove = ((EntityWithDynamicProperties)source)
              .GetStringProperty("MirrorLinksToEntities")
              .Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
              .Select(Guid.Parse).ToList();
            linkEntitiesToRemove.Remove(idToRemove);

            // Joining with "," keeps the same format that GetMirrorLinkedEntityIds splits.
            var value = string.Join(",", linkEntitiesToRemove);
            ((EntityWithDynamicProperties)source).SetProperty("MirrorLinksToEntities", value);

            return linkEntitiesToRemove;
        }

        /// <summary>
        /// Update the text in link entities
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static IEnumerable<RichTextEntity> UpdateValueForMirrorLinkedEntities(this EntityBase entity)
        {
            // Only a rich text source is propagated; any other entity returns an empty list
            // without touching the region.
            List<RichTextEntity> updatedEntities = new List<RichTextEntity>();
            if (!(entity is RichTextEntity))
                return updatedEntities;

            // The partners come from the region's GetAllMirrorLinkedEntities. Only rich text
            // partners are changed.
            var entitiesToUpdate = entity.ParentRegion.GetAllMirrorLinkedEntities(entity);
            foreach (var item in entitiesToUpdate)
            {
                if (item is RichTextEntity)
                {
                    ((RichTextEntity)item).Value = ((RichTextEntity)entity).Value.Clone();
                    ((RichTextEntity)item).Width = ((RichTextEntity)entity).Width;
                    // Each partner receives Value.Clone() from the source and the source's Width;
                    // Height and position stay as they were. The returned list lets the caller act
                    // on exactly the changed entities.
                    updatedEntities.Add(item as RichTextEntity);
                }
            }

            return updatedEntities;
        }

        /// <summary>
        /// Set or clear the read-only state of the text entities mirror linked to this entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="isReadOnly"></param>
        public static void SetMirroredEntityReadonly(this EntityWithDynamicProperties entity, bool isReadOnly)
        {
            // This searches in the reverse direction: it finds text entities in the region whose
            // own mirror list contains this entity's ID. ToArray gathers them before any
            // IsReadOnly change.
            var mirrorLinkedEntities = entity.ParentRegion.LabelEntities.GetNonContainerEntities()
                .OfType<RichTextEntity>()
                .Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();

            foreach (var ent in mirrorLinkedEntities)
            {
                ent.IsReadOnly = isReadOnly;
            }
        }

        public static bool HasHumanReadableEntities(this EntityBase entity)
        {
            // Non-barcode entities have no human-readable entities.
            if (!(entity is BarcodeEntity barcodeEntity)) return false;
            return barcodeEntity.HasHumanReadableEntities();
        }

        public static bool HasHumanReadableEntities(this BarcodeEntity entity)
        {
            // A null list and an empty list both count as none.
            if (entity.HumanReadableEntities is null || entity.HumanReadableEntities.Count <= 0) return false;

            return true;
        }


        /// <summary>
        /// Matches the region's non-container text entities against the stored IDs. An ID with no
        /// matching entity is silently left out.
        /// </summary>
        public static IEnumerable<RichTextEntity> GetAllHumanReadableEntities(this BarcodeEntity entity)
        {
            if (!entity.HasHumanReadableEntities())
                return Enumerable.Empty<RichTextEntity>();

            return entity.ParentRegion.LabelEntities.GetNonContainerEntities()
            .OfType<RichTextEntity>()
            .Where(e => entity.HumanReadableEntities.Contains(e.ID)).ToList();
        }

        /// <summary>
        /// Non-barcode entities give an empty sequence; barcodes go through the BarcodeEntity
        /// overload.
        /// </summary>
        public static IEnumerable<RichTextEntity> GetAllHumanReadableEntities(this EntityBase entity)
        {
            if (!(entity is BarcodeEntity barcodeEntity))
                return Enumerable.Empty<RichTextEntity>();

            return barcodeEntity.GetAllHumanReadableEntities();

        }


        /// <summary>
        /// Wraps each human-readable entity of a barcode with its parent region and label number,
        /// ready for deletion. Non-barcode entities give an empty list.
        /// </summary>
        public static IEnumerable<DeletedEntity> GetHumanReadableEntitiesToDelete(this EntityBase entity, Region region)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            if (!(entity is BarcodeEntity barcodeEntity))
                return deletedEntities;

            var allHumanReadableEntities = barcodeEntity.GetAllHumanReadableEntities();
            foreach (var entityToDelete in allHumanReadableEntities)
            {
                // The label number comes from the first content in the given region that holds the
                // entity. If none holds it, labelNumber is null and .Value below throws
                // InvalidOperationException.
                var labelNumber = region.LabelContents.FirstOrDefault(c => c.LabelEntities.Contains(entityToDelete))?.LabelNumber;
                var entityWithLabel = new DeletedEntity(entityToDelete, entityToDelete.ParentRegion, labelNumber.Value);
                deletedEntities.Add(entityWithLabel);
            }

            return deletedEntities;
        }
        /// <summary>
        /// True only when "AcrossZonesObjectCopyIdKey" exists and is non-empty; the value is not
        /// checked as a GUID here.
        /// </summary>
        public static bool IsEntityObjectCopyAcrossZones(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;

            if (entity.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey")
                && !string.IsNullOrEmpty(entity.GetStringProperty("AcrossZonesObjectCopyIdKey")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing, empty or unparsable value leaves Guid.Empty, because TryParse sets its output
        /// to Guid.Empty on failure.
        /// </summary>
        public static Guid GetAcrossZonesObjectCopyId(this EntityBase source)
        {
            Guid copyObjectId = Guid.Empty;
            if (!(source is EntityWithDynamicProperties entity)) return copyObjectId;

            if (entity.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey"))
            {
                var copyObject = entity.GetStringProperty("AcrossZonesObjectCopyIdKey");
                if (!string.IsNullOrEmpty(copyObject))
                    Guid.TryParse(copyObject, out copyObjectId);
            }
            return copyObjectId;
        }

        /// <summary>
        /// True when "ObjectCopiedSetIdKey" exists and is non-empty; the value is not parsed.
        /// </summary>
        public static bool IsEntityObjectCopied(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;

            if (entity.ContainsStringPropertyKey("ObjectCopiedSetIdKey")
                && !string.IsNullOrEmpty(entity.GetStringProperty("ObjectCopiedSetIdKey")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the stored layout type equals the name of ObjectCopyLayoutType.AllLabels
        /// or AllLabelsEveryX. Any other layout type gives false.
        /// </summary>
        public static bool IsEntityObjectCopiedToAllOrX(this EntityBase source)
        {
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsStringPropertyKey("ObjectCopyLayoutType")
                && !string.IsNullOrEmpty(entity.GetStringProperty("ObjectCopyLayoutType")))
            {
                var objectCopyLayoutType = entity.GetStringProperty("ObjectCopyLayoutType");
                if (objectCopyLayoutType == ObjectCopyLayoutType.AllLabels.ToString() || objectCopyLayoutType == ObjectCopyLayoutType.AllLabelsEveryX.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The dynamic string property with the key read as a GUID (e.g. a copy ID); false when
        /// the entity has no such property or it is not a GUID.
        /// </summary>
        public static bool TryGetValue(this EntityBase source, string key, out Guid value)
        {
            // Guid.Empty is set first so the out value is defined on every path. The && chain
            // stops at the first check that fails.
            value = Guid.Empty;
            return source is EntityWithDynamicProperties entity
                && entity.ContainsStringPropertyKey(key)
                && Guid.TryParse(entity.GetStringProperty(key), out value);
        }

        /// <summary>
        /// Returns false and Guid.Empty when the key is missing or its value does not parse as a
        /// GUID.
        /// </summary>
        public static bool GetObjectCopiedId(this EntityBase source, out Guid objectCopyId)
        {
            objectCopyId = Guid.Empty;
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsStringPropertyKey("ObjectCopiedSetIdKey"))
            {
                var copyObject = entity.GetStringProperty("ObjectCopiedSetIdKey");
                return Guid.TryParse(copyObject, out objectCopyId);
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the key exists, even when the stored layout type is empty; on
        /// false the output is an empty string.
        /// </summary>
        public static bool GetObjectCopiedLayoutType(this EntityBase source, out string objectCopyLayoutType)
        {
            objectCopyLayoutType = string.Empty;
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsStringPropertyKey("ObjectCopyLayoutType"))
            {
                objectCopyLayoutType = entity.GetStringProperty("ObjectCopyLayoutType");
                return true;
            }
            return false;
        }
        public static bool IsLinked(this EntityBase eb)
        {
            // Linked means either linked within the parent region or part of an object copy across
            // zones.
            return eb.ParentRegion.IsLabelEntityLinked(eb) || eb.IsEntityObjectCopyAcrossZones();
        }

        /// <summary>
        /// The step is the gap between the first label numbers of the first two entities. Labels 3
        /// and 7 give 4, and so do 7 and 3 because of Math.Abs. At least two entities, each with a
        /// content, are needed.
        /// </summary>
        public static int GetStepNumber(this IList<EntityBase> entities)
        {
            LabelContent first = entities[0].Contents.FirstOrDefault();
            LabelContent second = entities[1].Contents.FirstOrDefault();
            return (Math.Abs(second.LabelNumber - first.LabelNumber));
        }

        /// <summary>
        /// Returns true whenever the key exists. The output is null when the stored text is not an
        /// integer, so callers must check both the return value and the output.
        /// </summary>
        public static bool GetObjectCopiedStepNumber(this EntityBase source, out int? objectCopyStepNumber)
        {
            objectCopyStepNumber = null;
            if (!(source is EntityWithDynamicProperties entity)) return false;
            if (entity.ContainsStringPropertyKey("ObjectCopyStepNumber"))
            {
                var copyObject = entity.GetStringProperty("ObjectCopyStepNumber");
                objectCopyStepNumber = int.TryParse(copyObject, out var stepNumber) ? (int?)stepNumber : null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the other entities in the same region that share this entity's cross-zone copy ID.
        /// </summary>
        public static List<EntityBase> GetRelatedCopiedObjects(this EntityBase source)
        {
            List<EntityBase> requiredEntityBases = new List<EntityBase>();

            bool isEntityObjectCopyAcrossZones = source.IsEntityObjectCopyAcrossZones();

            if (!isEntityObjectCopyAcrossZones) return requiredEntityBases;

            var copyObjectDataSchemeId = source.GetAcrossZonesObjectCopyId();

            // A value that failed to parse comes back as Guid.Empty, so nothing is gathered.
            if (copyObjectDataSchemeId == Guid.Empty) return requiredEntityBases;

            // The source is excluded by ID. Only its ParentRegion's LabelEntities are searched.
            requiredEntityBases = source.ParentRegion.LabelEntities.ToList().Where(le => le.GetAcrossZonesObjectCopyId() == copyObjectDataSchemeId
               && le.ID != source.ID).ToList();

            return requiredEntityBases;
        }

        /// <summary>
        /// Needs a data-bound entity and a design. The entity counts as a date-time entity when its
        /// data scheme's TypeId is BoundDataTypeGuids.DateTimeData, and a scheme not found in the
        /// design gives false.
        /// </summary>
        public static bool IsDateTimeEntity(this EntityBase source, Design design)
        {
            if (!(source is IDataBoundEntity entity) || design == null)
            {
                return false;
            }

            var dataScheme = design.GetDataScheme(entity.DataSchemeId);
            return dataScheme != null && dataScheme.TypeId.Equals(BoundDataTypeGuids.DateTimeData);
        }

        /// <summary>
        /// Same date-time check as IsDateTimeEntity, plus the scheme's adapter must be a
        /// DateTimeDataAdapter with at least one increment.
        /// </summary>
        public static bool IsIncrementedDateTimeEntity(this EntityBase source, Design design)
        {
            if (!(source is IDataBoundEntity entity) || design == null)
            {
                return false;
            }

            var dataScheme = design.GetDataScheme(entity.DataSchemeId);
            if (dataScheme != null && dataScheme.TypeId.Equals(BoundDataTypeGuids.DateTimeData))
            {
                //Check if the entity has any data increment schemes
                if (!(dataScheme?.DataAdapter is DateTimeDataAdapter dataTimeDataAdapter))
                {
                    return false;
                }

                return dataTimeDataAdapter.DateTimeIncrements.Any();
            }
            return false;
        }


        /// <summary>
        /// Non-rich-text entities are never wiremark generated; rich text defers to
        /// RichTextEntity's own IsWiremarkGenerated.
        /// </summary>
        public static bool IsWiremarkGenerated(this EntityBase source)
        {
            if (!(source is RichTextEntity entity))
            {
                return false;
            }

            return entity.IsWiremarkGenerated();
        }

        /// <summary>
        /// True only for a non-null template entity with a default value that is a placeholder or
        /// has a pick list, holds non-empty content, and has no entity from the same
        /// TemplatePrototype on an earlier label.
        /// </summary>
        public static bool IsFirstPlaceholderPickListEntityWithNonEmptyDefaultValue(this EntityBase entityBase)
        {
            if (entityBase is { } && entityBase.IsTemplateEntityWithDefaultValue() && entityBase.IsPlaceholderOrHasPickList())
            {
                // Empty text, an empty image or a group with no entities counts as an empty
                // default, so the answer is false.
                if (entityBase is RichTextEntity && string.IsNullOrEmpty(((RichTextEntity)entityBase).Value.Text) ||
                    entityBase is ImageEntity && ((ImageEntity)entityBase).IsEmpty ||
                    entityBase is GroupEntity && ((GroupEntity)entityBase).EntityList.Count == 0)
                {
                    return false;
                }

                // The related set includes this entity itself, because it shares its own
                // TemplatePrototype.
                var relatedEntities = entityBase.ParentRegion.LabelEntities.Where(e => e.TemplatePrototype == entityBase.TemplatePrototype);
                // Null Contents gives a null label and so false. First throws when Contents exists
                // but is empty.
                var thisEntity1stLabel = entityBase.Contents?.OrderBy(lc => lc.LabelNumber)?.First()?.LabelNumber;
                if (thisEntity1stLabel is null)
                {
                    return false;
                }

                foreach (var currentEntity in relatedEntities)
                {
                    var current1stLabel = currentEntity.Contents?.OrderBy(lc => lc.LabelNumber)?.First()?.LabelNumber;
                    // Ties count as first because the test is >=. With this entity's first label
                    // at 2 and related first labels of 2 and 5 the result is true, while a related
                    // first label of 1, or a null one, gives false.
                    if (!(current1stLabel is { } && current1stLabel >= thisEntity1stLabel))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives false for a null entity, a design with no template regions, or an entity that is
        /// not data-bound. Otherwise it compares the adapter TypeId of the entity's data scheme
        /// with dataAdapterTypeId.
        /// </summary>
        public static bool IsEntityInTemplateWithDataSchemeType(this EntityBase entityBase, Design design, Guid dataAdapterTypeId)
        {
            if (entityBase == null || design?.TemplateRegions == null || !design.TemplateRegions.Any() || !(entityBase is IDataBoundEntity targetEntity) || !targetEntity.IsDataBound)
            {
                return false;
            }

            var scheme = design.GetDataScheme(targetEntity.DataSchemeId);

            // A missing scheme or adapter makes the left side null, and a null Guid? never equals
            // a Guid, so the result is false.
            return scheme?.DataAdapter?.TypeId == dataAdapterTypeId;
        }
    }
}
