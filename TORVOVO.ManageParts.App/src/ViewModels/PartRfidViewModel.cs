// Written for the build: the RFID settings of a part (memory sizes and architecture), enabled while
// the part's general page marks it as an RFID part.
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class PartRfidViewModel : ApplicationViewModel
    {
        private int _epcSize;
        private int _userMemorySize;
        private bool _isWriteOnceReadMany;
        private bool _isEnabled;

        public PartRfidViewModel(LabelPartInfo model)
            : base(Resources.LocalizedResources.PartRFID_Title, "RfidTab")
        {
            if (model?.RfidInfo != null)
            {
                _epcSize = model.RfidInfo.EPCBankLength;
                _userMemorySize = model.RfidInfo.UserBankLength;
                _isWriteOnceReadMany = model.RfidInfo.HasWriteOnceMemory;
            }
            _isEnabled = model != null && model.IsRfidPart;
        }

        public int EPCSize
        {
            get { return _epcSize; }
            set
            {
                _epcSize = value;
                RaiseModification(() => EPCSize);
            }
        }

        public int UserMemorySize
        {
            get { return _userMemorySize; }
            set
            {
                _userMemorySize = value;
                RaiseModification(() => UserMemorySize);
            }
        }

        public bool IsWriteOnceReadMany
        {
            get { return _isWriteOnceReadMany; }
            set
            {
                _isWriteOnceReadMany = value;
                RaiseModification(() => IsWriteOnceReadMany);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                _isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>Follows the general page's RFID choice.</summary>
        public void ConnectTo(PartGeneralViewModel general)
        {
            IsEnabled = general.IsRfidPart;
            general.IsRfidPartChanged += (sender, isRfid) => IsEnabled = isRfid;
        }
    }
}
