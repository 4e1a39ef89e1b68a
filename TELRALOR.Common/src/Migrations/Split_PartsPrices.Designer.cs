using System;
using TELRALOR.Common.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TELRALOR.Common.Migrations
{
    [DbContext(typeof(AuroraDataContext))]
    [Migration("20230905170931_Split_PartsPrices")]
    public partial class Split_PartsPrices
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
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

			modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrices", b =>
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

			modelBuilder.Entity("TELRALOR.Common.Data.LabelSupplyPrices", b =>
				{
					b.HasOne("TELRALOR.Common.Data.CartridgePrices", "CartridgePrices")
						.WithMany("LabelSupplyPrices")
						.HasForeignKey("CartridgePricesID")
						.OnDelete(DeleteBehavior.Cascade);
				});
		}
    }
}
