/*
 * Internal contract with one check: whether a given shape is in bounds.
 */
using PrintEngine.UDF;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    internal interface ILabel
    {
        bool IsInBounds(IShape shape);
    }
}
