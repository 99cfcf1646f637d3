using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The device key file is shared by every test that touches DeviceKeyService.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Points ApplicationData (XDG_CONFIG_HOME on Linux) at a temporary folder before any test
    /// touches DeviceKeyService, so the tests never replace the device key of this machine.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryAppData()
    {
        var dir = Path.Combine(Path.GetTempPath(), "netadminx-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
    }
}
