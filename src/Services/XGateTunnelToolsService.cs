/*
 * Controls a WireGuard tunnel service on Windows through wireguard.exe and the service manager.
 * ConnectTunnel and DisconnectTunnel run wireguard.exe elevated with the install or uninstall
 * switch and wait for it to exit. EnsureTunnelDisconnected first tries to stop the
 * WireGuardTunnel$name service directly, then always attempts an elevated uninstall.
 */
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

public static class XGateTunnelToolsService
{
        /// <summary>
        /// Starts wireguard.exe from its fixed default path without elevation or waiting; the
        /// caller gets the Process and must check its exit itself.
        /// </summary>
        public static Process ImportAndActivateTunnel(string path)
    {
        var wireguardExe = @"C:\Program Files\WireGuard\wireguard.exe";

        var combinedCommand = $"/installtunnelservice \"{path}\"";
        var startInfo = new ProcessStartInfo
        {
            FileName = wireguardExe,
            Arguments = combinedCommand,
            UseShellExecute = false,
        };

        return Process.Start(startInfo);
    }

        /// <summary>
        /// The runas verb needs UseShellExecute set to true to raise the elevation prompt. A
        /// nonzero exit code throws, and native error 1223, raised when the prompt is declined,
        /// becomes OperationCanceledException.
        /// </summary>
        private static void RunElevatedAndWait(string exePath, string args, string actionName)
    {
        var psi = new ProcessStartInfo
        {
            FileName = exePath,
            Arguments = args,
            UseShellExecute = true,
            Verb = "runas",
            WindowStyle = ProcessWindowStyle.Hidden
        };

        try
        {
            using var p = Process.Start(psi)
                ?? throw new System.Exception("Failed to start " + exePath);

            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new System.Exception($"Create tunnel [{actionName}] failed. ExitCode={p.ExitCode}");
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            throw new System.OperationCanceledException("Administrator permission was not granted.", ex);
        }
    }

    public static void ConnectTunnel(string wireguardExePath, string configPath)
        => RunElevatedAndWait(wireguardExePath, $"/installtunnelservice \"{configPath}\"", "installtunnelservice");

    public static void DisconnectTunnel(string wireguardExePath, string tunnelName)
        => RunElevatedAndWait(wireguardExePath, $"/uninstalltunnelservice \"{tunnelName}\"", "uninstalltunnelservice");

    public static void EnsureTunnelDisconnected(
        string wireguardExePath = @"C:\Program Files\WireGuard\wireguard.exe",
        string tunnelName = "netadminx")
    {
        var serviceName = $"WireGuardTunnel${tunnelName}";

        // Lihat apakah service ada
        using var sc = ServiceController.GetServices()
            .FirstOrDefault(s => string.Equals(s.ServiceName, serviceName, System.StringComparison.OrdinalIgnoreCase));

        // No matching service means no installed tunnel, so the method returns without prompting.
        if (sc is null)
            return; // tunnel tidak terpasang

        try
        {
            sc.Refresh();

            // WaitForStatus gives up after 10 seconds by throwing, and the catch below swallows
            // that along with access errors.
            if (sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, System.TimeSpan.FromSeconds(10));
            }
        }
        catch
        {
            // kalo access denied / ga punya rights stop service, kita skip dulu
        }

        // fallback: paksa uninstall tunnel service kalau masih ada
        try
        {
            // Runs even after a successful stop, so an elevation prompt can still appear; any
            // failure, including a declined prompt, is swallowed.
            DisconnectTunnel(wireguardExePath, tunnelName ?? "netadminx");
        }
        catch { }
    }
}
