// Some tools and shapes import these namespaces but use none of their types; they are declared
// here so that the imports resolve.
namespace PrintEngine.LabelEditor.PropertiesUIs
{
}

namespace PrintEngine.LabelEditor.Extensions
{
}

namespace PrintEngine.UDF.RD.ValueAccessors
{
}
