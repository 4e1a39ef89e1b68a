using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Carries the entries being moved and collects those that are open and so cannot move right
    /// away.
    /// </summary>
    public class MoveCategoryEventArgs : RoutedEventArgs
    {
        public MoveCategoryEventArgs(LabelFileEntry[] sourceItems)
      {
        this.OriginalSourceItems = sourceItems;
        this.OpenedFiles = new List<LabelFileEntry>();
      }

        public string FromCategory { get; set; }

        public string ToCategory { get; set; }

        /// <summary>
        /// Takes in a array of FileEntries and puts that array as OriginalSourceItems. FromCategory is then set to the
        /// value of category at the first file. This will however fail if the data set has files in different categories.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        internal static MoveCategoryEventArgs NewFromEntries(LabelFileEntry[] entries)
        {
            var args = new MoveCategoryEventArgs(entries);
            // FromCategory stays null for an empty array and takes only the first entry's category
            // for mixed sets.
            if (entries.Any())
            {
                args.FromCategory = entries.Select(item => item.FileMetadata.Category).First();
            }
            return args;
        }

        public LabelFileEntry[] OriginalSourceItems { get; set; }

        public IList<LabelFileEntry> OpenedFiles { get; private set; }
    }
}
