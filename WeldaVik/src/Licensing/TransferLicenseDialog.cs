using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Core.Bundle;
using TORVOVO.Licensing;
using TORVOVO.Licensing.Presentation;
using TORVOVO.Licensing.Presentation.Views;

namespace TORVOVO.Shell.Licensing
{
    /// <summary>
    /// Lists the activated applications and bundles whose licence may be moved to another
    /// computer; each application's button opens the licence transfer wizard for it.
    /// </summary>
    public class TransferLicenseDialog : Window
    {
        public TransferLicenseDialog(List<LicenseInfo> applications, List<BundleInfo> bundleInfos, List<AppLicense> appLicenses,
            List<BundleLicense> bundleLicenses, Dictionary<string, string> allAppsAndTitles)
        {
            Width = 420;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(12) };
            for (int i = 0; i < applications.Count; i++)
            {
                var license = applications[i];
                var appLicense = i < appLicenses.Count ? appLicenses[i] : null;
                var button = new Button
                {
                    Content = license.TransferLicenseCommandTitle ?? license.ApplicationTitle,
                    Margin = new Thickness(0, 0, 0, 4),
                    IsEnabled = appLicense != null
                };
                button.Click += (s, e) => new LicenseTransferDialog
                {
                    Owner = this,
                    DataContext = new LicenseTransferDialogViewModel(license, appLicense)
                }.ShowDialog();
                panel.Children.Add(button);
            }

            foreach (var bundle in bundleInfos)
            {
                string[] titles = bundle.ApplicationsIds
                    .Select(id => allAppsAndTitles.TryGetValue(id, out var title) ? title : id).ToArray();
                panel.Children.Add(new TextBlock { Text = bundle.Title + ": " + string.Join(", ", titles), TextWrapping = TextWrapping.Wrap });
            }

            var close = new Button { Content = "Close", IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
