/*
 * Holds a minimum and maximum X-dimension and a barcode width for a dialog. Each value is stored
 * in inches and exposed as a display value, in mils for X-dimensions and in inches or millimetres
 * for width. The display setters divide back into inches. Each change to min or max recomputes a
 * characters-per-unit string from the module count given at construction, then re-checks that min
 * does not exceed max, raising PropertyChanged so bindings refresh. Save and Cancel report the
 * outcome through CloseAction as true or false.
 */
using TORVOVO.Common.Components.Properties;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common.Components.Commands;

namespace TORVOVO.Common.Components.Controls.Barcode_Controls
{
	public class BarcodeMinMaxValuesViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Limits in inches, scaled for display: 0.001 in shows as 1 mil, the QR limit 0.0001 as
		/// 0.1, and 0.5 as 500.
		/// </summary>
		private const double MinXDim = 0.001;
		private const double MinXDimQR = 0.0001;
		private const double MaxXDim = 0.5;

		private bool _enableInputFields;
		private bool _is2DBarcode;
		private bool _isQRBarcode;
		private bool _isMetric;
		private double _barcodeWidthInches;
		private double? _minXDimInches;
		private double? _maxXDimInches;
		private string _minCharsPerUnit;
		private string _maxCharsPerUnit;
		private bool _hasDimensionError;
		private string _dimensionErrorMessage;
		/// <summary>
		/// Modules per encoded character, the divisor used when turning an X-dimension into
		/// characters per unit.
		/// </summary>
		private readonly double _modulesPerCharacter;

		/// <summary>
		/// Set by the host to close the dialog; a null action makes both commands do nothing.
		/// </summary>
		public Action<bool> CloseAction { get; set; }

		public BarcodeMinMaxValuesViewModel(double modulesPerCharacter)
		{
			CancelCommand = new RelayCommand(CancelCommandExecute);
			SaveBarcodeMinMaxValuesCommand = new RelayCommand(SaveCommandExecute);
			// Both X-dimensions are still null here, so both strings start as "0.0" and no
			// dimension error is raised.
			_modulesPerCharacter = modulesPerCharacter;
			UpdateMinCharsPerUnit();
			UpdateMaxCharsPerUnit();
			ValidateDimensions();
		}

		public bool IsMetric
		{
			get => _isMetric;
			set
			{
				// Only an actual unit switch re-announces every unit-dependent property and
				// recomputes the character strings, since those depend on inches versus
				// centimetres.
				if (SetProperty(ref _isMetric, value))
				{
					NotifyPropertyChanged(nameof(CharsPerUnitLabel));
					NotifyPropertyChanged(nameof(BarcodeWidthLabel));
					NotifyPropertyChanged(nameof(XDimDigitsAfterDecimal));
					NotifyPropertyChanged(nameof(WidthDigitsAfterDecimal));
					NotifyPropertyChanged(nameof(MinXDimDisplay));
					NotifyPropertyChanged(nameof(MaxXDimDisplay));
					NotifyPropertyChanged(nameof(BarcodeMinWidthDisplay));
					NotifyPropertyChanged(nameof(BarcodeMaxWidthDisplay));
					NotifyPropertyChanged(nameof(BarcodeWidthDisplayValue));
					NotifyPropertyChanged(nameof(MinXDimDisplayValue));
					NotifyPropertyChanged(nameof(MaxXDimDisplayValue));
					UpdateMinCharsPerUnit();
					UpdateMaxCharsPerUnit();
					ValidateDimensions();
				}
			}
		}

		private double XDimMultiplier => IsMetric ? 1000.0 : 1000.0;
		/// <summary>
		/// Millimetres per inch for width display: 2 in shows as 50.8 in metric.
		/// </summary>
		private double WidthMultiplier => IsMetric ? 25.4 : 1.0;

		public string CharsPerUnitLabel => IsMetric
			? Resources.BarcodeMinMaxValues_CharsPerCm
			: Resources.BarcodeMinMaxValues_CharsPerInch;

		public string BarcodeWidthLabel => IsMetric
			? Resources.BarcodeMinMaxValues_BarcodeWidth + " " + Resources.BarcodeMinMaxValues_Mm
			: Resources.BarcodeMinMaxValues_BarcodeWidth + " " + Resources.BarcodeMinMaxValues_Inches;

