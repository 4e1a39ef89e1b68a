/*
 * Entity Framework Core model snapshot for AuroraDataContext, recording the full current model:
 * the same entities, keys, indexes and cascade relation as the latest migration's target model.
 * When a new migration is scaffolded, EF compares this snapshot against the entity classes. Any
 * difference becomes that migration's Up and Down steps, so editing it by hand changes what the
 * next migration generates.
 */
using System;
using TELRALOR.Common.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace TELRALOR.Common.Migrations;

/// <summary>
/// EF locates the snapshot through this context type.
/// </summary>
[DbContext(typeof(AuroraDataContext))]
internal class AuroraDataContextModelSnapshot : ModelSnapshot
{
    /// <summary>
    /// Same content as BuildTargetModel in AddPrintStartDate; if the two disagree, the next
    /// scaffolded migration will include steps for the difference.
    /// </summary>
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        modelBuilder
            .HasAnnotation("ProductVersion", "1.1.6");

        modelBuilder.Entity("TELRALOR.Common.Data.CartridgePrices", b =>
        {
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

            b.HasIndex("PrinterId", "NotificationPropertyKey", "IsDeleted")
                .IsUnique();

            b.ToTable("Notifications");
        });

        // Every cost, count, price and time field is stored as a string; only ID, IsContinuous,
        // PrintDate and StartDate have other types.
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

            // DateTime? matches the nullable column added by AddPrintStartDate; rows written
            // before it hold null.
            b.Property<DateTime?>("StartDate");

            b.Property<string>("TotalCost");

            b.HasKey("ID");

            b.HasIndex("PrintDate");

            b.HasIndex("PrintJob");

            b.HasIndex("PrinterId");

            // Unique across both columns together, so one printer can have many audits only if
            // their start dates differ.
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

        // Declared after the entity blocks: a CartridgePrices row has many LabelSupplyPrices, and
        // deleting it cascades to them.
        modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrice", b =>
        {
            b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
                .WithMany("LabelSupplyPrices")
                .HasForeignKey("CartridgePricesID")
                .OnDelete(DeleteBehavior.Cascade);
        });
#pragma warning restore 612, 618
    }
}
