/*
 * Reads an action's metadata XML into an object naming the type to create and the assembly that
 * holds it. ComponentInstaller loads it from a component's metadata.xml and uses both names to
 * create the action in a separate application domain.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace TORVOVO.Shell.Packs
{
    [Serializable]
    public class ActionMetadata
    {

        public string ActionTypeName { get; set; }

        public string MainAssemblyName { get; set; }

        public string AssembliesFolder { get; set; }

        public static ActionMetadata Load(string path)
        {
            ActionMetadata metadata = new ActionMetadata();
            using (var stream = File.OpenRead(path))
            {
                var document = XDocument.Load(stream);

                // Only direct children of the root are read, matched by local name so namespaces
                // are ignored. Unknown elements are skipped, a missing element leaves its property
                // null, and a repeated one keeps the last value.
                foreach (var node in document.Root.Elements())
                {
                    if (node.Name.LocalName == "actionTypeName")
                    {
                        metadata.ActionTypeName = node.Value;
                    }
                    else if (node.Name.LocalName == "mainAssemblyName")
                    {
                        metadata.MainAssemblyName = node.Value;
                    }

                }
            }
            return metadata;
        }
    }
}
