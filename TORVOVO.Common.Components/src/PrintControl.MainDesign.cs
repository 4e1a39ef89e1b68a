// Written for the build: the design file the print page prints (its LabelDesignFile).
namespace TORVOVO.Common.Components
{
    public partial class PrintControl
    {
        public LabelDesignFile MainPrintDesignFile => this.LabelDesignFile;
    }
}
