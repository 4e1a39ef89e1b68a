/*
 * Drives one step tile in the channel setup flow. The tag seeds three UI automation IDs, and the
 * tile's Command runs an optional async delegate through DelegateCommand.FromAsyncHandler. Setting
 * State copies the matching icon and step-number URIs from the attached TileIcons, stores the
 * state and re-queries the command. The command stays disabled while the tile is Pending or while
 * the optional canExecute delegate returns false. TileIcons must be assigned before State is set,
 * because the State setter reads from it.
 */
namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System;
using System.Threading.Tasks;

using Mvvm;
using Mvvm.Prism5;

public class TileViewModel : ViewModel
{
    /// <summary>
    /// Null when the tile is built with the parameterless constructor; the command then runs
    /// nothing.
    /// </summary>
    private readonly Func<Task> _execute;
    private readonly Func<bool> _canExecute;

    private string _iconUri;
    private string _stepNumberUri;
    private TileIcons _tileIcons;
    private TileState _state;
    private bool _leftBarVisability;
    private bool _rightBarVisability;

    /// <summary>
    /// Uses an empty tag, so the automation IDs come out as "_Button", "_Title" and "_Description".
    /// </summary>
    public TileViewModel()
        : this(string.Empty, null)
    {
    }

    public TileViewModel(string tag, Func<Task> executeAsync, Func<bool> canExecute = null)
    {
        _execute = executeAsync;
        _canExecute = canExecute;

        this.Tag = tag;

        this.Command = DelegateCommand.FromAsyncHandler(this.ExecuteCommandAsync, this.CanExecuteCommand);
    }

    public string Tag
    {
        get;

        private set;
    }

    /// <summary>
    /// For example, the tag "Template" gives "Template_Button".
    /// </summary>
    public string TileButtonAutomationId
    {
        get
        {
            return this.Tag + "_Button";
        }
    }

    public string TitleAutomationId
    {
        get
        {
            return this.Tag + "_Title";
        }
    }

    public string DescriptionAutomationId
    {
        get
        {
            return this.Tag + "_Description";
        }
    }

    public DelegateCommand Command
    {
        get;

        private set;
    }

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }
    private string _title = "Sample Text";

    public string Description
    {
        get { return _description; }
        set { SetProperty(ref _description, value); }
    }

    private string _description = "This is an example description.";

    public string IconUri
    {
        get
        {
            return _iconUri;
        }

        set
        {
            this.SetProperty(ref _iconUri, value);
        }
    }

    public string StepNumberUri
    {
        get
        {
            return _stepNumberUri;
        }

        set
        {
            this.SetProperty(ref _stepNumberUri, value);
        }
    }

    public TileIcons TileIcons
    {
        get
        {
            return _tileIcons;
        }

        set
        {
            this.SetProperty(ref _tileIcons, value);
        }
    }

    public bool LeftBarVisibility
    {
        get
        {
            return _leftBarVisability;
        }

        set
        {
            this.SetProperty(ref _leftBarVisability, value);
        }
    }

    public bool RightBarVisibility
    {
        get
        {
            return _rightBarVisability;
        }

        set
        {
            this.SetProperty(ref _rightBarVisability, value);
        }
    }

    /// <summary>
    /// Runs the URI switch and the command re-query on every set, even when the state is unchanged;
    /// while TileIcons is still null the setter throws NullReferenceException.
    /// </summary>
    public virtual TileState State
    {
        get
        {
            return _state;
        }

        set
        {
            // A value outside the three named states leaves both URIs as they were, but it is
            // still stored.
            switch (value)
            {
                case TileState.Pending:
                    this.IconUri = this.TileIcons.IconUriPending;
                    this.StepNumberUri = this.TileIcons.StepNumberUriPending;
                    break;
                case TileState.Active:
                    this.IconUri = this.TileIcons.IconUriActive;
                    this.StepNumberUri = this.TileIcons.StepNumberUriActive;
                    break;
                case TileState.Completed:
                    this.IconUri = this.TileIcons.IconUriComplete;
                    this.StepNumberUri = this.TileIcons.StepNumberUriComplete;
                    break;
                }

            // The URIs are updated before the State change is raised, so a listener reacting to
            // State already sees the new icons.
            this.SetProperty(ref _state, value);
            this.Command.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// An Active or Completed tile with no canExecute delegate can run; a Pending tile never can,
    /// whatever the delegate returns.
    /// </summary>
    private bool CanExecuteCommand() =>
        ((this._canExecute == null) || this._canExecute()) &&
        this.State != TileState.Pending;

    private async Task ExecuteCommandAsync()
    {
        // Rechecked when the command runs, so an Execute call that bypasses CanExecute still does
        // nothing for a Pending tile or for a tile with no delegate.
        if ((this._execute == null) || !this.CanExecuteCommand())
        {
            return;
        }

        await this._execute();
    }
}

    /// <summary>
    /// Holds one icon URI and one step-number URI per TileState. TileViewModel copies these only
    /// when its State is set, so later edits here do not reach a tile's IconUri or StepNumberUri
    /// until State is set again.
    /// </summary>
    public class TileIcons : ViewModel
    {
        private string _iconUriPending;
        private string _iconUriActive;
        private string _iconUriComplete;
        private string _stepNumberUriPending;
        private string _stepNumberUriActive;
        private string _stepNumberUriComplete;

        public string IconUriPending
        {
            get
            {
                return _iconUriPending;
            }

            set
            {
                this.SetProperty(ref _iconUriPending, value);
            }
        }

        public string IconUriActive
        {
            get
            {
                return _iconUriActive;
            }

            set
            {
                this.SetProperty(ref _iconUriActive, value);
            }
        }

        public string IconUriComplete
        {
            get
            {
                return _iconUriComplete;
            }

            set
            {
                this.SetProperty(ref _iconUriComplete, value);
            }
        }

        public string StepNumberUriPending
        {
            get
            {
                return _stepNumberUriPending;
            }

            set
            {
                this.SetProperty(ref _stepNumberUriPending, value);
            }
        }

        public string StepNumberUriActive
        {
            get
            {
                return _stepNumberUriActive;
            }

            set
            {
                this.SetProperty(ref _stepNumberUriActive, value);
            }
        }

        public string StepNumberUriComplete
        {
            get
            {
                return _stepNumberUriComplete;
            }

            set
            {
                this.SetProperty(ref _stepNumberUriComplete, value);
            }
        }
    }
