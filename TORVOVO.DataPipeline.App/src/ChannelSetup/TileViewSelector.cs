/*
 * Chooses a tile's template by its view model type. Mappings tiles are checked first, then tooltip
 * tiles; anything else, null included, gets the default template.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

public class TileViewSelector : DataTemplateSelector
{
    public DataTemplate TooltipTileTemplate { get; set; }
    public DataTemplate MappingsTileDataTemplate { get; set; }
    public DataTemplate DefaultTileDataTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is MappingsTileViewModel)
        {
            return MappingsTileDataTemplate;
        }
        if (item is TooltipTileViewModel)
        {
            return TooltipTileTemplate;
        }
        return DefaultTileDataTemplate;
    }
}
