/*
 * Extends the shape properties factory contract with a method that returns a properties control
 * for one shape at a chosen placement point.
 */
using PrintEngine.LabelEditor;

// ReSharper disable CheckNamespace
namespace PrintEngine.LabelShapePropertiesControl
// ReSharper restore CheckNamespace
{
    public interface IPositionalShapePropertiesControlFactory : IShapePropertiesControlFactory
    {
        ShapePropertiesControlBase GetShapePropertiesControlForPlacementLocation(ShapeBase shape, PlacementPoint placement);
    }
}
