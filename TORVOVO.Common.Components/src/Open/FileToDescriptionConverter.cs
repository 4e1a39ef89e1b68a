/*
 * Builds a one-line description of a file item for WPF binding, joining labelled metadata fields
 * with " | ". Cloud files show classification, author and last save date. Other FileMetadata items
 * show category and the folder of the file path, with the view model's default location replaced
 * by localized text. A null value gives null, any other type gives an empty string, and
 * ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Data;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components.Open
{
    /// <summary>
    /// Description converter
    /// </summary>
    public class FileToDescriptionConverter : IValueConverter
    {

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">culture info</param>
        /// <returns>The convert for the description.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder _strBuilder = new StringBuilder();

            // CloudFileMetadata is a FileMetadata, so this check must stay ahead of the
            // FileMetadata branch or cloud items would get the local-file text.
            if (value is CloudFileMetadata)
            {
                var cloudFile = value as CloudFileMetadata;
               
                if (!string.IsNullOrWhiteSpace(cloudFile.Classification))
                {
                    // Blank or whitespace-only fields are skipped. For example, Classification
                    // "C1", no author and LastSaveDate "D" give "<classification label>: C1 |
                    // <last save label>: D".
                    _strBuilder.Append(Resources.OpenFileClassification + ": " + cloudFile.Classification);
                }
                if (!string.IsNullOrWhiteSpace(cloudFile.Author))
                {
                    _strBuilder.Append(" | " + Resources.OpenFileAuthor + ": " + cloudFile.Author);
                }
                if (!string.IsNullOrWhiteSpace(cloudFile.LastSaveDate))
                {
                    _strBuilder.Append(" | " + Resources.OpenFileLastsaveDate + ": " + cloudFile.LastSaveDate);
                }
                   
            }
            else if (value is FileMetadata)
            {
                var localFile = value as FileMetadata;
               
                if (localFile.Category != null && localFile.Category != String.Empty)
                {
                    // The label and value are joined with nothing between them, unlike the cloud
                    // branch, which inserts ": ".
                    _strBuilder.Append(string.Format("{0}{1}", Resources.OpenFileCategories, localFile.Category));
                }
                if (localFile.FilePath != null && localFile.FilePath != String.Empty)
                {
                    // The separator is written only when a category was written first, so a file
                    // with only a path gets no leading " | ".
                    if (_strBuilder.Length > 0)
                    {
                        _strBuilder.Append(" | ");
                    }

                    // Only the folder part is shown, so a path "C:\A\b" contributes "C:\A".
                    var directoryName = Path.GetDirectoryName(localFile.FilePath);

                    string location;
                    
                    // This is an exact, case-sensitive string comparison. On a match the localized
                    // product-default text is shown instead of the folder.
                    if (directoryName.Equals(OpenControlsViewModel.DefaultLocation))
                    {
                        location = Resources.ProductDefault;
                    }
                    else
                    {
                        location = directoryName;
                    }

                    _strBuilder.Append(string.Format("{0}{1}", Resources.OpenFileLocation, location));
                    
                    // This gives the same string as the shared return at the end of the method.
                    return _strBuilder.ToString();
                }
            }

            return _strBuilder.ToString();
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">Culture Info</param>
        /// <returns>The convert back for description.</returns>
        /// <exception cref="T:System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
