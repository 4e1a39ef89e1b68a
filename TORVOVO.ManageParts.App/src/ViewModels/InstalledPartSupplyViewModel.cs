/*
 * Backs the screen that builds a part from the supply installed in a chosen printer. Assigning
 * SelectedPrinter updates the not-smart message, replaces the monitoring session when the printer
 * name changes, rebinds that session in the Ninject kernel, and then calls GetRequiredInfo.
 * GetRequiredInfo reads the installed part from the printer and either fills the string detail
 * properties through UpdateInstalledSupplyInformation or hands an error state to
 * SetSelectedPrinterUIState, which resets all visibility flags and shows one error panel. The
 * refresh command reloads the printer list behind a progress splash and repeats the lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CommonServiceLocator.NinjectAdapter;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls.ProgressBar_Control;
using TORVOVO.Presentation.Helpers;
using ME.MonitoringEngineShared;
using Ninject;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;
using WpfProgressBar = TORVOVO.Presentation.Controls.ProgressBar_Control.CenteredCircularProgressBar;

namespace TORVOVO.ManageParts.App.ViewModels
{
	/// <summary>
	/// Provides functionality for handling the Installed Supply creation
	/// </summary>
	/// <remarks>
	/// <para>A databinding-supporting class</para>
	/// </remarks>
	public class InstalledPartSupplyViewModel : CustomPartsViewModel
	{
		/// <summary>
		/// Session for the selected printer; it is kept while the same printer name stays selected
		/// and replaced when another name is chosen.
		/// </summary>
		ME.MonitoringEngineShared.MonitoringEngineServiceSession _monitoringEngineServiceSession;
		private readonly IUserInteractionService _uiService;
		/// <summary>
		/// These visibility flags drive the panels and messages; a flag never assigned keeps
		/// Visible, the zero value of Visibility.
		/// </summary>
		private Visibility _installedPartSupplyControlVisibility;
		private Visibility _installedPartSupplyInfoVisibility;
		private Visibility _installedPartSupplyErrorVisibility;
		private Visibility _selectedPrinterManualMessageVisibilityFlash;
		private Visibility _selectedPrinterNotSmartMessageVisibility;
		private Visibility _selectedPrinterUnknownPartVisibility;
		private Visibility _selectedPrinterUnknownPartSolutionVisibility;
		private PartViewModel _selectedPart;
		private System.Windows.Input.ICommand _refreshInstalledSupplyInfoCommand;
		private RelayCommand<PartViewModel> _createCommand;
		private PrinterListSource _printersSource;
		private PrinterComboBoxModel _selectedPrinter;
		private string _partName;
		private string _partType;
		private string _partWidth;
		private string _partLength;
		private string _partColumns;
		private string _partRows;

		public InstalledPartSupplyViewModel() : base(LocalizedResources.CreatePart_FromInstalledSupply, "btnCreatePartFromInstalledSupply")
		{
			// Detected printers are cleaned up before the list source is built, and
			// GetPrintersList is given to it as the filter for what it lists.
			PrinterServicesWrapper.CleanupDetectedPrinters();
			PrintersSource = new PrinterListSource(PrinterServicesWrapper, GetPrintersList);
			// The whole installed-supply panel starts collapsed and is shown once a printer's part
			// has been processed.
			InstalledPartSupplyControlVisibility = Visibility.Collapsed;
			this._uiService = BWServiceLocator.Current.GetUserInteractionService();
			// The Prism command wraps an async void method, so executing it returns before the
			// refresh finishes.
			this.RefreshInstalledSupplyInfoCommand = new Prism.Commands.DelegateCommand(this.RefreshInstalledSupplyInfo);
		}


		/// <summary>
		/// InstalledPartSupplyControlVisibility property
		/// </summary>
		public Visibility InstalledPartSupplyControlVisibility
		{
			get
			{
				return _installedPartSupplyControlVisibility;
			}

			set
			{
				if (value == _installedPartSupplyControlVisibility)
					return;
				_installedPartSupplyControlVisibility = value;
				RaisePropertyChanged(nameof(InstalledPartSupplyControlVisibility));
			}
		}

		/// <summary>
		/// InstalledPartSupplyInfoVisibility property
		/// </summary>
		public Visibility InstalledPartSupplyInfoVisibility
		{
			get
			{
				return _installedPartSupplyInfoVisibility;
			}

			set
			{
				if (value == _installedPartSupplyInfoVisibility)
					return;
				_installedPartSupplyInfoVisibility = value;
				RaisePropertyChanged(nameof(InstalledPartSupplyInfoVisibility));
			}
		}

		/// <summary>
		/// InstalledPartSupplyErrorVisibility property
		/// </summary>
		public Visibility InstalledPartSupplyErrorVisibility
		{
			get
			{
				return _installedPartSupplyErrorVisibility;
			}

			set
			{
				if (value == _installedPartSupplyErrorVisibility)
					return;
				_installedPartSupplyErrorVisibility = value;
				RaisePropertyChanged(nameof(InstalledPartSupplyErrorVisibility));
			}
		}

		/// <summary>
		/// SelectedPrinterManualMessageVisibiltyFlash property
		/// </summary>
		public Visibility SelectedPrinterManualMessageVisibiltyFlash
		{
			get
			{
				return _selectedPrinterManualMessageVisibilityFlash;
			}

			set
			{
				if (value == _selectedPrinterManualMessageVisibilityFlash)
					return;
				_selectedPrinterManualMessageVisibilityFlash = value;
				RaisePropertyChanged(nameof(SelectedPrinterManualMessageVisibiltyFlash));
			}
		}

		/// <summary>
		/// SelectedPrinterNotSmartMessageVisibility property
		/// </summary>
		public Visibility SelectedPrinterNotSmartMessageVisibility
		{
			get
			{
				return _selectedPrinterNotSmartMessageVisibility;
			}

			set
			{
				if (value == _selectedPrinterNotSmartMessageVisibility)
					return;
				_selectedPrinterNotSmartMessageVisibility = value;
				RaisePropertyChanged(nameof(SelectedPrinterNotSmartMessageVisibility));
			}
		}

		/// <summary>
		/// SelectedPrinterUnknownPartVisibility property
		/// </summary>
		public Visibility SelectedPrinterUnknownPartVisibility
		{
			get
			{
				return _selectedPrinterUnknownPartVisibility;
			}

			set
			{
				if (value == _selectedPrinterUnknownPartVisibility)
					return;
				_selectedPrinterUnknownPartVisibility = value;
				RaisePropertyChanged(nameof(SelectedPrinterUnknownPartVisibility));
			}
		}

		/// <summary>
		/// SelectedPrinterUnknownPartSolutionVisibility property
		/// </summary>
		public Visibility SelectedPrinterUnknownPartSolutionVisibility
		{
			get
			{
				return _selectedPrinterUnknownPartSolutionVisibility;
			}

			set
			{
				if (value == _selectedPrinterUnknownPartSolutionVisibility)
					return;
				_selectedPrinterUnknownPartSolutionVisibility = value;
				RaisePropertyChanged(nameof(SelectedPrinterUnknownPartSolutionVisibility));
			}
		}

		/// <summary>
		/// SelectedPart property
		/// </summary>
		public PartViewModel SelectedPart
		{
			get
			{
				return _selectedPart;
			}
			set
			{
				if (Equals(value, _selectedPart))
				{
					return;
				}

				_selectedPart = value;
				RaisePropertyChanged(nameof(SelectedPart));
				RaisePropertyChanged(nameof(HasSelectedPart));
			}
		}

		/// <summary>
		/// RefreshInstalledSupplyInfoCommand property
		/// </summary>
		public System.Windows.Input.ICommand RefreshInstalledSupplyInfoCommand
		{
			get
			{
				return _refreshInstalledSupplyInfoCommand;
			}
			set
			{
				if (Equals(value, _refreshInstalledSupplyInfoCommand))
				{
					return;
				}

				_refreshInstalledSupplyInfoCommand = value;
				RaisePropertyChanged(nameof(RefreshInstalledSupplyInfoCommand));
			}
		}

		/// <summary>
		/// Indicates whether or not this instance currently has a selected part
		/// </summary>
		public bool HasSelectedPart => SelectedPart != null;

		/// <summary>
		/// Gets or sets relay command for the creation
		/// </summary>
		public RelayCommand<PartViewModel> CreateCommand
		{
			get
			{
				return _createCommand;
			}
			set
			{
				if (Equals(value, _createCommand))
				{
					return;
				}

				_createCommand = value;
				RaisePropertyChanged(nameof(CreateCommand));
			}
		}

		/// <summary>
		/// Gets or sets the selection counter to uniquely identify each Part selection event
		/// </summary>
		public int PartSelectionCounter { get; set; }

		/// <summary>
		/// Gets or sets the source of the printers to select from.
		/// </summary>
		public PrinterListSource PrintersSource
		{
			get
			{
				return _printersSource;
			}
			set
			{
				// Unlike the other setters, this one raises PropertyChanged even when the same
				// source is assigned again.
				_printersSource = value;
				RaisePropertyChanged(nameof(PrintersSource));
			}
		}

		/// <summary>
		/// Gets or sets the selected Printer
		/// </summary>
		public PrinterComboBoxModel SelectedPrinter
		{
			get { return _selectedPrinter; }
			set
			{
				// Order matters: the not-smart flag is set first, then the session is swapped, and
				// GetRequiredInfo runs last so it reads the new printer; assigning null only hides
				// the not-smart message and leaves any running session alone.
				_selectedPrinter = value;
				string selectedPrinterName = _selectedPrinter?.PrinterName;

				if (_selectedPrinter != null)
				{
					// Any non-null printer whose id is not among SmartPrinterIds shows the
					// not-smart message.
					if (PrintersSource.PrinterServicesWrapper.SmartPrinterIds.Contains(_selectedPrinter.PrinterId))
					{
						SelectedPrinterNotSmartMessageVisibility = Visibility.Collapsed;
					}
					else 
					{
						SelectedPrinterNotSmartMessageVisibility = Visibility.Visible;
					}
				}
				else 
				{
					SelectedPrinterNotSmartMessageVisibility = Visibility.Collapsed;
				}

				// Stops the old session only when a non-null printer with a different name is
				// chosen; choosing the same name again keeps it running.
				if (_monitoringEngineServiceSession != null && value != null && _monitoringEngineServiceSession.PrinterName != selectedPrinterName)
				{
					_monitoringEngineServiceSession.Stop();
					_monitoringEngineServiceSession = null;
				}

				// A new session starts only when none is running and the printer can be monitored,
				// and the WinUSB driver check runs before monitoring starts.
				if (_monitoringEngineServiceSession == null && value != null && PrinterServicesWrapper.CanThisPrinterBeMonitored(selectedPrinterName))
				{
					PrinterServicesWrapper.CheckForWinUSBDriverInstallation(selectedPrinterName, this._uiService);
					_monitoringEngineServiceSession = PrinterServicesWrapper.StartMonitoringThisPrinter(selectedPrinterName);
					// The binding reads the field through a lambda, so each later resolution of
					// MonitoringEngineServiceSession returns whatever the field holds at that
					// time.
					if (BWServiceLocator.Current is NinjectServiceLocator ninjectServiceLocator)
					{
						ninjectServiceLocator.Kernel.Rebind<MonitoringEngineServiceSession>()
							.ToMethod(x => _monitoringEngineServiceSession);
					}
				}

				if (value != null)
					GetRequiredInfo();

				RaisePropertyChanged(nameof(SelectedPrinter));
			}
		}

		public string PartName
		{
			get
			{
				return _partName;
			}
			set
			{
				if (value == _partName)
				{
					return;
				}

				_partName = value;
				RaisePropertyChanged(nameof(PartName));
			}
		}

		public string PartType
		{
			get
			{
				return _partType;
			}
			set
			{
				if (value == _partType)
				{
					return;
				}

				_partType = value;
				RaisePropertyChanged(nameof(PartType));
			}
		}

		public string PartWidth
		{
			get
			{
				return _partWidth;
			}
			set
			{
				if (value == _partWidth)
				{
					return;
				}

				_partWidth = value;
				RaisePropertyChanged(nameof(PartWidth));
			}
		}

		public string PartLength
		{
			get
			{
				return _partLength;
			}
			set
			{
				if (value == _partLength)
				{
					return;
				}

				_partLength = value;
				RaisePropertyChanged(nameof(PartLength));
			}
		}

		public string PartColumns
		{
			get
			{
				return _partColumns;
			}
			set
			{
				if (value == _partColumns)
				{
					return;
				}

				_partColumns = value;
				RaisePropertyChanged(nameof(PartColumns));
			}
		}

		public string PartRows
		{
			get
			{
				return _partRows;
			}
			set
			{
				if (value == _partRows)
				{
					return;
				}

				_partRows = value;
				RaisePropertyChanged(nameof(PartRows));
			}
		}

		/// <summary>
		/// Does nothing when there is no wrapper or no printer by that name. A missing part, or one
		/// whose id matches the fixed id string, gives UnknownPart; the flash check gives
		/// NotSmartFlash; otherwise the part becomes SelectedPart and its details are shown.
		/// </summary>
		private void GetRequiredInfo()
		{
			// A null printer becomes an empty name for the lookups below.
			string selectedPrinterName = SelectedPrinter == null ? "" : SelectedPrinter.PrinterName;
			
			if (PrinterServicesWrapper != null)
			{
				IPrinter printer = PrinterServicesWrapper.GetPrinterByName(selectedPrinterName);
				if (printer == null)
					return;

				var guidUnknownPartId = "e56ea511-ee5e-4fda-9acc-ff5844ce9bd5";

				// Get the currently selected printer's part, if any exist
				var labelPartsInfo = PrinterServicesWrapper.GetPartFromPrinter(selectedPrinterName);
				var printerInfo = StandardPartsDatabase.GetPrinterTypeInfoByName(printer.PrinterInfo.DriverName);
				
				if (labelPartsInfo != null)
				{
					// Checked before any other handling of the part, so in this state the printer
					// type is not added and no details are shown.
					if(IsFlashSubstrateManualVisibilityEnabled(labelPartsInfo.SubstrateMode) == true)
					{
						SetSelectedPrinterUIState(PrinterErrorState.NotSmartFlash);

						return;
					}

					// Populate the printer type info from the driver name
					if (!labelPartsInfo.PrinterTypes.Any(x => x.Id == printerInfo.Id))
					{
						// The Any check on Id keeps the printer type from being listed twice on
						// the part.
						labelPartsInfo.PrinterTypes.Add(printerInfo);
					}

					// The Id is compared through its trimmed string form, so only an exact textual
					// match with the fixed id routes to the unknown-part state.
					if (labelPartsInfo.Id.ToString().Trim() != guidUnknownPartId)
					{
						var installedPart = new PartViewModel(labelPartsInfo);

						// Update the UI with the retrieved part info
						SelectedPart = installedPart;
						// SelectedPart must be set first, because UpdateInstalledSupplyInformation
						// reads its fields.
						UpdateInstalledSupplyInformation();
					}
					else
					{
						SetSelectedPrinterUIState(PrinterErrorState.UnknownPart);
					}
				}
				else
				{
					SetSelectedPrinterUIState(PrinterErrorState.UnknownPart);
				}
			}
		}

		/// <summary>
		/// ConfigureAwait(true) resumes on the UI thread, so GetRequiredInfo reads the refreshed
		/// list where bound properties can be set; the closing Yield at Input priority lets pending
		/// input run before the method ends.
		/// </summary>
		private async void RefreshInstalledSupplyInfo()
		{
			await SplashScreenHelper.ShowAsync(ApplicationBase.MainWindowHandleForSingleton, WpfProgressBar.Create, this.PrintersSource.RefreshSource).ConfigureAwait(true);
			GetRequiredInfo();
			await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Input);
		}

		/// <summary>
		/// Example: Width 2, Height 1 and unit text mm give PartWidth "2 mm" and PartLength "1 mm";
		/// note that Height feeds PartLength.
		/// </summary>
		private void UpdateInstalledSupplyInformation()
		{
			InstalledPartSupplyControlVisibility = Visibility.Visible;
			InstalledPartSupplyInfoVisibility = Visibility.Visible;
			// Only the three panel flags change here; the individual message flags keep whatever
			// values they had.
			InstalledPartSupplyErrorVisibility = Visibility.Collapsed;

			PartName = SelectedPart.PartName;
			PartType = SelectedPart.PartType;
			PartWidth = SelectedPart.Width + " " + UnitOfMeasureText;
			PartLength = SelectedPart.Height + " " +  UnitOfMeasureText;
			PartColumns = SelectedPart.Model.ColumnsPerSheet.ToString();
			PartRows = SelectedPart.Model.RowsPerSheet.ToString();
		}

		/// <summary>
		/// Filter handed to PrinterListSource: keeps the printers listed in supportedprinters.xml,
		/// applies the Windows-driver removal, drops special printers, then appends an offline No
		/// Printer entry carrying NOPRINTER_GUID after the filtered printers.
		/// </summary>
		private IEnumerable<PrinterComboBoxModel> GetPrintersList(IEnumerable<PrinterComboBoxModel> printers)
		{
			var supportedPrinters = FilteringPrinters.GetSupportedPrinters(printers.ToList(), "supportedprinters.xml");
			FilteringPrinters.RemovePrintersThatHaveWindowsDriver(supportedPrinters);
			var newPrinters = FilteringPrinters.RemoveSpecialPrinters(supportedPrinters);
			
			newPrinters.Add(new PrinterComboBoxModel
			{
				PrinterName = "No Printer",
				DriverName = "No Printer",
				PrinterId = PrinterComboBoxModel.NOPRINTER_GUID,
				ImageData = PrinterServicesWrapper.GetPrinterImage("PrinterServicesWrapper", PrinterComboBoxModel.NOPRINTER_GUID.ToString()),
				IsDirectPrinter = false,
				Status = PrinterStatus.Offline
			});

			return new ObservableCollection<PrinterComboBoxModel>(newPrinters);
		}

		/// <summary>
		/// True only when the driver-name check on SelectedPrinter passes and substrateMode is 3;
		/// SelectedPrinter must be non-null, since its DriverName is read directly.
		/// </summary>
		private bool IsFlashSubstrateManualVisibilityEnabled(int substrateMode)
		{
			if (PrintEngine.Printing.Common.IsBradyi7500Printer(SelectedPrinter.DriverName) && substrateMode == 3)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// First restores the info layout with every message collapsed; for any state other than
		/// None it then clears the part and its details and switches to the error panel showing
		/// that state's messages. Example: UnknownPart keeps the control panel visible, collapses
		/// the info panel and shows the error panel with both unknown-part messages.
		/// </summary>
		private void SetSelectedPrinterUIState(PrinterErrorState printerErrorState)
		{
			InstalledPartSupplyControlVisibility = Visibility.Visible;
			InstalledPartSupplyInfoVisibility = Visibility.Visible;
			InstalledPartSupplyErrorVisibility = Visibility.Collapsed;

			SelectedPrinterNotSmartMessageVisibility = Visibility.Collapsed;
			SelectedPrinterManualMessageVisibiltyFlash = Visibility.Collapsed;
			SelectedPrinterUnknownPartVisibility = Visibility.Collapsed;
			SelectedPrinterUnknownPartSolutionVisibility = Visibility.Collapsed;

			if (printerErrorState != PrinterErrorState.None)
			{
				// Clearing SelectedPart also raises HasSelectedPart, which becomes false.
				SelectedPart = null;
				PartName = null;
				PartType = null;
				PartWidth = null;
				PartLength = null;
				PartColumns = null;
				PartRows = null;
			}

			switch (printerErrorState)
			{
				case PrinterErrorState.NotSmart:
					InstalledPartSupplyInfoVisibility = Visibility.Collapsed;
					InstalledPartSupplyErrorVisibility = Visibility.Visible;
					SelectedPrinterNotSmartMessageVisibility = Visibility.Visible;
					break;

				case PrinterErrorState.UnknownPart:
					InstalledPartSupplyInfoVisibility = Visibility.Collapsed;
					InstalledPartSupplyErrorVisibility = Visibility.Visible;
					SelectedPrinterUnknownPartVisibility = Visibility.Visible;
					SelectedPrinterUnknownPartSolutionVisibility = Visibility.Visible;
					break;
				case PrinterErrorState.NotSmartFlash:
					InstalledPartSupplyInfoVisibility = Visibility.Collapsed;
					InstalledPartSupplyErrorVisibility = Visibility.Visible;
					SelectedPrinterManualMessageVisibiltyFlash = Visibility.Visible;
					break;
			}
		}
	}
}
