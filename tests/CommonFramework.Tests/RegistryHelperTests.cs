using System;
using Microsoft.Win32;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using Xunit;

namespace CommonFramework.Tests
{
    public class RegistryHelperTests : IDisposable
    {
        private readonly string _printer = "Test Printer " + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The path format takes the printer name as its placeholder.
        /// </summary>
        private string DriverDataPath => string.Format(RegistryHelper.LocalMachineRegistryPath, _printer);

        public void Dispose()
        {
            // With false, the delete does not throw when a test never created the key. Deleting
            // under LocalMachine needs the rights to write there.
            Registry.CurrentUser.DeleteSubKeyTree(string.Format(RegistryHelper.UserRegistryPath64Bit, _printer), false);
            Registry.LocalMachine.DeleteSubKeyTree(string.Format(@"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}", _printer), false);
        }

        [Fact]
        public void PerPrinterUserSettingsAreWrittenUnderThePrinterKey()
        {
            RegistryHelper.SetPrintQualityModeSubkey(_printer, 3, true);
            RegistryHelper.SetMirrorPrintSubkey(_printer, true, true);
            RegistryHelper.SetAdditionalRotationSubkey(_printer, 5, true);
            RegistryHelper.SetEndOfJobCutOptionSubkey(_printer, EndOfJobCutOption.CUT_AT_END_OF_JOB, true);
            RegistryHelper.SetMediaPartNumberSubkey(_printer, "M-123", true);

            using (var key = Registry.CurrentUser.OpenSubKey(string.Format(RegistryHelper.UserRegistryPath64Bit, _printer)))
            {
                Assert.Equal(3, Convert.ToInt32(key.GetValue(RegistryHelper.PrintQualityModeIndexSubKey)));
                // True is stored as the integer 1.
                Assert.Equal(1, key.GetValue(RegistryHelper.MirrorPrintSubkey));
                Assert.Equal(0, key.GetValue(RegistryHelper.AdditionalRotationSubkey)); // outside 0..3
                // CUT_AT_END_OF_JOB is stored as 2.
                Assert.Equal(2, key.GetValue(RegistryHelper.CutOptionSubkey));
                Assert.Equal("M-123", key.GetValue(RegistryHelper.MediaPartNumberSubkey));
            }
        }

        [Fact]
        public void DriverDataIsReadAsDwordOrBinary()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(DriverDataPath))
            {
                key.SetValue(RegistryHelper.PrintQualityModeIndexSubKey, 4, RegistryValueKind.DWord);
                // A 4-byte binary value must read the same as the DWORD the setters write, so 2
                // again means CUT_AT_END_OF_JOB.
                key.SetValue(RegistryHelper.CutOptionSubkey, BitConverter.GetBytes(2), RegistryValueKind.Binary);
                key.SetValue(RegistryHelper.MirrorPrintSubkey, BitConverter.GetBytes(1), RegistryValueKind.Binary);
            }

            Assert.Equal(4, RegistryHelper.GetPrintQualityModeIndex(_printer));
            Assert.True(RegistryHelper.GetMirrorPrintSubkeyValue(_printer));
            Assert.Equal(EndOfJobCutOption.CUT_AT_END_OF_JOB, RegistryHelper.GetEndOfJobCutOptionSubkeyValue(_printer));
            // A continuous part never cuts only at the end of the job.
            Assert.Equal(EndOfJobCutOption.CUT_AFTER_EACH_LABEL, RegistryHelper.GetEndOfJobCutOptionForJ7300(_printer, true));
        }

        [Fact]
        public void MissingPrinterAndJ7300AreHandled()
        {
            // A printer with no driver data reads as -1 for quality mode and 0 for rotation.
            Assert.Equal(-1, RegistryHelper.GetPrintQualityModeIndex(_printer));
            Assert.Equal(0, RegistryHelper.GetAdditionalRotationSubkeyValue(_printer));
            // The model is matched in lower case too. Such printers must use
            // GetEndOfJobCutOptionForJ7300 instead.
            Assert.Throws<ArgumentException>(() => RegistryHelper.GetEndOfJobCutOptionSubkeyValue("Syranex j7300 Printer"));
        }

        [Fact]
        public void MissingPrinterKeyGivesDefaultMirrorAndCutOption()
        {
            Assert.False(RegistryHelper.GetMirrorPrintSubkeyValue(_printer));
            // With no key, mirroring is off and labels are cut after each label.
            Assert.Equal(EndOfJobCutOption.CUT_AFTER_EACH_LABEL, RegistryHelper.GetEndOfJobCutOptionSubkeyValue(_printer));
            Assert.Equal(EndOfJobCutOption.CUT_AFTER_EACH_LABEL, RegistryHelper.GetEndOfJobCutOptionForJ7300(_printer, false));
        }
    }
}
