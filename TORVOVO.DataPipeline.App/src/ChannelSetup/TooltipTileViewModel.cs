/*
 * Tile that carries tooltip text. Setting State also raises a change for TileCompleted, which is
 * true only when State is Completed, so bindings on it refresh.
 */
using System;
using System.Threading.Tasks;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

internal class TooltipTileViewModel : TileViewModel
{
    private string _toolTipText;

    public TooltipTileViewModel(string tag, Func<Task> performTaskAsync, Func<bool> canPerformTask) : base(tag, performTaskAsync, canPerformTask) { }

    public string ToolTipText
    {
        get => _toolTipText;
        set => SetProperty(ref _toolTipText, value);
    }

    public override TileState State
    {
        get => base.State;
        set
        {
            base.State = value;
            OnPropertyChanged(() => this.TileCompleted);
        }
    }

    public bool TileCompleted
    {
        get { return this.State == TileState.Completed; }
    }
}
