// Written for the build: the arguments a discovery service is started with, given as
// <Arguments><Argument Name="CheckAvailability">False</Argument> ... </Arguments>.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PrintersDiscovery
{
    internal class DiscoveryServiceArguments
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static DiscoveryServiceArguments Load(string xmlArguments)
        {
            DiscoveryServiceArguments arguments = new DiscoveryServiceArguments();
            foreach (XElement argument in XElement.Parse(xmlArguments).Elements("Argument"))
            {
                arguments._arguments[(string)argument.Attribute("Name")] = argument.Value.Trim();
            }

            return arguments;
        }

        /// <summary>Null when the argument is absent or not a whole number.</summary>
        internal int? IntegerArgument(string name)
        {
            string value;
            int result;
            return _arguments.TryGetValue(name, out value) && int.TryParse(value, out result) ? result : null;
        }

        /// <summary>Null when the argument is absent or not true/false.</summary>
        internal bool? BoolArgument(string name)
        {
            string value;
            bool result;
            return _arguments.TryGetValue(name, out value) && bool.TryParse(value, out result) ? result : null;
        }
    }
}
