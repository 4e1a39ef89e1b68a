// Written for the build: the menu's About entry; GetAppInfo gives this app's entry of the shell's
// installed applications, which the About page lists.
using System;
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Common.Components;
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class AboutViewModel : SelectableCommandViewModel
    {
        public AboutViewModel()
            : base(LocalizedResources.AppLeftMenuItem_AboutButton, "btnAbout")
        {
        }

        public List<AppModelExtended> GetAppInfo()
        {
            return ApplicationBase.GetApplicationProperties()
                .Where(x => x.Key == ManagePartsApp.APPLICATION_ID)
                .Select(x => new AppModelExtended
                {
                    Id = x.Key,
                    Name = (string)x.Value["Name"],
                    Icon = (byte[])x.Value["Icon"],
                    Description = (string)x.Value["Description"],
                    Tooltip = (string)x.Value["Tooltip"],
                    Installed = (bool)x.Value["Installed"],
                    Version = (string)x.Value["Version"],
                    ReleaseDate = (DateTime?)x.Value["ReleaseDate"]
                })
                .ToList();
        }
    }
}
