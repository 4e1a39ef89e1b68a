/*
 * Wraps a ColumnSource for binding. The Model setter spreads its name, index and index string into
 * the backing fields through the property setters, and the Model getter builds a new ColumnSource
 * from those fields on each read. ColumnsRowData holds the column's row values apart from Model
 * and is never copied into or out of it.
 */
namespace TORVOVO.DataPipeline.App.DataMapping
{
	using System.Collections.ObjectModel;
	using System.Linq;
	using Common.Templates;

	/// <summary>
	/// View model for the columns parsed from the mapping tool
	/// </summary>
	public class DataColumnViewModel : Mvvm.ViewModel
	{
		private string _columnHeader;
		private ObservableCollection<object> _columnsRowData;
		private string _indexString;

		/// <summary>
		/// Gets or sets the Index of the column - Zero based so the 1st column is 0 
		/// </summary>
		private int _dataColumnIndex;

		public DataColumnViewModel()
		{
			_columnHeader = string.Empty;
			_columnsRowData = new ObservableCollection<object>();
		}

		public DataColumnViewModel(ColumnSource source = null)
		{
			Model = source ?? new ColumnSource();
		}

		public ColumnSource Model
		{
			get
			{
				// Each read returns a new object, so changing its properties does not update this
				// view model; assign Model again to apply a change.
				return new ColumnSource
					{
						Name = _columnHeader,
						Index = _dataColumnIndex,
						IndexString = _indexString
					};
			}
			set
			{
				// A null value counts as an empty ColumnSource, so Name and IndexString become
				// null and Index becomes 0.
				value = value ?? new ColumnSource();
				ColumnHeader = value.Name;
				Index = value.Index;
				IndexString = value.IndexString;
			}
		}

		public string ColumnHeader
		{
			get { return _columnHeader; }
			set
			{
				SetProperty(ref _columnHeader, value);
			}
		}

		public int Index
		{
			get { return _dataColumnIndex; }
			set
			{
				SetProperty(ref _dataColumnIndex, value);
			}
		}

		public ObservableCollection<object> ColumnsRowData
		{
			get { return _columnsRowData; }
			set
			{
				SetProperty(ref _columnsRowData, value);
			}
		}

		public string IndexString
		{
			get { return _indexString; }
			set
			{
				SetProperty(ref _indexString, value);
			}
		}
	}
}
