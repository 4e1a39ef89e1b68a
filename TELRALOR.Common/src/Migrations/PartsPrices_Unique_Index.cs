/*
 * Defines an Entity Framework Core migration that creates the PartsPrices table, which holds
 * cartridge and label supply prices, with a unique index on PrinterId. Up builds the table and its
 * index. Down undoes it by dropping the table. BuildTargetModel describes the whole model as it
 * stands once this migration is applied: the Notification, PartsPrices, PrintAudit and Settings
 * entities with their keys, indexes and table names.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using TELRALOR.Common.Data;

namespace TELRALOR.Common.Migrations
{
    /// <summary>
    /// Ties the migration to AuroraDataContext; the id string in the Migration attribute orders it
    /// among that context's migrations, so it runs after those with smaller ids.
    /// </summary>
    [DbContext(typeof(AuroraDataContext))]
    [Migration("20230824183011_PartsPrices_Unique_Index")]
    public class PartsPrices_Unique_Index : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ID is a SQLite autoincrement primary key. The three prices are non-null doubles,
            // while LabelSupplyId and PrinterId may be null.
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

            // The unique index allows at most one price row per printer, so inserting a second row
            // with the same PrinterId fails. SQLite treats NULLs as distinct in unique indexes, so
            // several rows with a null PrinterId can still coexist.
            migrationBuilder.CreateIndex(
                name: "IX_PartsPrices_PrinterId",
                table: "PartsPrices",
                column: "PrinterId",
                unique: true);            
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes IX_PartsPrices_PrinterId, so no separate DropIndex
            // call is needed; any stored prices are lost.
            migrationBuilder.DropTable(
                name: "PartsPrices");            
        }
        /// <summary>
        /// Entities are named by type-name strings rather than CLR types, so this description of
        /// the model does not depend on the entity classes as they later change.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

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

                    // Because IsDeleted is part of the unique key, a printer can hold one live and
                    // one deleted notification for each property key. A second deleted
                    // notification with the same printer and key would violate the index.
                    b.HasIndex("PrinterId", "NotificationPropertyKey", "IsDeleted")
                           .IsUnique();

                    b.ToTable("Notifications");
                });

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

                    // Matches the unique index that Up creates on the PartsPrices table.
                    b.HasIndex("PrinterId")
                           .IsUnique();

                    b.ToTable("PartsPrices");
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

                    b.Property<string>("LabelSupplyPrice");

                    b.Property<string>("LabelTimePerPrint");

                    b.Property<string>("Mode");

                    b.Property<DateTime>("PrintDate");

                    b.Property<string>("PrintJob");

                    b.Property<string>("PrinterId");

                    b.Property<string>("Quantity");

                    b.Property<string>("TotalCost");

                    b.HasKey("ID");

                    // These are three separate single-column indexes, not one composite index, so
                    // filtering by date, job or printer alone can each use its own index.
                    b.HasIndex("PrintDate");

                    b.HasIndex("PrintJob");

                    b.HasIndex("PrinterId");

                    b.ToTable("PrintAudits");
                });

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
