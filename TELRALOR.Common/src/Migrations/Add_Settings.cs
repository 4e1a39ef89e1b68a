/*
 * Recreates the Settings table with an autoincrementing ID, a required IsPrinterHistoryHidden flag
 * and two nullable text columns. BuildTargetModel then describes the full entity model the
 * AuroraDataContext expects once this step has run. EF Core applies migrations in ascending order
 * of their Migration IDs, and this ID sorts after Drop_Settings, so this one runs second. Together
 * the two leave Settings without the WillLaunchMinimizedDuringPrinting column. Down drops the
 * table again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using TELRALOR.Common.Data;

namespace TELRALOR.Common.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AuroraDataContext))]
    [Migration("20231121165322_Add_settings")]
    public class Add_Settings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table is created fresh rather than altered, so it starts with no rows and
            // nothing from the table Drop_Settings removed is carried over. The
            // Sqlite:Autoincrement annotation makes SQLite declare ID as AUTOINCREMENT, so the IDs
            // of deleted rows are not handed out again.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsPrinterHistoryHidden = table.Column<bool>(nullable: false),
                    SelectedLanguageCode = table.Column<string>(nullable: true),
                    SelectedUnits = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // PK_Settings is the same key name Drop_Settings.Down uses, so the constraint
                    // is named the same whichever migration last created the table.
                    table.PrimaryKey("PK_Settings", x => x.ID);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored settings row. Rolling back further through
            // Drop_Settings.Down recreates the table with the extra column, but none of this data.
            migrationBuilder.DropTable(
                name: "Settings");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
// Suppress Warning 0612, 0618 when compiling this generated code
// (the code relies on obsolete elements, otherwise it wouldn't be able to store everything that needs to be stored)
#pragma warning disable 0612, 0618
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

            // This model is not applied to the database. It records the schema as it stands after
            // Up, and entities are named by full type-name strings rather than by CLR types.
            modelBuilder.Entity("TELRALOR.Common.Data.CartridgePrices", b =>
                {
                    // ValueGeneratedOnAdd leaves the key to the database, so an entity inserted
                    // with ID 0 receives its value on insert.
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("CmyCartridgePrice");

                    b.Property<double>("KCartridgePrice");

                    b.Property<string>("PrinterId");

                    b.HasKey("ID");

                    // At most one CartridgePrices row may exist per PrinterId. SQLite treats NULLs
                    // as distinct in a unique index, so several rows with a null PrinterId do not
                    // conflict.
                    b.HasIndex("PrinterId")
                        .IsUnique();

                    b.ToTable("CartridgePrices");
                });

            modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrice", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("CartridgePricesID");

                    b.Property<string>("LabelSupplyId");

                    b.Property<double>("Price");

                    b.HasKey("ID");

                    // Each LabelSupplyId may have only one price per CartridgePrices row. For
                    // example, (5, "A") twice is rejected, while (5, "A") and (6, "A") can
                    // coexist.
                    b.HasIndex("CartridgePricesID", "LabelSupplyId")
                        .IsUnique();

                    b.ToTable("LabelSupplyPrices");
                });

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

                    // Because IsDeleted is part of the key, a printer can hold one live and one
                    // deleted notification for the same NotificationPropertyKey. A second deleted
                    // one for that key violates the index.
                    b.HasIndex("PrinterId", "NotificationPropertyKey", "IsDeleted")
                        .IsUnique();

                    b.ToTable("Notifications");
                });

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

                    b.Property<string>("LabelSupplyId");

                    b.Property<string>("LabelSupplyPrice");

                    b.Property<string>("LabelTimePerPrint");

                    b.Property<string>("Mode");

                    // PrintDate is the only DateTime column. The cost, count, price and time
                    // fields are all text, so any arithmetic on them needs parsing first.
                    b.Property<DateTime>("PrintDate");

                    b.Property<string>("PrintJob");

                    b.Property<string>("PrinterId");

                    b.Property<string>("Quantity");

                    b.Property<string>("TotalCost");

                    b.HasKey("ID");

                    // These three single-column indexes serve lookups filtered on date, job or
                    // printer. None is unique, so many audits may share a value.
                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

            // These Settings properties match the columns Up creates, with no
            // WillLaunchMinimizedDuringPrinting.
            modelBuilder.Entity("TELRALOR.Common.Data.Settings", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("IsPrinterHistoryHidden");

                    b.Property<string>("SelectedLanguageCode");

                    b.Property<string>("SelectedUnits");

                    b.HasKey("ID");

                    b.ToTable("Settings");
                });

            modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrice", b =>
                {
                    // The relationship is declared after every entity block so both ends already
                    // exist. Cascade means deleting a CartridgePrices row also deletes the
                    // LabelSupplyPrices rows whose CartridgePricesID points at it.
                    b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
                        .WithMany("LabelSupplyPrices")
                        .HasForeignKey("CartridgePricesID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 0612, 0618
        }
    }
}
