/*
 * Maps enterprise label records into local cloud file metadata, including each label's thumbnail
 * and the current user's read and write rights. The user profile, the user access client and the
 * labels client are resolved from the service locator first, and if any is missing the result is
 * empty. The user lookup is started before the thumbnail requests so that they run at the same
 * time. A label whose thumbnail request fails or returns null is left out, and rights are filled
 * in only after every thumbnail has been awaited.
 */
using TORVOVO.Core;
using TORVOVO.Enterprise.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TORVOVO.Common.Components.Extensions
{
    /// <summary>
    /// Holds the combined properties and thumbnail task.
    /// </summary>
    internal class TemporaryMetadataAndThumbnailKeeper
    {
        /// <summary>
        /// Pairs one mapped metadata object with its pending thumbnail request, so that every
        /// request can be started before any of them is awaited.
        /// </summary>
        public TemporaryMetadataAndThumbnailKeeper(CloudFileMetadata metadata, System.Threading.Tasks.Task<MemoryStream> thumbnailTask)
        {
            Metadata = metadata;
            ThumbnailTask = thumbnailTask;
        }
        public CloudFileMetadata Metadata { get; set; }
        public System.Threading.Tasks.Task<MemoryStream> ThumbnailTask { get; set; }
    }

    public static class LabelMetadataExtensions
    {
        /// <summary>
        /// Returns an empty array when the input is null or empty, when there is no profile email,
        /// or when either client cannot be resolved. Otherwise it blocks until all remote calls
        /// finish.
        /// </summary>
        public static IEnumerable<ICloudFileMetadata> MapToLocalMetadata(this IEnumerable<LabelMetadata> source)
        {
            if (source == null || !source.Any())
            {
                return new ICloudFileMetadata[] { };
            }

            var sw = Stopwatch.StartNew();

            var profile = TORVOVO.Core.BWServiceLocator.Current.GetUserProfile();

            if (profile == null || string.IsNullOrWhiteSpace(profile?.Email))
            {
                return new ICloudFileMetadata[] { };
            }

            var enterpriseUserAccessClient = TORVOVO.Core.BWServiceLocator.Current.GetEnterpriseUserAccessClient();

            if (enterpriseUserAccessClient == null)
            {
                return new ICloudFileMetadata[] { };
            }

            var labelsClient = TORVOVO.Core.BWServiceLocator.Current.GetEnterpriseLabelsClient();

            if (labelsClient == null)
            {
                return new ICloudFileMetadata[] { };
            }

            // Start this first because retrieving access rights is probably the slowest and we should run this in parallel with other tasks.
            var accessRightTask = enterpriseUserAccessClient.GetUserByEmailAsync(profile.Email, false);

            // First map out the metadata and start the thumbnail tasks.
            var tempData = source
                .Select(s => new TemporaryMetadataAndThumbnailKeeper(new CloudFileMetadata()
                {
                    FileName = Path.GetFileNameWithoutExtension(s.Name),
                    IsTemplateFile = s.FileExtension.ToUpper() == ".BWT",
                    Category = s.Category,
                    LabelId = s.Id,
                    Author = s.Author,
                    Area = s.Area,
                    DriverName = s.PrinterDriverName,
                    Equipment = s.Equipment,
                    Keywords = s.Keywords,
                    Site = s.Site,
                    FilePath = s.FullName,
                    Application = s.AppName,
                    Classification = s.Classification,
                    LastSaveDate = s.ModifiedUtc.ToShortDateString(),
                    LabelThumbnail = null,
                    PrinterName = s.PrinterName,
                    PartId = new Guid(s.PartId),
                    CreateDate = s.CreatedUtc.ToShortDateString(),
                    CanWrite = false,
                    CanRead = false
                }, labelsClient.GetThumbnailStreamAsync(s.ThumbnailUrl)))
                .ToList();

            // ToList has already run the Select, so every thumbnail request is in flight by now.
            // The loop awaits them in source order, so the output keeps the input order, minus any
            // dropped labels.
            IList<CloudFileMetadata> mapped = new List<CloudFileMetadata>(tempData.Count);

            foreach (var item in tempData)
            {
                try
                {
                    item.ThumbnailTask.Wait();
                }
                catch (AggregateException)
                {
                    // Treated like a missing thumbnail; the label is left out.
                    continue;
                }

                // A label that returns no thumbnail is left out of the result.
                if (item.ThumbnailTask?.Result != null)
                {
                    item.Metadata.LabelThumbnail = item.ThumbnailTask.Result;
                    mapped.Add(item.Metadata);
                }
            }

            // The access lookup was started first and is awaited only after the thumbnails, so its
            // latency overlaps with theirs.
            accessRightTask.Wait();

            // Now with the results of the thumbnail & access right task, finalize the metadata object.
            if (accessRightTask?.Result?.AccessRights != null)
            {
                // When no access rights come back, CanRead and CanWrite keep the false values set
                // during mapping.
                foreach (var item in mapped)
                {
                    item.CanWrite = accessRightTask.Result.AccessRights.CanUserWriteClassification(item.Classification);
                    item.CanRead = accessRightTask.Result.AccessRights.CanUserReadClassification(item.Classification);
                }
            }

            sw.Stop();
            return mapped;
        }

        public static ICloudFileMetadata MapToLocalMetadata(this LabelMetadata source)
        {
            if (source == null)
            {
                return null;
            }

            // Gives null when the single label is dropped (for example, because it has no
            // thumbnail) or when a dependency is unavailable, because SingleOrDefault of an empty
            // sequence is null.
            return MapToLocalMetadata(new LabelMetadata[] { source })?.SingleOrDefault();
        }
    }
}
