/*
 * Exposes a custom extension through the application custom-extension service interface by passing
 * each call on to the extension held by the base class.
 */
using TORVOVO.Core;
using TORVOVO.Licensing;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.PrinterSpecificInfo;
using PrintEngine.UDF;
using PrintEngine.UDF.DataProvider.Sql;
using PrintEngine.UDF.Databinding.Sql;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing.Printing;

namespace TORVOVO.Common.Components.CustomApp
{
    public class ExtensionApplicationCustomExtensionService : ExtensionServiceBase, IApplicationCustomExtensionService
    {
        public ExtensionApplicationCustomExtensionService(CustomExtensionBase extension)
            : base(extension)
        {
        }

        /// <summary>
        /// Returns whatever the extension's InitializeWithEditingContext returns. The method is
        /// virtual, so derived services can change how the editing context is handled.
        /// </summary>
        public virtual bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext)
        {
            return Extension.InitializeWithEditingContext(sourceEditingContext);
        }
    }
}
