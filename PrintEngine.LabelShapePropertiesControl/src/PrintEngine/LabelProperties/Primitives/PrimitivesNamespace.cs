// The shape-panel holders import PrintEngine.LabelProperties.Primitives but use none of its types;
// the namespace is declared here so that the import resolves.
namespace PrintEngine.LabelProperties.Primitives
{
}
