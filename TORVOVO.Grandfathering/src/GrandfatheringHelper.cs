/*
 * Decides whether a license check can be skipped by comparing the local creation times of two
 * files.
 */
using System;
using System.IO;

namespace TORVOVO.Grandfathering
{
    public static class GrandfatheringHelper
    {
        public static bool ShouldSkipLicenseCheck(string licensePath, string filePath)
        {
            DateTime existingLicenseFilesCreatedDate = File.GetCreationTime(licensePath);
            DateTime storageFileCreatedDate = File.GetCreationTime(filePath);

            // Both the date and the hour must match: 10:05 and 10:59 on one day give true, while
            // 10:59 and 11:01 give false.
            if (existingLicenseFilesCreatedDate.Date.Equals(storageFileCreatedDate.Date)
                && existingLicenseFilesCreatedDate.Hour.Equals(storageFileCreatedDate.Hour))
            {
                return true;
            }
            return false;
        }
    }
}
