/*
 * Contract for cell content that measures its height within given bounds and holds property values
 * per label.
 */
namespace PrintEngine.UDF;

using System.Windows;

public interface ICellContentWrapper
{
    double GetActualHeight(Rect bounds);

    void UpdateBounds(Rect bounds);

    void SetLabelDependentValue(Rect bounds, int labelNumer, string property, object value);

    void ClearLabelDependentValues(string property);
}
