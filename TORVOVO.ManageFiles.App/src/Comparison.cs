/*
 * Sorts label file entries by a date held as text in their metadata, one comparer for the create
 * date and one for the last save date. Each parses both strings with DateTime.TryParse and
 * compares the dates, swapping the arguments when SortDirection is Descending. If either string
 * does not parse, it compares the raw strings instead. A pair where either object is not a
 * LabelFileEntry always yields -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Compares by FileMetadata.CreateDate; the non-generic IComparer signature lets it serve any
    /// list that sorts plain objects.
    /// </summary>
    public class CreateDateComparison : IComparer
    {
        /// <summary>
        /// Defaults to Ascending, the enum's zero value, until a caller sets it.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        public int Compare(object x, object y)
        {
            LabelFileEntry fileEntryX = x as LabelFileEntry;
            LabelFileEntry fileEntryY = y as LabelFileEntry;

            if (fileEntryX != null && fileEntryY != null)
            {
                DateTime CreateDateX;
                DateTime CreateDateY;
                // Both dates must parse for a date comparison. If only one parses, the pair falls
                // through to the string comparison below.
                if (DateTime.TryParse(fileEntryX.FileMetadata.CreateDate, out CreateDateX) &&
                    DateTime.TryParse(fileEntryY.FileMetadata.CreateDate, out CreateDateY))
                {
                    // Example: X created 2021-03-01 and Y created 2021-02-15. Ascending returns a
                    // positive value, so X sorts after Y. Descending swaps the arguments, returns
                    // a negative value, and puts X first.
                    return SortDirection == ListSortDirection.Ascending
                        ? DateTime.Compare(CreateDateX, CreateDateY)
                        : DateTime.Compare(CreateDateY, CreateDateX);
                }
                else
                {
                    // This fallback uses string order in the requested SortDirection.
                    return SortDirection == ListSortDirection.Ascending
                        ? string.Compare(fileEntryX.FileMetadata.CreateDate, fileEntryY.FileMetadata.CreateDate)
                        : string.Compare(fileEntryY.FileMetadata.CreateDate, fileEntryX.FileMetadata.CreateDate);
                }
            }
            else
            {
                // Returned whichever argument is the non-entry, so swapping x and y does not flip
                // the result.
                return -1;
            }
        }
    }

    /// <summary>
    /// Same as CreateDateComparison but on LastSaveDate; the string fallback likewise honors
    /// SortDirection.
    /// </summary>
    public class SaveDateComparison : IComparer
    {
        public ListSortDirection SortDirection { get; set; }

        public int Compare(object x, object y)
        {
            LabelFileEntry fileEntryX = x as LabelFileEntry;
            LabelFileEntry fileEntryY = y as LabelFileEntry;

            if (fileEntryX != null && fileEntryY != null)
            {
                DateTime SaveDateX;
                DateTime SaveDateY;
                if (DateTime.TryParse(fileEntryX.FileMetadata.LastSaveDate, out SaveDateX) &&
                    DateTime.TryParse(fileEntryY.FileMetadata.LastSaveDate, out SaveDateY))
                {
                    return SortDirection == ListSortDirection.Ascending
                        ? DateTime.Compare(SaveDateX, SaveDateY)
                        : DateTime.Compare(SaveDateY, SaveDateX);
                }
                else
                {
                    return SortDirection == ListSortDirection.Ascending
                        ? string.Compare(fileEntryX.FileMetadata.LastSaveDate, fileEntryY.FileMetadata.LastSaveDate)
                        : string.Compare(fileEntryY.FileMetadata.LastSaveDate, fileEntryX.FileMetadata.LastSaveDate);
                }
            }
            else
            {
                // As in the create date comparer, any non-entry or null argument gives -1 no
                // matter the order.
                return -1;
            }
        }
    }
}
