/*
 * Corrects barcodes that do not fit inside their barcode print zone. CanFix finds the entity
 * across the surface regions and asks UdfObjectOperations for a print-zone size, treating length
 * and argument exceptions as correctable. FixError picks the barcode zone that most overlaps the
 * rendered bounds and passes it to the static Fit. Fit shifts or clamps the barcode into the zone,
 * then lowers density and font size step by step until the bounds are contained, and finally
 * regrows the height in small steps. A failed attempt is remembered per instance, and each attempt
 * raises FixStatusChanged.
 */
using PrintEngine.Common.Enumerations;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Windows;

using PrintEngine.Renderers;
using System.Data;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;


namespace SolriVia
{
  public class BarcodeAutoFitEditorError:AbstractEditorError
  {
    private bool failedToFix = false;

    public BarcodeAutoFitEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(editorSurface, entityErrorState) { }

    public override bool CanFix
    {
      get
      {
        // If no region holds this barcode on this label, the error is reported as not correctable.
        var barE=FindBarcodeEntity();
        if(barE!=null)
        {
          try
          {
            var z=CreateZones(barE.ParentRegion);
            var size=UdfObjectOperations.GetSizePrintZoneForEntity(barE.ParentRegion,barE,LabelNumber,z);
            return size.HasValue;
          }
          catch(InvalidLengthException)
          {
            return true;
          }
          catch(ArgumentException)
          {
            return true;
          }  
          catch(Exception ex)
          {
            // A wrapped exception is judged by its inner exception; any other failure propagates
            // to the caller.
            if(ex.InnerException is InvalidLengthException || ex.InnerException is ArgumentException)
            {
              return true;
            }
            throw;
          }
        }
        return false;
      }
    }

    public override string FixCaption
    {
      get { return String.Empty; }
    }

    protected override bool FixError(bool batchFix)
    {
      if(failedToFix)
        return false;
      var barE=this.FindBarcodeEntity();
      var done=false;
      if(barE!=null)
      {
        done=FixBarcode(barE);
      }
      this.failedToFix=!done;
      NotifyFixStatusChanged();
      return done;
    }

    private BarcodeEntity FindBarcodeEntity()
    {
      foreach(var region in EditorSurface.Regions)
      {
        // The first region whose contents include LabelNumber and contain the entity id wins;
        // later regions are not searched.
        var cont=region.LabelContents.Find(LabelNumber);
        if(cont!=null)
        {
          // Search for the barcode on this label
          var barEnty=cont.LabelEntities.FindLabelEntity(EntityId) as BarcodeEntity;
          if(barEnty!=null)
          {
            return barEnty;  
          }
        }
          
      }
      return null;
    }

    private bool FixBarcode(BarcodeEntity barCode)
    {
      var renderer=RendererFactory.GetRenderer(barCode.TypeId);
      
      // Only zones of type Barcode are candidates (see CreateZones); if none intersects the
      // barcode, the attempt fails.
      var zone=(UdfObjectOperations.GetZoneWithLargestIntersection(CreateZones(barCode.ParentRegion),renderer.CalculateBounds(barCode),new Size(0,0.1)));
      if(zone==null)
        return false;
      var result=Fit(barCode,LabelNumber,EditorSurface,zone.BoundsRect);
      // On failure Fit restores only density and font size, so any position or height changes made
      // during the search are kept and written here.
      EditorSurface.UpdateLabelsToUdf(LabelNumber,LabelNumber);
      return result;
    }

