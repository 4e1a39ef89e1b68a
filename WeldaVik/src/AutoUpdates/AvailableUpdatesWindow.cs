using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Shell.Dialogs
{
    /// <summary>
    /// The list of available updates (components, layout packs), in its plainest form: one line per
    /// update with its name, version and description.
    /// </summary>
    public class AvailableUpdatesWindow : Window
    {
        public AvailableUpdatesWindow()
        {
            Updates = new ObservableCollection<UpdateItem>();
            Width = 480;
            Height = 360;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var list = new ListBox { ItemsSource = Updates, DisplayMemberPath = nameof(UpdateItem.Summary) };
            Content = list;
        }

        public ObservableCollection<UpdateItem> Updates { get; }
    }

    /// <summary>One available update of a package in AvailableUpdatesWindow.</summary>
    public abstract class UpdateItem
    {
        protected UpdateItem(int id, string packageId, string name, object image, string description, string version, AvailableUpdatesWindow availableUpdates)
        {
            Id = id;
            PackageId = packageId;
            Name = name;
            Image = image;
            Description = description;
            Version = version;
            AvailableUpdates = availableUpdates;
            HasOtherApps = true;
            IsShowReleaseNotes = true;
        }

        public int Id { get; }

        public string PackageId { get; }

        public string Name { get; }

        public object Image { get; }

        public string Description { get; }

        public string Version { get; }

        public AvailableUpdatesWindow AvailableUpdates { get; }

        public bool HasOtherApps { get; protected set; }

        public bool IsShowReleaseNotes { get; protected set; }

        public string Summary => string.Format("{0} {1}: {2}", Name, Version, Description);
    }
}
