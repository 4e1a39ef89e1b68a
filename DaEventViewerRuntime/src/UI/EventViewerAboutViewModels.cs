/*
 * Supplies view models for the about display and for choosing a close-window behavior.
 * EventViewerAboutViewModel reads the product name, version and company from the entry assembly's
 * metadata once, in its constructor. CloseWindowBehaviorViewModel pairs a CloseWindowBehavior
 * value with a display name and sorts by that name.
 */
namespace DaEventViewerRuntime.UI
{
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;

  public class CloseWindowBehaviorViewModel : IComparable<CloseWindowBehaviorViewModel>
  {
    private readonly CloseWindowBehavior _closeWindowBehavior;
    private readonly string _displayName;

    public CloseWindowBehaviorViewModel(CloseWindowBehavior closeWindowBehavior, string displayName)
    {
      this._closeWindowBehavior = closeWindowBehavior;
      this._displayName = displayName;
    }

    public CloseWindowBehavior CloseWindowBehavior
    {
      get { return this._closeWindowBehavior; }
    }

    public string DisplayName
    {
      get { return this._displayName; }
    }

    int IComparable<CloseWindowBehaviorViewModel>.CompareTo(CloseWindowBehaviorViewModel other)
    {
      // string.Compare is culture-sensitive and places a null name before any non-null one.
      return string.Compare(this.DisplayName, other.DisplayName);
    }
  }

  public class EventViewerAboutViewModel
  {
    private readonly string _applicationName = "none";
    private readonly string _applicationVersion = "none";
    private readonly string _applicationCompanyName = "none";

    public EventViewerAboutViewModel()
    {
      // Attributes are read from the entry assembly without inheritance, and the result is
      // dereferenced right away, so the product and company attributes must be present.
      AssemblyProductAttribute product = this.GetCustomAttribute<AssemblyProductAttribute>();
      this._applicationName = product.Product;

      string applicationNameVersion = this.GetVersion();
      this._applicationVersion = applicationNameVersion;

      AssemblyCompanyAttribute company = this.GetCustomAttribute<AssemblyCompanyAttribute>();
      this._applicationCompanyName = company.Company;
    }

    public string ApplicationName
    {
      get { return this._applicationName; }
    }

    public string ApplicationVersion
    {
      get { return this._applicationVersion; }
    }

    public string ApplicationCompanyName
    {
      get { return this._applicationCompanyName; }
    }

    private T GetCustomAttribute<T>() where T : class
    {
      return Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(T), false) as T;
    }

    private string GetVersion()
    {
      // Gives the assembly version with all four parts, e.g. 1.2.3.4.
      return Assembly.GetEntryAssembly().GetName().Version.ToString();
    }
  }
}
