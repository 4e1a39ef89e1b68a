/*
 * Chooses the shape-properties panel for data-bound and linked shapes. The choice depends on where
 * the panel is placed. Only the top-left placement ever returns a panel; bottom-left always
 * returns null, and any other placement throws.
 */
using TORVOVO.Core;
using TORVOVO.Licensing;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelShapePropertiesControl;
using PrintEngine.UDF;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace TORVOVO.Common.Components.CustomApp
{
    public class ShapePropertiesControlFactoryDataBoundObjects : IPositionalShapePropertiesControlFactory, IShapePropertiesControlFactory
    {
        /// <summary>
        /// Top-left and bottom-left go to their own helpers; every other PlacementPoint value ends
        /// in the exception below.
        /// </summary>
        public ShapePropertiesControlBase GetShapePropertiesControlForPlacementLocation(ShapeBase shape, PlacementPoint placementPoint)
        {
            if (placementPoint == PlacementPoint.TopLeft)
            {
                return GetShapePropertiesControlTop(shape);
            }

            if (placementPoint == PlacementPoint.BottomLeft)
            {
                return GetShapePropertiesControlBottom(shape);
            }

            throw new NotImplementedException("Implement other PlacementPoint types including how those are layed out and try again"); 
        }

        public ShapePropertiesControlBase GetShapePropertiesUI(ShapeBase shape)
        {
            // The placement-free request is handled as the top-left placement.
            return GetShapePropertiesControlForPlacementLocation(shape, PlacementPoint.TopLeft);
        }

        private ShapePropertiesControlBase GetShapePropertiesControlTop(ShapeBase shape)
        {
            // A valid data-bound object gets the data-bound panel, with its editor list filled in.
            // The check order matters: a shape that is both valid data-bound and linked takes this
            // branch.
            if (shape.IsValidDataBoundObject)
            {
                var ctl = new ShapePropertiesControlDataBoundUI();
                // Lists the Ids of InstalledExtras on the CustomExtensionBase registered with the
                // service locator, so that lookup must succeed when this runs.
                ctl.AvailableDataBoundObjectEditorsList =
                    BWServiceLocator.Current.GetInstance<CustomExtensionBase>().InstalledExtras.Select(x => x.Id).ToList();
                return ctl;
            }

            if (shape.IsLinkedObject)
            {
                // A linked object gets the same panel type but without an editor list.
                return new ShapePropertiesControlDataBoundUI();
            }
            // Any other shape gets no panel (null), so callers have to handle null.
            return null;
        }

        private ShapePropertiesControlBase GetShapePropertiesControlBottom(ShapeBase shape)
        {
            return null;
        }
    }
}
