/*
 * Stores print audit records in a database through AuroraDataContext and reads them back by
 * printer and date. Adding an audit renames its print job with a numbered suffix when the same
 * printer already has a job of that name, then skips the insert if an audit with the same printer
 * and start date is already stored. The query methods filter by one printer, or cover all printers
 * when printerId is null, and each opens its own short-lived context on DbPath from
 * RepositoryBase. The class can also copy the database file into a Backup folder and clear all
 * history, announcing the clear through Prism's event aggregator when one was supplied.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Objects.Events;
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELRALOR.Common.Data
{
    public class PrintAuditRepo : RepositoryBase, IPrintAuditRepo
    {
        /// <summary>
        /// Upper bound on the rows returned by EnumerateRecentPrintHistoryAsync.
        /// </summary>
        private const int MAX_RECORDS = 10;

        private IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// With this constructor EventAggregator stays null, so ClearHistoryAsync deletes without
        /// publishing.
        /// </summary>
        public PrintAuditRepo() { }

        public PrintAuditRepo( IEventAggregator eventAggregator )
        {
            this.EventAggregator = eventAggregator;
        }

        public async Task AddPrintAuditAsync( IPrintAudit audit )
        {
            // The suffix is applied to toAdd, the value from PrintAudit.Clone, while the duplicate
            // check below reads PrinterId and StartDate from the passed audit.
            PrintAudit toAdd = PrintAudit.Clone( audit );

            try
            {
                this.GetLogger().Info( $"Attempting to add {toAdd} to the database..." );

                // The suffix is chosen before the duplicate check, so both lookups hit the
                // database even when the audit is then skipped.
                await this.AddSuffix( toAdd ).ConfigureAwait( false );

                // Duplicates are matched on exact PrinterId and StartDate only; a different job
                // name does not make an audit new.
                if ( await this.DoesAuditExistAsync( audit ).ConfigureAwait( false ) )
                {
                    this.GetLogger().Info( $"{toAdd} already exists." );
                    return;
                }

                using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
                {
                    await db.PrintAudits.AddAsync( toAdd ).ConfigureAwait( false );
                    await db.SaveChangesAsync().ConfigureAwait( false );

                    this.GetLogger().Info( $"Successfully added {toAdd} to the database." );
                }
            }
            catch ( Exception ex )
            {
                // Any failure in the suffix lookup, duplicate check or insert is logged here and
                // not rethrown, so the returned task completes normally.
                this.GetLogger().Error( $"Error adding {toAdd} to the database.", ex );
            }
        }

        /// <summary>
        /// Opens its own context; a null from FirstOrDefaultAsync means no row matched.
        /// </summary>
        private async Task<bool> DoesAuditExistAsync( IPrintAudit audit )
        {
            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                PrintAudit existingAudit = await db.PrintAudits
                    .FirstOrDefaultAsync( a =>
                        a.PrinterId == audit.PrinterId &&
                        a.StartDate == audit.StartDate )
                    .ConfigureAwait( false );

                return existingAudit != null;
            }
        }

        /// <summary>
        /// Renames toAdd.PrintJob to the next free numbered name for its printer, e.g. with
        /// "Plate", "Plate_001" and "Plate_002" stored, a new "Plate" becomes "Plate_003".
        /// </summary>
        private async Task AddSuffix( PrintAudit toAdd )
        {
            IEnumerable<string> existingEntries = await this.EnumerateMatchingPrintJobs( toAdd ).ConfigureAwait( false );

            // A suffix is added only when the exact unsuffixed name is already stored; if only
            // "Plate_001" exists, a new "Plate" keeps its name.
            if ( existingEntries.Any( e => e.Equals( toAdd.PrintJob ) ) )
            {
                this.GetLogger().Info( $"Previous jobs named {toAdd.PrintJob} found, adding suffix..." );

                string groupName = "batchNumber";
                // Escaping makes characters such as '.' or '(' in the job name match literally,
                // and the end anchor lets the named group capture only the trailing digits.
                string pattern = $"{Regex.Escape( toAdd.PrintJob )}_(?<{groupName}>[0-9]+)$";

                IEnumerable<Match> matches = existingEntries
                    .Select( e => Regex.Match( e, pattern ) )
                    .Where( m => !string.IsNullOrWhiteSpace( m.Value ) );

                // With only "Plate" stored there are no matches, so the maximum is 0 and the new
                // name is "Plate_001".
                int maxBatchNumber = matches.Any() ? matches.Max( m => m.Groups[groupName].Value.ToIntOrZero() ) : 0;
                int newBatchNumber = maxBatchNumber + 1;

                // PadLeft sets a minimum width of three, so 7 becomes "007" while 1000 stays
                // "1000".
                toAdd.PrintJob = $"{toAdd.PrintJob}_{newBatchNumber.ToString().PadLeft( 3, '0' )}";
                this.GetLogger().Info( $"Print job name updated to {toAdd.PrintJob}." );

            }
        }

        private async Task<IEnumerable<string>> EnumerateMatchingPrintJobs( PrintAudit toAdd )
        {
            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                // StartsWith narrows candidates in the query; the exact name, suffixed names and
                // any other name sharing the prefix all pass, and the regex above keeps only the
                // suffixed ones.
                return await db.PrintAudits
                    .Where( a => a.PrinterId.Equals( toAdd.PrinterId ) )
                    .Where( a => a.PrintJob.StartsWith( toAdd.PrintJob ) )
                    .Select( a => a.PrintJob )
                    .ToArrayAsync()
                    .ConfigureAwait( false );
            }
        }

        public async Task<IEnumerable<IPrintAudit>> EnumeratePrintHistoryAsync( string printerId, DateTime startDate, DateTime endDate )
        {
            this.GetLogger().Info( $"Retrieving audits for {printerId ?? "all printers"} between {startDate:d} and {endDate: d}..." );

            // Times are dropped and the end moves to the next midnight, giving a half-open range
            // that covers the whole end day: 3 Mar 15:00 to 5 Mar 09:00 selects [3 Mar 00:00, 6
            // Mar 00:00).
            DateTime start = startDate.Date;
            DateTime end = endDate.Date.AddDays( 1 );

            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                IQueryable<PrintAudit> query = db.PrintAudits
                    .Where( j => j.StartDate >= start && j.StartDate < end );

                // A null printerId leaves the date filter alone, returning audits from every
                // printer.
                if ( printerId != null )
                    query = query.Where( j => j.PrinterId == printerId );

                PrintAudit[] audits = await query
                    .OrderBy( j => j.StartDate )
                    .ToArrayAsync()
                    .ConfigureAwait( false );

                this.GetLogger().Info( $"Retrieved {audits.Length:N0} audit(s) from the database." );
                
                return audits;
            }
        }

        public async Task<IEnumerable<IPrintAudit>> EnumerateRecentPrintHistoryAsync( string printerId )
        {
            this.GetLogger().Info( $"Retrieving last {MAX_RECORDS} audits for {printerId}..." );
            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                IQueryable<PrintAudit> query = db.PrintAudits;
                if ( printerId != null )
                    query = query.Where( a => a.PrinterId == printerId );

                // Newest first, so at most MAX_RECORDS of the latest audits are returned.
                PrintAudit[] audits = await query
                    .OrderByDescending( a => a.StartDate )
                    .Take( MAX_RECORDS )
                    .ToArrayAsync()
                    .ConfigureAwait( false );

                this.GetLogger().Info( $"Retrieved {audits.Length:N0} audit(s) from the database." );

                return audits;
            }
        }

        public async Task<DateTime?> RetrieveEarliestDateOrDefaultAsync( string printerId )
        {
            this.GetLogger().Info( $"Retrieving earliest print audit date for {printerId ?? "all printers"}..." );

            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                // StartDate decides the order; PrintDate only breaks ties between equal start
                // dates.
                IOrderedQueryable<PrintAudit> query = db.PrintAudits
                    .OrderBy( j => j.StartDate )
                    .ThenBy( j => j.PrintDate );

                PrintAudit job = printerId != null
                    ? await query.FirstOrDefaultAsync( j => j.PrinterId.Equals( printerId ) ).ConfigureAwait( false )
                    : await query.FirstOrDefaultAsync().ConfigureAwait( false );

                this.GetLogger().Info( $"Retrieved {( job == null ? "no date" : ( job.StartDate ?? job.PrintDate ).ToString( "d" ) )}." );

                // StartDate takes priority and PrintDate is the fallback; null is returned when no
                // audit matched.
                return job?.StartDate ?? job?.PrintDate;
            }
        }

        public async Task<DateTime?> RetrieveLatestDateOrDefaultAsync( string printerId )
        {
            this.GetLogger().Info( $"Retrieving latest print audit date for {printerId ?? "all printers"}..." );

            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                // Same ordering as the earliest lookup but descending, so the first row is the
                // latest.
                IOrderedQueryable<PrintAudit> query = db.PrintAudits
                    .OrderByDescending( j => j.StartDate )
                    .ThenByDescending( j => j.PrintDate );

                PrintAudit job = printerId != null
                    ? await query.FirstOrDefaultAsync( j => j.PrinterId.Equals( printerId ) ).ConfigureAwait( false )
                    : await query.FirstOrDefaultAsync().ConfigureAwait( false );

                this.GetLogger().Info( $"Retrieved {( job == null ? "no date" : ( job.StartDate ?? job.PrintDate ).ToString( "d" ) )}." );

                return job?.StartDate ?? job?.PrintDate;
            }
        }

        public async Task<string> BackupDatabaseAsync()
        {
            // The file work runs on a thread-pool thread so the caller's thread is not held during
            // the copy.
            return await Task.Run(() =>
            {
                string backupDirPath = Path.Combine( Path.GetDirectoryName( this.DbPath ), "Backup" );
                Directory.CreateDirectory( backupDirPath );
                // Prefixing the file name with the current time keeps successive backups apart;
                // the overwrite flag below replaces a backup made within the same second.
                string backupFileName = $"{DateTime.Now:yyyy_MM_dd_hh_mm_ss}_{Path.GetFileName( this.DbPath )}";
                string backupFilePath = Path.Combine( backupDirPath, backupFileName );
                
                File.Copy( this.DbPath, backupFilePath, true );

                return backupFilePath;

            }).ConfigureAwait(false);
        }

        public async Task ClearHistoryAsync()
        {
            this.GetLogger().Info( $"Deleting all print audits..." );
            using ( AuroraDataContext db = new AuroraDataContext( this.DbPath ) )
            {
                // The deletion itself is done by the context's ClearHistoryAsync.
                await db.ClearHistoryAsync().ConfigureAwait( false );
                
                this.GetLogger().Info( $"Successfully deleted all print audits." );

                // Published only after the delete completes, so listeners that reload history see
                // it empty.
                this.EventAggregator?.GetEvent<PrintHistoryClearedEvent>()?.Publish();
            }
        }
    }
}
