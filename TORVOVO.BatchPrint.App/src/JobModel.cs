/*
 * Holds one print job's groups, sorted by printer name after each add, together with its metadata;
 * IsJobStored is true only when metadata exists and its FilePath names a file on disk.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using TORVOVO.Common;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public class JobModel : ModelBase
    {
        public ObservableCollection<JobGroup> Groups { get; private set; }
        public JobMetadata JobMetadata { get; set; }

        public bool IsJobStored => JobMetadata != null && 
                                   File.Exists(JobMetadata.FilePath);

        public JobModel()
        {
            Groups = new ObservableCollection<JobGroup>();
            JobMetadata = new JobMetadata();
        }

        public void AddGroup(JobGroup jobGroup)
        {
            Groups.Add(jobGroup);
            Groups.Sort(x => x.PrinterName);
        }

        /// <summary>
        /// Adds every group first and then sorts once, so a batch of groups costs a single sort.
        /// </summary>
        public void AddGroups(IEnumerable<JobGroup> jobGroups)
        {
            foreach (var jobGroup in jobGroups)
            {
                Groups.Add(jobGroup);
            }
            Groups.Sort(x => x.PrinterName);
        }
    }
}
