// Stand-in for com.softwarekey.Client.Licensing.License: the licence document (ids, product,
// effective dates, trigger code, user-defined fields, the identifiers it is bound to) with its
// aliases, read from and written to XML. A document is written with a seal (an HMAC-SHA256 of the
// rest of it, keyed by this build's SealKey) and loads only while the seal matches: a document
// changed since it was written, or not written by this SDK, is refused as an invalid licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using com.softwarekey.Client.Utils.Xml;

namespace com.softwarekey.Client.Licensing
{
    public class ProductInfo
    {
        public int ProductID { get; set; }
    }

    public class ProductOptionInfo
    {
        public int ProdOptionID { get; set; }
    }

    public class License
    {
        private const string RootElement = "License";
        private const string SealElement = "Seal";

        public int LicenseID { get; set; }

        public ProductInfo Product { get; private set; } = new ProductInfo();

        public ProductOptionInfo ProductOption { get; private set; } = new ProductOptionInfo();

        public int TriggerCode { get; set; }

        public DateTime EffectiveStartDate { get; set; }

        public DateTime EffectiveEndDate { get; set; }

        /// <summary>UTC time of the last write of this licence.</summary>
        public DateTime LastUpdated { get; private set; }

        public string UserDefinedString1 { get; set; }
        public string UserDefinedString2 { get; set; }
        public string UserDefinedString3 { get; set; }
        public string UserDefinedString4 { get; set; }
        public string UserDefinedString5 { get; set; }
        public string UserDefinedString6 { get; set; }
        public string UserDefinedString7 { get; set; }
        public string UserDefinedString8 { get; set; }
        public string UserDefinedString9 { get; set; }

        public int UserDefinedNumber1 { get; set; }
        public int UserDefinedNumber2 { get; set; }
        public int UserDefinedNumber3 { get; set; }
        public int UserDefinedNumber4 { get; set; }
        public int UserDefinedNumber5 { get; set; }

        public DateTime UserDefinedDate1 { get; set; }

        public List<SystemIdentifier> AuthorizedIdentifiers { get; set; } = new List<SystemIdentifier>();

        public List<LicenseAlias> Aliases { get; } = new List<LicenseAlias>();

        public LicenseError LastError { get; protected set; } = LicenseError.None;

        public void AddAlias(LicenseAlias alias)
        {
            Aliases.Add(alias);
        }

        /// <summary>
        /// Reads every alias. readAliasCount counts those that hold contents; the rest are
        /// remainingAliasCountToCheck.
        /// </summary>
        public void CheckAliases(out int readAliasCount, out int remainingAliasCountToCheck)
        {
            readAliasCount = 0;
            foreach (var alias in Aliases)
            {
                if (alias.CheckAlias() && alias.Contents != null) readAliasCount++;
            }
            remainingAliasCountToCheck = Aliases.Count - readAliasCount;
        }

        public bool LoadFile(string path)
        {
            if (!File.Exists(path))
            {
                LastError = new LicenseError(LicenseErrorNumbers.FileNotFound, $"The licence file '{path}' does not exist.");
                return false;
            }
            return Load(File.ReadAllText(path));
        }

        /// <summary>Replaces every field with the ones of the given licence document, if its seal matches.</summary>
        public bool Load(string contents)
        {
            XmlElement root;
            try
            {
                var document = new XmlDocument();
                document.LoadXml(contents ?? string.Empty);
                root = document.DocumentElement;
            }
            catch (XmlException ex)
            {
                LastError = new LicenseError(LicenseErrorNumbers.FileInvalid, "The licence is not a valid document: " + ex.Message);
                return false;
            }
            if (root == null || root.Name != RootElement)
            {
                LastError = new LicenseError(LicenseErrorNumbers.FileInvalid, "The document is not a licence.");
                return false;
            }
            if (!RemoveSeal(root))
            {
                LastError = new LicenseError(LicenseErrorNumbers.FileInvalid, "The licence has been changed since it was written.");
                return false;
            }

            LicenseID = XmlValues.ReadInt(root, nameof(LicenseID));
            Product = new ProductInfo { ProductID = XmlValues.ReadInt(root, "ProductID") };
            ProductOption = new ProductOptionInfo { ProdOptionID = XmlValues.ReadInt(root, "ProdOptionID") };
            TriggerCode = XmlValues.ReadInt(root, nameof(TriggerCode));
            EffectiveStartDate = XmlValues.ReadDate(root, nameof(EffectiveStartDate));
            EffectiveEndDate = XmlValues.ReadDate(root, nameof(EffectiveEndDate));
            LastUpdated = XmlValues.ReadDate(root, nameof(LastUpdated));
            UserDefinedString1 = XmlValues.ReadString(root, nameof(UserDefinedString1));
            UserDefinedString2 = XmlValues.ReadString(root, nameof(UserDefinedString2));
            UserDefinedString3 = XmlValues.ReadString(root, nameof(UserDefinedString3));
            UserDefinedString4 = XmlValues.ReadString(root, nameof(UserDefinedString4));
            UserDefinedString5 = XmlValues.ReadString(root, nameof(UserDefinedString5));
            UserDefinedString6 = XmlValues.ReadString(root, nameof(UserDefinedString6));
            UserDefinedString7 = XmlValues.ReadString(root, nameof(UserDefinedString7));
            UserDefinedString8 = XmlValues.ReadString(root, nameof(UserDefinedString8));
            UserDefinedString9 = XmlValues.ReadString(root, nameof(UserDefinedString9));
            UserDefinedNumber1 = XmlValues.ReadInt(root, nameof(UserDefinedNumber1));
            UserDefinedNumber2 = XmlValues.ReadInt(root, nameof(UserDefinedNumber2));
            UserDefinedNumber3 = XmlValues.ReadInt(root, nameof(UserDefinedNumber3));
            UserDefinedNumber4 = XmlValues.ReadInt(root, nameof(UserDefinedNumber4));
            UserDefinedNumber5 = XmlValues.ReadInt(root, nameof(UserDefinedNumber5));
            UserDefinedDate1 = XmlValues.ReadDate(root, nameof(UserDefinedDate1));

            AuthorizedIdentifiers = new List<SystemIdentifier>();
            var identifiers = root.SelectNodes(nameof(AuthorizedIdentifiers) + "/Identifier");
            if (identifiers != null)
            {
                foreach (XmlNode node in identifiers)
                {
                    if (SystemIdentifier.TryParse(node.InnerText, out var identifier)) AuthorizedIdentifiers.Add(identifier);
                }
            }

            LastError = LicenseError.None;
            return true;
        }

