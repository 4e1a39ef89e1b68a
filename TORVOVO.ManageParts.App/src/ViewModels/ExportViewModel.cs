// Written for the build: exports custom parts to a parts XML file that the import reads back (the
// checked parts, or all of them when none is checked).
using System.Linq;
using Microsoft.Win32;
using TORVOVO.Common.Components.Commands;
using TORVOVO.ManageParts.App.Resources;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class ExportViewModel : ApplicationViewModel
    {
        public ExportViewModel()
            : base(LocalizedResources.CustomParts_ExportAction, "btnExport")
        {
            Command = new RelayCommand(obj => OnExport());
        }

        public PartsCollection<PartViewModel> Parts { get; set; }

        private void OnExport()
        {
            var dialog = new SaveFileDialog { Filter = $"{LocalizedResources.DataImport_ImportFromExcel_XmlFilesFilterText}|*.xml" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            MessageService.ShowMessage(this, Export(dialog.FileName) ? LocalizedResources.ExportProgress_CompletedText : LocalizedResources.ExportProgress_ErrorText);
        }

        /// <summary>Writes the parts to filePath; false when the file cannot be written.</summary>
        public bool Export(string filePath)
        {
            var parts = Parts.Where(item => item.IsChecked).ToArray();
            if (!parts.Any())
            {
                parts = Parts.ToArray();
            }

            try
            {
                var database = new CustomPartsDatabase(filePath);
                foreach (var part in parts)
                {
                    database.Parts.Add(part.Model);
                }
                database.Save();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
