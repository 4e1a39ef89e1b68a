// Stand-in for Microsoft.WindowsAPICodePack.Shell (Windows API Code Pack): the callers import the
// namespace and call nothing from it; the dialogs use this owner-window wrapper.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Wraps a native window handle as the owner of a dialog.</summary>
    internal sealed class OwnerWindow : IWin32Window, IDisposable
    {
        public OwnerWindow(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    /// <summary>Turns a display name and a ';' or ',' separated pattern list into a filter entry.</summary>
    internal static class FilterPattern
    {
        public static string ToWinFormsFilter(string displayName, string extensionList)
        {
            var patterns = (extensionList ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < patterns.Length; i++)
            {
                var p = patterns[i].Trim();
                patterns[i] = p.StartsWith("*") ? p : "*." + p.TrimStart('.');
            }

            var list = string.Join(";", patterns);
            return (displayName ?? list) + "|" + list;
        }
    }
}
