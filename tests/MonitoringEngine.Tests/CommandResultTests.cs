using System;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using Xunit;

namespace MonitoringEngine.Tests
{
    public class CommandResultTests
    {
        [Fact]
        public void ResultIsBuiltFromItsTypeId()
        {
            var connectionRequestId = new ConnectionIdentifier(Guid.NewGuid(), 5, ConnectionBehavior.Standard);
            var records = new[] { new DeviceRecord("C", "G:1", string.Empty, "42", "Successful") };
            var json = new QueryCollectedDeviceRecordsCommandResult("SN1", "driver", new[] { new CollectedDeviceRecords(connectionRequestId, records) }).Serialize();

            // The type id decides which result type the JSON is read as.
            var result = new CommandResult<QueryCollectedDeviceRecordsCommandResult>(QueryCollectedDeviceRecordsCommandResult.CommandResultTypeId, json);

            Assert.False(result.IsGenericResult);
            Assert.Equal("SN1", result.ExpectedCommandResult.SerialNumber);
            var collected = Assert.Single(result.ExpectedCommandResult.CollectedDeviceRecordsArray);
            // The id is a new instance read back from the JSON, so this passes only if
            // ConnectionIdentifier compares by value.
            Assert.Equal(connectionRequestId, collected.ConnectionRequestId);
            Assert.Equal("42", Assert.Single(collected.DeviceRecords).Value);
        }

        [Fact]
        public void GenericResultStandsInForTheExpectedOneAndAnotherTypeIsRefused()
        {
            var generic = new CommandResult<StartMonitoringServiceCommandResult>(GenericCommandResult.CommandResultTypeId, new GenericCommandResult(new[] { "invalid arguments" }).Serialize());
            Assert.True(generic.IsGenericResult);
            // With a generic result, ExpectedCommandResult stays null and the errors come only
            // through GenericCommandResult.
            Assert.Null(generic.ExpectedCommandResult);
            Assert.Equal(new[] { "invalid arguments" }, generic.GenericCommandResult.Errors);

            // A type id that is neither the expected one nor the generic one throws when the
            // result is constructed.
            Assert.Throws<InvalidOperationException>(() => new CommandResult<StartMonitoringServiceCommandResult>(StopMonitoringDeviceCommandResult.CommandResultTypeId, new StopMonitoringDeviceCommandResult().Serialize()));
        }
    }
}
