// Written for the build: the strongly typed access to this add-in's strings (Resources.resx).
namespace TORVOVO.ManageFiles.App.Properties {
    using System.Globalization;
    using System.Resources;

    internal class Resources {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("TORVOVO.ManageFiles.App.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ManageFilesControl_Name {
            get {
                return ResourceManager.GetString("ManageFilesControl_Name", resourceCulture);
            }
        }

        internal static string CannotFindFile {
            get {
                return ResourceManager.GetString("CannotFindFile", resourceCulture);
            }
        }

        internal static string CannotOpenFile {
            get {
                return ResourceManager.GetString("CannotOpenFile", resourceCulture);
            }
        }

        internal static string CannotUnlockFile {
            get {
                return ResourceManager.GetString("CannotUnlockFile", resourceCulture);
            }
        }

        internal static string FileUploadedConfirmation {
            get {
                return ResourceManager.GetString("FileUploadedConfirmation", resourceCulture);
            }
        }

        internal static string HelpMenu_OpenHelp {
            get {
                return ResourceManager.GetString("HelpMenu_OpenHelp", resourceCulture);
            }
        }

        internal static string LabelEditor_AlreadyExistsAndReplace {
            get {
                return ResourceManager.GetString("LabelEditor_AlreadyExistsAndReplace", resourceCulture);
            }
        }

        internal static string LockNotOwnedWarning {
            get {
                return ResourceManager.GetString("LockNotOwnedWarning", resourceCulture);
            }
        }
    }
}
