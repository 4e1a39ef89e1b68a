/*
 * Replaces the PartsPrices table with two tables: CartridgePrices, with one row per PrinterId, and
 * LabelSupplyPrices, whose child rows each point to a CartridgePrices row. Up drops the old table
 * without copying its rows, so stored prices are lost. Down drops both new tables and recreates an
 * empty PartsPrices with its unique PrinterId index.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace TELRALOR.Common.Migrations
{
    public partial class Split_PartsPrices : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
			// Dropped before anything else, so no existing rows reach the new tables.
			migrationBuilder.DropTable(
				name: "PartsPrices");

			migrationBuilder.CreateTable(
			   name: "CartridgePrices",
			   columns: table => new
			   {
				   ID = table.Column<long>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
				   CmyCartridgePrice = table.Column<double>(nullable: false),
				   KCartridgePrice = table.Column<double>(nullable: false),
				   PrinterId = table.Column<string>(nullable: true),
			   },
			   constraints: table =>
			   {
				   table.PrimaryKey("PK_CartridgePrices", x => x.ID);
			   });

			// Created after CartridgePrices because its foreign key references that table.
			migrationBuilder.CreateTable(
				name: "LabelSupplyPrices",
				columns: table => new
				{
					ID = table.Column<long>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					CartridgePricesID = table.Column<long>(nullable: false),
					LabelSupplyId = table.Column<string>(nullable: true),
					Price = table.Column<double>(nullable: false),
				},
				constraints: table =>
				{
					table.PrimaryKey("PK_LabelSupplyPrices", x => x.ID);
					// With cascade delete, removing a CartridgePrices row also removes every label
					// supply price under it.
					table.ForeignKey(
						name: "FK_LabelSupplyPrices_CartridgePrices_CartridgePricesID",
						column: x => x.CartridgePricesID,
						principalTable: "CartridgePrices",
						principalColumn: "ID",
						onDelete: ReferentialAction.Cascade);
				});

			// This unique index allows at most one CartridgePrices row per PrinterId.
			migrationBuilder.CreateIndex(
	               name: "IX_CartridgePrices_PrinterId",
	               table: "CartridgePrices",
	               column: "PrinterId",
	               unique: true);
	
			// The unique pair allows one price per LabelSupplyId within each parent, so the same
			// LabelSupplyId can repeat under different CartridgePrices rows.
			migrationBuilder.CreateIndex(
				   name: "IX_LabelSupplyPrices_CartridgePricesID_LabelSupplyId",
				   table: "LabelSupplyPrices",
				   columns: new[] { "CartridgePricesID", "LabelSupplyId" },
				   unique: true);
		}

		protected override void Down(MigrationBuilder migrationBuilder)
        {
			// The child table goes first, the reverse of the order in which Up creates the tables.
			migrationBuilder.DropTable(
				name: "LabelSupplyPrices");

            migrationBuilder.DropTable(
				name: "CartridgePrices");

	        migrationBuilder.CreateTable(
				name: "PartsPrices",
				columns: table => new
				{
					ID = table.Column<long>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					CmyCartridgePrice = table.Column<double>(nullable: false),
					KCartridgePrice = table.Column<double>(nullable: false),
					PrinterId = table.Column<string>(nullable: true),
					LabelRollPrice = table.Column<double>(nullable: false),
					SelectedLabelRollDescription = table.Column<string>(nullable: true),
				},
				constraints: table =>
				{
					table.PrimaryKey("PK_PartsPrices", x => x.ID);
				});


			migrationBuilder.CreateIndex(
                name: "IX_PartsPrices_PrinterId",
                table: "PartsPrices",
                column: "PrinterId",
                unique: true);
        }
    }
}
