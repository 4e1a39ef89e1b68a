/*
 * Opens a hive's base key in the 32-bit or the 64-bit registry view, passes it to a callback and
 * disposes it afterwards. ExecuteWithAllViews runs the callback once for each view, and the read
 * helpers gather their results across those passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using PrintEngine.Common;

namespace TORVOVO.Core {

	/// <summary>
	/// Runs registry actions against the 32-bit and 64-bit registry views.
	/// </summary>
	public static class RegistryView {
		public static void ExecuteWithX86(RegistryHive rootKey, Action<RegistryKey> action) {
			// Fully qualified because this class's own name hides Microsoft.Win32.RegistryView.
			ExecuteWithView(rootKey, action, Microsoft.Win32.RegistryView.Registry32);
		}

		public static void ExecuteWithX64(RegistryHive rootKey, Action<RegistryKey> action) {
			ExecuteWithView(rootKey, action, Microsoft.Win32.RegistryView.Registry64);
		}

		public static void ExecuteWithAllViews(RegistryHive rootKey, Action<RegistryKey> action) {
			ExecuteWithX86(rootKey, action);
			// On a 32-bit OS only the 32-bit pass runs.
			if (Environment.Is64BitOperatingSystem) {
				ExecuteWithX64(rootKey, action);
			}
		}

		public static string ReadKeyDefaultValue(RegistryHive rootKey, string path) {
			var regVal = string.Empty;
			ExecuteWithAllViews(rootKey, x => {
				using (var clsid = x.OpenSubKey(path)) {
					if (clsid != null) {
						// The 64-bit pass runs last, so its value wins when both views have one. A
						// missing key or value keeps the earlier result, which starts as an empty
						// string.
						regVal = clsid.GetValue(string.Empty)?.ToString() ?? regVal;
					}
				}
			});

			return regVal;
		}

		public static IEnumerable<string> ReadSubkeyNames(RegistryHive rootKey, string path) {
			var result = Enumerable.Empty<string>();
			ExecuteWithAllViews(rootKey, x => {
				using (var clsid = x.OpenSubKey(path)) {
					if (clsid != null) {
						// Union drops names found in both views, and ToArray evaluates the query
						// before the method returns.
						result = result.Union(clsid.GetSubKeyNames());
					}
				}
			});

			return result.ToArray();
		}

		private static void ExecuteWithView(RegistryHive rootKey, Action<RegistryKey> action, Microsoft.Win32.RegistryView view) {

			ExceptionHelper.EnsureArgumentNotNull(action, nameof(action));

			using (RegistryKey clsid = RegistryKey.OpenBaseKey(rootKey, view)) {
				action.Invoke(clsid);
			}
		}
	}
}
