/*
 * Adds a nullable LabelSupplyId text column to PrintAudits and a unique index over PrinterId plus
 * PrintDate. BuildTargetModel describes the resulting model, which still includes a Settings
 * entity carrying WillLaunchMinimizedDuringPrinting. Up adds the column before building the index,
 * and Down removes them in the reverse order. Its Migration ID sorts before both Settings
 * migrations, so EF Core applies it ahead of them.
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
    [Migration("20230906200808_PrintAudit_Add_LabelSupplyId")]
    public class PrintAudit_Add_LabelSupplyId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing audit rows gain it without a default value and
            // read NULL for LabelSupplyId until written again.
            migrationBuilder.AddColumn<string>(
                name: "LabelSupplyId",
                table: "PrintAudits",
                nullable: true);

            // Creating this unique index fails if PrintAudits already holds two rows with the same
            // PrinterId and PrintDate, so Up fails at this step on such data. Rows with a NULL
            // PrinterId do not collide, since SQLite treats NULLs as distinct here.
            migrationBuilder.CreateIndex(
                name: "IX_PrintAudits_PrinterId_PrintDate",
                table: "PrintAudits",
                columns: new[] { "PrinterId", "PrintDate" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes Up in the opposite order. The index covers PrinterId and PrintDate only,
            // not LabelSupplyId.
            migrationBuilder.DropIndex(
                name: "IX_PrintAudits_PrinterId_PrintDate",
                table: "PrintAudits");

            // Dropping the column discards every LabelSupplyId value recorded since Up ran.
            migrationBuilder.DropColumn(
                name: "LabelSupplyId",
                table: "PrintAudits");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
// Suppress Warning 0612, 0618 when compiling this generated code
// (the code relies on obsolete elements, otherwise it wouldn't be able to store everything that needs to be stored)
#pragma warning disable 0612, 0618
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.6");

            // This is the model after Up. The PrintAudit block below is where the new composite
            // index appears.
            modelBuilder.Entity("TELRALOR.Common.Data.CartridgePrices", b =>
                {
                    b.Property<long>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("CmyCartridgePrice");

                    b.Property<double>("KCartridgePrice");

                    b.Property<string>("PrinterId");

                    b.HasKey("ID");

                    // Only one CartridgePrices row is allowed per PrinterId. Under SQLite, null
                    // PrinterIds do not conflict.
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

                    // Each LabelSupplyId may be priced once per CartridgePrices row.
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

                    // For one printer and property key, there can be at most one row with
                    // IsDeleted false and one with IsDeleted true.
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

                    // LabelSupplyId now appears in the PrintAudit model, matching the column Up
                    // adds.
                    b.Property<string>("LabelSupplyId");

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

                    // This is the unique composite index from Up. For example, two audits for
                    // printer "P1" with the same PrintDate are rejected, while the same PrintDate
                    // on another printer is allowed. It sits alongside the non-unique
                    // single-column PrinterId and PrintDate indexes above.
                    b.HasIndex("PrinterId", "PrintDate")
                        .IsUnique();

                    b.ToTable("PrintAudits");
                });

            // Settings here still has WillLaunchMinimizedDuringPrinting, the column that the later
            // Drop_Settings and Add_Settings pair leaves out.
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

            modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrice", b =>
                {
                    // Deleting a CartridgePrices row cascades to its LabelSupplyPrices rows
                    // through CartridgePricesID.
                    b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
                        .WithMany("LabelSupplyPrices")
                        .HasForeignKey("CartridgePricesID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 0612, 0618
        }
    }
}
