/*
 * Resizes barcode entities to the size that a shared CommonBarcodeRenderer calculates, either for
 * one entity or for every non-container barcode in each region of a design. The renderer is
 * created on first use and reused by all later calls. For center-anchored template barcodes, the
 * horizontal center is preserved across the resize.
 */
using System.Windows;

using PrintEngine.LabelPartsDB;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Renderers;
using PrintEngine.UDF.Extensions;

namespace SolriVia
{
  public static class BarcodeLayoutHelper
  {
    private static CommonBarcodeRenderer _barCodeRenderer;

    public static void AdjustBarcodes(Design design)
    {
      foreach (var region in design.Regions)
      {
        foreach (var barCodeEntity in region.LabelEntities.GetNonContainerEntities<BarcodeEntity>())
        {
          AdjustBarcode(barCodeEntity);
        }
      }
    }

    public static void AdjustBarcode(BarcodeEntity barCodeEntity)
    {
      if (_barCodeRenderer == null)
      {
        _barCodeRenderer = new CommonBarcodeRenderer();
      }
      // The center is captured before width and height change so that it can be restored
      // afterwards.
      var currentSizeCenterPoint = new Rect(barCodeEntity.Position, new Size(barCodeEntity.Width, barCodeEntity.Height)).GetCenter();
      var calculatedBoundsSize = _barCodeRenderer.CalculateBounds(barCodeEntity).Size;

      if (barCodeEntity.IsFitToFrame)
      {
        // Fit-to-frame entities take their size from the frame calculation, which starts from the
        // plain bounds.
        calculatedBoundsSize = _barCodeRenderer.CalculateFitToFrameBounds(barCodeEntity, calculatedBoundsSize);
      }

      barCodeEntity.Width = calculatedBoundsSize.Width;
      barCodeEntity.Height = calculatedBoundsSize.Height;

      // Update the position so the center stays the same.
      if (barCodeEntity.IsTemplate && barCodeEntity.RotationAnchor == PositionPoint.Center)
      {
        barCodeEntity.Position = new Point(currentSizeCenterPoint.X - barCodeEntity.Width / 2d, barCodeEntity.Position.Y);
      }
    }

    /// <summary>
    /// Uses the same lazily created renderer and leaves the entity unchanged.
    /// </summary>
    public static Size CalculateBounds(BarcodeEntity barCodeEntity)
    {
      if (_barCodeRenderer == null)
      {
        _barCodeRenderer = new CommonBarcodeRenderer();
      }
      return _barCodeRenderer.CalculateBounds(barCodeEntity).Size;
    }
  }
}
