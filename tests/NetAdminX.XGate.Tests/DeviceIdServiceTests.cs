/*
 * Checks that BuildDeviceId is the SHA-256 of machine id, bar and salt, stable across calls and
 * different for another salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;
using Xunit;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

public class DeviceIdServiceTests
{
    [Fact]
    public void BuildDeviceId_IsStableSaltedSha256OfMachineId()
    {
        var id = DeviceIdService.BuildDeviceId("salt-a");

        // 64 lowercase hex characters are the 32 bytes of a SHA-256 digest.
        Assert.Matches("^[0-9a-f]{64}$", id);
        var expected = SHA256.HashData(Encoding.UTF8.GetBytes(DeviceIdService.GetMachineId() + "|salt-a"));
        Assert.Equal(Convert.ToHexString(expected).ToLowerInvariant(), id);
        Assert.Equal(id, DeviceIdService.BuildDeviceId("salt-a"));
        Assert.NotEqual(id, DeviceIdService.BuildDeviceId("salt-b"));
    }
}
