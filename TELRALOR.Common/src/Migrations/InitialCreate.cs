/*
 * Defines the first Entity Framework Core migration for a SQLite database behind the data context
 * named in its attribute. Up creates four independent tables (notification audits, parts prices,
 * print audits and settings), each keyed by an autoincrementing long ID, and then adds non-unique
 * lookup indexes. Down drops the same four tables. BuildTargetModel records the entity model as it
 * stands after this migration, and EF compares against that snapshot when it scaffolds the next
 * migration.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TELRALOR.Common.Migrations
{
    /// <summary>
    /// The migration id string sets this migration's place in the ordering EF applies, and it is
    /// what gets written to the migrations history table once Up succeeds.
    /// </summary>
    [DbContext(typeof(Data.AuroraDataContext))]
    [Migration("20230630162421_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// No table has a foreign key to another, so the four CreateTable calls could run in any
        /// order; the indexes must come after their tables exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Value-type columns (bool, int, double, DateTime) are created non-nullable and string
            // columns nullable, mirroring the CLR property types in the model snapshot below.
            migrationBuilder.CreateTable(
                name: "NotificationAudits",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Date = table.Column<string>(nullable: true),
                    HasBeenDismissed = table.Column<bool>(nullable: false),
                    PrinterId = table.Column<string>(nullable: true),
                    NotificationPropertyKey = table.Column<string>(nullable: true),
                    NotificationDetails = table.Column<string>(nullable: true),
                    Severity = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The Sqlite:Autoincrement annotation makes the key an AUTOINCREMENT column,
                    // so SQLite assigns each new row a fresh ID and does not hand out IDs of
                    // deleted rows again.
                    table.PrimaryKey("PK_NotificationAudits", x => x.ID);
                });

            // Prices here are stored as double, unlike the cost columns of PrintAudits, which hold
            // text.
            migrationBuilder.CreateTable(
                name: "PartsPrices",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CmyCartridgePrice = table.Column<double>(nullable: false),
                    KCartridgePrice = table.Column<double>(nullable: false),
                    LabelSupplyId = table.Column<string>(nullable: true),
                    LabelSupplyPrice = table.Column<double>(nullable: false),
                    PrinterId = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PartsPrices", x => x.ID);
                });

            // Nearly every measurement in this table is a string column, so SQL ordering or
            // comparison on them is textual: "10" sorts before "9". Only IsContinuous and
            // PrintDate have native types.
            migrationBuilder.CreateTable(
                name: "PrintAudits",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CmyCostPerPrint = table.Column<string>(nullable: true),
                    CmyFullCount = table.Column<string>(nullable: true),
                    CmyPrice = table.Column<string>(nullable: true),
                    CmyRemaining = table.Column<string>(nullable: true),
                    CmyTimePerPrint = table.Column<string>(nullable: true),
                    Dimensions = table.Column<string>(nullable: true),
                    IsContinuous = table.Column<bool>(nullable: false),
                    KCostPerPrint = table.Column<string>(nullable: true),
                    KFullCount = table.Column<string>(nullable: true),
                    KPrice = table.Column<string>(nullable: true),
                    KRemaining = table.Column<string>(nullable: true),
                    KTimePerPrint = table.Column<string>(nullable: true),
                    LabelCostPerPrint = table.Column<string>(nullable: true),
                    LabelLengthOrCount = table.Column<string>(nullable: true),
                    LabelRemaining = table.Column<string>(nullable: true),
                    LabelSupplyPrice = table.Column<string>(nullable: true),
                    LabelTimePerPrint = table.Column<string>(nullable: true),
                    Mode = table.Column<string>(nullable: true),
                    PrintDate = table.Column<DateTime>(nullable: false),
                    PrintJob = table.Column<string>(nullable: true),
                    PrinterId = table.Column<string>(nullable: true),
                    Quantity = table.Column<string>(nullable: true),
                    TotalCost = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PrintAudits", x => x.ID);
                });

            // Holds user preferences; nothing in this schema limits the table to a single row.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IsPrinterHistoryHidden = table.Column<bool>(nullable: false),
                    SelectedLanguageCode = table.Column<string>(nullable: true),
                    SelectedUnits = table.Column<string>(nullable: true),
                    WillLaunchMinimizedDuringPrinting = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Settings", x => x.ID);
                });

            // Created without unique: true, so several price rows may share one PrinterId; the
            // index only speeds lookups by printer.
            migrationBuilder.CreateIndex(
                name: "IX_PartsPrices_PrinterId",
                table: "PartsPrices",
                column: "PrinterId");

            // Supports filtering or ordering print history by date; PrintDate is the one
            // non-nullable DateTime column, so every row has a value to index.
            migrationBuilder.CreateIndex(
                name: "IX_PrintAudits_PrintDate",
                table: "PrintAudits",
                column: "PrintDate");

            // Non-unique, so many audit rows may carry the same PrintJob value.
            migrationBuilder.CreateIndex(
                name: "IX_PrintAudits_PrintJob",
                table: "PrintAudits",
                column: "PrintJob");

            // Together with the PrintDate index, this serves per-printer history queries; like the
            // others it allows duplicates.
            migrationBuilder.CreateIndex(
                name: "IX_PrintAudits_PrinterId",
                table: "PrintAudits",
                column: "PrinterId");
        }

        /// <summary>
        /// Reverses Up. In SQLite dropping a table also removes its indexes, so no DropIndex calls
        /// are needed, and with no foreign keys between the tables the drop order does not matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "NotificationAudits");

            migrationBuilder.DropTable(
                name: "PartsPrices");

            migrationBuilder.DropTable(
                name: "PrintAudits");

            migrationBuilder.DropTable(
                name: "Settings");
        }

        /// <summary>
        /// The snapshot must match the schema built by Up: if a property, index or table name here
        /// disagrees with the real model, the next scaffolded migration will contain that
        /// difference as a change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the EF tooling version that produced this snapshot.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

            // The entity class named here differs from its table, and ToTable below ties the two
            // together; the property list is alphabetical, unlike the column order in Up.
            modelBuilder.Entity("TELRALOR.Common.Data.Notification", b =>
                {
                    // ValueGeneratedOnAdd tells EF the database supplies the key on insert,
                    // matching the autoincrement annotation in Up, so inserted entities get their
                    // ID back after saving.
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Date");

                    b.Property<bool>("HasBeenDismissed");

                    b.Property<string>("NotificationDetails");

                    b.Property<string>("NotificationPropertyKey");

                    b.Property<string>("PrinterId");

                    b.Property<int>("Severity");

                    b.HasKey("ID");

                    b.ToTable("NotificationAudits");
                });

            // The three price properties are non-nullable doubles, so a missing price is stored as
            // 0 rather than as null.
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

                    // Mirrors IX_PartsPrices_PrinterId; EF derives that name from the table and
                    // column, so both sides agree without naming it here.
                    b.HasIndex("PrinterId");

                    b.ToTable("PartsPrices");
                });

            // The class PrintAudit maps to the plural table PrintAudits through ToTable at the end
            // of this block.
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

                    // The only DateTime property in the model; Notification keeps its Date as a
                    // string instead.
                    b.Property<DateTime>("PrintDate");

                    b.Property<string>("PrintJob");

                    b.Property<string>("PrinterId");

                    b.Property<string>("Quantity");

                    b.Property<string>("TotalCost");

                    b.HasKey("ID");

                    // These three HasIndex calls correspond one to one with the three PrintAudits
                    // indexes created in Up.
                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

            // Both flags are non-nullable bools, so a new row defaults them to false unless the
            // code sets them.
            modelBuilder.Entity("TELRALOR.Common.Data.Settings", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("IsPrinterHistoryHidden");

                    b.Property<string>("SelectedLanguageCode");

                    b.Property<string>("SelectedUnits");

                    b.Property<bool>("WillLaunchMinimizedDuringPrinting");

                    // Settings declares no indexes, so lookups other than by ID scan the table.
                    b.HasKey("ID");

                    b.ToTable("Settings");
                });
        }
    }
}
