/*
 * Removes the NotificationAudits table altogether. Down recreates it with the same columns the
 * table had after NotificationSoftDelete, IsDeleted included, so rolling back leaves an empty
 * table with the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace TELRALOR.Common.Migrations
{
    public partial class Remove_Notification_Audit_Table : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every row in the table is deleted with it, and Down cannot bring those rows back.
            migrationBuilder.DropTable(
                name: "NotificationAudits");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ID autoincrements through the SQLite annotation. The string columns allow null, and
            // the bool and int columns are required.
            migrationBuilder.CreateTable(
                name: "NotificationAudits",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Date = table.Column<string>(nullable: true),
                    HasBeenDismissed = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    NotificationDetails = table.Column<string>(nullable: true),
                    NotificationPropertyKey = table.Column<string>(nullable: true),
                    PrinterId = table.Column<string>(nullable: true),
                    Severity = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // This key name is the one that dropping or altering the key later would refer
                    // to.
                    table.PrimaryKey("PK_NotificationAudits", x => x.ID);
                });
        }
    }
}