    public static bool Fit(BarcodeEntity barcode,int labelNumber,EditorSurface editorSurface,Rect zoneBounds)
    {
      // Initialization
      var renderer=RendererFactory.GetRenderer(barcode.TypeId);
      var originalDensity=barcode.Density;
      var originalFontSize=barcode.Font.Size;
      // A half-point step expressed in dots; the search never lets the font fall below 0.5 points.
      var stepFontSize=0.5.PointsToDots();
      
      var fitInsideZone=false;
      // When alternateZ is true the next reduction lowers density; when false it lowers font size.
      var alternateZ=true;
      // Holds the previous iteration's bounds, compared against the current ones to detect a
      // reduction that changed nothing.
      var tallestBounds=Rect.Empty;
      var tallestBoundsUnconstrained=Rect.Empty;
      double? lessDensitySize=null;
      double? lessFontSize=null;
      var shouldReduceDensityFontSize=false;
      var isFirstTime=true;
      var originalHeight=barcode.Height;
      zoneBounds.DotsToInches();

      using (editorSurface.DeclareChangeBlock())
      {
        // The loop also ends when the bounds fit the zone, after two consecutive stalled
        // reductions, or on any exception.
        while (barcode.Density >= barcode.DensityMinimumByBarcodeType && 
              barcode.Font.Size.DotsToPoints() >= 0.5)
        {
          try
          {
            var bounds=renderer.CalculateBounds(barcode);
            
            // Barcode position in Y must be within height of cell
            if(bounds.Bottom>zoneBounds.Bottom && bounds.Height<zoneBounds.Height)
            {
              var diff=bounds.Bottom-zoneBounds.Bottom;
              barcode.Position=new Point(barcode.Position.X,barcode.Position.Y-diff.DotsToInches());
              bounds=renderer.CalculateBounds(barcode);
            }
            else if(bounds.Bottom>zoneBounds.Bottom && bounds.Height>zoneBounds.Height)
            {
              barcode.Height=zoneBounds.Height.DotsToInches();
              var newHeight=zoneBounds.TopLeft.Y.DotsToInches();
              barcode.Position=new Point(barcode.Position.X,newHeight);
              bounds=renderer.CalculateBounds(barcode);
            }
            else if(bounds.Top<zoneBounds.Top && bounds.Height<zoneBounds.Height)
            {
              var diff=bounds.Top-zoneBounds.Top;
              // For a top overhang the difference is negative, so it is negated to move down by
              // its magnitude.
              if(diff<=0)
                diff*=-1;
              barcode.Position=new Point(barcode.Position.X,barcode.Position.Y+diff.DotsToInches());
              bounds=renderer.CalculateBounds(barcode);
            }
            else if(bounds.Top<zoneBounds.Top && bounds.Height>zoneBounds.Height)
            {
              barcode.Height=zoneBounds.Height.DotsToInches();
              barcode.Position=new Point(barcode.Position.X, zoneBounds.TopLeft.Y.DotsToInches());
              bounds=renderer.CalculateBounds(barcode);
            }
          
            // Barcode position in X must be within width of cell
            if(bounds.Right>zoneBounds.Right && bounds.Width<zoneBounds.Width)
            {
              var diff=bounds.Right-zoneBounds.Right;
              barcode.Position=new Point(barcode.Position.X-diff.DotsToInches(),barcode.Position.Y);
              bounds=renderer.CalculateBounds(barcode);
            }
            else if(bounds.Left<zoneBounds.Left && bounds.Width<zoneBounds.Width)
            {
              var diff=bounds.Left-zoneBounds.Left;
              if(diff<=0)
                diff*=-1;
              barcode.Position=new Point(barcode.Position.X+diff.DotsToInches(),barcode.Position.Y);
              bounds=renderer.CalculateBounds(barcode);
            }

            if(zoneBounds.ContainsWithRound(bounds,3))
            {
              fitInsideZone=true;
              break;
            }

            var originalRectHeight=barcode.Height;
            // Height is set to 0 briefly to measure the unconstrained bounds, then restored before
            // anything else reads it.
            barcode.Height=0;
            var boundsUnconstrained=renderer.CalculateBounds(barcode,false);
            barcode.Height=originalRectHeight;
            if(!isFirstTime)
            {
              var isWithinY=zoneBounds.Top.Round(3)<=bounds.Top.Round(3) && zoneBounds.Bottom.Round(3)>=bounds.Bottom.Round(3);
              var isWithinX=zoneBounds.Left.Round(3)<=bounds.Left.Round(3) && zoneBounds.Right.Round(3)>=bounds.Right.Round(3);
              
              var hasChangedY=bounds.Height!=tallestBounds.Height || !(boundsUnconstrained.Height==tallestBoundsUnconstrained.Height);
              var hasChangedX=bounds.Width!=tallestBounds.Width || !(boundsUnconstrained.Width==tallestBoundsUnconstrained.Width);

              // A stall is an out-of-zone axis whose size did not change, or bounds identical to
              // the last pass. The first stall reverts that pass's reduction and switches to the
              // other property; a second consecutive stall ends the loop.
              if(((!isWithinY && !hasChangedY) || (!isWithinX && !hasChangedX))||(bounds==tallestBounds && boundsUnconstrained==tallestBoundsUnconstrained))
              {
                if(shouldReduceDensityFontSize)
                {
                  break;  
                }

                alternateZ=!alternateZ;

                if(lessDensitySize.HasValue)
                {
                  // Revert Density
                  barcode.Density=lessDensitySize.Value;
                }

                if(lessFontSize.HasValue)
                {
                  // Revert Font Size
                  barcode.Font.Size=lessFontSize.Value;
                }

                shouldReduceDensityFontSize=true;
              }
              else
              {
                shouldReduceDensityFontSize=false;
              }
            }

            isFirstTime=false;
            tallestBounds=bounds;
            tallestBoundsUnconstrained=boundsUnconstrained;
            // Subtracting in decimal keeps repeated 0.001 steps exact, e.g. 0.010 - 0.001 gives
            // 0.009.
            var reducedDensity=(double)((decimal)barcode.Density-StepDensity);
            // Density at its minimum forces a font step, and a font at its floor forces a density
            // step; if both are at their limits, density wins because that check runs last.
            if(reducedDensity<barcode.DensityMinimumByBarcodeType)
              alternateZ=false;

            var reducedFontSize=barcode.Font.Size-stepFontSize;
            if(reducedFontSize.DotsToPoints()<0.5)
              alternateZ=true;
            
            // Only the property changed on this pass is recorded, so a stall reverts just that
            // single step.
            lessDensitySize=null;
            lessFontSize=null;
            if(alternateZ)
            {
              lessDensitySize=barcode.Density;
              barcode.Density=reducedDensity;
            }
            else
            {
              lessFontSize=barcode.Font.Size;
              barcode.Font.Size=reducedFontSize;
            }
          }
          catch
          {
            // Any rendering exception ends the search; fitInsideZone stays false unless
            // containment was already reached.
            break;
          }
        }
      }

      // Try again with growing in Height small steps
      if(!fitInsideZone)
      {
        // When no fit was found, density and font are restored to their starting values.
        barcode.Density=originalDensity;
        barcode.Font.Size=originalFontSize;
      }
      else
      {
        // After a fit, height restarts at 0.01 and grows by 0.01 toward the original height. It
        // steps back once when the bounds exceed the zone's width or height; for example, with an
        // original height of 0.5 it tries 0.01, 0.02 and so on.
        const double stepHeight=0.01;
        for(var h=stepHeight;h<originalHeight;h+=stepHeight)
        {
          var bounds=renderer.CalculateBounds(barcode);
          if(zoneBounds.Size.Width<bounds.Size.Width || zoneBounds.Size.Height<bounds.Size.Height)
          {
            barcode.Height-=stepHeight;
            break;
          }
          barcode.Height=h;
        }
      }
      return fitInsideZone;
    }
    
    
    private ZoneItem[] CreateZones(PrintEngine.UDF.Region region)
    {
      // Zones are computed for this label and part, then filtered to barcode zones only.
      return UdfObjectOperations.CreateZones(region, this.LabelNumber, this.EditorSurface.PartInfo).Where(x=>x.Type==ZoneType.Barcode).ToArray();
    }

    /// <summary>
    /// The density decrement used on each reducing pass of Fit.
    /// </summary>
    private const decimal StepDensity = 0.001m;
  }
}
