/*
 * Builds and maintains the list of custom parts offered for managing, backed by
 * CustomPartsDatabase. Initialize gives one PartsCollection to the import view model, a
 * PartSearchFilter and the export view model, so all three work on the same items. LoadParts fills
 * that collection, subscribes to each item's IsChecked and only then creates the check-all and
 * delete commands. Add, delete and refresh keep the collection and the database in step, and
 * Commit saves the database. Before parts are read, two legacy XML files are merged into the
 * database, each until a merge succeeds, with success recorded in application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Contracts;
using TORVOVO.ManageParts.App.Resources;
using TORVOVO.Presentation.ViewModel;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class CustomPartsViewModel : PartsHandlerViewModel
  {
    #region String Constants
    /// <summary>
    /// GetSimplePartName uses these three separators to cut a favorite's display name down to the
    /// plain part name.
    /// </summary>
    private const string Y_NUMBER_SEPARATOR = " : Y";
    private const string CATALOG_ID_NUMBER_SEPARATOR = " | ";
    private const string FAVORITE_PART_SEPARATOR = "*";
    #endregion

    private PartsCollection<PartViewModel> _itemsSource;
    private System.Windows.Input.ICommand _checkUnCheckAllCommand;
    private System.Windows.Input.ICommand _deleteCommand;
    private bool _areAllSelected;

    public CustomPartsViewModel()
      : base(LocalizedResources.AppLeftMenuItem_CustomParts, "btnCustomParts")
    {
      Initialize();
    }

    public ImportViewModel Import { get; set; }
    public ExportViewModel Export { get; set; }

    protected CustomPartsViewModel(string title, string automationId)
      : base(title, automationId)
    {
      Initialize();
    }

    /// <summary>
    /// Both constructors run this. The filter is built over the collection and then assigned back
    /// to it, so search and export see the same items as the view.
    /// </summary>
    private void Initialize()
    {
      Import = new ImportViewModel(this);

      Export = new ExportViewModel();

      _itemsSource = new PartsCollection<PartViewModel>();
      _itemsSource.Importer = Import;

      Filter = new PartSearchFilter(_itemsSource);
      _itemsSource.Filter = Filter;
      Filter.IncludePartNameFilter();

      Export.Parts = _itemsSource;
    }

    public void LoadParts()
    {
      // OrderByDescending on a bool puts custom parts (true) ahead of the others.
      var parts = LoadCoreParts()
        .OrderByDescending(item => item.IsCustomPart)
        .ToArray();

      _itemsSource.Fill(parts);

      foreach (var item in parts)
        ListenForChanges(item);

      CheckRelatedDataIsPresent(StandardPartsDatabase, CustomPartsDatabase);

      // Both commands are created anew on each LoadParts call. Their setters raise PropertyChanged
      // so bound views pick up the new instances.
      CheckUnCheckAllCommand = new RelayCommand(obj =>
      {
        DoCheckUncheckAll();
      });

      // CanDeleteItems keeps delete enabled only while at least one item is checked.
      DeleteCommand = new RelayCommand(obj =>
      {
        DoDeleteSelectedItems();
      }, CanDeleteItems);
    }

    #region Commands

    private bool CanDeleteItems(object param)
    {
      return _itemsSource.Any(item => item.IsChecked);
    }

    private void DoDeleteSelectedItems()
    {
      // The selection is copied with ToArray first, because Delete removes items from _itemsSource
      // during the loop.
      var selectedItems = _itemsSource
        .Where(item => item.IsChecked)
        .ToArray();

      var response = MessageService.ShowQuestion(this, LocalizedResources.PartAdjustments_ConfirmSelectedDelete);

      // A dismissed dialog (null) and a "no" answer both return without changing anything.
      if (!response.HasValue)
        return;

      if (!response.Value)
        return;

      foreach (var item in selectedItems)
        Delete(item);

      // Removing items does not run OnCheckedChanged, so the check-all flag is cleared here when
      // the list ends up empty.
      if (!_itemsSource.Any())
        AreAllSelected = false;

      // The database is saved once, after the whole batch of deletions.
      Commit();
    }

    #endregion

    #region Parts

    private void Delete(PartViewModel item)
    {
      if (item ==  null)
        return;

      // The favorite flag is cleared and the item leaves the view before its database entry is
      // looked up by Id. A missing entry is skipped.
      item.IsFavorited = false;
      _itemsSource.Remove(item);

      if (OnDeleteAction != null)
        OnDeleteAction(item);

      var model = CustomPartsDatabase.Parts
        .FirstOrDefault(p => p.Id == item.Model.Id);

      if (model != null)
        CustomPartsDatabase.Parts.Remove(model);
    }

    protected PartSearchFilter Filter { get; private set; }

    protected virtual IEnumerable<PartViewModel> LoadCoreParts()
    {
      // The legacy imports write into CustomPartsDatabase before its parts are read, so merged
      // parts show up in this same load.
      CheckLegacyLabelMark5WasImported();
      CheckLegacyLabelMark6WasImported();

      var parts = new List<PartViewModel>();

      foreach (var item in CustomPartsDatabase.Parts)
      {
        var model = new PartViewModel(item);
        model.IsCustomPart = true;
        SetEditCommand(model);

        parts.Add(model);
      }

      return parts;
    }

    public void CheckFavoriteParts(PartsCollection<PartViewModel> parts, bool isCustomParts)
    {
      // For custom parts, every favorite flag is cleared first, so parts no longer in the favorite
      // list lose the mark. Each change is made between IsLoadingParts true and false, the same
      // pattern used when setting favorites below.
      if (isCustomParts)
      {
        foreach (var p in parts)
        {
          p.IsLoadingParts = true;
          p.IsFavorited = false;
          p.IsLoadingParts = false;
        }
      }

      foreach (var favoritePart in PartListManager.GetFavoriteParts())
      {
        //must strip special characters from name that are app specific
        if (favoritePart.PartName.Contains(Y_NUMBER_SEPARATOR) ||
            favoritePart.PartName.Contains(CATALOG_ID_NUMBER_SEPARATOR))
        {
          favoritePart.PartName = GetSimplePartName(favoritePart.PartName);
        }

        var item = parts.FirstOrDefault(x => x.Id == favoritePart.PartId && x.PartName == favoritePart.PartName);
        if (item != null)
        {
          item.IsLoadingParts = true;
          item.IsFavorited = true;
          item.IsLoadingParts = false;
        }
      }
    }

    public PartsCollection<PartViewModel> ItemsSource
    {
      get { return _itemsSource; }
      set
      {
        if (Equals(value, _itemsSource))
          return;

        _itemsSource = value;

        RaisePropertyChanged("ItemsSource");
      }
    }

    /// <summary>
    /// This is a factory: each edit calls it to get a handler and then invokes that handler with
    /// the item. When it is null, edit does nothing.
    /// </summary>
    public Func<Action<PartViewModel>> OnEditAction { get; set; }

    public Action<PartViewModel> OnDeleteAction { get; set; }

    public System.Windows.Input.ICommand CheckUnCheckAllCommand
    {
      get { return _checkUnCheckAllCommand; }
      set
      {
        if (Equals(value, _checkUnCheckAllCommand))
          return;

        _checkUnCheckAllCommand = value;

        RaisePropertyChanged("CheckUnCheckAllCommand");
      }
    }

    public System.Windows.Input.ICommand DeleteCommand
    {
      get { return _deleteCommand; }
      set
      {
        if (Equals(value, _deleteCommand))
          return;

        _deleteCommand = value;

        RaisePropertyChanged("DeleteCommand");
      }
    }

    public void Add(PartViewModel item)
    {
      SetEditCommand(item);
      ListenForChanges(item);

      // Each store is checked on its own: the view by part Id, the database by model Id. An item
      // already in either one is not added to it again.
      if (!Contains(item.Id))
        _itemsSource.Add(item);

      if (!CustomPartsDatabase.Contains(item.Model.Id))
        CustomPartsDatabase.Parts.Add(item.Model);
    }

    private void ListenForChanges(PartViewModel item)
    {
      if (item == null)
        return;

      item.WhenPropertyChanges(() => item.IsChecked)
        .Then(OnCheckedChanged);
    }

    public bool AreAllSelected
    {
      get { return _areAllSelected; }
      set
      {
        _areAllSelected = value;

        RaisePropertyChanged("AreAllSelected");
      }
    }

    private void OnCheckedChanged()
    {
      // All() is also true for an empty list. Otherwise the flag is cleared only when it was set
      // and some item is unchecked.
      if (_itemsSource.All(item => item.IsChecked))
      {
        AreAllSelected = true;
      }
      else
      {
        if (AreAllSelected)
        {
          if (_itemsSource.Any(item => !item.IsChecked))
            AreAllSelected = false;
        }
      }
    }

    private void SetEditCommand(PartViewModel item)
    {
      item.EditCommand = new RelayCommand<LabelPartInfo>(model =>
      {
        if (OnEditAction == null)
          return;

        OnEditAction()(item);
      });
    }

    public void Commit()
    {
      CustomPartsDatabase.Save();
    }

    private void DoCheckUncheckAll()
    {
      // The action follows the current AreAllSelected value. When it is set, each unchecked item
      // is checked; otherwise every item is unchecked. Each change can run OnCheckedChanged
      // through the IsChecked subscription.
      if (_areAllSelected)
      {
        foreach (var item in _itemsSource.Where(item => !item.IsChecked).ToArray())
          item.IsChecked = true;

        return;
      }

      foreach (var item in _itemsSource)
        item.IsChecked = false;
    }

    public bool Contains(Guid partId)
    {
      return _itemsSource.Any(item => item.Id == partId);
    }

    public void Refresh(LabelPartInfo model)
    {
      foreach (var item in ItemsSource)
      {
        // The match is by reference, not by Id, so only view models wrapping this exact
        // LabelPartInfo instance refresh.
        if (!ReferenceEquals(item.Model, model))
          continue;

        item.Refresh();
      }
    }

    public void CheckForAddedItems()
    {
      // Every database part with no custom item of the same Id in ItemsSource is added, marked
      // custom and favorited. The query is materialized before Add changes the collections.
      foreach (var item in CustomPartsDatabase.Parts
        .Where(item => !ItemsSource
          .Where(existingPart => existingPart.IsCustomPart)
          .Any(existingItem => existingItem.Id == item.Id))
        .ToArray())
      {
        Add(new PartViewModel(item) {IsCustomPart = true, IsFavorited = true});
      }
    }

    private void CheckLegacyLabelMark5WasImported()
    {
      // The flag is set only on success, so a missing or empty file is tried again on every load.
      if (ApplicationSettings.HasImportedLabelMark5Parts)
        return;

      const string path = @"C:\ProgramData\Syranex\LabelMark\CustomParts\SyranexLMPartsCustom.xml";

      if (TryAutomaticallyImportInto(path, CustomPartsDatabase))
        ApplicationSettings.HasImportedLabelMark5Parts = true;
    }

    private void CheckLegacyLabelMark6WasImported()
    {
      if (ApplicationSettings.HasImportedLabelMark6Parts)
        return;

      const string path = @"C:\ProgramData\Syranex\LabelMark6\SyranexLMPartsCustom.xml";

      if (TryAutomaticallyImportInto(path, CustomPartsDatabase))
        ApplicationSettings.HasImportedLabelMark6Parts = true;
    }

    /// <summary>
    /// Returns true only when the file exists, loads, holds at least one part and the merged
    /// database is saved. Legacy parts whose Id is already present are skipped. Any exception is
    /// logged and gives false.
    /// </summary>
    private bool TryAutomaticallyImportInto(string filePath, CustomPartsDatabase customPartsDatabase)
    {
      try
      {
        if (!System.IO.File.Exists(filePath))
          return false;

        var legacyDatabase = new CustomPartsDatabase(filePath);

        legacyDatabase.Load();

        if (!legacyDatabase.Parts.Any())
          return false;

        foreach (var item in legacyDatabase.Parts)
        {
          if (!customPartsDatabase.Contains(item.Id))
            customPartsDatabase.Parts.Add(item);
        }

        customPartsDatabase.Save();

        return true;
      }
      catch(Exception ex)
      {
        Logger.Error(ex);
      }

      return false;
    }

    private string GetSimplePartName(string favoritePartName)
    {
      // With the Y separator present, the catalog separator is left untouched. Example: "Cable :
      // Y12" becomes "Cable*12" and splits to "Cable"; "Cable | 5" becomes "Cable*5" and also
      // gives "Cable".
      favoritePartName = favoritePartName.Contains(Y_NUMBER_SEPARATOR)
        ? favoritePartName.Replace(Y_NUMBER_SEPARATOR, FAVORITE_PART_SEPARATOR)
        : favoritePartName.Replace(CATALOG_ID_NUMBER_SEPARATOR, FAVORITE_PART_SEPARATOR);

      return favoritePartName.Split(new[] { FAVORITE_PART_SEPARATOR[0] }).First();
    }

    #endregion
  }
}
