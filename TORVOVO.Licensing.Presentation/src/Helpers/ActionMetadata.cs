/*
 * Reads a small XML metadata file into a serializable object holding an action type name and a
 * main assembly name. Load opens the file, walks the root's direct child elements and copies the
 * text of the ones it recognises.
 */
using System.IO;
using System.Xml.Linq;

namespace TORVOVO.Licensing.Presentation.Helpers
{
    [System.Serializable]
    public class ActionMetadata
    {
        public string ActionTypeName { get; set; }

        public string MainAssemblyName { get; set; }

        public string AssembliesFolder { get; set; }


        public static ActionMetadata Load(string path)
        {
            var metadata = new ActionMetadata();
            using (var fileStream = System.IO.File.OpenRead(path))
            {
                var xDocument = XDocument.Load(fileStream);
                // Elements are matched by local name only, so a namespace on them is ignored;
                // unknown elements are skipped, and if a name repeats, the last value wins.
                foreach (var element in xDocument.Root.Elements())
                {
                    if (element.Name.LocalName == "actionTypeName")
                    {
                        metadata.ActionTypeName = element.Value;
                    }
                    else if (element.Name.LocalName == "mainAssemblyName")
                    {
                        metadata.MainAssemblyName = element.Value;
                    }
                }
            }

            return metadata;
        }
    }
}
