/*
 * Provides a WPF label editor that adds close and save prompts, edit and zoom command bindings,
 * length limits for continuous labels, and ruler setup to the base editor. TryClose picks its
 * prompt from the registered ParentApplicatonCapabilities, then calls SaveFile and Clear. SaveFile
 * writes a stored file in place. For a file never stored, it raises the bubbling SaveLabel event
 * so an ancestor can handle it. InitEditorControl takes its limits from GetPrinterLengthInfo, and
 * OnLoaded sets up the rulers and queues an autosize pass.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;
	using TORVOVO.Common.Components.Extensions;
	using TORVOVO.Common.Components.Properties;
	using TORVOVO.Core;
	using TORVOVO.Core.Services;
	using TORVOVO.MEF.Contracts;
	using PrintEngine.Common;
	using PrintEngine.LabelEditor;
	using PrintEngine.LabelPartsDB;
	using PrintEngine.LabelShapePropertiesControl;
	using PrintEngine.PrintSource.BitmapThumbnail;

	public class CustomExtensionLabelEditorBase : LabelEditorBase
	{
		/// <summary>
		/// Bubble routing lets a handler on any ancestor element receive SaveLabel raised by this
		/// editor.
		/// </summary>
		public static readonly RoutedEvent SaveLabelEvent =
			EventManager.RegisterRoutedEvent(
				"SaveLabel",
				RoutingStrategy.Bubble,
				typeof(EventHandler<SaveLabelEventArgs>),
				typeof(CustomExtensionLabelEditorBase));

		/// <summary>
		/// Stays null with the parameterless constructor, so ShapePropertiesController can return
		/// null.
		/// </summary>
		private ShapePropertiesController _shapePropertiesController;

		/// <summary>
		/// The parameterless constructor creates no shape properties controller, so Clear has
		/// no controller to dispose for an editor built this way.
		/// </summary>
		public CustomExtensionLabelEditorBase()
		{
		}

		/// <summary>
		/// Created after the base constructor because CreateShapePropertiesController reads
		/// EditorControl.EditorSurface. Since that method is virtual, an override runs before any
		/// derived constructor body.
		/// </summary>
		public CustomExtensionLabelEditorBase(LabelDesignFile labelFile)
			: base(labelFile)
		{
			this._shapePropertiesController = this.CreateShapePropertiesController();
		}

		public CustomExtensionLabelEditorBase(LabelDesignFile labelFile, MetaPartsDatabase metaPartsDB)
			: base(labelFile, metaPartsDB)
		{
			this._shapePropertiesController = this.CreateShapePropertiesController();
		}

		public event EventHandler<SaveLabelEventArgs> SaveLabel
		{
			add
			{
				this.AddHandler(SaveLabelEvent, value);
			}

			remove
			{
				this.RemoveHandler(SaveLabelEvent, value);
			}
		}

		protected ShapePropertiesController ShapePropertiesController
		{
			get
			{
				return this._shapePropertiesController;
			}
		}

		/// <summary>
		/// The nested factory answers every request with null; derived editors can override this to
		/// supply another controller.
		/// </summary>
		protected virtual ShapePropertiesController CreateShapePropertiesController()
		{
			return new ShapePropertiesController(this.EditorControl.EditorSurface, new EmptyShapePropertiesControlFactory());
		}

		/// <summary>
		/// Each path in TryClose that returns true, and ForceClose, ends here; the controller is
		/// disposed before base.Clear runs.
		/// </summary>
		protected override void Clear()
		{
			this._shapePropertiesController?.Dispose();
			base.Clear();
		}

		/// <summary>
		/// Returns true only after Clear has run. A closable editor clears at once. If the parent
		/// cannot save, only an explicit yes closes. Otherwise, true saves, false discards, and any
		/// other result keeps the editor open.
		/// </summary>
		public override bool TryClose()
		{
			if (this.CanClose())
			{
				this.Clear();
				return true;
			}

			var uiService = this.GetUiService();

			bool isSaveOperationSupported = BWServiceLocator.Current.GetInstance<ParentApplicatonCapabilities>().SupportSaveOperation;

			if (!isSaveOperationSupported)
			{
				string closeQuestion = string.Format(
						CultureInfo.CurrentCulture,
						Properties.Resources.LabelEditor_CloseQuestion,
						this.Name);

				bool? answer = uiService.ShowYesNoQuestion(closeQuestion);
				if (answer == true)
				{
					this.Clear();
					return true;
				}

				return false;
			}

			string saveQuestion = string.Format(
						CultureInfo.CurrentCulture,
						Properties.Resources.LabelEditor_WantToSaveDialogQuestion,
						this.Name);

			var result = uiService.ShowQuestion(saveQuestion);

			if (result == true)
			{
				// For a never-stored file, SaveFile returns false after raising SaveLabel, so this
				// close attempt fails and the editor stays open.
				if (this.SaveFile())
				{
					this.Clear();
					return true;
				}

				return false;
			}

			// The editor is cleared without saving; a null result falls through to return false.
			if (result == false)
			{
				this.Clear();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Skips CanClose and every prompt.
		/// </summary>
		public override void ForceClose()
		{
			this.Clear();
		}

		/// <summary>
		/// Returns true only when an existing file was written in place. A new file reports false
		/// even if a SaveLabel handler saved it, because the result is fixed regardless of the
		/// handlers.
		/// </summary>
		public bool SaveFile()
		{
			// The lock is released here and taken again before returning, in both branches.
			this.UnLockFile();

			bool saveSuccessful = false;
			// Runs before both the in-place save and any SaveLabel handler.
			this.SetupThumbnail();
			if (!this.LabelFile.IsStored)
			{
				// File is newly created. Input a new file name.
				SaveLabelEventArgs eventArgs = new SaveLabelEventArgs(SaveLabelEvent, this);
				this.RaiseEvent(eventArgs);

				// It was left in it's original state
				saveSuccessful = false;
			}
			else
			{
				// Save with the original name
				this.LabelFile.Save(this.LabelFile.FilePath);
				// Only this path clears IsModified; the event path leaves it unchanged.
				this.IsModified = false;

				saveSuccessful = true;
			}

			this.LockFile();

			return saveSuccessful;
		}

		protected override void InitEditorControl()
		{
			base.InitEditorControl();

			this.EditorControl.EditorSurface.IsLineMode = !this.LabelFile.AllowFreeFormText;

			// Length limits apply only to continuous parts; other parts keep their existing
			// minimum and maximum.
			if (this.EditorControl.EditorSurface.PartInfo.IsContinuous)
			{
				string printerName;
				// Only an exactly empty driver name falls back to PrinterName. A null driver name
				// is passed on, and GetPrinterLengthInfo treats it as blank.
				if (this.LabelFile.PrinterDriverName != string.Empty)
				{
					printerName = this.LabelFile.PrinterDriverName;
				}
				else
				{
					printerName = this.LabelFile.PrinterName;
				}

				PrinterLengthInfo info = this.GetPrinterLengthInfo(
					this.EditorControl.EditorSurface.PartInfo.ColorType,
					printerName);

				// A null result, from a null database entry, keeps the existing limits; a
				// default-constructed PrinterLengthInfo is applied as-is.
				if (info != null)
				{
					this.EditorControl.EditorSurface.MinLabelLength = info.MinLength;
					this.EditorControl.EditorSurface.MaxLabelLength = info.MaxLength;
				}
			}

			this.EditorControl.EditorSurface.UpdateLayout();
		}

		/// <summary>
		/// Added after the base's bindings. Passing this.Undo_Executed and this.Redo_Executed binds
		/// the virtual methods, so the overrides below run.
		/// </summary>
		protected override void InitCommands()
		{
			base.InitCommands();

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Delete,
				this.DeleteObject_Executed,
				this.DeleteObject_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Cut,
				this.Cut_Executed,
				this.Cut_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Copy,
				this.Copy_Executed,
				this.Copy_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Paste,
				this.Paste_Executed,
				this.Paste_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Undo,
				this.Undo_Executed,
				this.Undo_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				ApplicationCommands.Redo,
				this.Redo_Executed,
				this.Redo_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.DecreaseZoom,
				this.DecreaseZoom_Executed,
				this.DecreaseZoom_CanExecute));

			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.IncreaseZoom,
				this.IncreaseZoom_Executed,
				this.IncreaseZoom_CanExecute));
		}

		/// <summary>
		/// After the base undo, in LabelView only, this calls GoToShape for the first selected
		/// shape; with no selection, nothing more happens. Redo_Executed does the same.
		/// </summary>
		protected override void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			base.Undo_Executed(sender, e);

			if (this.EditorControl.EditorSurface.ViewType == EditorSurfaceViewType.LabelView)
			{
				var selectedShape = this.EditorControl.EditorSurface.GetSelectedShapes().FirstOrDefault();
				if (selectedShape != null)
				{
					this.EditorControl.EditorSurface.GoToShape(selectedShape.OwnerLabelNumber, selectedShape.LabelEntity.ID);
				}
			}
		}

		protected override void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			base.Redo_Executed(sender, e);

			if (this.EditorControl.EditorSurface.ViewType == EditorSurfaceViewType.LabelView)
			{
				var selectedShape = this.EditorControl.EditorSurface.GetSelectedShapes().FirstOrDefault();
				if (selectedShape != null)
				{
					this.EditorControl.EditorSurface.GoToShape(selectedShape.OwnerLabelNumber, selectedShape.LabelEntity.ID);
				}
			}
		}

		protected override void OnLoaded(object sender, RoutedEventArgs e)
		{
			base.OnLoaded(sender, e);

			this.InitEditorRulers();

			// Sometimes, we can get a situation where the rulers are blurry when the label editor loads up.
			// This is because the init of the ruler happens after this OnLoaded.  Ideally, we want to update the scale factor
			// before the visuals show but this is not possible because init values, e.g. label box dimensions, are needed for the
			// scale factor calculations.  The queue below updates the rulers after init and right before the LoadedEvent completes
			// so that no visual is available yet to the user.  
			InvalidateVisualTree(this.EditorControl);
			// BeginInvoke returns at once; the recalculation runs on a later dispatcher pass,
			// after this handler's synchronous UpdateLayout.
			this.Dispatcher.BeginInvoke(
				DispatcherPriority.Render,
				new Action(() =>
				{
					this.EditorControl.EditorSurface.RecalculateAutosizePositions();
				}));

			this.EditorControl.UpdateRulerPosition();

			// Force the visual to update.
			this.EditorControl.UpdateLayout();
		}

		/// <summary>
		/// Picks a printer type, then a length record. For example, ColorTag with printer "P" looks
		/// up "P" by name, then the color-tag thermal entry. A blank name uses the part's first
		/// acceptable printer type with colorType None, giving the standard entry.
		/// </summary>
		protected PrinterLengthInfo GetPrinterLengthInfo(ColorType colorType, string printerName)
		{
			MetaPartsDatabase metaPartsDB = BWServiceLocator.Current.GetMetaPartsDatabase();
			PrinterTypeInfo printerTypeInfo = null;
			// A color-ribbon part, a blank name or the "No Printer" placeholder skips the name
			// lookup.
			if (colorType == ColorType.ColorObjectColorRibbon ||
				string.IsNullOrWhiteSpace(printerName) ||
				printerName == "No Printer")
			{
				// Missing part info or printer types leave printerTypeInfo null, which produces
				// the default result at the end.
				if (this.EditorControl.EditorSurface.PartInfo != null && this.EditorControl.EditorSurface.PartInfo.PrinterTypes != null)
				{
					var info = this.EditorControl.EditorSurface.PartInfo.PrinterTypes.Where(p => p.Name != "MiniMark").FirstOrDefault();

					if (info != null)
					{
						printerTypeInfo = metaPartsDB.GetPrinterTypeInfoById(info.Id);
						// This makes every fallback use the standard-ribbon, no-color-object
						// entry.
						colorType = ColorType.None;
					}
				}
			}
			else
			{
				printerTypeInfo = metaPartsDB.GetPrinterTypeInfoByName(printerName);
			}

			if (printerTypeInfo != null && colorType != ColorType.ColorObjectColorRibbon)
			{
				var lengthDB = BWServiceLocator.Current.GetLabelLengthsDatabase();
				PrinterLengthInfo info;
				// ColorTag and ColorObjectWhiteRibbon share the thermal color-tag entry; other
				// color types get a default object without a lookup.
				switch (colorType)
				{
					case ColorType.ColorTag:
					case ColorType.ColorObjectWhiteRibbon:
						info = lengthDB.GetLengthInfoForPrinter(printerTypeInfo.Id, NumberOfColorObjects.ColorTag, RibbonType.Thermal);
						break;
					case ColorType.None:
						info = lengthDB.GetLengthInfoForPrinter(printerTypeInfo.Id, NumberOfColorObjects.None, RibbonType.Standard);
						break;
					case ColorType.ColorBorder:
						info = lengthDB.GetLengthInfoForPrinter(printerTypeInfo.Id, NumberOfColorObjects.ColorBorder, RibbonType.Standard);
						break;
					default:
						info = new PrinterLengthInfo();
						break;
				}

				// For Syranex TLS PC Link, 6" is the max length that can be used as opposed to the printer type max length.
				// Has to be done here because changes to printer type info breaks other parts of the application.
				if (info != null && string.Compare(printerName, "Syranex TLS PC Link") == 0)
				{
					// string.Compare is case-sensitive, so only the exact printer name gets this
					// cap.
					info.MaxLength = 6;
				}

				return info;
			}

			// Reached when no printer type was found; callers get a default object, not null.
			return new PrinterLengthInfo();
		}

		// cf. https://stackoverflow.com/questions/1464624/is-there-a-way-to-invalidate-all-child-controls-on-form
		private static void InvalidateVisualTree(DependencyObject root)
		{
			// Walks the tree depth-first. Each UIElement has arrange, measure and render
			// invalidated, and visuals that are not UIElements are still descended into.
			if (root is UIElement element)
			{
				element.InvalidateArrange();
				element.InvalidateMeasure();
				element.InvalidateVisual();
			}

			var childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < childrenCount; i++)
			{
				var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
				InvalidateVisualTree(child);
			}
		}

		private void InitEditorRulers()
		{
			// Case-sensitive parse; an unrecognized unit leaves rulerUnit at default(RulerUnit),
			// and any unit but Inch gets the millimetre texts.
			Enum.TryParse(ApplicationBase.EnvironmentForSingleton.UnitOfMeasure, out RulerUnit rulerUnit);

			this.UnitOfMeasure = rulerUnit;
			this.EditorControl.HorizontalRulerControl.MaximumLabelLengthText = Properties.Resources.AutoSizeMaximumLength;
			this.EditorControl.VerticalRulerControl.MaximumLabelLengthText = Properties.Resources.AutoSizeMaximumLength;

			if (rulerUnit == RulerUnit.Inch)
			{
				this.EditorControl.HorizontalRulerControl.CalculatedAutoSizeLabelText = Properties.Resources.AutoSizeCalculatedLabelLengthInch;
				this.EditorControl.VerticalRulerControl.CalculatedAutoSizeLabelText = Properties.Resources.AutoSizeCalculatedLabelLengthInch;
			}
			else
			{
				this.EditorControl.HorizontalRulerControl.CalculatedAutoSizeLabelText = Properties.Resources.AutoSizeCalculatedLabelLengthMM;
				this.EditorControl.VerticalRulerControl.CalculatedAutoSizeLabelText = Properties.Resources.AutoSizeCalculatedLabelLengthMM;
			}
		}

		private class EmptyShapePropertiesControlFactory : IPositionalShapePropertiesControlFactory
		{
			public ShapePropertiesControlBase GetShapePropertiesControlForPlacementLocation(ShapeBase shape, PlacementPoint placementPoint)
			{
				return null;
			}

			public ShapePropertiesControlBase GetShapePropertiesUI(ShapeBase shape)
			{
				return null;
			}
		}
	}
}
