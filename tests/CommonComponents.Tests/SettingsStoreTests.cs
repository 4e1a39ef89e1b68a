using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Categories;
using TORVOVO.Common.Components.Controls.ChicletsControls;
using Xunit;

namespace CommonComponents.Tests
{
    // Job 4: categories, the printer remembered per label file, profiles and combine separators,
    // each kept in its XML file.
    public class SettingsStoreTests
    {
        [Fact]
        public void CategoriesAreStoredInCategorySettings()
        {
            using (var folder = new TempFolder())
            {
                var repository = new CategoryRepository(folder.Path);
                repository.Add(new CategoryMetadata { CategoryName = " Pipes ", CategoryEnglishName = "Pipes" });
                repository.Add(new CategoryMetadata { CategoryName = "pipes" });

                Assert.True(File.Exists(folder.File("CategorySettings.xml")));
                CategoryMetadata stored = Assert.Single(new CategoryRepository(folder.Path).FindAll());
                Assert.Equal("Pipes", stored.CategoryName);

                repository.Remove("Pipes");
                repository.Commit();
                Assert.Empty(new CategoryRepository(folder.Path).FindAll());
            }
        }

        [Fact]
        public void UnreadableCategorySettingsAreNotOverwritten()
        {
            using (var folder = new TempFolder())
            {
                string file = folder.File("CategorySettings.xml");
                File.WriteAllText(file, "<Categories><Category Name=\"Pipes\"");

                new CategoryRepository(folder.Path).Add(new CategoryMetadata { CategoryName = "Valves" });

                Assert.Equal("<Categories><Category Name=\"Pipes\"", File.ReadAllText(file));
            }
        }

        [Fact]
        public void RenamedDefaultCategoryIsFoundByItsEnglishName()
        {
            using (var folder = new TempFolder())
            {
                var repository = new CategoryRepository(folder.Path);
                repository.Add(new CategoryMetadata { CategoryName = "Rohre", CategoryEnglishName = "Pipes", IsDefault = true });

                Assert.Equal("Rohre", repository.GetCategoryNameByEnglishValue("Pipes"));
            }
        }

        [Fact]
        public void PrinterIsRememberedPerLabelFile()
        {
            using (var folder = new TempFolder())
            {
                string mappings = folder.File("PrinterMappings.xml");

                Assert.Equal(PrinterNameMappingUtility.ErrorCode.FileNotFound,
                    PrinterNameMappingUtility.LookupMapping(folder.Path, "a.VELMENIX", out _, mappings));

                Assert.Equal(PrinterNameMappingUtility.ErrorCode.None,
                    PrinterNameMappingUtility.UpdateMapping(folder.Path, "a.VELMENIX", "Printer 1", "Driver 1", mappings));
                PrinterNameMappingUtility.UpdateMapping(folder.Path, "a.VELMENIX", "Printer 2", "Driver 2", mappings);

                Assert.Equal(PrinterNameMappingUtility.ErrorCode.None,
                    PrinterNameMappingUtility.LookupMapping(folder.Path, "a.VELMENIX", out PrinterNameMappingModel model, mappings));
                Assert.Equal("Printer 2", model.PrinterName);
                Assert.Equal("Driver 2", model.DriverName);
                Assert.Equal(PrinterNameMappingUtility.ErrorCode.MappingNotFound,
                    PrinterNameMappingUtility.LookupMapping(folder.Path, "b.VELMENIX", out _, mappings));

                PrinterNameMappingUtility.RemoveMapping(folder.Path, "a.VELMENIX", mappings);
                Assert.NotEqual(PrinterNameMappingUtility.ErrorCode.None,
                    PrinterNameMappingUtility.LookupMapping(folder.Path, "a.VELMENIX", out _, mappings));
            }
        }

        [Fact]
        public void ProfilesDatabaseIsCreatedAndPartsWithoutProfileAreSkipped()
        {
            using (var folder = new TempFolder())
            {
                var profiles = new ProfilesDBManager(folder.Path);

                Assert.True(profiles.InitializeProfilesDirectoryAndDb());
                Assert.Single(Directory.GetFiles(profiles.ProfilesDirectory, "*.xml"));

                // No profile exists for the part, so it is not listed as "use no profile".
                profiles.AddPartIdToNoProfileList(Guid.NewGuid());
                Assert.Empty(profiles.PartsToUseNoProfile);
            }
        }

        [Fact]
        public void PartSetToNoProfileTwiceUsesItsProfileAgainAfterOneRemoval()
        {
            using (var folder = new TempFolder())
            {
                var profiles = new ProfilesDBManager(folder.Path);
                Assert.True(profiles.InitializeProfilesDirectoryAndDb());
                var partId = Guid.NewGuid();
                profiles.ProfileMetadataList.Add(new ProfileMetadata { ProfileId = Guid.NewGuid(), PartId = partId });

                profiles.AddPartIdToNoProfileList(partId);
                profiles.AddPartIdToNoProfileList(partId);
                profiles.RemovePartIdFromNoProfileList(partId);

                Assert.DoesNotContain(partId, profiles.PartsToUseNoProfile);
            }
        }

        [Fact]
        public void CombineSeparatorsComeFromTheShippedListsAndCustomOnesAreKept()
        {
            using (var standard = new TempFolder())
            using (var custom = new TempFolder())
            {
                var access = new CombineSeparatorDataAccess(standard.Path, custom.Path, standard.Path, CultureInfo.InvariantCulture);

                Assert.Contains(access.GetCombineStandardSeparators(), s => s.Character == ",");
                Assert.Contains(access.GetCombineStandardSeparators(), s => s.Character == " ");
                Assert.NotEmpty(access.GetCombineSpecialChars());
                Assert.Empty(access.GetCombineCustomSeparators());

                Assert.True(access.SaveCombineSeparator(new CombineSeparator("Pipe", "|", true)));

                var reopened = new CombineSeparatorDataAccess(standard.Path, custom.Path, CultureInfo.InvariantCulture);
                Assert.Equal("|", Assert.Single(reopened.GetCombineCustomSeparators()).Character);
                Assert.True(reopened.ExistCombineSeparator(new CombineSeparator("x", "|", true)));
                Assert.Contains(reopened.GetCombineAllSeparators(), s => s.Character == "|");
            }
        }
    }
}
