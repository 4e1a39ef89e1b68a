using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EnterpriseGateway.StandIn;
using TORVOVO.Enterprise.Client;
using TORVOVO.Enterprise.Contracts;
using Xunit;
using GatewayLabelData = Syranex.Enterprise.Gateway.Contracts.LabelData;
using GatewayLabelAction = Syranex.Enterprise.Gateway.Contracts.LabelAction;

namespace Core.Tests
{
    public class EnterpriseTests
    {
        [Fact]
        public void LabelMetadataMapsToGatewayDataAndBack()
        {
            // Id has padding and Category is only spaces, to exercise trimming.
            var local = new LabelMetadata { Id = " 42 ", Name = "Pipe", FileExtension = ".lbl", DirectoryName = "Labels", Category = "  ", Site = "Plant 1" };

            var data = local.MapToLabelData();
            // The reverse mapping splits FullName into name and extension, and the extension comes
            // back upper-cased.
            var back = new GatewayLabelData { FullName = "Pipe.lbl", Site = "Plant 1" }.MapToLabelMetadata();

            // Id is trimmed, and a whitespace-only category becomes null.
            Assert.Equal("42", data.Id);
            Assert.Null(data.Category);
            // FullName is backslash, directory, backslash, then name and extension.
            Assert.Equal(@"\Labels\Pipe.lbl", data.FullName);
            Assert.Equal("Pipe", back.Name);
            Assert.Equal(".LBL", back.FileExtension);
            Assert.Equal("Plant 1", back.Site);
            Assert.Equal(GatewayLabelAction.SoftDelete, TORVOVO.Enterprise.Contracts.LabelAction.SoftDelete.MapToLabelAction());
            Assert.Equal(TORVOVO.Enterprise.Contracts.LabelAction.Print, GatewayLabelAction.Print.MapToLabelAction());
        }

        [Fact]
        public void GatewayUserProfileMapsWithEmptyRightsForNone()
        {
            // With no access rights set, the mapped profile gets an empty list rather than null.
            var profile = new Syranex.Printing.Gateway.Contracts.UserAccessProfile { Id = "u1", EmailAddress = "a@b.example" }.MapToUserProfile();

            Assert.Equal("a@b.example", profile.EmailAddress);
            Assert.Empty(profile.AccessRights);
        }

        [Fact]
        public void SearchQueryBuilderJoinsFieldFiltersAndWildcards()
        {
            // The quote is doubled, and the extension loses its dot and trailing space and is
            // upper-cased. "bad!" is dropped from the classifications. The filters are joined with
            // "and".
            Assert.Equal("AppName eq 'Text''s' and FileType eq 'LBL' and search.in(Classification, 'A,B', ',')",
                EnterpriseSearchQueryBuilder.CreateFieldFilter("Text's", ".lbl ", new[] { "A", "B", "bad!" }));
            // Nothing to filter gives null, not an empty string.
            Assert.Null(EnterpriseSearchQueryBuilder.CreateFieldFilter(null, null, new string[0]));
            Assert.Equal("/.*pipe.*/ AND /.*red.*/", EnterpriseSearchQueryBuilder.CreateWildCardQuery("pipe-red"));
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port. The listener is stopped so the gateway can bind it,
        /// though another process could take the port in between.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LabelsClientSavesSearchesAndReadsLabelsOnTheGateway()
        {
            using (var gateway = new GatewayStandIn(FreePort()))
            {
                gateway.Start();
                using (var labels = new VelmenixEnterpriseLabelsClient(gateway.Url, "token", "c1"))
                {
                    var saved = labels.Save("user", new LabelMetadata { Name = "Pipe", FileExtension = ".lbl", DirectoryName = "Labels", AppName = "TextLabels", Classification = "Safety" },
                        new MemoryStream(new byte[] { 1, 2, 3 }), lockLabel: false);
                    labels.Save("user", new LabelMetadata { Name = "Valve", FileExtension = ".lbl", DirectoryName = "Labels", AppName = "CustomPro" }, new MemoryStream(new byte[1]), false);

                    // App, type, classification and text each narrow the search. Valve fails on
                    // app and classification, so only Pipe matches.
                    var found = labels.Search("TextLabels", "lbl", new[] { "Safety" }, "pip");

                    Assert.Equal(1, found.TotalCount);
                    Assert.Equal(saved.Id, found.Result.Single().Id);
                    Assert.Equal(3, labels.GetById(saved.Id).LabelFileLengthInBytes);
                    Assert.Equal(new byte[] { 1, 2, 3 }, labels.GetStream("user", saved.Id, false).ToArray());
                    // The count includes both saved labels, not just the search hit.
                    Assert.Equal(2, labels.GetCountAsync().Result);
                }
            }
        }

        [Fact]
        public void LabelsClientReportsAGatewayRefusalAsAClientException()
        {
            using (var gateway = new GatewayStandIn(FreePort()))
            {
                gateway.Start();
                using (var labels = new VelmenixEnterpriseLabelsClient(gateway.Url, "token", "c1"))
                {
                    var saved = labels.Save("user", new LabelMetadata { Name = "Pipe", FileExtension = ".lbl" }, new MemoryStream(new byte[1]), false);
                    var held = labels.AcquireLock("user", saved.Id);

                    // A lock taken through this client carries this client's DeviceId.
                    Assert.Equal(labels.DeviceId, held.DeviceId);
                    Assert.Equal(labels.DeviceId, labels.RetrieveLock(saved.Id).DeviceId);
                    labels.RemoveLock("user", saved.Id);
                    // After RemoveLock, no lock is reported.
                    Assert.Null(labels.RetrieveLock(saved.Id));
                }

                // No token: the gateway answers 401, and the client throws with that status code.
                using (var anonymous = new VelmenixEnterpriseLabelsClient(gateway.Url, null, "c1"))
                {
                    var error = Assert.Throws<VelmenixEnterpriseClientException>(() => anonymous.GetById("x"));
                    Assert.Equal(401, error.StatusCode);
                }
            }
        }

        [Fact]
        public void UserAccessClientCachesProfilesReadByEmail()
        {
            using (var folder = new TempFolder())
            using (var gateway = new GatewayStandIn(FreePort()))
            {
                gateway.Start();
                // Cache in its own temp folder, so runs don't share cached profiles.
                var cache = new CredentialsFileCache(folder.Path);
                using (var users = new VelmenixEnterpriseUserAccessClient(gateway.Url, "token", cache))
                {
                    users.SaveUserProfile(new UserAccessProfile { Id = "u1", EmailAddress = "ann@example.com", FirstName = "Ann" });

                    Assert.Equal("Ann", users.GetUserByEmail("ann@example.com").FirstName);
                    users.DeleteUserById("u1");
                    // Deleted on the gateway, yet still returned from the cache.
                    Assert.Equal("Ann", users.GetUserByEmail("ann@example.com").FirstName);
                    // forceRefresh bypasses the cache and sees the deletion.
                    Assert.Null(users.GetUserByEmail("ann@example.com", forceRefresh: true));
                }
            }
        }
    }
}
