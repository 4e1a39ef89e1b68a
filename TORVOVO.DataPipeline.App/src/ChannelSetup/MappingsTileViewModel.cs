/*
 * Wraps a tile that shows data mappings. It adds a command that runs the supplied async handler to
 * view the mappings, plus a flag for enabling the mappings hyperlink. HasMappings is true only
 * once the tile's State is Completed.
 */
using System;
using System.Threading.Tasks;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

public class MappingsTileViewModel : TileViewModel
{
    private bool _enableMappingsHyperlink;

    public MappingsTileViewModel(string tag, Func<Task> editMappingsAsync, Func<bool> canEditMappings, Func<Task> viewMappingsAsync,bool enableHyperLinkMapping=false)
        : base(tag, editMappingsAsync, canEditMappings)
    {
        ShowDataMappingsCommand = Mvvm.Prism5.DelegateCommand.FromAsyncHandler(viewMappingsAsync);
        _enableMappingsHyperlink = enableHyperLinkMapping;
    }

    public Mvvm.Prism5.DelegateCommand ShowDataMappingsCommand { get; private set; }

    /// <summary>
    /// HasMappings is derived from State, so the setter raises its change after storing base.State;
    /// without this, bindings on HasMappings would keep a stale value.
    /// </summary>
    public override TileState State
    {
        get { return base.State;
        }
        set
        {
            base.State = value;
            OnPropertyChanged(() => this.HasMappings);
        }
    }

    public bool EnableMappingsHyperlink
    {
        get => _enableMappingsHyperlink;
        set
        {
            if (value != _enableMappingsHyperlink)
            {
                _enableMappingsHyperlink = value;
                OnPropertyChanged(() => EnableMappingsHyperlink);
            }
        }
    }

    public bool HasMappings
    {
        get { return this.State == TileState.Completed; }
    }

}
