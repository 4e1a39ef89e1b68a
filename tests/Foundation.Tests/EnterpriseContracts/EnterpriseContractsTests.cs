using System.Linq;
using TORVOVO.Enterprise.Contracts;
using Xunit;

namespace Foundation.Tests.EnterpriseContracts
{
    public class EnterpriseSearchQueryBuilderTests
    {
        [Fact]
        public void CreateFieldFilter_JoinsAppFileTypeAndClassifications()
        {
            // The file type is trimmed, loses its dot and is upper-cased. The duplicate "Public"
            // and the classification holding a quote are left out of the list.
            var filter = EnterpriseSearchQueryBuilder.CreateFieldFilter("Label App", " .bw8", new[] { "Public", "Top-Secret", "bad'name", "Public" });

            Assert.Equal("AppName eq 'Label App' and FileType eq 'BW8' and search.in(Classification, 'Public,Top-Secret', ',')", filter);
            // A single classification is written with eq instead of search.in.
            Assert.Equal("Classification eq 'Public'", EnterpriseSearchQueryBuilder.CreateFieldFilter(null, null, new[] { "Public" }));
            // A blank app name, no file type and no classifications give null rather than an empty
            // filter.
            Assert.Null(EnterpriseSearchQueryBuilder.CreateFieldFilter(" ", null, new string[0]));
        }

        [Fact]
        public void CreateFieldFilter_DoublesQuotesInClassificationAndFullName()
        {
            // The single classification is trimmed and its quote doubled. The backslashes in the
            // full name are kept as they are.
            Assert.Equal(@"Classification eq 'O''Neil' and FullName eq '\labels\Tag.bw8'",
                EnterpriseSearchQueryBuilder.CreateFieldFilter(" O'Neil ", @"\labels\Tag.bw8"));
        }

        [Fact]
        public void CreateWildCardQuery_SplitsTermIntoRegexWordsJoinedWithAnd()
        {
            // Spaces and brackets split the term into words, while underscores stay inside a word.
            Assert.Equal("/.*red.*/ AND /.*tag_1.*/", EnterpriseSearchQueryBuilder.CreateWildCardQuery("red (tag_1)"));
            // The field name prefixes every word, and ".*" in the input acts as a separator.
            Assert.Equal("Keywords:/.*pipe.*/ AND Keywords:/.*valve.*/", EnterpriseSearchQueryBuilder.CreateWildCardQuery(LabelSearchField.Keywords, "pipe.*valve"));
            // A term made only of wildcard characters gives null.
            Assert.Null(EnterpriseSearchQueryBuilder.CreateWildCardQuery("*?."));
        }
    }

    public class EnterpriseExtensionsTests
    {
        private static AccessRight Right(string role, string type, string id, string name) => new AccessRight
        {
            ApplicationRole = new ApplicationRole { Name = role },
            ResourceType = new ExtResourceType { Name = type },
            Resource = new ExtResource { Id = id, Name = name },
        };

        [Fact]
        public void AccessRights_GiveClassificationsAppsAndAdmin()
        {
            // Only rights of type Classifications count toward read and write lists. The app right
            // yields its resource Id, not its name.
            var rights = new[]
            {
                Right("Read Classification", "Classifications", "c1", "Public"),
                Right("Write Classification", "Classifications", "c2", "Confidential"),
                Right("Read Classification", "VELMENIX Apps", "app-7", "Label App"),
            };

            Assert.Equal(new[] { "Public" }, rights.GetReadClassifications().ToArray());
            Assert.Equal(new[] { "Confidential" }, rights.GetWriteClassifications().ToArray());
            // A write right also allows reading. Names match case-sensitively, and a read right
            // does not allow writing.
            Assert.True(rights.CanUserReadClassification("Confidential"));
            Assert.False(rights.CanUserReadClassification("public"));
            Assert.False(rights.CanUserWriteClassification("Public"));
            Assert.Equal(new[] { "app-7" }, rights.GetApps().ToArray());
            Assert.False(rights.IsAdmin());
            // The Admin role alone makes the user an admin, even with no resource type or
            // resource.
            Assert.True(new[] { Right("Admin", null, null, null) }.IsAdmin());
            // A null collection answers false instead of throwing.
            Assert.False(((AccessRight[])null).CanUserReadClassification("Public"));
        }

        [Fact]
        public void LabelLock_IsOwnedByItsHolderIgnoringCase()
        {
            var held = new LabelLock { LockedBy = "Ana@Example.com" };

            // The holder's name is compared ignoring case.
            Assert.True(held.OwnsLock("ana@example.com"));
            Assert.False(held.OwnsLock("bob@example.com"));
            // A whitespace-only LockedBy counts as not locked.
            Assert.False(new LabelLock { LockedBy = " " }.IsLocked());
            // A null lock answers false instead of throwing.
            Assert.False(((LabelLock)null).OwnsLock("ana@example.com"));
        }
    }
}