        /// <summary>The licence as a sealed document to store; stamps LastUpdated with the current time.</summary>
        public bool GetWritableLicenseFile(ref string contents)
        {
            LastUpdated = DateTime.UtcNow;

            var document = new XmlDocument();
            var root = document.CreateElement(RootElement);
            document.AppendChild(root);
            XmlValues.Write(root, nameof(LicenseID), LicenseID);
            XmlValues.Write(root, "ProductID", Product.ProductID);
            XmlValues.Write(root, "ProdOptionID", ProductOption.ProdOptionID);
            XmlValues.Write(root, nameof(TriggerCode), TriggerCode);
            XmlValues.Write(root, nameof(EffectiveStartDate), EffectiveStartDate);
            XmlValues.Write(root, nameof(EffectiveEndDate), EffectiveEndDate);
            XmlValues.Write(root, nameof(LastUpdated), LastUpdated);
            XmlValues.Write(root, nameof(UserDefinedString1), UserDefinedString1);
            XmlValues.Write(root, nameof(UserDefinedString2), UserDefinedString2);
            XmlValues.Write(root, nameof(UserDefinedString3), UserDefinedString3);
            XmlValues.Write(root, nameof(UserDefinedString4), UserDefinedString4);
            XmlValues.Write(root, nameof(UserDefinedString5), UserDefinedString5);
            XmlValues.Write(root, nameof(UserDefinedString6), UserDefinedString6);
            XmlValues.Write(root, nameof(UserDefinedString7), UserDefinedString7);
            XmlValues.Write(root, nameof(UserDefinedString8), UserDefinedString8);
            XmlValues.Write(root, nameof(UserDefinedString9), UserDefinedString9);
            XmlValues.Write(root, nameof(UserDefinedNumber1), UserDefinedNumber1);
            XmlValues.Write(root, nameof(UserDefinedNumber2), UserDefinedNumber2);
            XmlValues.Write(root, nameof(UserDefinedNumber3), UserDefinedNumber3);
            XmlValues.Write(root, nameof(UserDefinedNumber4), UserDefinedNumber4);
            XmlValues.Write(root, nameof(UserDefinedNumber5), UserDefinedNumber5);
            XmlValues.Write(root, nameof(UserDefinedDate1), UserDefinedDate1);

            var identifiers = document.CreateElement(nameof(AuthorizedIdentifiers));
            root.AppendChild(identifiers);
            foreach (var identifier in AuthorizedIdentifiers ?? Enumerable.Empty<SystemIdentifier>())
                XmlValues.Write(identifiers, "Identifier", identifier.ToString());

            XmlValues.Write(root, SealElement, Seal(document.OuterXml));
            contents = document.OuterXml;
            return true;
        }

        /// <summary>Takes the seal off a loaded document; true when it is the seal of the rest.</summary>
        private static bool RemoveSeal(XmlElement root)
        {
            var seal = root.SelectSingleNode(SealElement);
            if (seal == null) return false;
            root.RemoveChild(seal);
            return seal.InnerText == Seal(root.OwnerDocument.OuterXml);
        }

        private static string Seal(string document)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SealKey.Value)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(document)));
        }
    }
}
