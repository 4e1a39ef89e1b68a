using PrintEngine.LabelEditor;

// ReSharper disable CheckNamespace
namespace PrintEngine.LabelShapePropertiesControl
// ReSharper restore CheckNamespace
{
    public interface IShapePropertiesControlFactory
    {
        /// <summary>
        /// The controller shown never calls this method; panels come only from the positional
        /// factory.
        /// </summary>
        ShapePropertiesControlBase GetShapePropertiesUI(ShapeBase shape);
    }
}
