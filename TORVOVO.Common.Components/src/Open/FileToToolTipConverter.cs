/*
 * Builds a multi-line tooltip for a file item bound in WPF, with one labelled field per line. It
 * follows the same rules as the description converter, with three differences: fields are split by
 * line breaks, local files get a space between label and value, and the file name comes first for
 * local files. A null value gives null, an unknown type gives an empty string, and ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using TORVOVO.Common.Components.Properties;
using System.IO;

namespace TORVOVO.Common.Components.Open
{
    /// <summary>
    /// Tooltip converter.
    /// </summary>
    public class FileToToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">Culture Info</param>
        /// <returns>Returns the converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();

            // CloudFileMetadata derives from FileMetadata, so it has to be tested first to get its
            // own layout.
            if (value is CloudFileMetadata)
            {
                var cloudFile = value as CloudFileMetadata;
                
                if (cloudFile != null)
                {
                    if (!string.IsNullOrWhiteSpace(cloudFile.Classification))
                    {
                        // Classification and author end with a line break, but the date does not.
                        // A tip with all three fields therefore has no trailing newline.
                        stringBuilder.AppendLine(Resources.OpenFileClassification + ": " + cloudFile.Classification);
                    }
                
                    if (!string.IsNullOrWhiteSpace(cloudFile.Author))
                    {
                        stringBuilder.AppendLine(Resources.OpenFileAuthor + ": " + cloudFile.Author);
                    }
                
                    if (!string.IsNullOrWhiteSpace(cloudFile.LastSaveDate))
                    {
                        stringBuilder.Append(Resources.OpenFileLastsaveDate + ": " + cloudFile.LastSaveDate);
                    }
                }
                   
            }
            else if (value is FileMetadata)
            {
                var localFile = value as FileMetadata;
               
                if (localFile.FileName != null && localFile.FileName != String.Empty)
                {
                    // An empty or null file name is left out, so the category or location may
                    // become the first line.
                    stringBuilder.Append(string.Format("{0} {1}"
                        , Resources.OpenFileName, localFile.FileName
                    ));
                }

                if (localFile.Category != null && localFile.Category != String.Empty)
                {
                    // A line break is added only if earlier text exists, so the lines never begin
                    // with an empty line.
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }

                    stringBuilder.Append(string.Format("{0} {1}"
                        , Resources.OpenFileCategories, localFile.Category));
                }

                if (localFile.FilePath != null && localFile.FilePath != String.Empty)
                {
                    // Same guard as above. For example, name "a", no category and path "C:\X\a"
                    // give "<name label> a", a newline, then "<location label> C:\X".
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }
                    var directoryName = Path.GetDirectoryName(localFile.FilePath);

                    string location;
           
                    // An exact, case-sensitive match with the default location shows the localized
                    // product-default text instead of the folder path.
                    if (directoryName.Equals(OpenControlsViewModel.DefaultLocation))
                    {
                        location = Resources.ProductDefault;
                    }
                    else
                    {
                        location = directoryName;
                    }

                    stringBuilder.Append(string.Format("{0} {1}"
                        , Resources.OpenFileLocation, location));
                }
            }

            // For a FileMetadata with no name, category or path, the result is an empty string
            // rather than null.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Not supported method.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Returns the converted value. If the method returns null, the valid null value is used.</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
