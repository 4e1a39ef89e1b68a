namespace TORVOVO.DataPipeline.App.Mvvm.Prism5;

using System;

///  Defines a region that can be active or that can lose its active state and implements INotifyPropertyChanged.
///  <remarks>
///  See [Prism source code](http://compositewpf.codeplex.com/SourceControl/changeset/view/39622#974615).
///  </remarks>
public interface IActiveAware
{
    /// Gets or sets a value indicating whether the region is active.
    bool IsActive { get; set; }

    /// Notifies that the value for is changed.
    event EventHandler IsActiveChanged;
}
