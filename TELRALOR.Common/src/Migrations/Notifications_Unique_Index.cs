/*
 * Creates the Notifications table and a unique index over PrinterId, NotificationPropertyKey and
 * IsDeleted, and drops the whole table again on rollback. Its migration identifier sorts before
 * Drop_PartsPrices, so EF Core applies it first. That ordering explains why its target-model
 * snapshot still contains a PartsPrices entity, which the later migration removes. Up creates the
 * table before the index, because the index needs the table's columns to exist.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TELRALOR.Common.Data;

namespace TELRALOR.Common.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AuroraDataContext))]
    [Migration("20230821174434_Notifications_Unique_Index")]
    public class Notifications_Unique_Index : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only ID, HasBeenDismissed, IsDeleted and Severity are non-nullable. Date, details,
            // key and PrinterId may be null, and Date is stored as a string.
            migrationBuilder.CreateTable(
                name: "Notifications",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Date = table.Column<string>(nullable: true),
                    HasBeenDismissed = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    NotificationDetails = table.Column<string>(nullable: true),
                    NotificationPropertyKey = table.Column<string>(nullable: true),
                    PrinterId = table.Column<string>(nullable: true),
                    Severity = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The primary key covers ID alone, and the Sqlite autoincrement annotation
                    // makes SQLite generate it on insert.
                    table.PrimaryKey("PK_Notifications", x => x.ID);
                });

            // At most one row may exist for each combination of printer, key and deleted flag. For
            // example, printer P1 with key K can have one row where IsDeleted is false and one
            // where it is true, but a second row with the same three values is rejected. SQLite
            // treats NULLs as distinct in unique indexes, so rows with a null PrinterId or key do
            // not conflict.
            migrationBuilder.CreateIndex(
                name: "IX_Notifications_PrinterId_NotificationPropertyKey_IsDeleted",
                table: "Notifications",
                columns: new[] { "PrinterId", "NotificationPropertyKey", "IsDeleted" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback drops the table and every stored notification with it, not only the unique
            // index.
            migrationBuilder.DropTable(
                name: "Notifications");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The snapshot below describes the model as it stands after this migration, and EF
            // Core uses it as the baseline for the next one.
            modelBuilder.HasAnnotation("ProductVersion", "1.1.6");

            // Mirrors the columns and unique index that Up creates, so the snapshot and the
            // database agree.
            modelBuilder.Entity("TELRALOR.Common.Data.Notification", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Date");

                    b.Property<bool>("HasBeenDismissed");

                    b.Property<bool>("IsDeleted");

                    b.Property<string>("NotificationDetails");

                    b.Property<string>("NotificationPropertyKey");

                    b.Property<string>("PrinterId");

                    b.Property<int>("Severity");

                    b.HasKey("ID");

                    b.HasIndex("PrinterId", "NotificationPropertyKey", "IsDeleted")
                        .IsUnique();

                    b.ToTable("Notifications");
                });

            // PartsPrices is still part of the model at this point; Drop_PartsPrices removes it.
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

                    // This index matches IX_PartsPrices_PrinterId, which Drop_PartsPrices' Down
                    // step recreates under that name.
                    b.HasIndex("PrinterId");

                    b.ToTable("PartsPrices");
                });

            // PrintAudit is declared the same way in both snapshots, so neither migration alters
            // the PrintAudits table.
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

                    b.Property<DateTime>("PrintDate");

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

            // Settings is also declared the same way in both snapshots, so the Settings table is
            // untouched here.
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
#pragma warning restore 612, 618
        }
    }
}
