/*
 * Undo/redo entry for rotating a zone container. The constructor records the container, the number
 * of the label content holding it, and its zone ID. Undo and Redo look the container up again by
 * that label number and zone ID in the current region, falling back to the captured instance if it
 * is not found. They then set the stored rotation and run the same three follow-up steps on it.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
  [Serializable]
  public class RotatedGroupHistoryItem : IHistoryItem
  {
    #region Class members
    private readonly ZoneContainerEntity _zoneEntity;
    private readonly int _labelNumber;
    private readonly Guid _zoneId;
    private readonly double _previousRotation;
    private readonly double _newRotation;
    #endregion

    /// <summary>
    /// If no label content contains the container, the label number stays 0. Undo and Redo read
    /// _zoneEntity.ParentRegion, so they need a non-null container.
    /// </summary>
    public RotatedGroupHistoryItem(ZoneContainerEntity container, double previousRotation, double newRotation)
    {
      if (container != null)
      {
        var labelContent = container.ParentRegion.LabelContents.FirstOrDefault(lc => lc.LabelEntities.Contains(container));
        if (labelContent != null)
        {
          _labelNumber = labelContent.LabelNumber;
        }
        _zoneId = container.ZoneId;
      }
      _zoneEntity = container;
      _previousRotation = previousRotation;
      _newRotation = newRotation;
    }

    /// <summary>
    /// Undo acts on the container looked up again by ID, falling back to the captured container.
    /// </summary>
    public void Undo()
    {
      var labelContent = _zoneEntity.ParentRegion.LabelContents.FirstOrDefault(lc => lc.LabelNumber == _labelNumber);
      var zoneEntity = labelContent?.LabelEntities.FirstOrDefault(ent => ent is ZoneContainerEntity && ((ZoneContainerEntity)ent).ZoneId == _zoneId) as ZoneContainerEntity ?? _zoneEntity;
      zoneEntity.Rotation = _previousRotation;
      // The follow-up steps run after the rotation is set and in this order, matching Redo.
      zoneEntity.AddRemoveLinesToStackedText(true);
      zoneEntity.AdjustEntitiesBasedOnRotation();
      zoneEntity.ArrangeTextItems();
    }

    public void Redo()
    {
      var labelContent = _zoneEntity.ParentRegion.LabelContents.FirstOrDefault(lc => lc.LabelNumber == _labelNumber);
      var zoneContainer = labelContent?.LabelEntities.FirstOrDefault(ent => ent is ZoneContainerEntity && ((ZoneContainerEntity)ent).ZoneId == _zoneId);
      var zoneEntity = zoneContainer as ZoneContainerEntity;
      if (zoneEntity == null)
      {
        _zoneEntity.Rotation = _newRotation;
        _zoneEntity.AddRemoveLinesToStackedText(true);
        _zoneEntity.AdjustEntitiesBasedOnRotation();
        _zoneEntity.ArrangeTextItems();
      }
      else
      {
        zoneEntity.Rotation = _newRotation;
        zoneEntity.AddRemoveLinesToStackedText(true);
        zoneEntity.AdjustEntitiesBasedOnRotation();
        zoneEntity.ArrangeTextItems();
      }
    }
  }
}
