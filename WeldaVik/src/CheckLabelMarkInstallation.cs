/*
 * Reports whether LM4, LM5 or LM6 is installed on the machine. LM4 is found by a string registry
 * value, while LM5 and LM6 are found by a product folder under the all-users application data
 * folder. The public check tries them in that order and stops at the first hit. None of the checks
 * writes anything.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace TORVOVO.Shell
{
    public class CheckLabelMarkInstallation
    {
        private const string ManufacturerFolderNameLM5 = "Syranex";
        /// <summary>
        /// Both manufacturer constants hold the same text, so LM5 and LM6 differ only in the
        /// product folder name.
        /// </summary>
        private const string ManufacturerFolderNameLM6 = "Syranex";

        private const string ProductFolderNameLM5 = "LabelMark";
        private const string ProductFolderNameLM6 = "LabelMark6";

        public static bool IsLabelMarkInstalled()
        {
            // Evaluation short-circuits left to right, so a true from the LM4 registry lookup
            // skips both folder checks.
            return IsLM4Installed() || IsLM5Installed() || IsLM6Installed();
        }
        private static bool IsLM6Installed()
        {
            string allUserAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string lm6Path = Path.Combine(allUserAppFolder, ManufacturerFolderNameLM6, ProductFolderNameLM6);
            return Directory.Exists(lm6Path);
        }

        private static bool IsLM5Installed()
        {
            string allUserAppFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string lm5Path = Path.Combine(allUserAppFolder, ManufacturerFolderNameLM5, ProductFolderNameLM5);
            if (Directory.Exists(lm5Path))
            {
                return true;
            }
            return false;
        }

        private static bool IsLM4Installed()
        {
            string lm4RegLoc;
            string lm4PlusRegLoc;
            // On a 64-bit OS this reads the 32-bit registry view under Wow6432Node in
            // HKEY_LOCAL_MACHINE. On a 32-bit OS it reads the current user's hive instead.
            if (Environment.Is64BitOperatingSystem)
            {
                lm4RegLoc = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\SYRANEX\\LabelMark\\User Defaults\\General";
                lm4PlusRegLoc = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\SYRANEX\\LabelMark Plus\\User Defaults\\General";
            }
            else
            {
                lm4RegLoc = "HKEY_CURRENT_USER\\Software\\Syranex\\LabelMark\\User Defaults\\General";
                lm4PlusRegLoc = "HKEY_CURRENT_USER\\Software\\Syranex\\LabelMark Plus\\User Defaults\\General";
            }

            //Look for lm4
            object lm4BasicReg = Registry.GetValue(lm4RegLoc, "LabelFileDir", null);
            // Registry.GetValue returns null when the key is missing, and the supplied null
            // default when the value is missing. A value stored as a non-string type, such as a
            // DWORD, also counts as not found.
            if (lm4BasicReg != null && lm4BasicReg is string)
            {
                return true;
            }
            //Look for lm4 plus
            object lm4PlusReg = Registry.GetValue(lm4PlusRegLoc, "LabelFileDir", null);
            if (lm4PlusReg != null && lm4PlusReg is string)
            {
                return true;
            }
            return false;
        }

        private string CombineAbsolutePaths(string abolsutePath1, string abolsutePath2)
        {
            // Path.Combine returns the second path alone when that path is rooted, so leading
            // separators are trimmed first. For example, C:\Data with \Labels becomes
            // C:\Data\Labels.
            if (Path.IsPathRooted(abolsutePath2))
            {
                abolsutePath2 = abolsutePath2.TrimStart(Path.DirectorySeparatorChar);
                abolsutePath2 = abolsutePath2.TrimStart(Path.AltDirectorySeparatorChar);
            }
            return Path.Combine(abolsutePath1, abolsutePath2);
        }
    }
}
