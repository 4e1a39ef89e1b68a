using PrintEngine.LabelEditor;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using TORVOVO.ManageParts.App.ViewModels;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using TORVOVO.ShellAppCommunication.AddInView.V4.Notification;
using Constants = PrintEngine.Common.Framework.Constants;

namespace TORVOVO.ManageParts.App
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Part Editor units are ten-thousandths of an inch, so 1.5 inches is 15000 units.
        /// </summary>
        private const int CONVERSION = 10000;

        /// <summary>
        /// This coverts units to Part Editor units
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitOfMeasure">This is if the unit of measure is mm or inches</param>
        /// <returns></returns>
        public static double FromPartUnits(this double value, RulerUnit unitOfMeasure)
        {
            // If it is in mm, the Part Editor is in inches
            return unitOfMeasure == RulerUnit.MillimetersNoRounding ? value.InchesToMM() / CONVERSION : value / CONVERSION;
        }

        /// <summary>
        /// This coverts to Part Editor units
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitOfMeasure">This is if the unit of measure is mm or inches</param>
        /// <returns></returns>
        public static double FromPartUnits(this int value, RulerUnit unitOfMeasure)
        {
            // If it is in mm, the Part Editor is in inches
            return unitOfMeasure == RulerUnit.MillimetersNoRounding ? (value / (double)CONVERSION).InchesToMM() : value / (double)CONVERSION;
        }

        /// <summary>
        /// This converts Part Editor units to MM or inches
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitOfMeasure">This is to determine if the unit of measure is inches or mm</param>
        /// <returns></returns>
        public static double ToPartUnits(this double? value, RulerUnit unitOfMeasure)
        {
            // If it is in mm, the Part Editor is in inches
            return unitOfMeasure == RulerUnit.MillimetersNoRounding ? value.GetValueOrDefault(0).MMToInches() * CONVERSION : value.GetValueOrDefault(0) * CONVERSION;
        }

        /// <summary>
        /// This converts Part Editor units to MM or inches
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitOfMeasure">This is to determine if the unit of measure is inches or mm</param>
        /// <returns></returns>
        public static double ToPartUnits(this double value, RulerUnit unitOfMeasure)
        {
            // If it is in mm, the Part Editor is in inches
            return unitOfMeasure == RulerUnit.MillimetersNoRounding ? value.MMToInches() * CONVERSION : value * CONVERSION;
        }

        /// <summary>
        /// This converts Part Editor units to MM or inches
        /// </summary>
        /// <param name="value"></param>
        /// <param name="unitOfMeasure">This is to determine if the unit of measure is inches or mm</param>
        /// <returns></returns>
        public static int ToPartUnitsInTenThousandths(this double value, RulerUnit unitOfMeasure)
        {
            // If it is in mm, the Part Editor is in inches
            return unitOfMeasure == RulerUnit.MillimetersNoRounding ? (int)(value.MMToInches() * CONVERSION) : (int)(value * CONVERSION);
        }
    }

    /// <summary>
    /// The generic collection to provide filter and data fill
    /// </summary>
    /// <typeparam name="TContext">any class</typeparam>
    public class PartsCollection<TContext> : ObservableCollection<TContext>
        where TContext : class
    {
        public ISearchFilter Filter { get; set; }

        public IDataImporter Importer { get; set; }

        public bool HasItems => this.Any();

        /// <summary>
        /// Items are added to the inner list so only one Reset notification is raised instead of
        /// one per item.
        /// </summary>
        public void Fill(IEnumerable<TContext> items)
        {
            Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // HasItems is recalculated on every collection change, including the Reset raised by
            // Fill.
            this.OnPropertyChanged<bool>(() => this.HasItems);
        }

        /// <summary>
        /// Raises a PropertyChanged event (per <see cref="INotifyPropertyChanged" />).
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName ?? string.Empty));
        }

        protected virtual void OnPropertyChanged<T>(Expression<System.Func<T>> expression)
        {
            RaisePropertyChanged(expression);
        }

        protected void RaisePropertyChanged<T>(Expression<System.Func<T>> expression)
        {
            RaisePropertyChanged(ExpressionHelper.Name(expression));
        }
    }

    /// <summary>
    /// The part search filter
    /// </summary>
    public class PartSearchFilter : SearchFilter<PartViewModel>
    {
        private string _defaultYNumber;

        public PartSearchFilter(IEnumerable<PartViewModel> items)
            : base(items)
        {
        }

        /// <summary>
        /// Filter predicate
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool FilterPredicate(object obj)
        {
            if (!(obj is PartViewModel context))
            {
                return false;
            }

            return Conditions.TrueForAll(condition => condition(context));
        }

        private async void RefreshView()
        {
            if (!IsRefreshEnabled) return;

            await Dispatcher.InvokeAsync(() =>
            {
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(Items);
                view?.Refresh();
            }, System.Windows.Threading.DispatcherPriority.Background).Task
            .ConfigureAwait(false);
        }

        #region properties
        public string DefaultYNumber
        {
            get => _defaultYNumber;
            set
            {
                _defaultYNumber = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Include part name to the predicate
        /// </summary>
        public void IncludePartNameFilter()
        {
            Conditions.Add((arg) => ContainsText(arg.PartName, PartName));
        }

        /// <summary>
        /// Include height to the predicate
        /// </summary>
        public void IncludeHeightFilter()
        {
            Conditions.Add((arg) => {

                if (string.IsNullOrEmpty(Height))
                {
                    return true;
                }

                // The part height is parsed with the UI culture it is formatted with, the typed
                // text with the current culture; text that does not parse hides the part.
                if (double.TryParse(arg.Height, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentUICulture, out double testHeight) && double.TryParse(Height, out double height))
                {
                    // Matches within 20 percent either side, both bounds excluded: entering 10
                    // keeps parts taller than 8 and shorter than 12.
                    var maxHeight = height * 1.20;
                    var minHeight = height * 0.80;

                    if (testHeight > minHeight && testHeight < maxHeight)
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Include width to the predicate
        /// </summary>
        public void IncludeWidthFilter()
        {
            Conditions.Add((arg) => {

                if (string.IsNullOrEmpty(Width))
                {
                    return true;
                }

                // Same 20 percent window as height: entering 50 keeps widths above 40 and below
                // 60.
                if (double.TryParse(arg.Width, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentUICulture, out double testWidth) && double.TryParse(Width, out double width))
                {
                    var maxWidth = width * 1.20;
                    var minWidth = width * 0.80;

                    if (testWidth > minWidth && testWidth < maxWidth)
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Include part type to the predicate
        /// </summary>
        public void IncludePartTypeFilter()
        {
            // A null type or one with an empty id means no part type filter.
            Conditions.Add((arg) => PartTypeInfo is null || PartTypeInfo.Id == System.Guid.Empty || Equals(arg.Model.FamilyInfo, PartTypeInfo));
        }

        /// <summary>
        /// Include printer to the predicate
        /// </summary>
        public void IncludePrinterFilter()
        {
            Conditions.Add((arg) =>
            {
                // No printer, or a printer with an empty id, means all printers.
                if (Printer is null || Printer.Id == System.Guid.Empty)
                {
                    return true;
                }

                // Parts with no printer list are hidden whenever a printer is selected.
                if (arg.Model.PrinterTypes is null)
                {
                    return false;
                }


                if (arg.Model.PrinterTypes.Any(printerType => printerType.Id == Printer.Id))
                {
                    return true;
                }

                // If the selected printer is a BBP72+, parts that have a BBP72 type
                // are shown as well, since both printers can print the same parts.
                if (arg.Model.PrinterTypes.Any(printerType => GetPredecessorPrinterIds(Printer.Id, false).Contains(printerType.Id)))
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Include default y-number to the predicate
        /// </summary>
        public void IncludeDefaultYNumberFilter()
        {
            Conditions.Add((arg) => !string.IsNullOrEmpty(DefaultYNumber)
                                        ? arg.Model.MatchesYNumberString(DefaultYNumber)
                                        : true);
        }

        /// <summary>
        /// Resets the search filter
        /// </summary>
        public override void Reset()
        {
            // Unlike the base Reset, this also clears the printer, default number and part type.
            SetFilter(null);
            IsRefreshEnabled = false;
            Printer = null;
            DefaultYNumber = null;
            PartTypeInfo = null;
            PartName = string.Empty;
            Width = null;
            Height = null;
            IsRefreshEnabled = true;
            SetFilter(FilterPredicate);
            RefreshView();
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Clears the search filter
        /// </summary>
        public virtual void Clear()
        {
            // Removes the conditions only; the view is not refreshed here.
            Conditions.Clear();
        }

        /// <summary>
        /// Determines case insensitive text contains
        /// </summary>
        /// <param name="text"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        static bool ContainsText(string text, string filter)
        {
            // Case-insensitive containment; a null or empty filter matches every part.
            return (text ?? string.Empty).ToLowerInvariant().Contains((filter ?? string.Empty).ToLowerInvariant());
        }

        /// <summary>
        /// Gets a list of the printer ids whose parts the given printer can also print
        /// </summary>
        /// <param name="printerId">Printer Id</param>
        /// <param name="includeOriginal"></param>
        /// <returns></returns>
        private IEnumerable<System.Guid> GetPredecessorPrinterIds(System.Guid printerId, bool includeOriginal)
        {
            List<System.Guid> ParentPrinterTypes = new List<System.Guid>();

            if (includeOriginal) { ParentPrinterTypes.Add(printerId); }
            // Only the BBP72+ has a predecessor, the BBP72; any other printer gets no extra ids.
            if (printerId == Constants.BBP72PlusPrinterID) { ParentPrinterTypes.Add(Constants.BBP72PrinterID); }

            return ParentPrinterTypes;
        }
        #endregion
    }
}
