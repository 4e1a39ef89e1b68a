/*
 * Finds and downloads the EMF images for preprinted label parts, keeping them in a local folder
 * named by Y number. Setting PreprintedGraphicsFolder first creates the directory, and the other
 * members build paths from it. They join the folder to "<YNumber>.emf", so the folder must be set
 * before any of them runs. DownloadPreprintedGraphicsFile asks the user before downloading
 * anything. It tries the part's default Y number first, then related parts with the same base
 * name, and shows a warning if every attempt fails. The GetExisting overloads only look for a file
 * that is already on disk and return an empty string when there is none.
 */
using TORVOVO.Core;
using TORVOVO.Core.Services;
using PrintEngine.Logging;
using TORVOVO.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    public static class PreprintedGraphics
    {
        private static string preprintedGraphicsFolder;

        public static string PreprintedGraphicsFolder
        {
            get => preprintedGraphicsFolder;
            set
            {
                // Runs before the field is assigned, so if creating the directory throws, the old
                // folder stays in place.
                OnSetDirectoryPath(value);
                preprintedGraphicsFolder = value;
            }
        }

        private static string PreprintedGraphicsFtpSite { get; set; }

        static PreprintedGraphics()
        {
            PreprintedGraphicsFtpSite = "ftp://ftp.labelgraphics.example/AutoEase";
        }

        public static void DownloadPreprintedGraphicsFile(LabelPartInfo selectedPart)
        {
            // Parts without a default Y number are skipped, with no prompt and no download.
            if (string.IsNullOrEmpty(selectedPart.DefaultYNumber))
                return;

            // Drops everything from the first whitespace onward, so "Label A1 extra" becomes
            // "Label".
            var nameWithoutYNum = Regex.Replace(selectedPart.Name, @"\s.*$", "");

            // This LINQ query is lazy and runs only in the fallback loop. It keeps related parts
            // with the same base name whose Y number differs from the default.
            var RelatedPartsThatNeedDefaultDownloaded = selectedPart.RelatedParts?.Where(p =>
                Regex.Replace(p.PartName, @"\s.*$", "") == nameWithoutYNum
                && p.YNumber != selectedPart.DefaultYNumber);

            var localFileName = Path.ChangeExtension(selectedPart.DefaultYNumber, ".emf");
            string localFilePath = Path.Combine(PreprintedGraphicsFolder, localFileName);
            // If the default file is already cached, the user is not asked again.
            if (File.Exists(localFilePath))
                return;

            // First chose to download default y part
            var userInteractionService = BWServiceLocator.Current.GetUserInteractionService();

            var downloadQuestionResult = userInteractionService.ShowYesNoQuestion(Resources.PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsMessage);
            if (!downloadQuestionResult)
                return;
            // A successful download of the default Y number ends the method before any alternates
            // are tried.
            if (DownloadEMF(localFileName, localFilePath))
                return;

            // There are cases where preprinted graphics may not be available for the default y numnber.
            // In those cases we go ahead and try out the alternate y numbers.
            foreach (var relatedPart in RelatedPartsThatNeedDefaultDownloaded ?? Enumerable.Empty<RelatedPart>())
            {
                // Each alternate is fetched by its own Y number but saved to localFilePath, which
                // is the default Y number's path. Later lookups by the default Y number therefore
                // find it.
                localFileName = Path.ChangeExtension(relatedPart.YNumber, ".emf");

                if (DownloadEMF(localFileName, localFilePath))
                    return;
            }

            // Reached only when the default and every matching alternate have failed, or when
            // there are no alternates.
            userInteractionService.ShowWarning(Resources.PreprintedGraphics_DownloadPrePrintedGraphicsError);
        }

        public static string GetExistingPreprintedGraphicsFilePath(string yValue)
        {
            // Null or empty input returns an empty string rather than a path, and callers test for
            // that.
            if (string.IsNullOrEmpty(yValue))
                return string.Empty;

            // For "Y100" this gives "Y100.emf", and the method returns that path only if the file
            // is already in the folder.
            var localFileName = Path.ChangeExtension(yValue, ".emf");
            var localFilePath = Path.Combine(PreprintedGraphicsFolder, localFileName);
            return !File.Exists(localFilePath) ? string.Empty : localFilePath;
        }
        public static string GetExistingPreprintedGraphicsFilePath(LabelPartInfo partInfo)
        {
            // Parts that are null or not preprinted get an empty string and never touch the file
            // system.
            if (partInfo != null && partInfo.IsPrePrinted)
            {
                string yNumber = partInfo.DefaultYNumber;

                // Some parts do not have a DefaultYNumber set
                if (string.IsNullOrEmpty(yNumber))
                {
                    // Use fallback to related Y Number
                    yNumber = partInfo.RelatedParts?.FirstOrDefault()?.YNumber;
                }

                // If the first related part is missing too, yNumber is null here, and the string
                // overload returns an empty string.
                return GetExistingPreprintedGraphicsFilePath(yNumber);
            }

            return string.Empty;
        }

        private static void OnSetDirectoryPath(string value)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(value))
            {
                Directory.CreateDirectory(value);
            }
        }

        private static bool DownloadEMF(string fileName, string filePath)
        {
            var fileCreated = false;
            try
            {
                // The file name is appended to a fixed base address, so fileName must already be
                // the "<YNumber>.emf" form.
                var request = (HttpWebRequest)WebRequest.Create("https://labelgraphics-storage.example/preprinted-label-images/" + fileName);
                request.Method = "GET";
                // The 5000 ms timeout applies to getting the response. A slow server makes the
                // call throw, and the catch then returns false.
                request.Timeout = 5000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        using (var fileStream = File.Create(filePath))
                        {
                            // Set before copying, so a failure partway through the copy tells the
                            // catch block that a partial file exists and must be removed.
                            fileCreated = true;
                            responseStream.CopyTo(fileStream);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug("Failed to download " + fileName + ": " + ex.Message);
                // Deleting the partial file keeps File.Exists from treating a truncated image as a
                // cached one. A failed delete is only logged.
                if (fileCreated)
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception deleteEx)
                    {
                        ProxyLogger.Instance.Debug("Failed to delete " + filePath + ": " + deleteEx.Message);
                    }
                }
                return false;
            }
        }

        private static void DownloadFile(Uri downloadUrl, string localFilePath)
        {
            var request = (FtpWebRequest)WebRequest.Create(downloadUrl);
            var response = (FtpWebResponse)request.GetResponse();

            using (var responseStream = response.GetResponseStream())
            {
                using (var fileStream = File.Create(localFilePath))
                {
                    responseStream.CopyTo(fileStream, 1024);
                }
            }
        }
    }
}
