/*
 * Holds one printer status check (supply, ribbon, wireless, battery or battery charging) and turns
 * its raw state into display values for binding. Type, Value, DeviceName and the installed and
 * manual-part flags are the inputs. DeviceDescription, IsShow and ValueRepresent are computed from
 * them on every get and never raise their own change notification, so views must read them again
 * after an input changes. ValueRepresent picks a pack URI of an image in this component's assembly
 * by passing Value to one of three banding helpers, chosen by Type. The bands split Value at 15,
 * 37, 62, 87 and 100.
 */
using System;

namespace TORVOVO.Common.Components
{
    public class PrinterInfoCheckModel : ModelBase
    {
        /// <summary>
        /// Placeholder text that DeviceDescription shows for a Supply or Ribbon check whose
        /// HasInstalledDevice is false.
        /// </summary>
        private const string NoDeviceInstalled = "- - - - - - - - - -";

        public PrinterInfoCheckType _type;
        private int _value;
        private string _deviceName;
        private string _partDimensions;
        /// <summary>
        /// Both flags start false, so a new check reads as having no device and no manual part
        /// until they are set; their setters raise no notification.
        /// </summary>
        private bool _hasInstalledDevice = false;
        private bool _isManualPart = false;

        public PrinterInfoCheckType Type
        {
            get { return _type; }
            set
            {
                // Returning early on an equal value keeps PropertyChanged from firing when nothing
                // changed.
                if (_type == value)
                    return;

                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public string DeviceDescription
        {
            get
            {
                // Supply and Ribbon hide the device name behind the placeholder while no device is
                // installed. Wireless returns the name as it is, which may be null. Battery shows
                // the level, e.g. Value 42 gives "42 %". BatteryCharging and any other type get an
                // empty string.
                switch (_type)
                {
                    case PrinterInfoCheckType.Supply:
                        {
                            if (!_hasInstalledDevice)
                                return NoDeviceInstalled;
                            else
                                return _deviceName;
                        }

                    case PrinterInfoCheckType.Ribbon:
                        {
                            if (!_hasInstalledDevice)
                                return NoDeviceInstalled;
                            else
                                return _deviceName;
                        }

                    case PrinterInfoCheckType.Wireless:
                        {
                            return _deviceName;
                        }

                    case PrinterInfoCheckType.Battery:
                        {
                            return string.Format("{0} %", Value);
                        }

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Raw level that the banding helpers read; only an actual change raises PropertyChanged
        /// for "Value".
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;

                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public bool IsShow
        {
            get
            {
                // Wireless and Battery checks are visible only when a device is installed; Supply,
                // Ribbon and every other type are always shown.
                switch (_type)
                {
                    case PrinterInfoCheckType.Supply:
                        return true;
                    case PrinterInfoCheckType.Ribbon:
                        return true;
                    case PrinterInfoCheckType.Wireless:
                        return _hasInstalledDevice;
                    case PrinterInfoCheckType.Battery:
                        return _hasInstalledDevice;
                    default:
                        return true;
                }
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (_deviceName == value)
                    return;
                _deviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }

        public string PartDimensions
        {
            get { return _partDimensions; }

            // Unlike the other setters here, this raises PropertyChanged for "PartDimensions" on
            // every set, even when the value is the same.
            set
            {
                if (_partDimensions != value)
                {
                    _partDimensions = value;
                }
                RaisePropertyChanged("PartDimensions");
            }
        }

        /// <summary>
        /// Plain flag with no change notification; it feeds DeviceDescription, IsShow and
        /// ValueRepresent, which pick it up only when the view reads them again.
        /// </summary>
        public bool HasInstalledDevice
        {
            get
            {
                return _hasInstalledDevice;
            }
            set
            {
                _hasInstalledDevice = value;
            }
        }

        /// <summary>
        /// Read only by GaugeRepresent, where it turns a zero level into the transparent gauge
        /// image.
        /// </summary>
        public bool IsManualPart
        {
            get
            {
                return _isManualPart;
            }
            set
            {
                _isManualPart = value;
            }
        }

        public string ValueRepresent
        {
            get
            {
                // Supply, Ribbon and any unlisted type use the gauge images, Wireless the wifi
                // images and Battery the battery images; BatteryCharging ignores Value and depends
                // only on HasInstalledDevice.
                switch (_type)
                {
                    case PrinterInfoCheckType.Supply:
                        return GaugeRepresent(_value);
                    case PrinterInfoCheckType.Ribbon:
                        return GaugeRepresent(_value);
                    case PrinterInfoCheckType.Wireless:
                        return WirelessRepresent(_value);
                    case PrinterInfoCheckType.Battery:
                        return BatteryRepresent(_value);
                    case PrinterInfoCheckType.BatteryCharging:
                        {
                            if (HasInstalledDevice)
                                return "/TORVOVO.Common.Components;component/Images/ic_battery_charging.png";
                            else
                            {
                                return "/TORVOVO.Common.Components;component/Images/ic_gauge_none.png";
                            }
                        }
                    default:
                        return GaugeRepresent(_value);
                }
            }
        }

        private string GaugeRepresent(int value)
        {
            // Order matters: a zero level on a manual part gives the transparent gauge even
            // without an installed device, and only after that does zero with no device give the
            // none image. A non-zero level skips both checks, so e.g. 40 maps to ic_gauge_50
            // whether or not a device is installed.
            if (value == 0 && _isManualPart)
            {
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_trans.png";
            }
            else if (value == 0 && !_hasInstalledDevice)
            {
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_none.png";
            }
            else if (value >= 0 && value < 15)
            { // 0 - 14
                // Bands are half-open intervals: 14 still gives the empty gauge and 15 moves to
                // ic_gauge_25; 36 and 37 split the 25 and 50 images the same way.
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_empty.png";
            }
            else if (value >= 15 && value < 37)
            { // 15 - 36
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_25.png";
            }
            else if (value >= 37 && value < 62)
            { // 37 - 61
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_50.png";
            }
            else if (value >= 62 && value < 87)
            { // 62 - 86
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_75.png";
            }
            else if (value >= 87 && value < 100)
            { // 87 - 99
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_full.png";
            }
            else if (value >= 100)
            {
                // Values of 100 and above all show the full gauge, the same image as the 87-99
                // band.
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_full.png";
            }
            else
            {
                // Only negative values reach this branch, since every value from 0 upward is
                // caught above.
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_empty.png";
            }
        }

        private string WirelessRepresent(int value)
        {

            // Negative values and 0-14 both give the off icon, so a negative reading shows as no
            // signal.
            if (value < 0)
            {
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_off.png";
            }
            else if (value >= 0 && value < 15)
            { // 0 - 14
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_off.png";
            }
            else if (value >= 15 && value < 37)
            { // 15 - 36
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_low.png";
            }
            else if (value >= 37 && value < 62)
            { // 37 - 61
                // The 37-61 and 62-86 bands both return the mid icon, so the wifi icon has four
                // distinct levels: off, low, mid and full.
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_mid.png";
            }
            else if (value >= 62 && value < 87)
            { // 62 - 86
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_mid.png";
            }
            else if (value >= 87 && value < 100)
            { // 87 - 99
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_full.png";
            }
            else if (value >= 100)
            {
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_full.png";
            }
            else
            {
                // No int value reaches this branch: negatives return first and every value from 0
                // upward matches a band.
                return "/TORVOVO.Common.Components;component/Images/ic_wifi_off.png";
            }
        }

        private string BatteryRepresent(int value)
        {
            // Without an installed device the level is ignored and the none gauge is shown, the
            // same image BatteryCharging uses in that case.
            if (!HasInstalledDevice)
                return "/TORVOVO.Common.Components;component/Images/ic_gauge_none.png";

            if (value < 0)
            {
                // Negative levels and 0-14 both show the charging icon rather than a level image;
                // e.g. 14 gives ic_battery_charging while 15 gives ic_battery_25.
                return "/TORVOVO.Common.Components;component/Images/ic_battery_charging.png";
            }
            else if (value >= 0 && value < 15)
            { // 0 - 14
                return "/TORVOVO.Common.Components;component/Images/ic_battery_charging.png";
            }
            else if (value >= 15 && value < 37)
            { // 15 - 36
                return "/TORVOVO.Common.Components;component/Images/ic_battery_25.png";
            }
            else if (value >= 37 && value < 62)
            { // 37 - 61
                return "/TORVOVO.Common.Components;component/Images/ic_battery_50.png";
            }
            else if (value >= 62 && value < 87)
            { // 62 - 86
                return "/TORVOVO.Common.Components;component/Images/ic_battery_75.png";
            }
            else if (value >= 87 && value < 100)
            { // 87 - 99
                return "/TORVOVO.Common.Components;component/Images/ic_battery_full.png";
            }
            else if (value >= 100)
            {
                return "/TORVOVO.Common.Components;component/Images/ic_battery_full.png";
            }
            else
            {
                return "/TORVOVO.Common.Components;component/Images/ic_battery_charging.png";
            }
        }
    }
}
