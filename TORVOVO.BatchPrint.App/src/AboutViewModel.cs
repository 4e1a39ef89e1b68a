/*
 * Builds the About screen's data. It finds the "BatchPrint" entry in the service locator's
 * "InstalledApplications" dictionary and turns its property bag into one AppModelExtended. That
 * model goes to a new AboutControl, which the AboutControl property exposes with change
 * notification.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVOVO.BatchPrint.App
{
    using ViewModelBase = TORVOVO.Common.Components.ViewModelBase;

    public class AboutViewModel : ViewModelBase
    {
        private AboutControl _aboutControl;
         
        public AboutControl AboutControl
        {
            get { return _aboutControl; }
            set
            {
                _aboutControl = value;
                RaisePropertyChanged("AboutControl");
            }
        }

        public AboutViewModel()
        {
            // Only the "BatchPrint" key is projected. If that key is absent, FirstOrDefault yields
            // null, and that null still becomes the single list element passed to AboutControl.
            var user = BWServiceLocator.Current.GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications")
                .Where(x => x.Key == "BatchPrint")
                .Select(x =>
                                {
                                    // Every key except LicenseId is read with the indexer and cast
                                    // directly, so a missing key throws KeyNotFoundException.
                                    // LicenseId becomes empty when it is absent, empty or "0";
                                    // otherwise its text is kept, so a value of 1234 becomes
                                    // "1234".
                                    var app = new AppModelExtended
                                    {
                                        Id = x.Key,
                                        Name = (string)x.Value["Name"],
                                        Icon = (byte[])x.Value["Icon"],
                                        Description = (string)x.Value["Description"],
                                        Tooltip = (string)x.Value["Tooltip"],
                                        Installed = (bool)x.Value["Installed"],
                                        Version = (string)x.Value["Version"],
                                        ReleaseDate = (DateTime?)x.Value["ReleaseDate"],
                                        LicenseId = !x.Value.ContainsKey("LicenseId") || string.IsNullOrEmpty(x.Value["LicenseId"].ToString()) || x.Value["LicenseId"].ToString() == "0" ? string.Empty : x.Value["LicenseId"].ToString()
                                    };
                                    return app;
                                }).FirstOrDefault();

            // The field is assigned directly, so no change notification fires during construction.
            this._aboutControl = new AboutControl(new List<AppModelExtended> { user }, new List<AppModelExtended> { });
        }
    }
}