		public string MinXDimLabel => Resources.BarcodeMinMaxValues_MinXDim + " " + Resources.BarcodeMinMaxValues_Mils;
		public string MaxXDimLabel => Resources.BarcodeMinMaxValues_MaxXDim + " " + Resources.BarcodeMinMaxValues_Mils;

		public int XDimDigitsAfterDecimal => 2;
		public int WidthDigitsAfterDecimal => IsMetric ? 2 : 3;

		public double MinXDimDisplay => Math.Round((_isQRBarcode ? MinXDimQR : MinXDim) * XDimMultiplier, XDimDigitsAfterDecimal);
		public double MaxXDimDisplay => Math.Round(MaxXDim * XDimMultiplier, XDimDigitsAfterDecimal);
		/// <summary>
		/// Width bounds of 0.2 to 60 inches; in metric these show as 5.08 and 1524 mm.
		/// </summary>
		public double BarcodeMinWidthDisplay => Math.Round(0.2 * WidthMultiplier, WidthDigitsAfterDecimal);
		public double BarcodeMaxWidthDisplay => Math.Round(60.0 * WidthMultiplier, WidthDigitsAfterDecimal);

		public ICommand CancelCommand { get; private set; }
		public ICommand SaveBarcodeMinMaxValuesCommand { get; private set; }
		/// <summary>
		/// Re-announced after every validation so Save bindings can re-query it.
		/// </summary>
		public bool BarcodeValuesAreValid => !HasDimensionError;

		private void CancelCommandExecute(object obj)
		{
			CloseAction?.Invoke(false);
		}

		private void SaveCommandExecute(object obj)
		{
			CloseAction?.Invoke(true);
		}

		private void NotifyValidationChanged()
		{
			NotifyPropertyChanged(nameof(BarcodeValuesAreValid));
		}

		private void ValidateDimensions()
		{
			// A lifted comparison with a null side is false, so the error is raised only when both
			// limits are set and min exceeds max, e.g. 0.02 above 0.01.
			if (_minXDimInches > _maxXDimInches &&
				_minXDimInches.HasValue &&
				_maxXDimInches.HasValue)
			{
				HasDimensionError = true;
				DimensionErrorMessage = Resources.BarcodeMinMaxValues_ErrorState;
			}
			else
			{
				HasDimensionError = false;
				DimensionErrorMessage = "";
			}
			NotifyValidationChanged();
		}

		public bool HasDimensionError
		{
			get => _hasDimensionError;
			private set => SetProperty(ref _hasDimensionError, value);
		}

		public string DimensionErrorMessage
		{
			get => _dimensionErrorMessage;
			private set => SetProperty(ref _dimensionErrorMessage, value);
		}

		public bool EnableInputFields
		{
			get => _enableInputFields;
			set => SetProperty(ref _enableInputFields, value);
		}

		public double BarcodeWidthInches
		{
			get => _barcodeWidthInches;
			set
			{
				// Zero or negative widths are silently ignored and leave the previous value.
				if (value <= 0) return;
				if (SetProperty(ref _barcodeWidthInches, value))
				{
					NotifyPropertyChanged(nameof(BarcodeWidthDisplayValue));
					ValidateDimensions();
				}
			}
		}

		public double? MinXDimInches
		{
			get => _minXDimInches;
			set
			{
				// Null is accepted and clears the limit; non-positive numbers are dropped without
				// notice.
				if (value.HasValue && value.Value <= 0) return;
				if (SetProperty(ref _minXDimInches, value))
				{
					NotifyPropertyChanged(nameof(MinXDimDisplayValue));
					UpdateMinCharsPerUnit();
					ValidateDimensions();
				}
			}
		}

		public double? MaxXDimInches
		{
			get => _maxXDimInches;
			set
			{
				if (value.HasValue && value.Value <= 0) return;
				if (SetProperty(ref _maxXDimInches, value))
				{
					NotifyPropertyChanged(nameof(MaxXDimDisplayValue));
					UpdateMaxCharsPerUnit();
					ValidateDimensions();
				}
			}
		}

