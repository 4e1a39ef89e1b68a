/*
 * Opens label, template, job and part files by working out which installed application or
 * extension should handle each one and handing the file to it through the add-in manager's host
 * services. OpenFile is the entry point for local paths. In the enterprise edition, a path that
 * does not exist is read as a cloud label Guid and sent to OpenIfInEnterprise, which downloads the
 * label, stamps its cloud id into the header and opens the resulting stream. Both routes pick the
 * target app with GetAppNameFromFile or GetBWTAppNameFromFile, apply the lite/pro substitution and
 * permission checks, and treat the template editor specially by opening the file in a host app
 * instead.
 */
using Ionic.Zip;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Enterprise.Client;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Shell.Addins;
using TORVOVO.Shell.Helpers;
using TORVOVO.Shell.Properties;
using TORVOVO.Shell.Services.Host;
using TORVOVO.ShellAppCommunication.HostView;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

using Application = System.Windows.Application;

namespace TORVOVO.Shell.FileManagement
{
    /// <summary>
    /// Holds no per-file state; each call looks up App.Instance and the user settings afresh, so
    /// one instance can serve any number of open requests.
    /// </summary>
    public class FileManager
    {
        #region Private Fields

        /// <summary>
        /// Supplies both the host services used to reach application file services and the lookup
        /// of which add-in has a file open; the constructor requires it to be non-null.
        /// </summary>
        private readonly AddInManager _addInManager;
        private MessageService _messageService;
        /// <summary>
        /// Static, so it is shared by every FileManager; the logger is keyed to MainWindow rather
        /// than this class, so its entries appear under that name.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<MainWindow>();

        //Cloud
        private const string HeaderKeyCloudLabelId = "CloudLabelId";

        //Job
        private const string _jobExtension = ".bwj";
        /// <summary>
        /// Name of the zip entry inside a .bwj job archive that holds the XML naming the owning
        /// application.
        /// </summary>
        private const string _jobMetadataFile = "Metadata.xml";

        //Part
        private const string _bwPartExtension = ".bwpart";

        //Template
        private const string _templateExtension = ".bwt";

        #endregion Private Fields

        #region Constructors

