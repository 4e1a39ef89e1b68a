namespace TORVOVO.Shell
{
    using AppStoreServiceDtos;
    using TORVOVO.Shell.Dialogs;

    /// <summary>
    /// A layout pack entry in the update list; the pack's layout listing fills the base slot that a
    /// component entry uses for its update description.
    /// </summary>
    internal class LayoutPacksUpdateItem : UpdateItem
    {
        /// <summary>
        /// The Layout pack Dto (DownloadHub)  associated with the given Layout pack
        /// </summary>
        public LayoutPackDto LayoutPack { get; private set; }

        /// <summary>
        /// Initialize an instance of the LayoutPacksUpdateItem list object
        /// </summary>
        /// <param name="image">Logo image representing the Layout pack</param>
        /// <param name="layoutPackDto">LayoutPackDto (from AppStore services) object for the Layout pack</param>
        /// <param name="layouts">string description listing the layouts in the pack</param>
        /// <param name="availableUpdates">parent list of available updates</param>
        public LayoutPacksUpdateItem(object image, LayoutPackDto layoutPackDto, string layouts, AvailableUpdatesWindow availableUpdates)
            : base(layoutPackDto.Id, layoutPackDto.PackageId, layouts, image, layoutPackDto.DisplayName, layoutPackDto.Version, availableUpdates)
        {
            LayoutPack = layoutPackDto;
            // Layout packs never list other apps or show release notes, so both flags are turned
            // off here.
            HasOtherApps = false;
            IsShowReleaseNotes = false;
        }
    }
}
