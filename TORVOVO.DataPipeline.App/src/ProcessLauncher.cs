/*
 * Starts mmc.exe with the given arguments and reports a console process id, and brings an existing
 * console window to the front by id. When a 32-bit process runs on a 64-bit system, the id
 * reported is that of an mmc child found through WMI after the started process exits. Otherwise it
 * is the started process's own id.
 */
using DaEventViewerRuntime.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace TORVOVO.DataPipeline.App
{
    internal static class ProcessLauncher
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private static bool GetProcessById(int processId, out Process foundProcess)
        {
            // Process.GetProcessById throws when no process has that id; any exception here
            // becomes false and a null process.
            try
            {
                foundProcess = Process.GetProcessById(processId);
                return true;
            }
            catch
            {
                foundProcess = null;
                return false;
            }
        }

        private static IEnumerable<Process> FindProcessChildren(Process parent)
        {
            // WMI lists processes whose ParentProcessID equals the parent's id; entries whose
            // process has already ended are dropped because their lookup fails.
            var searcher = new ManagementObjectSearcher(String.Format("Select * From Win32_Process Where ParentProcessID={0}", parent.Id));
            return searcher.Get().Cast<ManagementObject>()
                .Select(mo => GetProcessById(Convert.ToInt32(mo["ProcessID"]), out var child) ? child : null)
                .Where(child => child != null);
        }

        public static bool ShowManagementConsoleWindow(int processId)
        {
            if (!GetProcessById(processId, out var process))
                return false;
            // Only processes whose name starts with "mmc" are brought forward; true is returned
            // once the call is made, whatever SetForegroundWindow reports.
            if (string.IsNullOrEmpty(process.ProcessName) || !process.ProcessName.StartsWith("mmc"))
                return false;
            SetForegroundWindow(process.MainWindowHandle);
            return true;
        }

        public static Task<int> LaunchProcessAsync(string cmdArguments)
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                return LaunchProcessWithOsAndProcessMismatch(cmdArguments);
            else
                return LaunchProcess(cmdArguments);
        }

        private static Task<int> LaunchProcess(string cmdArguments)
        {
            var tcs = new TaskCompletionSource<int>();
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "mmc.exe",
                    Arguments = cmdArguments,
                }
            })
            {
                process.Start();
                // The task completes at once with the id; disposing the Process object afterwards
                // releases only the handle, and the started console keeps running.
                tcs.SetResult(process.Id);
            }
            return tcs.Task;
        }

        private static Task<int> LaunchProcessWithOsAndProcessMismatch(string cmdArguments)
        {
            var tcs = new TaskCompletionSource<int>();
            var process = new Process
            {
                StartInfo = { FileName = "mmc.exe", Arguments = cmdArguments },
                EnableRaisingEvents = true
            };

            // Runs when the started process exits. The first child whose name starts with "mmc"
            // supplies the result, or 0 when none is found, and the Process is disposed only after
            // its Id has been used for the search.
            process.Exited += (sender, args) =>
            {
                tcs.SetResult(FindProcessChildren(process)
                    .Where(c =>
                    {
                        // A child that exits before its name is read throws
                        // InvalidOperationException and is skipped.
                        try { return c.ProcessName.StartsWith("mmc"); }
                        catch (InvalidOperationException) { return false; }
                    })
                    .Select(c => c.Id)
                    .FirstOrDefault());
                process.Dispose();
            };

            process.Start();
            return tcs.Task;
        }
    }
}
