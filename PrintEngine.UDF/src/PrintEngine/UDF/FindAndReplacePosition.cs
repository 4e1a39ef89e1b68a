/*
 * Records where a find-and-replace match lies: the design, label number, entity and character
 * offset into its text. The four-argument constructor reads entity.ID, so it needs a non-null
 * entity.
 */
using System;

namespace PrintEngine.UDF {
  public class FindAndReplacePosition {
    public Guid EntityId { get; set; }

    public EntityBase Entity { get; set; }

    public int StartIndex { get; set; }

    public int LabelNumber { get; set; }

    public Design Design { get; set; }

    public FindAndReplacePosition() {
      StartIndex = 0;
      LabelNumber = 0;
    }

    public FindAndReplacePosition(Design design, int currentLabel, EntityBase entity, int startIndex) {
      LabelNumber = currentLabel;
      EntityId = entity.ID;
      StartIndex = startIndex;
      Design = design;
      Entity = entity;
    }
  }
}
