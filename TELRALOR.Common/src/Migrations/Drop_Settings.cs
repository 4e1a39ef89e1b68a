/*
 * Removes the Settings table, and with it every stored settings row. BuildTargetModel records the
 * model that remains: cartridge prices, label supply prices, notifications and print audits, with
 * no Settings entity. Its Migration ID sorts before Add_Settings, so EF Core runs this drop first,
 * and Add_Settings then recreates the table without the WillLaunchMinimizedDuringPrinting column.
 * Down rebuilds Settings with that column included, but none of the dropped data comes back.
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
    [Migration("20231121163939_Drop_Settings")]
    public class Drop_Settings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The whole table goes, not just one column. All rows are deleted, so no settings
            // values reach the table Add_Settings creates.
            migrationBuilder.DropTable(
                name: "Settings");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down restores five columns, including WillLaunchMinimizedDuringPrinting. The two
            // bool columns are non-nullable, which causes no trouble because the recreated table
            // is empty.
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
                    // PK_Settings is the key name Add_Settings also uses, so the constraint name
                    // stays consistent however the table was last created.
                    table.PrimaryKey("PK_Settings", x => x.ID);
                });
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
// Suppress Warning 0612, 0618 when compiling this generated code
// (the code relies on obsolete elements, otherwise it wouldn't be able to store everything that needs to be stored)
#pragma warning disable 0612, 0618
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

            // This model must reflect the schema after Up, which is why no Settings entity appears
            // below. Entities are identified by full type-name strings.
            modelBuilder.Entity("TELRALOR.Common.Data.CartridgePrices", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("CmyCartridgePrice");

                    b.Property<double>("KCartridgePrice");

                    b.Property<string>("PrinterId");

                    b.HasKey("ID");

                    // Only one CartridgePrices row is allowed per PrinterId. Under SQLite, rows
                    // with a null PrinterId do not collide in this unique index.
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

                    // A CartridgePrices row may price each LabelSupplyId once: the pair
                    // (CartridgePricesID, LabelSupplyId) must be unique.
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

                    // Including IsDeleted lets a soft-deleted notification and a live one share
                    // the same PrinterId and NotificationPropertyKey. Two live ones for that pair
                    // are rejected.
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

                    // PrintDate is stored as DateTime, while prices, counts and remaining levels
                    // are text columns.
                    b.Property<DateTime>("PrintDate");

                    b.Property<string>("PrintJob");

                    b.Property<string>("PrinterId");

                    b.Property<string>("Quantity");

                    b.Property<string>("TotalCost");

                    b.HasKey("ID");

                    // These are non-unique single-column indexes, so many audits may share a date,
                    // job or printer.
                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

            modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrice", b =>
                {
                    // Cascade delete: removing a CartridgePrices row also removes every
                    // LabelSupplyPrices row whose CartridgePricesID refers to it.
                    b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
                        .WithMany("LabelSupplyPrices")
                        .HasForeignKey("CartridgePricesID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 0612, 0618
        }
    }
}