		public double BarcodeWidthDisplayValue
		{
			get => Math.Round(_barcodeWidthInches * WidthMultiplier, WidthDigitsAfterDecimal);
			set
			{
				// Converts the displayed unit back to inches, e.g. 50.8 mm becomes 2 in;
				// non-positive results are ignored.
				double parsedValue = value / WidthMultiplier;
				if (parsedValue > 0 && _barcodeWidthInches != parsedValue)
				{
					_barcodeWidthInches = parsedValue;
					NotifyPropertyChanged(nameof(BarcodeWidthDisplayValue));
					NotifyValidationChanged();
					ValidateDimensions();
				}
			}
		}

		public double? MinXDimDisplayValue
		{
			get => _minXDimInches.HasValue
				? Math.Round(_minXDimInches.Value * XDimMultiplier, XDimDigitsAfterDecimal)
				: (double?)null;
			set
			{
				// Mils to inches: entering 10 gives 0.01 in. The field is written directly, so
				// this setter raises its own notifications.
				var newVal = value.HasValue ? value.Value / XDimMultiplier : (double?)null;
				if (_minXDimInches != newVal && !(newVal.HasValue && newVal.Value <= 0))
				{
					_minXDimInches = newVal;
					NotifyPropertyChanged(nameof(MinXDimDisplayValue));
					UpdateMinCharsPerUnit();
					ValidateDimensions();
					// The other limit is re-announced because its validity depends on this one.
					NotifyPropertyChanged(nameof(MaxXDimDisplayValue));
				}
			}
		}

		public double? MaxXDimDisplayValue
		{
			get => _maxXDimInches.HasValue
				? Math.Round(_maxXDimInches.Value * XDimMultiplier, XDimDigitsAfterDecimal)
				: (double?)null;
			set
			{
				var newVal = value.HasValue ? value.Value / XDimMultiplier : (double?)null;
				if (_maxXDimInches != newVal && !(newVal.HasValue && newVal.Value <= 0))
				{
					_maxXDimInches = newVal;
					NotifyPropertyChanged(nameof(MaxXDimDisplayValue));
					UpdateMaxCharsPerUnit();
					ValidateDimensions();
					// Mirrors the minimum setter so both bound fields refresh together.
					NotifyPropertyChanged(nameof(MinXDimDisplayValue));
				}
			}
		}

		public string MinCharsPerUnit
		{
			get => _minCharsPerUnit;
			set => SetProperty(ref _minCharsPerUnit, value);
		}

		public string MaxCharsPerUnit
		{
			get => _maxCharsPerUnit;
			set => SetProperty(ref _maxCharsPerUnit, value);
		}

		public bool Is2DBarcode
		{
			get => _is2DBarcode;
			set => SetProperty(ref _is2DBarcode, value);
		}

		public bool IsQRBarcode
		{
			get => _isQRBarcode;
			set => SetProperty(ref _isQRBarcode, value);
		}

		private void UpdateMinCharsPerUnit()
		{
			MinCharsPerUnit = CalculateCharsPerUnit(_minXDimInches);
		}

		private void UpdateMaxCharsPerUnit()
		{
			MaxCharsPerUnit = CalculateCharsPerUnit(_maxXDimInches);
		}

		private string CalculateCharsPerUnit(double? xDimInches)
		{
			// Missing or non-positive X-dimensions yield "0.0" rather than dividing by them.
			if (!xDimInches.HasValue || xDimInches.Value <= 0)
			{
				return "0.0";
			}
			var multiplier = IsMetric ? 2.54 : 1.0;
			double xDimInUnits = xDimInches.Value * multiplier;
			// With 0.01 in and 11 modules: 1 / 0.11 = 9.09, shown as "9.1" per inch; in metric
			// 0.0254 cm gives 3.58, shown as "3.6" per cm.
			var charsPerUnit = 1.0 / (xDimInUnits * _modulesPerCharacter);
			return Math.Round(charsPerUnit, 1).ToString("F1");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T backingField, T value, [CallerMemberName] string propertyName = null)
		{
			// Uses object.Equals, so boxed values and nulls compare by value and an unchanged
			// value raises no event.
			if (Equals(backingField, value))
			{
				return false;
			}

			backingField = value;
			NotifyPropertyChanged(propertyName);

			return true;
		}

		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
