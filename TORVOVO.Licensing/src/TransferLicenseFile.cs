using System;
using System.Collections.Generic;
using com.softwarekey.Client.Licensing;

namespace TORVOVO.Licensing
{
    /// <summary>
    /// The container that carries an activated licence from one computer to another. The target
    /// computer creates it with its identifiers and transfer token; the source computer moves its
    /// licence data into it, bound to the target's identifiers.
    /// </summary>
    public class TransferLicenseFile : LicenseFileBase
    {
        public TransferLicenseFile()
        {
            ContainerType = LicenseContainerType.TransferContainer;
        }

        public TransferState TransferState
        {
            get => Enum.TryParse(UserDefinedString1, true, out TransferState res) ? res : TransferState.None;
            set => UserDefinedString1 = value.ToString();
        }

        /// <summary>The target computer's identifiers, one per line.</summary>
        public string TargetSystemIdentifiers
        {
            get => UserDefinedString8;
            set => UserDefinedString8 = value;
        }

        public string TransferToken
        {
            get => UserDefinedString9;
            set => UserDefinedString9 = value;
        }

        /// <summary>The licence data, bound to the target computer instead of the source.</summary>
        public override void LoadLicenseDataFromLicenseFile(LicenseFileBase source)
        {
            base.LoadLicenseDataFromLicenseFile(source);

            var target = new List<SystemIdentifier>();
            foreach (var line in (TargetSystemIdentifiers ?? string.Empty).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (SystemIdentifier.TryParse(line, out var identifier)) target.Add(identifier);
            }
            AuthorizedIdentifiers = target;
        }
    }
}
