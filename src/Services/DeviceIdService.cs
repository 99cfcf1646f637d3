/*
 * Derives a stable per-machine identifier. GetMachineId reads an OS-specific value: MachineGuid
 * from the Windows registry, /etc/machine-id on Linux, or IOPlatformUUID from ioreg on macOS.
 * BuildDeviceId hashes that value with a caller salt into a 64-character lowercase hex id, so the
 * same machine and salt give the same id on each call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

public static class DeviceIdService
{
    /// <summary>
    /// Returns "unknown" when no source yields a value.
    /// </summary>
    public static string GetMachineId()
    {
        // A missing Cryptography key or MachineGuid value yields "unknown" instead of throwing.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // MachineGuid lives in registry (admin isn't required to read it)
            using var key = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");

            return (key?.GetValue("MachineGuid")?.ToString() ?? "unknown").Trim();
        }

        // Without /etc/machine-id, control falls past the macOS check to the final "unknown".
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Most systemd distros:
            // /etc/machine-id
            if (File.Exists("/etc/machine-id"))
                return File.ReadAllText("/etc/machine-id").Trim();
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Simple + robust enough. Uses ioreg UUID.
            var psi = new ProcessStartInfo("ioreg", "-rd1 -c IOPlatformExpertDevice")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            using var p = Process.Start(psi)!;
            // Standard output is read to its end before WaitForExit, so a large output cannot fill
            // the pipe and stall both processes.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            // Output contains: "IOPlatformUUID" = "...."
            var marker = "\"IOPlatformUUID\" = \"";
            // Takes the text between the marker and the next quote; a missing marker or an empty
            // value returns "unknown".
            var idx = output.IndexOf(marker, StringComparison.Ordinal);
            if (idx >= 0)
            {
                idx += marker.Length;
                var end = output.IndexOf("\"", idx, StringComparison.Ordinal);
                if (end > idx) return output.Substring(idx, end - idx).Trim();
            }

            return "unknown";
        }

        return "unknown";
    }

    public static string BuildDeviceId(string appSalt)
    {
        var machineId = GetMachineId();
        // Example: machine id abc with salt s hashes the UTF-8 bytes of abc|s. Every machine that
        // reports "unknown" gets the same id for a given salt.
        var raw = machineId + "|" + appSalt;

        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes).ToLowerInvariant(); // hex
    }
}
