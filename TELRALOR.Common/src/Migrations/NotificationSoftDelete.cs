/*
 * Adds a non-nullable boolean IsDeleted column to the NotificationAudits table and records the
 * model the database should match once that column exists. Up adds the column and Down removes it
 * again. BuildTargetModel rebuilds the whole model at this point: Notification, PartsPrices,
 * PrintAudit and Settings. Entity Framework compares that model with later model changes, so the
 * snapshot has to agree with what Up produces.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TELRALOR.Common.Migrations
{
    /// <summary>
    /// The context type ties this migration to AuroraDataContext, and the id string sets its place
    /// in the sequence. Entity Framework applies migrations in id order, so Up always runs against
    /// the schema left by the migration before it.
    /// </summary>
    [DbContext(typeof(TELRALOR.Common.Data.AuroraDataContext))]
    [Migration("20230808141421_NotificationSoftDelete")]
    public class NotificationSoftDelete : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A non-nullable column needs a value for rows that already exist. Here every existing
            // notification row gets false, so after the upgrade no old row reads as deleted.
            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                table: "NotificationAudits",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Down undoes Up, and any IsDeleted values that were stored are lost when the column is
        /// dropped.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "IsDeleted",
                table: "NotificationAudits");
        }

        /// <summary>
        /// This model is not applied to the database. It describes the schema after Up has run, and
        /// tooling diffs against it when the next migration is created.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

            modelBuilder.Entity("TELRALOR.Common.Data.Notification", b =>
                {
                    // The long key is filled in by the database on insert, so new entities leave
                    // ID unset.
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Date");

                    b.Property<bool>("HasBeenDismissed");

                    // This entry matches the column that Up adds. If either one is changed alone,
                    // the next generated migration will try to reconcile the mismatch.
                    b.Property<bool>("IsDeleted");

                    b.Property<string>("NotificationDetails");

                    b.Property<string>("NotificationPropertyKey");

                    b.Property<string>("PrinterId");

                    b.Property<int>("Severity");

                    b.HasKey("ID");

                    b.ToTable("NotificationAudits");
                });

            // PartsPrices is indexed on PrinterId so that per-printer price lookups can use the
            // index.
            modelBuilder.Entity("TELRALOR.Common.Data.PartsPrices", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("CmyCartridgePrice");

                    b.Property<double>("KCartridgePrice");

                    b.Property<string>("LabelSupplyId");

                    b.Property<double>("LabelSupplyPrice");

                    b.Property<string>("PrinterId");

                    b.HasKey("ID");

                    b.HasIndex("PrinterId");

                    b.ToTable("PartsPrices");
                });

            // Most PrintAudit values are stored as strings. Only IsContinuous is a bool and
            // PrintDate a DateTime, and filtering by date, job or printer can use the three
            // indexes.
            modelBuilder.Entity("TELRALOR.Common.Data.PrintAudit", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CmyCostPerPrint");

                    b.Property<string>("CmyFullCount");

                    b.Property<string>("CmyPrice");

                    b.Property<string>("CmyRemaining");

                    b.Property<string>("CmyTimePerPrint");

                    b.Property<string>("Dimensions");

                    b.Property<bool>("IsContinuous");

                    b.Property<string>("KCostPerPrint");

                    b.Property<string>("KFullCount");

                    b.Property<string>("KPrice");

                    b.Property<string>("KRemaining");

                    b.Property<string>("KTimePerPrint");

                    b.Property<string>("LabelCostPerPrint");

                    b.Property<string>("LabelLengthOrCount");

                    b.Property<string>("LabelRemaining");

                    b.Property<string>("LabelSupplyPrice");

                    b.Property<string>("LabelTimePerPrint");

                    b.Property<string>("Mode");

                    b.Property<System.DateTime>("PrintDate");

                    b.Property<string>("PrintJob");

                    b.Property<string>("PrinterId");

                    b.Property<string>("Quantity");

                    b.Property<string>("TotalCost");

                    b.HasKey("ID");

                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

            // Settings holds only ID plus four preference columns and has no index.
            modelBuilder.Entity("TELRALOR.Common.Data.Settings", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("IsPrinterHistoryHidden");

                    b.Property<string>("SelectedLanguageCode");

                    b.Property<string>("SelectedUnits");

                    b.Property<bool>("WillLaunchMinimizedDuringPrinting");

                    b.HasKey("ID");

                    b.ToTable("Settings");
                });
        }
    }
}
