using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class ColumnInfo
    {
        #region Class Fields

        /// <summary>
        /// Kept private so callers must add and remove entities through AddEntity and Remove.
        /// </summary>
        private readonly ObservableCollection<IColumnEntity> _entities = new ObservableCollection<IColumnEntity>();

        #endregion Class Fields

        #region Constructors

        public ColumnInfo()
        {
            ColumnDataType = typeof( string ).FullName;
            IsHidden = false;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        ///     Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName { get; set; }

        /// <summary>
        ///     Gets or sets the type of the column data.
        /// </summary>
        /// <value>The type of the column data.</value>
        public string ColumnDataType { get; set; }

        /// <summary>
        ///     Gets or sets the column data format.
        /// </summary>
        /// <value>The column data format.</value>
        public DateTimeExpression ColumnDataFormatExpression { get; set; }

        /// <summary>
        ///     Gets or sets the column data format as version-1 files store it: a .NET format string or a
        ///     serialized version-1 date/time expression (DateTimeExpressionExtensions).
        /// </summary>
        public string ColumnDataFormatString { get; set; }

        /// <summary>
        /// Shows the format choices only for DateTime columns; a null ColumnDataType throws here.
        /// </summary>
        public Visibility HasFormatsVisibility =>
            ColumnDataType.Equals( typeof( DateTime ).FullName ) ? Visibility.Visible : Visibility.Hidden;

        public IEnumerable<IColumnEntity> Entities => _entities;

        public bool IsHidden { get; set; }

        public ObservableCollection<DateTimeColumnFormat> DateTimeFormats { get; set; }

        #endregion Public Properties

        #region Public Methods

        public void AddEntity( IColumnEntity columnEntity )
        {
            _entities.Add( columnEntity );
        }

        public void Remove( IColumnEntity columnEntity )
        {
            // Removing an entity that is not in the list does nothing.
            if (_entities.Contains( columnEntity ))
            {
                _entities.Remove( columnEntity );
            }
        }

        /// <summary>
        /// Entities are cloned one by one, so the copy shares no entity with the source;
        /// DateTimeFormats is not copied.
        /// </summary>
        internal ColumnInfo Clone()
        {
            var ci = new ColumnInfo();

            if (ColumnDataFormatExpression != null)
            {
                ci.ColumnDataFormatExpression = ColumnDataFormatExpression.Clone();
            }

            ci.ColumnDataType = ColumnDataType;
            ci.ColumnName = ColumnName;
            ci.IsHidden = IsHidden;

            foreach (var entity in Entities)
            {
                ci.AddEntity( (IColumnEntity) entity.Clone() );
            }

            return ci;
        }

        public void ClearEntities()
        {
            _entities.Clear();
        }

        #endregion Public Methods
    }
}
