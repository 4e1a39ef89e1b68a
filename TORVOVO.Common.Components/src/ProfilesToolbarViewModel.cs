/*
 * Keeps a toolbar's list of part profiles and the current selection in step with the profiles
 * database and the open label design. It applies the chosen profile to the editor, and saves the
 * current design back as a profile. InitializeProfileDBManagerAndLabelDesignFile must run first,
 * because nearly every other member reads the database manager and the label file it stores. When
 * the selection changes to a real profile, the work is split across two single-shot UI timers:
 * first the profile is checked for compatibility, and after the private completion event the
 * profile is applied to the editor surface. The splash-screen field is shared by both steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Ionic.Zip;
using log4net;
using Microsoft.WindowsAPICodePack.Shell;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Logic;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Setting SelectedProfileVM is the main trigger for work. It either clears the profile state
    /// (the No Profile entry) or starts the delayed evaluate-then-apply sequence; writing the
    /// backing field directly skips that sequence.
    /// </summary>
    public class ProfilesToolbarViewModel : DependencyObject, INotifyPropertyChanged
    {
#region Fields

        /// <summary>
        /// Raised after a profile is saved, removed from the label, or applied to the editor. The
        /// apply case also covers an early return when no editor surface exists.
        /// </summary>
        public event EventHandler ProfileSelectionChanged;
        /// <summary>
        /// Private one-shot event linking EvaluateSelectedProfileForErrors to
        /// ProfileSelectionEvaluationCompleted. The handler is re-added before each evaluation and
        /// removes itself when it runs.
        /// </summary>
        event EventHandler<ProfileEvaluationEventArgs> _profileSelectionEvaluationFinished;

        /// <summary>
        /// True only while InitializeControlFromDesign runs, including its catch block. During that
        /// time, changes to SelectedProfileVM do not run OnSelectedProfileChanged.
        /// </summary>
        private bool _isInitializing = false;
        /// <summary>
        /// Created before each delayed step and disposed and nulled in the finally block of the
        /// method that timer runs. Only one splash is tracked at a time.
        /// </summary>
        private SplashScreenHelper _splashScreenHelper;
        private ProfilesDBManager _profilesDBManager;
        private readonly IUserInteractionService _uiService;
        private readonly ILog _logger;
        private LabelDesignFile _labelDesignFile;
        /// <summary>
        /// Set once the blank-line warning has been accepted, so a Save that falls through to Save
        /// As does not ask again. It is reset only in SaveProfile.
        /// </summary>
        private bool _hasAlreadyShownBlankLabelWarning = false;
        /// <summary>
        /// Stays null when the service locator returns no ApplicationBase.
        /// </summary>
        private CommonUserSettingsManager _commonSettings;

#endregion

#region Properties

        /// <summary>
        /// Needed by save and apply. AddProfileName(ProfileMetadata) and
        /// CreateAbridgedLabelDesignFile read EditorControl.EditorSurface without a null check,
        /// while ApplyProfileToLabelDesign returns early if it is missing.
        /// </summary>
        public EditorControl EditorControl { get; set; }

        private List<ProfilesToolbarDropdownViewModel> _profilesDropDownViewmodels = new List<ProfilesToolbarDropdownViewModel>();
        /// <summary>
        /// SetUIListOfProfiles replaces this list with a sorted copy. Code that holds the old
        /// reference does not see later additions.
        /// </summary>
        public List<ProfilesToolbarDropdownViewModel> ProfilesDropDownViewmodels { 
            get { return _profilesDropDownViewmodels; }
            set { 
                // The comparison is by reference, so assigning the same list instance again raises
                // no notification even if its contents changed.
                if (_profilesDropDownViewmodels == value) { return; }
                _profilesDropDownViewmodels = value;
                NotifyPropertyChanged(nameof(ProfilesDropDownViewmodels));
            }
        }
        
        private List<ProfileMetadata> _listOfProfileMetadataFiles;
        public List<ProfileMetadata> ListOfProfileMetadataFiles { 
            get { return _listOfProfileMetadataFiles; }
            set
            {
                if (_listOfProfileMetadataFiles == value) { return; }

                _listOfProfileMetadataFiles = value;
                NotifyPropertyChanged(nameof(ListOfProfileMetadataFiles));
            }
        }

        private ProfilesToolbarDropdownViewModel _selectedProfileVM;
        /// <summary>
        /// The previous value is captured before the field changes, so OnSelectedProfileChanged can
        /// hand it to the evaluation step. Rejecting the new profile restores that previous value.
        /// </summary>
        public ProfilesToolbarDropdownViewModel SelectedProfileVM { 
            get { return _selectedProfileVM; }
            set {
                if (_selectedProfileVM == value) { return; }

                var previousSelectedViewModel = _selectedProfileVM;
                _selectedProfileVM = value;
                // The change handler runs before the save button is collapsed. Any dirty state the
                // handler sets directly, before it returns, is therefore hidden again here; dirty
                // state set later from the delayed apply step is not affected.
                OnSelectedProfileChanged(previousSelectedViewModel);            
                SaveButtonVisibility = Visibility.Collapsed;

                NotifyPropertyChanged(nameof(SelectedProfileVM));
                NotifyPropertyChanged(nameof(SaveButtonVisibility));
            }
        }

        private Visibility _saveButtonVisibility;
        public Visibility SaveButtonVisibility { 
            get { return _saveButtonVisibility; }
            set {
                if (_saveButtonVisibility == value) { return; }

                _saveButtonVisibility = value;
                NotifyPropertyChanged(nameof(SaveButtonVisibility));
            }
        }

        private bool _isProfilesDropDownOpen;
        public bool IsProfilesDropDownOpen
        {
            get
            {
                return _isProfilesDropDownOpen;
            }

            set
            {
                if (_isProfilesDropDownOpen == value) { return; }

                _isProfilesDropDownOpen = value;

                NotifyPropertyChanged(nameof(IsProfilesDropDownOpen));
            }
        }

        private ProfileDesignFile _selectedProfileDesignFile;
        public ProfileDesignFile SelectedProfileDesign
        {
            get
            {
                return _selectedProfileDesignFile;
            }

            set
            {
                if (_selectedProfileDesignFile == value) { return; }

                _selectedProfileDesignFile = value;

                NotifyPropertyChanged(nameof(SelectedProfileDesign));
            }
        }

        public System.Windows.Input.ICommand SaveAsProfileCommand { get; private set; }
        public System.Windows.Input.ICommand SaveProfileCommand { get; private set; }

#endregion

#region Constructor
        /// <summary>
        /// Both commands are built before the services are resolved, and neither has a can-execute
        /// check.
        /// </summary>
        public ProfilesToolbarViewModel()
        {
            SaveAsProfileCommand = new RelayCommand(SaveAsToProfileCommandExecute);
            SaveProfileCommand = new RelayCommand(SaveProfileCommandExecute);
            _uiService = TORVOVO.Core.ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current);
            _logger = ServiceLocatorExtension.GetLogger<ProfilesToolbarViewModel>(BWServiceLocator.Current);
            ApplicationBase applicationBase = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ApplicationBase>();
            if (applicationBase != null)
            {
                _commonSettings = new CommonUserSettingsManager(applicationBase.Id, applicationBase.Environment.AddinsCommonDataPath);
            }
        }
#endregion

#region Public Methods          

        /// <summary>
        /// Must be called before any other member that touches the database manager or the label
        /// file. It then builds the dropdown and picks the initial selection.
        /// </summary>
        public void InitializeProfileDBManagerAndLabelDesignFile(LabelDesignFile labelFile)
        {
            _profilesDBManager = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ProfilesDBManager>();          
            _labelDesignFile = labelFile;
            InitializeControlFromDesign();
        }

        /// <summary>
        /// Only adds entries. It creates an entry for each metadata name not already present
        /// (compared ignoring case). Existing entries are left as they are, and the list is
        /// re-sorted only when something was added.
        /// </summary>
        public void RefreshListOfProfiles()
        {
            ListOfProfileMetadataFiles = _profilesDBManager.ProfileMetadataList;
            bool refreshUI = false;
            if (ListOfProfileMetadataFiles.Count > 0)
            {
                foreach (ProfileMetadata profileMetadata in ListOfProfileMetadataFiles)
                {
                    // IsUniqueProfileName returns true when the name already exists, so the
                    // negation means "not yet in the list".
                    if (!IsUniqueProfileName(profileMetadata.ProfileName))
                    {
                        ProfilesToolbarDropdownViewModel newVM = new ProfilesToolbarDropdownViewModel();
                        newVM.ProfileName = profileMetadata.ProfileName;
                        newVM.ProfileId = profileMetadata.ProfileId;
                        ProfilesDropDownViewmodels.Add(newVM);
                        refreshUI = true;
                    }
                }
            }

            if (refreshUI)
            {
                SetUIListOfProfiles();
            }
        }

        /// <summary>
        /// Builds the dropdown and chooses the initial profile without running the selection-change
        /// handler. The order of choice is: the label's associated profile; then No Profile, if the
        /// label once had a profile that was removed; then the most recently used profile for the
        /// part, unless the part is on the no-profile list.
        /// </summary>
        public void InitializeControlFromDesign()
        {
            try
            {
                _isInitializing = true;
                var noProfileVM = new ProfilesToolbarDropdownViewModel();

                // The No Profile entry is created only on the first run, when nothing is selected
                // yet. Later calls reuse the existing entry.
                if (SelectedProfileVM == null)
                {
                    noProfileVM.IsNoProfile = true;
                    noProfileVM.ProfileName = Resources.No_Profile;
                    ProfilesDropDownViewmodels.Add(noProfileVM);
                    SelectedProfileVM = noProfileVM;
                }

                SaveButtonVisibility = Visibility.Collapsed;
                ListOfProfileMetadataFiles = _profilesDBManager.ProfileMetadataList;

                if (ListOfProfileMetadataFiles.Count > 0)
                {
                    foreach (var profileMetadata in ListOfProfileMetadataFiles)
                    {
                        ProfilesToolbarDropdownViewModel newVM = new ProfilesToolbarDropdownViewModel();
                        newVM.ProfileName = profileMetadata.ProfileName;
                        newVM.ProfileId = profileMetadata.ProfileId;

                        // A VM is built for every metadata item, but it is added only when no
                        // entry with the same name (ignoring case) exists. This keeps repeated
                        // initialisation from duplicating rows.
                        if (!IsUniqueProfileName(profileMetadata.ProfileName))
                        {
                            ProfilesDropDownViewmodels.Add(newVM);
                        }
                    }

                    SetUIListOfProfiles();

                    // A fresh metadata instance stands in until a branch replaces it. The later
                    // checks on selectedMetaData therefore see this object, not null, when no
                    // branch assigns one.
                    ProfileMetadata selectedMetaData = new ProfileMetadata();
                    if (_labelDesignFile.AssociatedProfileId != Guid.Empty)
                    {
                        // When the current selection already is the associated profile, the
                        // selection is re-resolved from the freshly sorted list. If the profile is
                        // missing from the metadata, selectedMetaData becomes null and the design
                        // is not loaded.
                        if (!SelectedProfileVM.IsNoProfile && SelectedProfileVM.ProfileId == _labelDesignFile.AssociatedProfileId)
                        {
                            selectedMetaData = ListOfProfileMetadataFiles.Where(x => x.ProfileId == _labelDesignFile.AssociatedProfileId).FirstOrDefault();
                            SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.ProfileId == _labelDesignFile.AssociatedProfileId).FirstOrDefault();
                        }
                        else
                        {
                            selectedMetaData = ListOfProfileMetadataFiles.Where(x => x.ProfileId == _labelDesignFile.AssociatedProfileId).FirstOrDefault();
                            if (selectedMetaData != null)
                            {
                                SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.ProfileId == _labelDesignFile.AssociatedProfileId).FirstOrDefault();
                            }
                        }
                    }
                    else if (_labelDesignFile.AssociatedProfileId == Guid.Empty && _labelDesignFile.AssociatedProfileLastSavedDateTime != DateTime.MinValue)
                    {
                        SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.IsNoProfile).FirstOrDefault();
                    }
                    else if (selectedMetaData?.ProfileId == Guid.Empty && !_profilesDBManager.PartsToUseNoProfile.Contains(_labelDesignFile.PartInfo.Id))
                    {
                        var profilesForPart = ListOfProfileMetadataFiles.Where(x => x.PartId == _labelDesignFile.PartInfo.Id).ToList();
                        if (profilesForPart.Count > 1)
                        {
                            // Example: two profiles for the part, last used at 09:00 and 14:00
                            // UTC. The 14:00 one is selected. The matching VM is then found by
                            // name, not by id.
                            selectedMetaData = profilesForPart.OrderByDescending(x => x.LastUsedDateTimeUTC).First();
                            SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.ProfileName == selectedMetaData.ProfileName).FirstOrDefault();
                        }
                        else
                        {
                            selectedMetaData = ListOfProfileMetadataFiles.Where(x => x.PartId == _labelDesignFile.PartInfo.Id).FirstOrDefault();
                            if (selectedMetaData != null)
                            {
                                SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.ProfileName == selectedMetaData.ProfileName).FirstOrDefault();
                            }
                        }
                    }

                    // The profile design is loaded and pushed into LabelContentFactory only here.
                    // The editor surface is not changed during initialisation.
                    if (SelectedProfileVM != null && !SelectedProfileVM.IsNoProfile && selectedMetaData != null)
                    {
                        SelectedProfileDesign = selectedMetaData.GetProfileDesignFile();
                        if (SelectedProfileDesign?.LabelDesignFile != null)
                        {
                            LabelContentFactory.UpdateProfileDesign(SelectedProfileDesign.LabelDesignFile.UDFDesign, SelectedProfileDesign.LabelDesignFile.PartInfo.ColorType);
                            LabelContentFactory.UpdateMappedZoneIds(ApplyProfileHandler.MapZoneIds(SelectedProfileDesign.LabelDesignFile.PartInfo, _labelDesignFile.PartInfo));
                            LabelContentFactory.UpdateLabelFileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties); 
                            LabelContentFactory.UpdateProfileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties);
                        }                      
                    }
                    // A profile marked modified before re-initialisation shows the Save button
                    // again. The save button was collapsed at the start of this method.
                    if (SelectedProfileVM.IsModified)
                    {
                        SaveButtonVisibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing profile file falls back to No Profile. A null reference makes the
                // database manager re-initialise its directory and database. Any other exception
                // is swallowed without logging.
                if (ex is System.IO.FileNotFoundException)
                {
                    // Still inside the initialising window, because the finally block runs after
                    // this, so this selection does not trigger the change handler.
                    SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.IsNoProfile).FirstOrDefault();
                    SelectedProfileDesign = null;
                }
                else if (ex is NullReferenceException)
                {
                    _profilesDBManager.InitializeProfilesDirectoryAndDb();
                }
            }
            finally
            {
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Applies only when the profile was saved after the time recorded on the label. Confirming
        /// re-applies it and stores the profile's save time. Declining can optionally switch the
        /// label to No Profile, which does run the change handler.
        /// </summary>
        public void CheckProfileLastSavedDate(ProfileMetadata metadata)
        {
            if (metadata != null && _labelDesignFile.AssociatedProfileLastSavedDateTime < metadata.LastSavedDateTimeUTC)
            {
                var warningDialog = new OpenProfileWarningDialog();
                if (_uiService.Show(warningDialog, Resources.Part_Profile))
                {
                    ApplyProfileToLabelDesign();
                    // Reads SelectedProfileDesign, so a profile design must already be loaded when
                    // the user confirms.
                    _labelDesignFile.AssociatedProfileLastSavedDateTime = SelectedProfileDesign.LabelDesignFile.LastSavedDate;
                }
                else
                {
                    if (warningDialog.IsNoProfileSelected)
                    {
                        SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.IsNoProfile).FirstOrDefault();
                        SelectedProfileDesign = null;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new profile from the current design. The new metadata gets a new Guid, both
        /// timestamps set to now in UTC, and the label's part id and app name. An empty or
        /// cancelled name adds nothing.
        /// </summary>
        public void AddProfileName()
        {
            bool showBlankLineWarning = CheckAnyBlankLines();
            // The blank-line check runs before the dialog opens, so the dialog can show its
            // warning.
            AddProfileControl control = new AddProfileControl(this, showBlankLineWarning);
            if(_uiService.Show(control, Resources.Create_Part_Profile) )
            {
                string profileName = control.ProfileName;
                if(string.IsNullOrEmpty(profileName) )
                {
                    return;
                }            
                
                ProfileMetadata profileMetaData = new ProfileMetadata
                {
                    ProfileName = profileName,
                    ProfileId = Guid.NewGuid(),
                    LastSavedDateTimeUTC = DateTime.UtcNow,
                    LastUsedDateTimeUTC = DateTime.UtcNow,
                    PartId = _labelDesignFile.PartInfo.Id,
                    AssociatedAppId = _labelDesignFile.AppName
                };

                var newMetaDataViewModel = new ProfilesToolbarDropdownViewModel();
                newMetaDataViewModel.ProfileName = profileName;
                newMetaDataViewModel.ProfileId = profileMetaData.ProfileId;

                ProfilesDropDownViewmodels.Add(newMetaDataViewModel);
                // The profile is saved before it is selected. The selection change then runs from
                // inside a save command, so OnSelectedProfileChanged skips the compatibility
                // check.
                AddProfileName(profileMetaData);
                SelectedProfileVM = newMetaDataViewModel;
                SetUIListOfProfiles();
            }      
        }

        /// <summary>
        /// Decides between Save and Save As. With No Profile selected, only Save As makes sense.
        /// Otherwise the blank-line and compatibility checks decide: cancel does nothing, a plain
        /// save overwrites the selected profile, and a hard stop or the user's choice leads to Save
        /// As.
        /// </summary>
        public void SaveProfileCommandExecute(object obj)
        {
            if (SelectedProfileVM.IsNoProfile)
            {
                SaveAsToProfileCommandExecute(obj);
            }

            else
            {
                bool shouldSaveProfile;
                bool isSave = EvaluateSaveProfileErrorsAndFindSaveState(out shouldSaveProfile);

                if (shouldSaveProfile)
                {
                    if (isSave)
                    {
                        SaveProfile();
                        LogAnalyticsForSavingProfile(obj?.ToString());
                    }
                    else
                    {
                        SaveAsToProfileCommandExecute(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Analytics only. Every failure is swallowed so saving is never interrupted.
        /// </summary>
        private void LogAnalyticsForSavingProfile(string savingFrom)
        {
            try
            {
                var analytics = TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current);
                if (savingFrom != null)
                {
                    analytics.TrackEvent("Profiles. Profile saved", savingFrom.ToString(), null);
                }

                // GetLabelsInProfile returns the highest label index kept in a profile (0 to 2),
                // so adding 1 gives a count. Example: the highest printable label number is 5,
                // which gives min(2,5)=2 and a reported count of 3.
                int numberOfLabelsInProfile = GetLabelsInProfile(_labelDesignFile.UDFDesign) + 1;
                // CheckAreUniqueLinesInProfile is given the index again. It returns true when any
                // line differs from the first line of its region, and true is reported as "no".
                var uniqueLines = CheckAreUniqueLinesInProfile(_labelDesignFile, numberOfLabelsInProfile - 1) ? "no" : "yes";
                analytics.TrackEvent("Profiles. Profile contents", $"Labels in Profile: {numberOfLabelsInProfile}, Unique Line Attributes: {uniqueLines}", null);
            }
            catch { }
        }

        /// <summary>
        /// Marks the selected entry modified and shows Save. This also works with no selection,
        /// which only shows the button.
        /// </summary>
        public void SetProfileDirty()
        {
            if (SelectedProfileVM != null)
            {
                SelectedProfileVM.IsModified = true;
            }
            SaveButtonVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns false only when the blank-line dialog is cancelled. If the user turned the
        /// dialog off in common settings, blank lines still log an analytics event but the save
        /// goes ahead without asking.
        /// </summary>
        public bool EvaluateSaveProfileForBlankLines()
        {
            bool shouldSaveProfile = true;
            if (CheckAnyBlankLines() && !_hasAlreadyShownBlankLabelWarning)
            {
                if (_commonSettings.IsShowProfileBlankLinesWindow)
                {
                    BlankLabelWarningDialog warningDialog = new BlankLabelWarningDialog();
                    if (_uiService.Show(warningDialog, Resources.Part_Profile))
                    {
                        _hasAlreadyShownBlankLabelWarning = true;
                        if (warningDialog.IsShowProfileBlankLineWarning)
                        {
                            // Ticking the option in the dialog turns the warning off permanently.
                            // It is saved to storage right away, so other sessions reading these
                            // settings see it.
                            _commonSettings.IsShowProfileBlankLinesWindow = false;
                            _commonSettings.SaveToStorage();
                        }
                    }
                    else
                    {
                        shouldSaveProfile = false;
                        return shouldSaveProfile;
                    }
                }
                try
                {
                    TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current).TrackEvent("Profiles. Errors in applying profile", "Blank Lines Warning", null);
                }
                catch { }
            }
            return shouldSaveProfile;
        }         
#endregion

#region Internal/Private Methods
        /// <summary>
        /// Returns true when an entry with the same name, compared in upper case, already exists.
        /// Callers negate it to test that a name is new.
        /// </summary>
        internal bool IsUniqueProfileName(string profileName)
        {
            return ProfilesDropDownViewmodels.Any(x => x.ProfileName.ToUpper() == profileName.ToUpper());
        }

        internal bool IsValidProfileName(string profileName)
        {
            // Builds a regex character class from the characters the platform rejects in file
            // names. Regex.Escape keeps characters such as '|' or '*' literal inside the brackets.
            string invalid = new string(System.IO.Path.GetInvalidFileNameChars());
            Regex regex = new Regex("[" + Regex.Escape(invalid) + "]");
            if (regex.IsMatch(profileName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts by name, then stable-sorts on !IsNoProfile. false orders before true, so No
        /// Profile comes first and the rest stay alphabetical. The backing field is written
        /// directly, so the setter's reference check cannot suppress the notification.
        /// </summary>
        private void SetUIListOfProfiles()
        {
            _profilesDropDownViewmodels = _profilesDropDownViewmodels.OrderBy(i => i.ProfileName).ToList().OrderBy(i => !i.IsNoProfile).ToList();
            NotifyPropertyChanged(nameof(ProfilesDropDownViewmodels));
        }

        /// <summary>
        /// The return value means "plain save": true saves, false with shouldSaveProfile true means
        /// Save As, and shouldSaveProfile false means do nothing. Example: no compatibility
        /// messages and no hard stop give true and true, so SaveProfile runs.
        /// </summary>
        private bool EvaluateSaveProfileErrorsAndFindSaveState(out bool shouldSaveProfile)
        {
            shouldSaveProfile = true;
            // Metadata is looked up by display name, so the dropdown name must match the database
            // entry.
            ProfileMetadata metadata = _profilesDBManager.GetSelectedProfileMetadata(SelectedProfileVM.ProfileName);
            ProfileDesignFile profileDesignFile = metadata?.GetProfileDesignFile();
            bool isSaveAs = false;
            bool isSave = false;
            // The blank-line prompt runs first. Cancelling it returns before the compatibility
            // check and its wait state.
            shouldSaveProfile = EvaluateSaveProfileForBlankLines();
            if (!shouldSaveProfile)
            {
                return false;
            }
            if (!EvaluateSaveProfileForErrors(profileDesignFile, _labelDesignFile, out isSaveAs, out isSave))
            {
                shouldSaveProfile = false;
            }
            if (isSaveAs)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overwrites the selected profile with the current design. It then resets the dirty flag,
        /// the save button and the blank-line flag, closes the dropdown and notifies listeners.
        /// </summary>
        private void SaveProfile()
        {
            ProfileMetadata profileMetaData = _profilesDBManager.GetSelectedProfileMetadata(SelectedProfileVM.ProfileName);
            AddProfileName(profileMetaData);

            IsProfilesDropDownOpen = false;
            SelectedProfileVM.IsModified = false;
            SaveButtonVisibility = Visibility.Collapsed;
            _hasAlreadyShownBlankLabelWarning = false;
            RaiseProfileSelectionsChanged();
        }

        /// <summary>
        /// Returns false only when the user cancels a dialog. A hard stop forces Save As even after
        /// the user clicked OK. If the check throws, the error is logged and true is returned, with
        /// isSaveAs left false.
        /// </summary>
        private bool EvaluateSaveProfileForErrors(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, out bool isSaveAs, out bool isSave)
        {
            isSave = false;
            isSaveAs = false;
            bool hardStop = false;
            List<String> errorMessages = new List<String>();
            StringBuilder errorMessage = new StringBuilder();
            using (WaitStateManager.StartWaitState())
            {
                try
                {
                    ApplyProfileHandler.SavingProfileIsCompatibleWithLabelFile(profileDesignFile, labelDesignFile, out errorMessages, out hardStop, out var showErrorIconAndMessage);
                    if (errorMessages.Any())
                    {
                        // Messages are joined with line breaks between them but none after the
                        // last one.
                        for (int i = 0; i < errorMessages.Count; i++)
                        {
                            string message = errorMessages[i];
                            if (i == (errorMessages.Count - 1))
                            {
                                errorMessage.Append(message);
                            }
                            else
                            {
                                errorMessage.AppendLine(message);
                            }
                        }

                        // The OK/Cancel warning box offers no Save As. The custom dialog can also
                        // send the user to Save As when they decline.
                        if (showErrorIconAndMessage)
                        {
                            var messageResult = _uiService.ShowMessage(errorMessage.ToString(), Resources.Part_Profile, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                            if (messageResult == MessageBoxResult.OK)
                            {
                                isSave = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            SaveProfileWarningDialog warningDialog = new SaveProfileWarningDialog();
                            warningDialog.SaveProfileWarningText = errorMessage.ToString();
                            if (_uiService.Show(warningDialog, Resources.Part_Profile))
                            {
                                isSave = true;
                            }
                            else
                            {
                                if (warningDialog.ShowSaveAsDialog)
                                {
                                    isSaveAs = true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // Checked only when no dialog was cancelled, since cancelling returns earlier.
                    if (hardStop)
                    {
                        isSaveAs = true;
                        isSave = false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("An issue occurred while saving profile", ex);
                }
                return true;
            }
        }

        /// <summary>
        /// Checks label indices 0 to min(2, highest printable label number), inclusive. Example:
        /// highest 5 gives indices 0, 1 and 2. Returns true on the first zone line whose text is
        /// the empty string. First() throws when the design has no regions.
        /// </summary>
        private bool CheckAnyBlankLines()
        {
            int numLines = _labelDesignFile.UDFDesign.Regions.Select(r => r.LabelContents.LastPrintableLabelNbr).OrderByDescending(i => i).First();
            foreach (var region in _labelDesignFile.UDFDesign.Regions)
            {
                // Each region is indexed up to the maximum taken across all regions, not its own
                // last label.
                for (int i = 0, labelCount = Math.Min(2, numLines); i <= labelCount; i++)
                {
                    if (region.LabelContents[i].LabelEntities.OfType<ZoneContainerEntity>().Any(x => x.LabelEntities.OfType<RichTextEntity>().Any(a => a.Value.Text == string.Empty)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing while initialising. For No Profile it clears the factory state, the label's
        /// profile id and the previous entry's dirty flag, then records the part so later
        /// initialisation will not auto-pick a profile. For a real profile it records the use and
        /// starts the delayed evaluation.
        /// </summary>
        private void OnSelectedProfileChanged(ProfilesToolbarDropdownViewModel previousSelectedViewModel)
        {
            if (_isInitializing) { return; }
            if (SelectedProfileVM.IsNoProfile)
            {
                SelectedProfileDesign = null;
                LabelContentFactory.UpdateProfileDesign(null, ColorType.FULL_COLOR);
                LabelContentFactory.UpdateProfileDocumentLabelProperties(null);
                LabelContentFactory.UpdateMappedZoneIds(null);
                _labelDesignFile.AssociatedProfileId = Guid.Empty;
                previousSelectedViewModel.IsModified = false;
                // This list is what InitializeControlFromDesign checks before choosing a profile
                // for the part automatically. ApplyProfileWrapper removes the part again.
                _profilesDBManager.AddPartIdToNoProfileList(_labelDesignFile.PartInfo.Id);
                RaiseProfileSelectionsChanged();

                SendAnalyticsChangedToNoProfile();
            }
            else
            {
                try
                {
                    // Removing before adding keeps exactly one subscription, even if an earlier
                    // evaluation never completed.
                    _profileSelectionEvaluationFinished -= ProfileSelectionEvaluationCompleted;
                    _profileSelectionEvaluationFinished += ProfileSelectionEvaluationCompleted;

                    ProfileMetadata selectedProfileMetaData = ListOfProfileMetadataFiles.Where(p => p.ProfileName == SelectedProfileVM.ProfileName).FirstOrDefault();
                    // Last-used time is stored before evaluation. The most-recent pick in
                    // InitializeControlFromDesign sees this profile even if the user then rejects
                    // it.
                    selectedProfileMetaData.LastUsedDateTimeUTC = DateTime.UtcNow;
                    selectedProfileMetaData.SaveToDatabase();

                    ProfileDesignFile tempDesignFile = selectedProfileMetaData?.GetProfileDesignFile();

                    // Detects whether the change came from one of the save commands by searching
                    // the current stack trace text for their method names. In that case
                    // compatibility is not evaluated, and default event args are raised instead.
                    bool isSaveSource = Environment.StackTrace.Contains(nameof(SaveAsToProfileCommandExecute)) || Environment.StackTrace.Contains(nameof(SaveProfileCommandExecute));
                    _splashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
                    _splashScreenHelper.Show(() => CenteredCircularProgressBar.Create(Resources.ExtensionManipulateDesign_EvaluatingData));
                    // The timer tick runs after this setter call has returned. By then
                    // SelectedProfileVM already holds the new value and the splash has been shown.
                    DelayedAction(250, (o, a) => EvaluateSelectedProfileForErrors(previousSelectedViewModel, tempDesignFile, !isSaveSource));
                }
                catch (Exception ex)
                {
                    // Same fallbacks as in initialisation. Here, though, falling back to No
                    // Profile runs this handler again through the setter.
                    if (ex is System.IO.FileNotFoundException)
                    {
                        SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.IsNoProfile).FirstOrDefault();
                        SelectedProfileDesign = null;
                    }
                    else if (ex is NullReferenceException)
                    {
                        _profilesDBManager.InitializeProfilesDirectoryAndDb();
                    }
                    else
                    {
                        _logger.Error("An issue occurred when the selected Profile was changed.", ex);
                    }
                }
            }
        }

        private static void SendAnalyticsChangedToNoProfile()
        {
            try
            {
                TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current)?.TrackEvent("Profiles. Profile removed from label", "TRUE");
            }
            catch { }
        }

        /// <summary>
        /// Gathers every rich-text line from labels 0 through the given index in each region.
        /// Returns true as soon as a line is not visually equivalent to the first line of its
        /// region. Regions with one line or none never return true.
        /// </summary>
        private static bool CheckAreUniqueLinesInProfile(LabelDesignFile labelDesignFile, int numberOfLabelsInProfile)
        {
            foreach (var region in labelDesignFile.UDFDesign.Regions)
            {
                List<RichTextEntity> allLines = new List<RichTextEntity>();
                for (int i = 0; i < numberOfLabelsInProfile + 1; i++)
                {
                    allLines.AddRange(region.LabelContents[i].LabelEntities.OfType<RichTextEntity>());
                }
                
                for (int i = 1; i < allLines.Count; i++)
                {
                    if (!allLines[0].IsVisuallyEquivalent(allLines[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The finally block always closes the splash and raises the completion event, even when
        /// evaluation is skipped or throws. Without it, the delayed apply step would not be reached
        /// after a successful check.
        /// </summary>
        private void EvaluateSelectedProfileForErrors(ProfilesToolbarDropdownViewModel previousSelection, ProfileDesignFile profileDesignFile, bool executeEvaluation)
        {
            ProfileEvaluationEventArgs eventArgs = new ProfileEvaluationEventArgs();
            using (WaitStateManager.StartWaitState())
            {
                try
                {
                    if (executeEvaluation)
                    {
                        eventArgs = ApplyProfileHandler.SelectedProfileIsCompatibleWithLabelFile(profileDesignFile, _labelDesignFile);
                        eventArgs.PreviousProfileSelection = previousSelection;
                    }
                }
                finally
                {
                    if (_splashScreenHelper != null)
                    {
                        _splashScreenHelper.Dispose();
                        _splashScreenHelper = null;
                    }
                    _profileSelectionEvaluationFinished?.Invoke(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself first so each evaluation is handled once. If issues are found and
        /// the user declines, or a hard stop occurs, the previous selection is restored and the
        /// profile is not applied.
        /// </summary>
        private void ProfileSelectionEvaluationCompleted(object sender, ProfileEvaluationEventArgs e)
        {
            _profileSelectionEvaluationFinished -= ProfileSelectionEvaluationCompleted;

            if (e.IssuesFound)
            {
                if (!ShowDialogWarningForConflicts(e.ErrorMessageContents, e.IsHardStop))
                {
                    if (e.PreviousProfileSelection != null)
                    {
                        // Writes the backing field to restore the old entry without running
                        // OnSelectedProfileChanged again, then notifies the view.
                        _selectedProfileVM = e.PreviousProfileSelection;
                        NotifyPropertyChanged(nameof(SelectedProfileVM));
                    }
                    return;
                }
            }

            ApplyProfileWrapper();
        }

        /// <summary>
        /// Loads the selected profile's design, pushes it into LabelContentFactory, and removes the
        /// part from the no-profile list. It then schedules ApplyProfileToLabelDesign 250 ms later
        /// behind a new splash.
        /// </summary>
        private void ApplyProfileWrapper()
        {
            try
            {
                using (WaitStateManager.StartWaitState())
                {
                    // Every entry's dirty flag is cleared, not only the previous one, because the
                    // design is about to be replaced by the profile.
                    ClearIsModifiedOnProfiles(ProfilesDropDownViewmodels);

                    ProfileMetadata selectedProfileMetaData = ListOfProfileMetadataFiles.Where(p => p.ProfileName == SelectedProfileVM.ProfileName).FirstOrDefault();
                    SelectedProfileDesign = selectedProfileMetaData?.GetProfileDesignFile();

                    // With no loadable design, the method returns before any factory state or
                    // splash is set up.
                    if (SelectedProfileDesign == null) { return; }

                    LabelContentFactory.UpdateProfileDesign(SelectedProfileDesign.LabelDesignFile.UDFDesign, SelectedProfileDesign.LabelDesignFile.PartInfo.ColorType);
                    LabelContentFactory.UpdateMappedZoneIds(ApplyProfileHandler.MapZoneIds(SelectedProfileDesign.LabelDesignFile.PartInfo, _labelDesignFile.PartInfo));
                    LabelContentFactory.UpdateProfileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties);
                    LabelContentFactory.UpdateLabelFileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties);
                    _profilesDBManager.RemovePartIdFromNoProfileList(_labelDesignFile.PartInfo.Id);

                    _splashScreenHelper = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton);
                    _splashScreenHelper.Show(() => CenteredCircularProgressBar.Create(Resources.ProfilesToolbar_ApplyingProfile));
                    DelayedAction(250, (o, a) => ApplyProfileToLabelDesign());
                }
            }
            catch (Exception ex)
            {
                if (ex is System.IO.FileNotFoundException)
                {
                    SelectedProfileVM = ProfilesDropDownViewmodels.Where(x => x.IsNoProfile).FirstOrDefault();
                    SelectedProfileDesign = null;
                }
                else if (ex is NullReferenceException)
                {
                    _profilesDBManager.InitializeProfilesDirectoryAndDb();
                }
            }
        }        

        private void ClearIsModifiedOnProfiles(List<ProfilesToolbarDropdownViewModel> profilesDropDownViewmodels)
        {
            foreach (var viewModel in profilesDropDownViewmodels)
            {
                viewModel.IsModified = false;
            }
        }

        /// <summary>
        /// The second argument is the hard-stop flag. A hard stop shows an error with only OK and
        /// always returns false. Otherwise an OK/Cancel warning is shown, and the result is true
        /// only for OK. Each message is followed by a blank line.
        /// </summary>
        private bool ShowDialogWarningForConflicts(List<String> errorMessages, Boolean showErrorIconAndMessage)
        {
            StringBuilder errorMessage = new StringBuilder();
            foreach (var message in errorMessages)
            {
                errorMessage.AppendLine(message);
                errorMessage.AppendLine();
            }

            if (showErrorIconAndMessage)
            {
                errorMessage.Append(Resources.Profile_Error_SelectAnother);
                _uiService.ShowMessage(errorMessage.ToString(), Resources.Part_Profile, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            else
            {
                errorMessage.Append(Resources.WantToContinue);
                var result = _uiService.ShowMessage(errorMessage.ToString(), Resources.Part_Profile, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                return result == MessageBoxResult.OK;                
            }
        }

        /// <summary>
        /// Applies the profile design to the live editor surface. Shapes are closed first and the
        /// current object colours are collected before applying. Afterwards undo history is
        /// cleared, cut length is enforced, and the surfaces are rebuilt and written back to the
        /// design.
        /// </summary>
        private void ApplyProfileToLabelDesign()
        {
            try
            {
                if (EditorControl?.EditorSurface == null) { return; }

                EditorControl.EditorSurface.CloseOpenShapes();
                var colorsOnLabelObjects = ApplyProfileHandler.GetColorsForObjects(_labelDesignFile, EditorControl.EditorSurface);
                var profileObjectsNotInLabelDesign = ApplyProfileHandler.ApplyProfileToLabelDesign(
                    SelectedProfileDesign, _labelDesignFile, colorsOnLabelObjects, EditorControl.EditorSurface);
                // The handler reports whether the profile has objects the label lacks. In that
                // case the profile is marked dirty so the user can save it.
                if (profileObjectsNotInLabelDesign)
                {
                    SetProfileDirty();
                }

                EditorControl.EditorSurface.ClearUndoHistory();
                EditorControl.EditorSurface.EnforceCutLength();
                EditorControl.EditorSurface.RecreateLabelSurfaces();
                EditorControl.EditorSurface.UpdateLabelsToUdf();
            }
            finally
            {
                // Runs even when there is no editor surface, so the splash from
                // ApplyProfileWrapper is always closed and listeners are notified.
                if (_splashScreenHelper != null)
                {
                    _splashScreenHelper.Dispose();
                    _splashScreenHelper = null;
                }
                RaiseProfileSelectionsChanged();
            }
        }

        /// <summary>
        /// The analytics event is logged even when the name dialog is cancelled.
        /// </summary>
        private void SaveAsToProfileCommandExecute(object obj)
        {
            AddProfileName();
            LogAnalyticsForSavingProfile(obj?.ToString());
        }

        /// <summary>
        /// The autosize flag is copied onto the label file first, so both the full file and the
        /// abridged copy passed to Save carry it. The saved profile design then replaces the
        /// factory's profile state.
        /// </summary>
        private void AddProfileName(ProfileMetadata profileMetaData)
        {
            _labelDesignFile.IsAutoSizeLabel = EditorControl.EditorSurface.AutoSizeLabel;
            LabelDesignFile labelDesignFile = CreateAbridgedLabelDesignFile(_labelDesignFile);
            SelectedProfileDesign = profileMetaData.Save(labelDesignFile, _labelDesignFile);
            if (SelectedProfileDesign?.LabelDesignFile != null)
            {
                LabelContentFactory.UpdateProfileDesign(SelectedProfileDesign.LabelDesignFile.UDFDesign, SelectedProfileDesign.LabelDesignFile.PartInfo.ColorType);
                LabelContentFactory.UpdateMappedZoneIds(ApplyProfileHandler.MapZoneIds(SelectedProfileDesign.LabelDesignFile.PartInfo, _labelDesignFile.PartInfo));
                LabelContentFactory.UpdateProfileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties);
                LabelContentFactory.UpdateLabelFileDocumentLabelProperties(SelectedProfileDesign.LabelDesignFile.PersistedDocumentLabelProperties);

            }
        }

        /// <summary>
        /// Trims a clone of the design to the labels a profile needs. First, each region drops
        /// labels past index min(2, highest printable label). Then the index of the last distinct
        /// label across all regions is found, and every region is trimmed to it.
        /// </summary>
        private LabelDesignFile CreateAbridgedLabelDesignFile(LabelDesignFile originalLabelDesignFile)
        {
            var udfDesign = originalLabelDesignFile.UDFDesign.Clone(false) as PrintEngine.UDF.Design;
            int lastRegionLabelNbr = 0;
            foreach (var region in udfDesign.Regions)
            {
                int numberOfLabelsInProfile = GetLabelsInProfile(udfDesign);
                for (int i = region.LabelContents.Count() - 1; i > numberOfLabelsInProfile; i--) //clean 0-based
                {
                    var labelContent = region.LabelContents.Find(i);
                    if (labelContent != null)
                    {
                        for (int j = 0; j < labelContent.LabelEntities.Count(); j++)
                        {
                            region.RemoveLabelEntity(labelContent.LabelEntities[j]);
                        }
                        region.LabelContents.Remove(labelContent);
                    }
                }
                if (region.LabelContents.Count() == 1)
                {
                    continue;
                }
                // Compares each adjacent pair of labels. At the first zone in label i that is
                // missing from, or differs from, label i+1, i+1 becomes a candidate. Example:
                // labels 0 and 1 match but 2 differs, which gives 2, so labels 0 to 2 are kept. If
                // all labels match, only label 0 is kept.
                for (int labelIndex = 0; labelIndex < region.LabelContents.Count() - 1; labelIndex++)
                {
                    var firstLabelContent = region.LabelContents.Find(labelIndex);
                    var secondLabelContent = region.LabelContents.Find(labelIndex + 1);
                    if (firstLabelContent != null && secondLabelContent != null)
                    {
                        foreach (var initialZce in firstLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            var secondZce = secondLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == initialZce.ZoneId).FirstOrDefault();
                            if (secondZce == null || !(AreZoneContainerAndChildPropertiesSame(initialZce, secondZce)))
                            {
                                // Keeps the largest candidate over all regions. One region with
                                // distinct labels therefore keeps that many labels in every
                                // region.
                                lastRegionLabelNbr = lastRegionLabelNbr < labelIndex + 1 ? labelIndex + 1 : lastRegionLabelNbr;
                                break;
                            }
                        }
                    }
                }
            }
            foreach (var region in udfDesign.Regions)
            {
                for (int i = region.LabelContents.Count() - 1; i > lastRegionLabelNbr; i--) //clean 0-based
                {
                    var labelContent = region.LabelContents.Find(i);
                    if (labelContent != null)
                    {
                        for (int j = 0; j < labelContent.LabelEntities.Count(); j++)
                        {
                            region.RemoveLabelEntity(labelContent.LabelEntities[j]);
                        }
                        region.LabelContents.Remove(labelContent);
                    }
                }
            }

            // Part info is copied from the editor surface, not from the original file. It is
            // assigned again after the header copy, so it is the value the file ends up with.
            LabelPartInfo labelPartInfo = new LabelPartInfo(EditorControl.EditorSurface.PartInfo);
            LabelDesignFile labelDesignFile = new LabelDesignFile(labelPartInfo, udfDesign, originalLabelDesignFile.AllowFreeFormText);
            labelDesignFile.CopyHeaderDataFromDesign(originalLabelDesignFile);
            labelDesignFile.PartInfo = labelPartInfo;
            labelDesignFile.IsAutoSizeLabel = EditorControl.EditorSurface.AutoSizeLabel;
            return labelDesignFile;
        }

        private bool AreZoneContainerAndChildPropertiesSame(ZoneContainerEntity firstZoneContainer, ZoneContainerEntity secondZoneContainer)
        {
            if (firstZoneContainer.Rotation != secondZoneContainer.Rotation || firstZoneContainer.FixedLineCount != secondZoneContainer.FixedLineCount || firstZoneContainer.VerticalAlignment != secondZoneContainer.VerticalAlignment || firstZoneContainer.IsWiremarked != secondZoneContainer.IsWiremarked)
            {
                return false;
            }
            else
            {
                if (firstZoneContainer.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                {
                    var zoneLine = firstZoneContainer.LabelEntities.OfType<RichTextEntity>().Where(l => l.LineNumber == 0).FirstOrDefault();
                    var otherZoneLine = secondZoneContainer.LabelEntities.OfType<RichTextEntity>().Where(l => l.LineNumber == 0).FirstOrDefault();
                    if (!ApplyProfileHandler.AreLinePropertiesTheSame(zoneLine, otherZoneLine))
                    {
                        return false;
                    }
                }
                else
                {
                    if (firstZoneContainer.LabelEntities.Count != secondZoneContainer.LabelEntities.Count)
                    {
                        return false;
                    }
                    foreach (var firstZoneLine in firstZoneContainer.LabelEntities.OfType<RichTextEntity>())
                    {
                        var otherZoneLine = secondZoneContainer.LabelEntities.OfType<RichTextEntity>().Where(l => l.LineNumber == firstZoneLine.LineNumber).FirstOrDefault();
                        if (otherZoneLine == null || !ApplyProfileHandler.AreLinePropertiesTheSame(firstZoneLine, otherZoneLine))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the highest label index kept in a profile, at most 2. It uses the largest last
        /// printable label number over all regions. With no regions, First() throws.
        /// </summary>
        private int GetLabelsInProfile(Design design)
        {
            int numLines = design.Regions.Select(r => r.LabelContents.LastPrintableLabelNbr).OrderByDescending(i => i).First();

            return Math.Min(2, numLines);
        }

        /// <summary>
        /// A one-shot WinForms timer. The first Tick handler disables the timer before the action
        /// runs, so the action runs once, on the UI thread, after at least msDelayed milliseconds.
        /// </summary>
        private void DelayedAction(int msDelayed, EventHandler action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = msDelayed };
            timer.Tick += (o, e) => timer.Enabled = false;
            timer.Tick += action;
            timer.Enabled = true;
        }   

        /// <summary>
        /// Called after a save, after switching to No Profile, and at the end of every apply
        /// attempt.
        /// </summary>
        private void RaiseProfileSelectionsChanged()
        {
            if (ProfileSelectionChanged != null)
            {
                ProfileSelectionChanged(this, EventArgs.Empty);
            }
        }      

#endregion
    #region INotifyPropertyChanged

        /// <summary>
        /// implementation of the INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires when a specific PropertyChanged event should be triggered.
        /// </summary>
        /// <param name="propName">PropertyName.</param>
        protected virtual void NotifyPropertyChanged(string propName)
        {
            // Raised synchronously on the caller's thread. Binding updates from the delayed steps
            // therefore happen on the UI thread the timer uses.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

    #endregion // INotifyPropertyChanged
    }
}
