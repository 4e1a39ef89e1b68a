#region Using Directives

using TORVOVO.Common;
using Prism.Commands;
using System;
using System.ComponentModel;

#endregion Using Directives

namespace TORVOVO.Presentation;

public sealed class WorkspaceItem : INotifyPropertyChanged
{
    /// <summary>
    /// Tabs start out enabled.
    /// </summary>
    private bool _isTabEnabled = true;
    private IWorkspaceContent _content;
    private string _name;

    public WorkspaceItem()
    {
        // The close command only raises ItemClosedByUser. Its subscriber decides whether to call
        // TryClose.
        this.CloseCommand = new DelegateCommand(new Action(this.CloseExecute));
    }

    public bool IsTabEnabled
    {
        get => _isTabEnabled; 
        set 
        {
            _isTabEnabled = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTabEnabled"));
        }
    }
    /// <summary>
    /// The name of the enity
    /// </summary>
    public string Name
    {
        get
        {
            return this._name;
        }
        set
        {
            this._name = value;
            if (this.PropertyChanged == null)
                return;
            this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
        }
    }

    /// <summary>
    /// The IWorkspaceContent of the WorkspaceItem
    /// </summary>
    public IWorkspaceContent Content
    {
        get
        {
            return this._content;
        }
        set
        {
            // Handlers are detached from the old content first, so its later events no longer
            // reach this item.
            if (this._content != null)
            {
                this._content.Closed -= new EventHandler(this.ContentClosed);
                this._content.NameChanged -= new EventHandler<ValueChangedEventArgs<string>>(this.ContentNameChanged);
            }
            this._content = value;
            if (this._content != null)
            {
                this._content.Closed += new EventHandler(this.ContentClosed);
                this._content.NameChanged += new EventHandler<ValueChangedEventArgs<string>>(this.ContentNameChanged);
                // Name is copied from the content here and then tracked through NameChanged.
                this.Name = this._content.Name;
            }
            if (this.PropertyChanged == null)
                return;
            this.PropertyChanged(this, new PropertyChangedEventArgs("Content"));
        }
    }

    /// <summary>
    /// The IWorkspacContent is closed
    /// </summary>
    public event EventHandler Closed;

    /// <summary>
    /// The Item has been closed by user.
    /// </summary>
    public event EventHandler ItemClosedByUser;

    public DelegateCommand CloseCommand { get; private set; }

    /// <summary>
    /// Checks if the underlying <see cref="IWorkspaceContent"/> can be closed.
    /// <remarks>Always returns true if no content has been set.</remarks>
    /// </summary>
    /// <returns><c>true</c> if the content can be closed, <c>false</c> otherwise.</returns>
    public bool CanClose()
    {
        if (this.Content != null)
            return this.Content.CanClose();
        return true;
    }

    /// <summary>
    /// Closes the underlying <see cref="IWorkspaceContent"/>.
    /// </summary>
    /// <returns><c>true</c> if the content was closed successfully, <c>false</c> otherwise.</returns>
    public bool TryClose()
    {
        if (this.Content != null)
        {
            bool contentClosed = this.Content.TryClose();
            // If the content refuses to close, it stays subscribed and Closed is not raised.
            if (!contentClosed)
                return false;
            this.Content.Closed -= new EventHandler(this.ContentClosed);
            this.Content.NameChanged -= new EventHandler<ValueChangedEventArgs<string>>(this.ContentNameChanged);
        }
        // Closed is raised here even when no content was set.
        if (this.Closed != null)
            this.Closed(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Closes the underlying <see cref="IWorkspaceContent"/>, discarding any unsaved changes.
    /// </summary>
    public void ForceClose()
    {
        if (this.Content == null)
            return;
        this.Content.ForceClose();
        // ForceClose does not raise Closed itself. Subscribers hear of it only if the content
        // raises its own Closed event during ForceClose.
        this.Content.Closed -= new EventHandler(this.ContentClosed);
        this.Content.NameChanged -= new EventHandler<ValueChangedEventArgs<string>>(this.ContentNameChanged);
    }

    /// <summary>
    /// Requests the underlying <see cref="IWorkspaceContent"/> to refresh itself.
    /// </summary>
    public void Refresh()
    {
        if (this.Content == null)
            return;
        this.Content.Refresh();
    }

    /// <summary>
    /// Notifies the underlying <see cref="IWorkspaceContent"/> that its owner tab has become the active tab in the workspace.
    /// </summary>
    public void OnActivated()
    {
        if (this.Content == null)
            return;
        this.Content.OnActivated();
    }

    /// <summary>
    /// Notifies the underlying <see cref="IWorkspaceContent"/> that its owner tab is no longer the active tab in the workspace.
    /// </summary>
    public void OnDeactivated()
    {
        if (this.Content == null)
            return;
        this.Content.OnDeactivated();
    }

    private void CloseExecute()
    {
        // The wait state ends only after every ItemClosedByUser handler returns.
        using (WaitStateManager.StartWaitState())
        {
            ItemClosedByUser(this, EventArgs.Empty);
        }
    }

    private void ContentClosed(object sender, EventArgs e)
    {
        if (this.Closed == null)
            return;
        // The event is re-raised with this item as sender, so listeners see the WorkspaceItem
        // rather than the content.
        this.Closed(this, e);
    }

    private void ContentNameChanged(object sender, ValueChangedEventArgs<string> e)
    {
        this.Name = e.NewValue;
    }

    /// <summary>
    /// A Property changed event that fire whenever a property of this class's instance changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
}
