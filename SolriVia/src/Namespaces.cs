// Namespaces that files of this part import but whose types they don't use; declared empty so that the
// imports resolve.
namespace PrintEngine.Common.Enumerations { }
namespace ZALVIRELCore { }
namespace SolriVia.WpfControls { }
namespace PrintEngine.UDF.Databinding.Extensions { }
namespace PrintEngine.LabelEditor.ProcessOperations.Properties { }
namespace PrintEngine.UDF.Converters { }
namespace PrintEngine.UDF.DataAdapters.Transformations { }
namespace PrintEngine.WDP.VariableDataTypes { }
namespace TORVOVO.CommonData.Models { }
