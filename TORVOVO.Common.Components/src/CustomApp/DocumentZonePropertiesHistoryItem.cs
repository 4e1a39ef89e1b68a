using ImageProcessing;
using TORVOVO.Common.Components;
using TORVOVO.CommonData;
using TORVOVO.Enterprise.SchemeManagement;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Databinding.Sql;
using PrintEngine.UDF.DataProvider;
using PrintEngine.UDF.DataProvider.Sql;
using PrintEngine.UDF.Exceptions;
using PrintEngine.UDF.UDFFilePropertiesView;
using System;
using System.Windows;
using TORVOVO.Common.Components.ErrorProcessing;
using log4net;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Common.Components.CustomApp;
using PrintEngine.LabelShapePropertiesControl;
using PrintEngine.Renderers;
using PrintEngine.UDF.Logic;

namespace TORVOVO.Common.Components.CustomApp
{
    public class DocumentZonePropertiesHistoryItem : IHistoryItem
    {
        /// <summary>
        /// Snapshot copied back on Undo; the constructor stores it as given, so changing the
        /// snapshot later would change what Undo restores.
        /// </summary>
        PrintEngine.UDF.Logic.DocumentZoneProperties _previousZoneProperties;
        PrintEngine.UDF.Logic.DocumentZoneProperties _newZoneProperties;
        LabelDesignFile _labelFile;

        public DocumentZonePropertiesHistoryItem(PrintEngine.UDF.Logic.DocumentZoneProperties previousProps, PrintEngine.UDF.Logic.DocumentZoneProperties newProps, LabelDesignFile labelFile)
        {
            _previousZoneProperties = previousProps;
            _newZoneProperties = newProps;
            _labelFile = labelFile;
        }

        public void Undo()
        {
            // If the file, its persisted properties or the snapshot is null, Undo does nothing and
            // does not report it.
            if (_labelFile?.PersistedDocumentLabelProperties == null || _previousZoneProperties == null)
            {
                return;
            }
            int sideIndex = _previousZoneProperties.SideIndex;
            Guid? zoneInfoId = _previousZoneProperties.ZoneInfoId;
            // The existing zone-properties object is changed in place rather than replaced, so
            // anything already holding a reference to it sees the restored values.
            _labelFile.PersistedDocumentLabelProperties.GetZoneProperties(zoneInfoId, sideIndex, false).CopyProperties(_previousZoneProperties, false);
        }

        public void Redo()
        {
            if (_labelFile?.PersistedDocumentLabelProperties == null || _newZoneProperties == null)
            {
                return;
            }
            int sideIndex = _newZoneProperties.SideIndex;
            Guid? zoneInfoId = _newZoneProperties.ZoneInfoId;
            // Does the same as Undo, but uses the after snapshot, so the zone is looked up by the
            // new snapshot's zone id and side index.
            _labelFile.PersistedDocumentLabelProperties.GetZoneProperties(zoneInfoId, sideIndex, false).CopyProperties(_newZoneProperties, false);
        }
    }
}
