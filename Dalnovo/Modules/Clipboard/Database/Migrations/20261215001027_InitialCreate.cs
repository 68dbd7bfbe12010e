using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dalnovo.Modules.Clipboard.Database.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Items",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Hash = table.Column<string>(type: "TEXT", nullable: false),
                    CacheId = table.Column<string>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    AppId = table.Column<string>(type: "TEXT", nullable: true),
                    AppName = table.Column<string>(type: "TEXT", nullable: true),
                    HasText = table.Column<bool>(type: "INTEGER", nullable: false),
                    RichText = table.Column<string>(type: "TEXT", nullable: true),
                    Text = table.Column<string>(type: "TEXT", nullable: true),
                    TextLength = table.Column<int>(type: "INTEGER", nullable: false),
                    TextFormat = table.Column<string>(type: "TEXT", nullable: false),
                    HasUrl = table.Column<bool>(type: "INTEGER", nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    UrlMetaTitle = table.Column<string>(type: "TEXT", nullable: true),
                    UrlMetaDescription = table.Column<string>(type: "TEXT", nullable: true),
                    HasFiles = table.Column<bool>(type: "INTEGER", nullable: false),
                    FilesCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Items", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Files",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Hash = table.Column<string>(type: "TEXT", nullable: false),
                    CacheId = table.Column<string>(type: "TEXT", nullable: false),
                    IsVirtual = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFolder = table.Column<bool>(type: "INTEGER", nullable: false),
                    OriginalName = table.Column<string>(type: "TEXT", nullable: false),
                    OriginalPath = table.Column<string>(type: "TEXT", nullable: true),
                    Extension = table.Column<string>(type: "TEXT", nullable: false),
                    SizeBytes = table.Column<long>(type: "INTEGER", nullable: false),
                    ItemId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Files", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Files_Items_ItemId",
                        column: x => x.ItemId,
                        principalTable: "Items",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Files_CacheId",
                table: "Files",
                column: "CacheId");

            migrationBuilder.CreateIndex(
                name: "IX_Files_Extension",
                table: "Files",
                column: "Extension");

            migrationBuilder.CreateIndex(
                name: "IX_Files_Hash",
                table: "Files",
                column: "Hash");

            migrationBuilder.CreateIndex(
                name: "IX_Files_IsFolder",
                table: "Files",
                column: "IsFolder");

            migrationBuilder.CreateIndex(
                name: "IX_Files_ItemId",
                table: "Files",
                column: "ItemId");

            migrationBuilder.CreateIndex(
                name: "IX_Files_OriginalName",
                table: "Files",
                column: "OriginalName");

            migrationBuilder.CreateIndex(
                name: "IX_Files_SizeBytes",
                table: "Files",
                column: "SizeBytes");

            migrationBuilder.CreateIndex(
                name: "IX_Items_AppId",
                table: "Items",
                column: "AppId");

            migrationBuilder.CreateIndex(
                name: "IX_Items_AppName",
                table: "Items",
                column: "AppName");

            migrationBuilder.CreateIndex(
                name: "IX_Items_CacheId",
                table: "Items",
                column: "CacheId");

            migrationBuilder.CreateIndex(
                name: "IX_Items_FilesCount",
                table: "Items",
                column: "FilesCount");

            migrationBuilder.CreateIndex(
                name: "IX_Items_HasFiles",
                table: "Items",
                column: "HasFiles");

            migrationBuilder.CreateIndex(
                name: "IX_Items_Hash",
                table: "Items",
                column: "Hash");

            migrationBuilder.CreateIndex(
                name: "IX_Items_HasText",
                table: "Items",
                column: "HasText");

            migrationBuilder.CreateIndex(
                name: "IX_Items_HasUrl",
                table: "Items",
                column: "HasUrl");

            migrationBuilder.CreateIndex(
                name: "IX_Items_Text",
                table: "Items",
                column: "Text");

            migrationBuilder.CreateIndex(
                name: "IX_Items_TextFormat",
                table: "Items",
                column: "TextFormat");

            migrationBuilder.CreateIndex(
                name: "IX_Items_TextLength",
                table: "Items",
                column: "TextLength");

            migrationBuilder.CreateIndex(
                name: "IX_Items_Url",
                table: "Items",
                column: "Url");

            migrationBuilder.CreateIndex(
                name: "IX_Items_UrlMetaDescription",
                table: "Items",
                column: "UrlMetaDescription");

            migrationBuilder.CreateIndex(
                name: "IX_Items_UrlMetaTitle",
                table: "Items",
                column: "UrlMetaTitle");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Files");

            migrationBuilder.DropTable(
                name: "Items");
        }
    }
}
