/*
 * Entity Framework Core migration that adds a nullable StartDate column to PrintAudits and a
 * unique index over PrinterId and StartDate, with Down undoing both in reverse order.
 * BuildTargetModel describes the whole model as it stands once Up has run: five entities, their
 * keys and indexes, and the cascade link from cartridge prices to label supply prices. EF uses
 * that description as the model state after this step.
 */
using System;
using TELRALOR.Common.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TELRALOR.Common.Migrations;

/// <summary>
/// The DbContext attribute binds this migration to AuroraDataContext, and the Migration attribute
/// supplies the id whose sort order places it among that context's other migrations.
/// </summary>
[DbContext(typeof(AuroraDataContext))]
[Migration("20231128194913_AddPrintStartDate")]
public class AddPrintStartDate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so rows already in PrintAudits stay valid and get null instead of a default
        // date.
        migrationBuilder.AddColumn<DateTime>(
            name: "StartDate",
            table: "PrintAudits",
            nullable: true);

        // The database rejects a second audit row with the same PrinterId and StartDate pair.
        migrationBuilder.CreateIndex(
            name: "IX_PrintAudits_PrinterId_StartDate",
            table: "PrintAudits",
            columns: new[] { "PrinterId", "StartDate" },
            unique: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropped before the column because the index is built on StartDate.
        migrationBuilder.DropIndex(
            name: "IX_PrintAudits_PrinterId_StartDate",
            table: "PrintAudits");

        migrationBuilder.DropColumn(
            name: "StartDate",
            table: "PrintAudits");
    }

    /// <summary>
    /// Must match the model the snapshot holds after this migration; StartDate is DateTime? here to
    /// agree with the nullable column added in Up.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        modelBuilder
            .HasAnnotation("ProductVersion", "1.1.6");

        modelBuilder.Entity("TELRALOR.Common.Data.CartridgePrices", b =>
            {
                // The database generates ID on insert, so new rows are added with it unset.
                b.Property<long>("ID")
                    .ValueGeneratedOnAdd();

                b.Property<double>("CmyCartridgePrice");

                b.Property<double>("KCartridgePrice");

                b.Property<string>("PrinterId");

                b.HasKey("ID");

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

                // One price per label supply within each cartridge-price set: set 5 may hold
                // supply X once, not twice.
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

                // IsDeleted is part of the key, so printer P1 with key K can have one live row
                // (P1, K, false) and one deleted row (P1, K, true), but not two live ones.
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

                b.Property<DateTime>("PrintDate");

                b.Property<string>("PrintJob");

                b.Property<string>("PrinterId");

                b.Property<string>("Quantity");

                b.Property<DateTime?>("StartDate");

                b.Property<string>("TotalCost");

                b.HasKey("ID");

                b.HasIndex("PrintDate");

                b.HasIndex("PrintJob");

                b.HasIndex("PrinterId");

                // Mirrors the index created in Up; the separate non-unique PrinterId index above
                // remains alongside it.
                b.HasIndex("PrinterId", "StartDate")
                    .IsUnique();

                b.ToTable("PrintAudits");
            });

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
                // Deleting a CartridgePrices row also deletes every LabelSupplyPrice whose
                // CartridgePricesID points at it.
                b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
                    .WithMany("LabelSupplyPrices")
                    .HasForeignKey("CartridgePricesID")
                    .OnDelete(DeleteBehavior.Cascade);
            });
#pragma warning restore 612, 618
    }
}
