// Stand-in for com.softwarekey.Client.Licensing.SystemIdentifier: one property of a computer
// (its name, a network adapter's address, ...) that a licence is bound to.
using System;
using System.Collections.Generic;
using System.Xml;

namespace com.softwarekey.Client.Licensing
{
    public class SystemIdentifier : IEquatable<SystemIdentifier>
    {
        private const char Separator = '|';

        public SystemIdentifier(string identifierType, string name, string value)
        {
            IdentifierType = identifierType ?? string.Empty;
            Name = name ?? string.Empty;
            Value = value ?? string.Empty;
        }

        public string IdentifierType { get; }

        public string Name { get; }

        public string Value { get; }

        /// <summary>"type|name|value"; TryParse reads it back.</summary>
        public override string ToString() => string.Join(Separator.ToString(), IdentifierType, Name, Value);

        public static bool TryParse(string text, out SystemIdentifier identifier)
        {
            identifier = null;
            if (string.IsNullOrEmpty(text)) return false;
            var parts = text.Split(Separator);
            if (parts.Length != 3 || parts[0].Length == 0) return false;
            identifier = new SystemIdentifier(parts[0], parts[1], parts[2]);
            return true;
        }

        /// <summary>The identifiers as the activation data of an activation request.</summary>
        public static string GenerateActivationDataXml(IEnumerable<SystemIdentifier> identifiers)
        {
            var document = new XmlDocument();
            var root = document.CreateElement("ActivationData");
            document.AppendChild(root);
            foreach (var identifier in identifiers)
            {
                var element = document.CreateElement("SystemIdentifier");
                element.SetAttribute("type", identifier.IdentifierType);
                element.SetAttribute("name", identifier.Name);
                element.SetAttribute("value", identifier.Value);
                root.AppendChild(element);
            }
            return document.OuterXml;
        }

        public bool Equals(SystemIdentifier other) =>
            other != null &&
            string.Equals(IdentifierType, other.IdentifierType, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as SystemIdentifier);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(IdentifierType + Separator + Value);
    }
}