        public FileManager(AddInManager addInManager)
        {
            if (addInManager == null)
                throw new ArgumentNullException(nameof(addInManager));

            _addInManager = addInManager;
            // The message service is resolved once here from the service locator, so the locator
            // must be set up before a FileManager is built.
            _messageService = BWServiceLocator.Current.GetInstance<MessageService>();
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Determines whether a file is already opened using the other application instances
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool IsFileOpen(string filePath)
        {
            // Asks this process's add-in manager which add-in holds the path; any non-empty add-in
            // name counts as open, while null or empty means no add-in has it.
            return !string.IsNullOrEmpty(_addInManager.GetAddinWithOpenFile(filePath));
        }

        /// <summary>
        /// Opens a file of type: l5f, l6f, l5t, l6t, bwj, bwpart, bwmenu.
        /// </summary>
        /// <param name="filePath">The file path of the file that needs opening</param>
        /// <param name="savedApplicationName">Handle specific cases where the app the file was saved in, is used to open the file, even though the app
        ///  by default opens another file type.</param>
        public bool OpenFile(string filePath, string savedApplicationName = null)
        {
            bool opened = false;
            bool isEnterpriseEdition = App.Instance.IsEnterpriseEdition;
            // True only when the user's default app for templates is PrintStation; it is passed to
            // GetBWTAppNameFromFile to decide whether .bwt templates ignore their own header.
            bool openTemplateFilesInPrintPartner = BWServiceLocator.Current.GetInstance<UserSettingsManager>().DefaultAppToOpenTemplates == TORVOVO.Core.Application.ApplicationConstants.PRINTSTATION;
            //Check if File exists or not. If not show error.
            if (!File.Exists(filePath))
            {
                // In the enterprise edition a path that does not exist on disk may be a cloud
                // label id; a string that does not parse as a Guid returns false without any
                // message.
                if (isEnterpriseEdition)
                {
                    Guid cloudID;
                    if (Guid.TryParse(filePath, out cloudID))
                    {
                        opened = OpenIfInEnterprise(cloudID, savedApplicationName);
                    }
                    return opened;
                }
                // Outside the enterprise edition a missing path is always reported to the user,
                // naming only the file-name part of the path.
                _messageService.Show(Application.Current.MainWindow, string.Format(Resources.Common_ErrorMessages_FileNotFound, Path.GetFileName(filePath)), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;

            }

            try
            {
                // Lower-casing makes the extension tests case-insensitive, so ".BWT" and ".bwt"
                // take the same route.
                string extension = Path.GetExtension(filePath).ToLower();

                // The three template extensions go through GetBWTAppNameFromFile, and everything
                // else is resolved from the file's own contents. For example, a .l6t always
                // resolves to PrintStation or the template editor, because only .bwt can fall back
                // to its header.
                string appName = (extension == _templateExtension || extension == ".l6t" || extension == ".l5t") ? GetBWTAppNameFromFile(filePath, openTemplateFilesInPrintPartner, extension) : GetAppNameFromFile(filePath);

                // A null name comes from a header without AppName, among other cases, and the call
                // ends quietly with no message.
                if (string.IsNullOrEmpty(appName))
                {
                    return false;
                }

                // The name may match an application, a tool or an extension; only when none of
                // these is installed does the lite/pro swap or the error path run.
                if (!App.Instance.MainShellWindow.IsApplicationInstalled(appName) && !App.Instance.MainShellWindow.IsToolInstalled(appName) && !App.Instance.MainShellWindow.IsExtensionInstalled(appName))
                {

                    // Custom lite and pro files are interchangeable here: a file meant for the
                    // missing edition is redirected to whichever edition is installed.
                    if (appName == ApplicationConstants.CUSTOM_LITE_APP_NAME && App.Instance.MainShellWindow.IsApplicationInstalled(ApplicationConstants.CUSTOM_PRO_APP_NAME))
                    {
                        appName = ApplicationConstants.CUSTOM_PRO_APP_NAME;
                    }
                    else if (appName == ApplicationConstants.CUSTOM_PRO_APP_NAME && App.Instance.MainShellWindow.IsApplicationInstalled(ApplicationConstants.CUSTOM_LITE_APP_NAME))
                    {
                        appName = ApplicationConstants.CUSTOM_LITE_APP_NAME;
                    }
                    else
                    {
                        // In the enterprise edition the message depends on the user's access
                        // rights: an app that is not listed gives a permission error, and a listed
                        // but uninstalled app gives the no-store message. Other editions point the
                        // user to the app center.
                        if (isEnterpriseEdition)
                        {
                            //It's an enterprise edition check if app is in user access right list or not.
                            bool Found = false;
                            foreach (var app in App.Instance?.UserAccountManager?.AccessRights.GetApps())
                            {
                                if (string.Equals(appName, app))
                                {
                                    Found = true;
                                    break;
                                }
                            }
                            if (!Found)
                            {
                                _messageService.ShowError(null, string.Format(Resources.MainShell_NoPermissionForApp, appName), null, null);
                                return false;
                            }
                            _messageService.ShowError(null, string.Format(Resources.MainShell_AppNotInstalledNoAppStore, appName), null, null);
                            return false;
                        }
                        _messageService.ShowError(null, string.Format(Resources.MainShell_AppNotInstalled_AppCenter, appName), null, null);
                        return false;
                    }

                }

                // The template editor does not open files itself; the file is opened through
                // another application's file service after navigating to that application.
                if (appName == ApplicationConstants.TEMPLATE_EDITOR)
                {
                    IApplicationFileService applicationFileService = null;
                    IApplicationManagementService applicationManagementService = _addInManager.Host.GetIApplicationManagementService();

                    // An explicit saved application name takes precedence over anything read from
                    // the file header.
                    if (!string.IsNullOrWhiteSpace(savedApplicationName))
                    {
                        applicationManagementService.NavigateToApplication(savedApplicationName);
                        applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(savedApplicationName, "IApplicationFileService");
                    }
                    else
                    {
                        var headerData = new Dictionary<string, string>();
                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            var udfSerializer = new UdfSerializer();
                            fs.Seek(0, SeekOrigin.Begin);
                            // Only the header is read, which is enough to see whether the file
                            // names text labels; any other header, including one with no AppName,
                            // routes to custom pro.
                            headerData = udfSerializer.GetHeaderData(fs);
                        }

                        if (headerData.ContainsKey("AppName") && headerData["AppName"] == ApplicationConstants.TEXTLABELS)
                        {
                            applicationManagementService.NavigateToApplication(ApplicationConstants.TEXTLABELS);
                            applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(ApplicationConstants.TEXTLABELS, "IApplicationFileService");
                        }
                        else
                        {
                            applicationManagementService.NavigateToApplication(ApplicationConstants.CUSTOM_PRO_APP_NAME);
                            applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(ApplicationConstants.CUSTOM_PRO_APP_NAME, "IApplicationFileService");
                        }
                    }
                    // The file service receives the path, and the header stream above has already
                    // been closed by then.
                    opened = applicationFileService.OpenFile(filePath);
                }

                else
                {
                    // LaunchActiveApp may rewrite appName through ref, and the add-in is asked to
                    // open the file under the name it returns. If the launch fails, the file is
                    // never handed over and false is returned.
                    opened = App.Instance.MainShellWindow.LaunchActiveApp(ref appName) && _addInManager.OpenFileInAddIn(appName, filePath);
                }
            }
            catch (EndOfStreamException exc)
            {
                // EndOfStreamException is an IOException, so this handler must stay above the
                // IOException one; a truncated file is reported as corrupt and removed from the
                // recent files list.
                string displayString = filePath + " " + Resources.MainShell_ErrFileIsCorrupt;
                _messageService.Show(Application.Current.MainWindow, displayString, Resources.MainShell_ErrFileIsCorruptTitle, MessageBoxButton.OK, MessageBoxImage.Hand);

                MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
                if (parentWindow != null)
                {
                    parentWindow.recentFiles.DeleteFile(filePath);
                    parentWindow.recentFiles.RedrawRecentFileList();
                }

                _logger?.Warn(exc?.Message);

                return false;
            }
            catch (IOException exc)
            {
                // Any other IO failure is treated as the file being locked; unlike the corrupt
                // cases, the recent files entry is kept.
                var msg = filePath + " " + Resources.MainShel_ErrFileIsLocked;
                _logger?.Warn(exc?.Message);
                _messageService.Show(Application.Current.MainWindow, msg, Resources.MainShell_ErrFileInUseTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            catch (Exception)
            {
                // Any remaining failure, such as a malformed job archive or header, is reported as
                // corruption and removes the file from recent files, with nothing logged.
                string displayString = filePath + " " + Resources.MainShell_ErrFileIsCorrupt;
                _messageService.Show(Application.Current.MainWindow, displayString, Resources.MainShell_ErrFileIsCorruptTitle, MessageBoxButton.OK, MessageBoxImage.Hand);

                MainWindow parentWindow = Application.Current.MainWindow as MainWindow;
                if (parentWindow != null)
                {
                    parentWindow.recentFiles.DeleteFile(filePath);
                    parentWindow.recentFiles.RedrawRecentFileList();
                }
                return false;
            }
            return opened;
        }

        /// <summary>
        /// Returns false without a message unless a user account with a valid token and access
        /// rights exists; the user sees messages only for failures after that point.
        /// </summary>
        private bool OpenIfInEnterprise(Guid cloudLabelID, string savedApplicationName = null)
        {
            bool opened = false;
            bool openTemplateFilesInPrintPartner = BWServiceLocator.Current.GetInstance<UserSettingsManager>().DefaultAppToOpenTemplates == TORVOVO.Core.Application.ApplicationConstants.PRINTSTATION;
            if (App.Instance?.UserAccountManager != null && App.Instance.UserAccountManager.IsValidToken())
            {
                if (App.Instance?.UserAccountManager?.AccessRights != null)
                {
                    var userApps = App.Instance?.UserAccountManager?.AccessRights.GetApps();
                    // The gateway address comes from the GatewayUrl app setting, and the client is
                    // bound to the current user's token and company id.
                    var client = new VelmenixEnterpriseLabelsClient(System.Configuration.ConfigurationManager.AppSettings.Get("GatewayUrl"), App.Instance.UserAccountManager.AccessToken, App.Instance.UserAccountManager.CompanyPermission.CompanyId);

                    //Set up the labelinfo and download memoryStream
                    LabelMetadata labelInfo = null;
                    MemoryStream fileContent = null;
                    LabelLock lockStatus = null;
                    Design design = new Design();
                    UdfSerializer _udfSerializer = new UdfSerializer();

                    Dictionary<string, string> labelHeaderData = new Dictionary<string, string>();

                    try
                    {
                        // The lock query and the download start together before the metadata
                        // request, so the three round trips overlap; reading Result blocks this
                        // thread until each one completes.
                        Task<LabelLock> lockInProgress = client.RetrieveLockAsync(cloudLabelID.ToString());
                        Task<MemoryStream> downloadInProgress = client.GetStreamAsync(App.Instance.UserAccountManager.Email,
                                                                                cloudLabelID.ToString());

                        labelInfo = client.GetByIdAsync(cloudLabelID.ToString()).Result;
                        fileContent = downloadInProgress.Result;
                        lockStatus = lockInProgress.Result;

                    }
                    catch (Exception e)
                    {
                        //No standardized error messages for missing file
                        _messageService.Show(Application.Current.MainWindow, string.Format(Resources.Common_ErrorMessages_FileNotFound, ""), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        // Any failure from the three requests, including a faulted task surfacing
                        // through Result, ends here with a generic not-found message that names no
                        // file.
                        _logger.Error(e.ToString());
                        return false;
                    }


                    if (fileContent == null || labelInfo == null)
                    {
                        //No standardized error messages for missing file
                        _messageService.Show(Application.Current.MainWindow, string.Format(Resources.Common_ErrorMessages_FileNotFound, ""), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    // Any lock record, whoever holds it, blocks opening; the message uses the
                    // label name from the metadata because there is no local path.
                    if (lockStatus != null)
                    {
                        _messageService.ShowError(null, labelInfo.Name + " " + Resources.MainShel_ErrFileIsLocked, null, null);
                        return false;
                    }


                    //Set up label file header data
                    labelHeaderData = _udfSerializer.GetHeaderData(fileContent);
                    // After these steps the header's CloudLabelId always equals this Guid's string
                    // form, whether it was absent, different or already correct.
                    if (!labelHeaderData.ContainsKey(HeaderKeyCloudLabelId))
                    {
                        labelHeaderData.Add(HeaderKeyCloudLabelId, cloudLabelID.ToString());
                    }
                    else if (labelHeaderData[HeaderKeyCloudLabelId] != cloudLabelID.ToString())
                    {
                        labelHeaderData[HeaderKeyCloudLabelId] = cloudLabelID.ToString();
                    }

                    //Update headerCloudId to labelFile which copys the labelFile over into a new stream.
                    Stream updatedFile = _udfSerializer.UpdateHeaderData(fileContent, labelHeaderData);

                    // UpdateHeaderData writes into a new stream, so the downloaded stream is no
                    // longer needed and is released here; updatedFile is the stream that gets
                    // opened.
                    fileContent.Dispose();

                    bool isTemplate = labelInfo.FileExtension.ToLower() == _templateExtension;

                    var appName = labelInfo.AppName;
                    if (isTemplate)
                    {
                        // Called with an empty path and extension, so notTemplateOrEditor is true
                        // and the result is PrintStation if installed, otherwise the template
                        // editor if that extension is installed, otherwise PrintStation. The label
                        // header and the user's template setting are not consulted.
                        appName = GetBWTAppNameFromFile("", openTemplateFilesInPrintPartner, "");
                    }

                    // Only lite is upgraded to pro on this path, and there is no installed-app
                    // check here beyond the launch itself.
                    if (appName == ApplicationConstants.CUSTOM_LITE_APP_NAME && App.Instance.MainShellWindow.IsApplicationInstalled(ApplicationConstants.CUSTOM_PRO_APP_NAME))
                    {
                        appName = ApplicationConstants.CUSTOM_PRO_APP_NAME;
                    }
                    //It's an enterprise edition check if app is in user access right list or not.


                    bool Found = false;
                    // The permission check runs on the final name, so a lite label that was
                    // upgraded to pro needs pro in the user's access rights.
                    foreach (var app in userApps)
                    {
                        if (string.Equals(appName, app))
                        {
                            Found = true;
                            break;
                        }
                    }
                    if (!Found)
                    {
                        _messageService.ShowError(null, string.Format(Resources.MainShell_NoPermissionForApp, appName), null, null);
                        return false;
                    }

                    IApplicationFileService applicationFileService = null;
                    IApplicationManagementService applicationManagementService = _addInManager.Host.GetIApplicationManagementService();

                    // Same routing as the local template editor case, except the text labels test
                    // reuses the header already read from the download.
                    if (appName == ApplicationConstants.TEMPLATE_EDITOR)
                    {
                        if (!string.IsNullOrWhiteSpace(savedApplicationName))
                        {
                            applicationManagementService.NavigateToApplication(savedApplicationName);
                            applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(savedApplicationName, "IApplicationFileService");
                        }
                        else if (labelHeaderData.ContainsKey("AppName") && labelHeaderData["AppName"] == ApplicationConstants.TEXTLABELS)
                        {
                            applicationManagementService.NavigateToApplication(ApplicationConstants.TEXTLABELS);
                            applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(ApplicationConstants.TEXTLABELS, "IApplicationFileService");
                        }
                        else
                        {

                            applicationManagementService.NavigateToApplication(ApplicationConstants.CUSTOM_PRO_APP_NAME);
                            applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(ApplicationConstants.CUSTOM_PRO_APP_NAME, "IApplicationFileService");
                        }
                        opened = applicationFileService.OpenFile(updatedFile);
                    }
                    else
                    {

                        applicationFileService = (IApplicationFileService)_addInManager.Host.GetApplicationService(appName, "IApplicationFileService");

                        // The stream is opened only if the launch succeeds; the short-circuit
                        // keeps the file service from being called otherwise.
                        opened = App.Instance.MainShellWindow.LaunchActiveApp(ref appName) && applicationFileService.OpenFile(updatedFile);
                    }
                }
            }
            return opened;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns a full application name depending on file that needs to be opened.
        /// </summary>
        /// <param name="filePath"> The file path for the file that needs to be opened</param>
        /// <returns>Full application name</returns>
        private string GetAppNameFromFile(string filePath)
        {
            string appName = null;

            // A missing file yields null, which OpenFile treats as nothing to open.
            if (!File.Exists(filePath))
            {
                return null;
            }

            FileInfo fileInfo = new FileInfo(filePath);

            if (fileInfo.Extension.ToLower() == _jobExtension)
            {
                // A .bwj job is a zip archive, and the application name is the text of the first
                // Application element in its Metadata.xml entry. A missing entry or element
                // throws, which OpenFile reports as a corrupt file.
                using (ZipFile zip = new ZipFile(filePath))
                using (MemoryStream ms = new MemoryStream())
                {
                    ZipEntry ze = zip[_jobMetadataFile];
                    ze.Extract(ms);

                    ms.Position = 0;

                    StreamReader reader = new StreamReader(ms);

                    string xmlString = reader.ReadToEnd();

                    XmlDocument _xmlDocument = new XmlDocument();

                    _xmlDocument.LoadXml(xmlString);

                    appName = _xmlDocument.GetElementsByTagName("Application")[0].InnerText;
                }
            }
            else if (fileInfo.Extension.ToLower() == _bwPartExtension)
            {
                // Part files always belong to custom lite, and the file is not read.
                return ApplicationConstants.CUSTOM_LITE_APP_NAME;
            }
            else
            {

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // DeserializationHelper (TORVOVO.Common.Components, LabelPreview) picks the version-1 or version-2 reader; the version-1 reader is not
                    // in the tree and neither copy compiles here, so the version-2 reader is used.
                    IUdfSerializer serializer = new UdfSerializer();
                    // Every other extension is read as a label file with a header, and the
                    // header's AppName is the default answer.
                    var headerData = serializer.GetHeaderData(fs);

                    if (headerData != null && headerData.Count > 0)
                    {
                        if (headerData.ContainsKey("AppName"))
                            appName = headerData["AppName"];

                        if (headerData.ContainsKey("FileFormat"))
                        {
                            // For the l6f and l5f formats the header's AppName is overridden by
                            // the content: the whole label is deserialized, and any
                            // ZoneContainerEntity on the first side marks it as text labels,
                            // otherwise custom pro.
                            if (headerData["FileFormat"].ToLower() == "l6f" || headerData["FileFormat"].ToLower() == "l5f")
                            {
                                // Rewinds the stream so deserialization starts at the beginning,
                                // whatever position the header read left it at.
                                fs.Seek(0, SeekOrigin.Begin);

                                var labelDocument = serializer.Deserialize(fs, out headerData);

                                if (labelDocument.FirstSide.LabelEntities.Any(x => x is ZoneContainerEntity))
                                {
                                    appName = ApplicationConstants.TEXTLABELS;
                                }
                                else
                                {
                                    appName = ApplicationConstants.CUSTOM_PRO_APP_NAME;
                                }
                            }
                        }
                    }
                }
            }

            return appName;
        }

        /// <summary>
        /// Chooses the app for template files. Only a .bwt with the PrintStation preference off is
        /// resolved from its own header. Every other case, including .l5t and .l6t, goes to
        /// PrintStation if installed, otherwise to the template editor extension if installed,
        /// otherwise to PrintStation by name. Example: a .l6t with PrintStation absent and the
        /// template editor present gives the template editor.
        /// </summary>
        private string GetBWTAppNameFromFile(string filePath, bool openTemplateFilesInPrintPartner, string extension)
        {
            bool notTemplateOrEditor = extension != _templateExtension;

            if (!openTemplateFilesInPrintPartner && !notTemplateOrEditor)
            {
                return GetAppNameFromFile(filePath);
            }
            else
            {
                if (App.Instance.MainShellWindow.IsAppInstalled(ApplicationConstants.PRINTSTATION))
                {
                    return ApplicationConstants.PRINTSTATION;
                }
                else
                {
                    if (App.Instance.MainShellWindow.IsExtensionInstalled(ApplicationConstants.TEMPLATE_EDITOR))
                    {
                        return ApplicationConstants.TEMPLATE_EDITOR;
                    }
                    // Returned even when PrintStation is not installed; in OpenFile the install
                    // check that follows then reports it as not installed.
                    return ApplicationConstants.PRINTSTATION;

                }
            }
        }

        #endregion Private Methods
    }

}
