/*
 * Defines a schema migration that removes the PartsPrices table and its PrinterId index, and whose
 * Down step rebuilds that table's columns, primary key and index. BuildTargetModel records the
 * entity model as it stands once Up has run: Notification, PrintAudit and Settings remain, and
 * PartsPrices is gone. EF Core compares this snapshot against the live model when it works out
 * what the next migration must change.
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
    [Migration("20230824182401_Drop_PartsPrices")]
    public class Drop_PartsPrices : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every row and the index on it, so prices stored
            // here cannot be recovered by rolling back.
            migrationBuilder.DropTable(
                name: "PartsPrices");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back restores only the table's shape. It comes back empty, because the rows
            // deleted by Up are not kept anywhere.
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
                    // ID is the sole key column, and the Sqlite autoincrement annotation above
                    // makes SQLite assign it.
                    table.PrimaryKey("PK_PartsPrices", x => x.ID);
                });

            // This index is not unique, so a single PrinterId may own several price rows.
            migrationBuilder.CreateIndex(
                name: "IX_PartsPrices_PrinterId",
                table: "PartsPrices",
                column: "PrinterId");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // PartsPrices has no entity in this snapshot, which matches the drop performed in Up.
            modelBuilder.HasAnnotation("ProductVersion", "1.1.6");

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

                    // Has the same unique index that Notifications_Unique_Index creates, so this
                    // migration leaves Notifications unchanged.
                    b.HasIndex("PrinterId", "NotificationPropertyKey", "IsDeleted")
                        .IsUnique();

                    b.ToTable("Notifications");
                });

            modelBuilder.Entity("TELRALOR.Common.Data.PrintAudit", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    // Most PrintAudit cost, count and time columns are mapped as strings; only
                    // PrintDate is a DateTime and IsContinuous a bool.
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

                    // PrintDate, PrintJob and PrinterId each get their own single-column,
                    // non-unique index.
                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

            // Settings has an ID key and four preference columns, and no index other than the key.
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
