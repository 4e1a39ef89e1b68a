/*
 * Builds and copies label entities for a design's regions, mostly from its template regions.
 * AddTemplateItemsToNewLabels maps each new label to a template label by label number modulo the
 * template group size and picks the template entities that label still lacks. It then has
 * CreateNewZonesAndEntitiesFromTemplate clone them and relink mirrored text and barcode
 * human-readable entities among the new copies, returning each created entity as a DeletedEntity
 * undo record. Other helpers clone entities for the clipboard, build image entities from files or
 * bytes, and add or remove a locked pre-printed background image across template regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Databinding;
using System.IO;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.Common.Extensions;

namespace PrintEngine.UDF {
  /// <summary>
  /// Groups entities under a set ID that is fixed at construction. The list starts empty, and only
  /// its contents can change from outside.
  /// </summary>
  internal class ObjectCopiedEntities {
    public List<EntityBase> EntitiesInSet {
      get;
      private set;
    }
    
    public Guid ID {
      get;
      private set;
    }

    public string ObjectCopyType {
      get;
      set;
    }

    public int? StepNumber {
      get;
      set;
    }

    public ObjectCopiedEntities(Guid idForSet) {
      this.EntitiesInSet = new List<EntityBase>();
      this.ID = idForSet;
    }
  }

  public static class UdfObjectHelper {

    /// <summary>
    /// Passes a fresh, empty modifiedLabels list.
    /// </summary>
    public static IList<object> AddTemplateItemsToNewLabels(Design design, int startLabelNumber, int endLabelNumber, bool lineMode) {
      return AddTemplateItemsToNewLabels(design, startLabelNumber, endLabelNumber, lineMode, new List<int>());
    }

    /// <summary>
    /// Returns undo records for every entity added. The list is empty when there are no regions, no
    /// template regions or no template group size.
    /// </summary>
    public static IList<object> AddTemplateItemsToNewLabels(Design design, int startLabelNumber, int endLabelNumber, bool isLineMode, List<int> modifiedLabels) {
      List<object> undoItems = new List<object>();

      if (design.TemplateRegions == null || design.Regions == null) {
        return undoItems;
      }

      int templateRegionCount = design.TemplateRegions.Count();
      // Pairs regions with template regions by index, so regions past the template count get
      // nothing.
      int designRegionCount = Math.Min(design.Regions.Count, templateRegionCount);

      if (templateRegionCount == 0 || designRegionCount == 0) {
        return undoItems;
      }
      
      // The group size is the largest last printable label number among the template regions, plus
      // one; a largest number of 3 gives 4. It is zero only when that largest number is -1.
      int numberOfEntriesPerSortGroup = design.TemplateRegions.Select(l => l.LabelContents.LastPrintableLabelNbr).Max() + 1;
      if (numberOfEntriesPerSortGroup == 0) {
        return undoItems;
      }
      
      for (int regionIndex = 0; regionIndex < designRegionCount; regionIndex++) {
        Region templateRegion = design.TemplateRegions[regionIndex];
        bool anyZoneContainerInTemplateRegion = templateRegion.LabelEntities.OfType<ZoneContainerEntity>().Any();

        Region region = design.Regions[regionIndex];
        int lastPrintableLabelNumber = region.LabelContents.LastPrintableLabelNbr;

        for (int labelNumber = startLabelNumber; labelNumber <= endLabelNumber; labelNumber++) {
          LabelContent droppedLabelContent = region.LabelContents.CreateLabelContent(labelNumber);

          // Maps a label onto its template label: with a group size of 4, label 9 uses template
          // label 1.
          int relativeLabelInRegion = labelNumber % numberOfEntriesPerSortGroup;
          bool isDropInPrintableLabels = labelNumber <= lastPrintableLabelNumber;

          LabelContent templateLabelContent = templateRegion.LabelContents.Find(relativeLabelInRegion);

          if (templateLabelContent == null) {
            continue;
          }

          //add labelContentProperties
          if (droppedLabelContent != null) {
            // Keeps a label length that is already set on the label. LabelCopies is copied only
            // for labels past the region's last printable label.
            if (!droppedLabelContent.OverrideLabelLength.HasValue)
              droppedLabelContent.OverrideLabelLength = templateLabelContent.OverrideLabelLength;

            if (!isDropInPrintableLabels) {
              droppedLabelContent.LabelCopies = templateLabelContent.LabelCopies;
            }
          }

          // These are the entities already in the new label, outside containers; they are used to
          // skip template items that are already there.
          IEnumerable<EntityBase> templateEntities = droppedLabelContent.LabelEntities.GetNonContainerEntities();
          List<EntityBase> backgroundEntities = new List<EntityBase>();

          // When the template has zone containers, copies the template's first image only if the
          // label has no image yet, plus all of the template's zone containers.
          if (anyZoneContainerInTemplateRegion) {
            ImageEntity backgroundImage = templateLabelContent.LabelEntities.OfType<ImageEntity>().FirstOrDefault();

            if (!templateEntities.OfType<ImageEntity>().Any() && backgroundImage != null) {
              backgroundEntities.Add(backgroundImage);
            }

            backgroundEntities.AddRange(templateLabelContent.LabelEntities.OfType<ZoneContainerEntity>());
          }
          else {
            // Otherwise takes each template entity that no existing entity points back to through
            // TemplateObjectId.
            foreach (EntityBase entity in templateLabelContent.LabelEntities) {
              if (!templateEntities.Any(x => x.TemplateObjectId == entity.ID)) {
                backgroundEntities.Add(entity);
              }
            }
          }
              
          if (!backgroundEntities.Any())
            continue;

          List<DeletedEntity> undoEntities = CreateNewZonesAndEntitiesFromTemplate(region, backgroundEntities, labelNumber);
          undoItems.AddRange(undoEntities);
        } 
      }

      // In line mode, removes duplicate lines among the created entities once all regions are
      // done.
      if (isLineMode)
        DeleteDuplicateLines(undoItems.OfType<DeletedEntity>().ToList());

      return undoItems;
    }

    /// <summary>
    /// For each template barcode with human-readable entities, finds the barcode's created copy and
    /// the copies of those human-readable entities through TemplateObjectId, then points the copy
    /// at the new IDs. The copy keeps its cloned list when none of those entities were created.
    /// </summary>
    public static void ConnectBarcodeWithHumanReadableEntities(List<EntityBase> listSourceTemplateItems, List<DeletedEntity> listDeletedTemplateItems) {
      var listBarcode = listSourceTemplateItems.OfType<BarcodeEntity>();

      if (listBarcode.Count() <= 0)
        return;

      foreach (BarcodeEntity barcode in listBarcode) {
        bool hasHumanReadableEntities = barcode.HasHumanReadableEntities();

        if (!hasHumanReadableEntities)
          continue;

        DeletedEntity deletedBarcodeEntity = listDeletedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == barcode.ID);

        if (deletedBarcodeEntity == null)
          continue;

        BarcodeEntity linkedBarcodeEntity = deletedBarcodeEntity.LabelEntity as BarcodeEntity;

        if (linkedBarcodeEntity == null)
          continue;

        List<Guid> createdEntityIds = new List<Guid>();
        foreach (Guid entityId in barcode.HumanReadableEntities) {
          DeletedEntity deletedEntity = listDeletedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == entityId);

          if (deletedEntity == null)
            continue;

          createdEntityIds.Add(deletedEntity.LabelEntity.ID);
        }

        if (createdEntityIds.Count > 0)
          linkedBarcodeEntity.HumanReadableEntities = createdEntityIds;
      }
    }
    
    /// <summary>
    /// Searches only the top-level LabelEntities of each template region, in order, and clones the
    /// first ID match. Throws InvalidOperationException when nothing matches.
    /// </summary>
    public static EntityBase FindAndCloneTemplateObjectById(Design design, Guid templateObjectId) {
      foreach (Region templateRegion in design.TemplateRegions) {
        EntityBase templateEntity = templateRegion.LabelEntities.FirstOrDefault(x => x.ID == templateObjectId);

        if (templateEntity != null) {
          return templateEntity.Clone();
        }
      }

      throw new InvalidOperationException("No template object found");
    }

    public static EntityBase CloneLabelEntityForClipboard(EntityBase labelEntity) {
      // The clone is unbound, given a new ID and detached from its region and parent, so it shares
      // no ID or parent with the source.
      EntityBase newEntity = labelEntity.Clone();

      if (newEntity.SupportsDataBinding) {
        IDataBoundEntity dataBoundEntity = newEntity as IDataBoundEntity;
        if (dataBoundEntity.IsDataBound)
          dataBoundEntity.Unbind();
      }

      newEntity.ID = Guid.NewGuid();
      newEntity.ParentRegion = null;
      newEntity.Parent = null;
      return newEntity;
    }

    public static ImageEntity CreateImageObject(Region region, string filePath) {
      byte[] imageData = null;
      // Reads the whole file into memory; the loop repeats until Read returns 0, each time asking
      // for the bytes still missing.
      using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
        imageData = new byte[fs.Length];
        int offset = 0, bytesRead = 0;
        while ((bytesRead = fs.Read(imageData, offset, (int)Math.Min(fs.Length, fs.Length - offset))) > 0) {
          offset += bytesRead;
        }
      }

      string ext = Path.GetExtension(filePath);
      // The comparison ignores case, so "LOGO.EMF" counts as a metafile.
      bool isMetafile = string.Compare(ext, ".wmf", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(ext, ".emf", StringComparison.OrdinalIgnoreCase) == 0;

      return CreateImageObject(region, imageData, filePath, isMetafile);
    }

    public static ImageEntity CreateImageObject(Region region, byte[] imageData) {
      // Raw bytes carry no path and are never treated as a metafile.
      return CreateImageObject(region, imageData, string.Empty, false);
    }

    internal static ImageEntity CreateImageObject(Region region, byte[] imageData, string filePath, bool isMetafile) {
      // Asks EntityFactory for the object under a fixed GUID and casts it. The region is set
      // before Initialize and Load run.
      ImageEntity entity = EntityFactory.GetLabelObject(new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E")) as ImageEntity;
      entity.ParentRegion = region;
      entity.Initialize();
      entity.Load(imageData, filePath, isMetafile);
      return entity;
    }

    /// <summary>
    /// Builds a template image that does not print, move or take selection, sizes it to the
    /// sub-label and adds it to each label of the template region.
    /// </summary>
    internal static ImageEntity AddBackgroundImageToTemplate(Region templateRegion, string backgroundImage) {
      ImageEntity imageEntity = UdfObjectHelper.CreateImageObject(templateRegion, backgroundImage);
      imageEntity.SetProperty("IsPrePrintedImage", true);
      imageEntity.Width = templateRegion.PageProperties.SubLabelWidth;
      imageEntity.Height = templateRegion.PageProperties.SubLabelHeight;
      imageEntity.Resize(1.0, 1.0);

      // In landscape, rotates 90 degrees about the origin, then shifts by the difference between
      // half the width and half the height. For a 100 by 60 sub-label, the centers are 50 and 30,
      // giving position (-20, 20).
      if (templateRegion.PageProperties.PageOrientation == PageOrientation.Landscape) {
        imageEntity.Rotate(new Point(0, 0), 90);
        // this is correct: center of the paper = Width / 2, 
        // center of the sublabel in landscape orientation = Height /2
        // distance between paper center and sublabel center in landscape position = Width / 2 - Height / 2
        // or Height / 2 - Width / 2 if we reposition object after rotation
        double centerOfPaper = templateRegion.PageProperties.SubLabelWidth / 2;
        double centerOfSublabelLandscape = templateRegion.PageProperties.SubLabelHeight / 2;

        double positionXForLandscape = centerOfSublabelLandscape - centerOfPaper;
        double positionYForLandscape = centerOfPaper - centerOfSublabelLandscape;

        imageEntity.Position = new Point(positionXForLandscape, positionYForLandscape);
      }

      imageEntity.SizeType = SizingType.AllowSizing;
      imageEntity.CanMove = false;
      imageEntity.CanPrint = false;
      imageEntity.CanSelect = false;
      imageEntity.IsTemplate = true;

      // These are the differences between the fitted size and the bitmap's own size. When both are
      // under 1/16 (for example 4.0 against 3.95, a gap of 0.05), the image may stretch.
      var originalBitmapWidth = System.Math.Abs(imageEntity.Width - imageEntity.OriginalBitmapWidth);
      var originalBitmapHeight = System.Math.Abs(imageEntity.Height - imageEntity.OriginalBitmapHeight);
      var minimum = 1d / 16d;
      // allow stretching
      if (originalBitmapWidth < minimum &&
          originalBitmapHeight < minimum) {
        imageEntity.SizeType = SizingType.AllowStretching;
      }

      // Add background image to all labels in the template
      if (templateRegion.LabelContents.Count == 0) {
        templateRegion.AddLabelEntity(imageEntity, 0, 0);
      }
      else {
        foreach (LabelContent labelContent in templateRegion.LabelContents) {
          templateRegion.AddLabelEntity(imageEntity, labelContent.LabelNumber);
        }
      }

      return imageEntity;
    }
    
    /// <summary>
    /// Clones labelEntity with a new ID, unbinds the clone if it supports data binding, and adds it
    /// to labelNumberToInsert. If the source sits in a zone, the clone goes into the zone with the
    /// same zone ID.
    /// </summary>
    internal static EntityBase AddClonedLabelEntity(int labelSurfaceNumber, int labelNumberToInsert,
                                        Region region, EntityBase labelEntity, bool isLineMode) {
      Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
      
      //duplicate selected objects
      EntityBase labelEntityToInsert = labelEntity.Clone();

      //fix entity id
      labelEntityToInsert.ID = Guid.NewGuid();

      if (labelEntityToInsert.SupportsDataBinding) {
        ((IDataBoundEntity)labelEntityToInsert).Unbind();
      }

      if (zoneId.HasValue)
        region.AddLabelEntity(labelEntityToInsert, labelNumberToInsert, zoneId.Value);
      else
        region.AddLabelEntity(labelEntityToInsert, labelNumberToInsert);

      return labelEntityToInsert;
    }

    internal static DeletedEntity CloneAndAddShapeEntities(int labelSurfaceNumber, int labelNumberToInsert, List<EntityBase> selectedLabelEntities,
                                                 Region region, EntityBase labelEntity, bool isLineMode) {
      // Wraps the added clone in a DeletedEntity undo record, looking up the zone again on the
      // clone.
      EntityBase labelEntityToInsert = AddClonedLabelEntity(labelSurfaceNumber, labelNumberToInsert, region, labelEntity, isLineMode);
      Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntityToInsert);
         
      DeletedEntity newEntity = new DeletedEntity(labelEntityToInsert, region, labelNumberToInsert, zoneId, null);

      return newEntity;
    }
    
    /// <summary>
    /// Keeps the two lists in step, entry for entry: the created copy at index i comes from the
    /// template entity at index i. ConnectMirroredEntities depends on this order.
    /// </summary>
    private static List<DeletedEntity> CreateNewZonesAndEntitiesFromTemplate(Region region, List<EntityBase> entitiesToAdd, int labelNumber) {
      List<DeletedEntity> listOfCreatedTemplateItems = new List<DeletedEntity>();
      List<EntityBase> listOfSourceTemplateItems = new List<EntityBase>();
      
      foreach (EntityBase templateEntity in entitiesToAdd) {
        ZoneContainerEntity templateZoneEntity = templateEntity as ZoneContainerEntity;

        if (templateZoneEntity != null) {
          // Zone containers are copied without their children. When the label already has a
          // container with the same ZoneId, that container is marked as the template copy instead
          // and the new copy is not added.
          ZoneContainerEntity newZoneContainer = templateZoneEntity.CreateCopyWithoutEntities();
          newZoneContainer.ParentRegion = region;
          newZoneContainer.TemplateObjectId = templateZoneEntity.ID;
          newZoneContainer.IsTemplate = true;

          ZoneContainerEntity currentZoneContainer = region.LabelContents.Find(labelNumber)
                                                           .LabelEntities.OfType<ZoneContainerEntity>()
                                                           .FirstOrDefault(x => x.ZoneId == templateZoneEntity.ZoneId);

          if (currentZoneContainer == null) {
            region.AddLabelEntity(newZoneContainer, labelNumber, labelNumber);
          }
          else {
            currentZoneContainer.ParentRegion = region;
            currentZoneContainer.TemplateObjectId = templateZoneEntity.ID;
            currentZoneContainer.IsTemplate = true;
          }

          // Clones the children one by one into the zone by ZoneId, each clone pointing back to
          // its template child.
          foreach (EntityBase zoneLabelEntity in templateZoneEntity.LabelEntities) {
            EntityBase clonedObject = zoneLabelEntity.Clone();
            clonedObject.ParentRegion = region;
            clonedObject.TemplateObjectId = zoneLabelEntity.ID;
            clonedObject.IsTemplate = true;

            region.AddLabelEntity(clonedObject, labelNumber, templateZoneEntity.ZoneId);
            listOfCreatedTemplateItems.Add(new DeletedEntity(clonedObject, region, labelNumber, templateZoneEntity.ZoneId, null));
            listOfSourceTemplateItems.Add(zoneLabelEntity);
          }
        }
        else {
          EntityBase clonedObject = templateEntity.Clone();
          clonedObject.ParentRegion = region;
          clonedObject.TemplateObjectId = templateEntity.ID;
          clonedObject.IsTemplate = true;

          // An unbound clone gets DataRow set to the label number only when the design has a data
          // scheme whose adapter is a MultiSchemeAdapter.
          IEnumerable<UdfDataScheme> schemes = templateEntity.ParentRegion.OwnerDesign.GetDataSchemes(x => x.DataAdapter is Databinding.CombinedFields.MultiSchemeAdapter);
          IDataBoundEntity dataBoundEntity = clonedObject as IDataBoundEntity;
                    
          if (dataBoundEntity != null && !dataBoundEntity.IsDataBound && schemes.Any()) {
            dataBoundEntity.DataRow = labelNumber;
          }

          region.AddLabelEntity(clonedObject, labelNumber, labelNumber);
          listOfCreatedTemplateItems.Add(new DeletedEntity(clonedObject, region, labelNumber, null, null));
          listOfSourceTemplateItems.Add(templateEntity);
        }
      }

      // Linking runs only after all copies exist, since both steps look up copies of other
      // template entities.
      ConnectMirroredEntities(listOfSourceTemplateItems, listOfCreatedTemplateItems);

      ConnectBarcodeWithHumanReadableEntities(listOfSourceTemplateItems, listOfCreatedTemplateItems);

      return listOfCreatedTemplateItems;
    }

    /// <summary>
    /// Relies on the two lists having matching indexes. For example, sources [A mirrors B, image, B
    /// mirrors A] give copies [A', image', B'], and A' and B' are then set to link to each other.
    /// When both sides are editable, the pair is set from each side with the same values.
    /// </summary>
    private static void ConnectMirroredEntities(List<EntityBase> listSourceTemplateItems, List<DeletedEntity> listCreatedTemplateItems) {
      if (!listSourceTemplateItems.Any(e => e.HasMirrorLinkedEntitiesKey()))
        return;

      int itemCounter = 0;
      foreach (EntityBase templateEntity in listSourceTemplateItems) {
        RichTextEntity templateRichTextEntity = templateEntity as RichTextEntity;

        // The counter still advances for entities that are not rich text, which keeps the indexes
        // aligned.
        if (templateRichTextEntity == null) {
          itemCounter++;
          continue;
        }

        Guid mirroredEntityId = templateRichTextEntity.GetMirrorLinkedEntityIds().FirstOrDefault();

        // Read-only text entities are skipped.
        if (!templateRichTextEntity.IsReadOnly) {

          RichTextEntity createdRichTextEntity = listCreatedTemplateItems[itemCounter].LabelEntity as RichTextEntity;

          if (createdRichTextEntity != null &&
              createdRichTextEntity.GetMirrorLinkedEntityIds().FirstOrDefault() == mirroredEntityId) {

            int mirroredEntityIndex = listSourceTemplateItems.IndexOf(listSourceTemplateItems.FirstOrDefault(e => e.ID == mirroredEntityId));

            if (mirroredEntityIndex >= 0) {
              RichTextEntity createdMirroredTemplate = listCreatedTemplateItems[mirroredEntityIndex].LabelEntity as RichTextEntity;

              if (createdMirroredTemplate != null) {
                createdRichTextEntity.SetProperty("MirrorLinksToEntities", createdMirroredTemplate.ID.ToString());  
                createdMirroredTemplate.SetProperty("MirrorLinksToEntities", createdRichTextEntity.ID.ToString());
              }
            }
          }
        }

        itemCounter++;
      }
    }

    /// <summary>
    /// Binary search for the largest scale in 0..1 at which boundsToFit, scaled about the rotation
    /// center and then rotated, fits inside bounds. If full scale fits, it returns at once; if no
    /// scale fits, the range shrinks below 0.001 and Rect.Empty comes back. Halving reaches that
    /// width in about ten steps, well within the 1000-pass limit.
    /// </summary>
    private static Rect ScaleRotatedBounds(Rect boundsToFit, RotateTransform rotation, Rect bounds) {
      double upperBoundary = 1.0;
      double lowerBoundary = 0;
      
      // start big so that the loop will have a chance
      int wdtCounter = 1000;
      Rect result = Rect.Empty;
      
      double testScale = upperBoundary;
      do {
        ScaleTransform scale = new ScaleTransform(testScale, testScale, rotation.CenterX, rotation.CenterY);
        var newBounds = scale.TransformBounds(boundsToFit);
        if (bounds.Contains(rotation.TransformBounds(newBounds))) {
          if (upperBoundary - lowerBoundary < 0.001) {
            return newBounds;
          }

          lowerBoundary = testScale;
          result = newBounds;
        }
        else {
          upperBoundary = testScale;
        }
        
        if (upperBoundary - lowerBoundary < 0.001) {
          return result;
        }

        testScale = lowerBoundary + (upperBoundary - lowerBoundary) / 2;
      } while (wdtCounter-- > 0);

      return Rect.Empty;
    }

    private static ZoneContainerEntity GetZoneContainer(Guid zoneId, LabelContent labelContent) {
      return labelContent.LabelEntities.FindZoneContainer(zoneId);
    }

    /// <summary>
    /// Calls UdfLabelContentHelper.DeleteDuplicateLines once for each distinct region among the
    /// items, passing the full list each time.
    /// </summary>
    private static void DeleteDuplicateLines(List<DeletedEntity> listOfCreatedTemplateItems) {
      var templateItems = listOfCreatedTemplateItems.GroupBy(x => x.Region);

      foreach (var templateItem in templateItems) {
        Region region = templateItem.Key;

        UdfLabelContentHelper.DeleteDuplicateLines(region, listOfCreatedTemplateItems);
      }
    }

    /// <summary>
    /// Does nothing for an empty path or a missing file. Pairs each region with the template region
    /// at the same index, and creates an empty template region by cloning the region when there is
    /// none.
    /// </summary>
    private static void AddBackgroundImageToDesign(Design design, string backgroundImage) {
      if (string.IsNullOrEmpty(backgroundImage) ||
          !File.Exists(backgroundImage)) {
        return;
      }

      for (int i = 0; i < design.Regions.Count; i++) {
        Region region = design.Regions[i];

        // Some designs have different number of regions and template regions
        Region templateRegion = null;
        if (i < design.TemplateRegions.Count) {
          templateRegion = design.TemplateRegions[i];
        }
        else {
          // we need to create a new template region
          templateRegion = region.Clone(false);
          templateRegion.LabelContents.Clear();
          templateRegion.LabelEntities.Clear();
          templateRegion.GenerateEmptyLabelContents = false;
          design.TemplateRegions.Add(templateRegion);
        }

        ImageEntity imageEntity = AddBackgroundImageToTemplate(templateRegion, backgroundImage);
      }
    }

    private static void RemoveBackgroundImageFromDesign(Design design) {
      // Removes pre-printed graphics from both regions and template regions. ToList copies the
      // entities first, so removing them does not change the sequence being enumerated.
      List<Region> allRegions = design.Regions.Union(design.TemplateRegions).ToList();
      foreach (Region region in allRegions) {
        foreach (EntityWithDynamicProperties entity in region.LabelEntities.OfType<EntityWithDynamicProperties>().ToList()) {
          if (entity.IsPreprintedGraphic()) {
            region.RemoveLabelEntity(entity);
          }
        }
      }

      // After empty label contents are dropped, the template region list is cleared if no template
      // region has any label content left.
      bool isTemplateEmpty = true;
      foreach (Region templateRegion in design.TemplateRegions) {
        templateRegion.LabelContents.RemoveEmptyContents(); 
        if (templateRegion.LabelContents.Count > 0)
          isTemplateEmpty = false;
      }
      
      if (isTemplateEmpty)
        design.TemplateRegions.Clear();
    }

    /// <summary>
    /// These are public mutable statics, not readonly, so any assignment changes the value for
    /// every reader.
    /// </summary>
    public static int START_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 0;
    public static int SIZE_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 4;
  }
}
