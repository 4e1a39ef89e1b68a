namespace TORVOVO.Shell
{
    using AppStoreServiceDtos;
    using TORVOVO.Shell.Dialogs;

    /// <summary>
    /// A component entry in the update list; an empty update description is shown as "N/A".
    /// </summary>
    internal class ComponentUpdateItem : UpdateItem
    {
        /// <summary>
        /// Gets the component Dto (DownloadHub)  associated with the given component
        /// </summary>
        public ComponentDto Component { get; private set; }

        /// <summary>
        /// Initialize an instance of the ComponentUpdateItem list object
        /// </summary>
        /// <param name="image">Logo image representing the component</param>
        /// <param name="componentDto">ComponentDto (from AppStore/B2B services) object for the component</param>
        /// <param name="availableUpdates">parent list of available updates</param>
        public ComponentUpdateItem(object image, ComponentDto componentDto, AvailableUpdatesWindow availableUpdates)
            : base(componentDto.Id, componentDto.ComponentId, componentDto.Name, image, string.IsNullOrEmpty(componentDto.UpdateDescription) ? "N/A" : componentDto.UpdateDescription, componentDto.Version, availableUpdates)
        {
            this.Component = componentDto;
            // Components never list other apps.
            this.HasOtherApps = false;
        }
    }
}
