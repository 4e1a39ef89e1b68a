using System;
using System.Windows;

namespace TORVOVO.Shell
{
    public partial class SplashScreen
    {
        public string FormattedVersion { get; private set; }

        public SplashScreen(Version version)
        {
            FormattedVersion = $"{version.Major}.{version.Minor}";
            InitializeComponent();
        }
    }
}
