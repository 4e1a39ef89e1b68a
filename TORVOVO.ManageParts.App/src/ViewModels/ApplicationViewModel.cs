// Written for the build: the base of this app's view models (no file of the part holds it). It carries
// the title and automation id of a menu entry, its command and content, the modification flag,
// IDataErrorInfo validation, and the services that its subclasses read from the service locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Prism.Mvvm;
using PrintEngine.LabelPartsDB;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.ManageParts.App.Services;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class ApplicationViewModel : BindableBase, IDataErrorInfo
    {
        private readonly HashSet<string> _propertyErrors = new HashSet<string>();
        private ICommand _command;
        private bool _isModified;
        private bool _showInlineErrors;
        private bool _showErrors;

        public ApplicationViewModel()
        {
        }

        public ApplicationViewModel(string title, string automationId)
        {
            Title = title;
            AutomationId = automationId;
        }

        public string Title { get; set; }

        public string AutomationId { get; set; }

        /// <summary>The command that a menu entry bound to this view model runs.</summary>
        public ICommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                RaisePropertyChanged(nameof(Command));
            }
        }

        public virtual bool IsModified
        {
            get { return _isModified; }
            set
            {
                _isModified = value;
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>Set once the user has asked for a check, so that the views mark the fields in error.</summary>
        public bool ShowInlineErrors
        {
            get { return _showInlineErrors; }
            set
            {
                _showInlineErrors = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>The unit the user measures parts in (the app's settings).</summary>
        public PrintEngine.LabelEditor.RulerUnit UnitOfMeasure => ApplicationSettings.UnitOfMeasure;

        /// <summary>The unit's short name shown after a length.</summary>
        public string UnitOfMeasureText => UnitOfMeasure == PrintEngine.LabelEditor.RulerUnit.Inch ? Resources.LocalizedResources.InchMediumText : "mm";

        /// <summary>The decimals that lengths are shown with: thousandths of an inch, hundredths of a millimetre.</summary>
        public int DecimalLimit => UnitOfMeasure == PrintEngine.LabelEditor.RulerUnit.Inch ? 3 : 2;

        /// <summary>Set by the owner when the errors of this page are to be shown.</summary>
        public bool ShowErrors
        {
            get { return _showErrors; }
            set
            {
                _showErrors = value;
                RaisePropertyChanged(nameof(ShowErrors));
            }
        }

        public bool IsValid => !_propertyErrors.Any() && !Validate().Any();

        protected IApplicationMessageService MessageService => BWServiceLocator.Current.GetInstance<IApplicationMessageService>();

        public CustomPartsDatabase CustomPartsDatabase => BWServiceLocator.Current.GetInstance<CustomPartsDatabase>();

        /// <summary>Whether the custom parts file was changed by another program since it was read.</summary>
        public bool IsCustomPartsDatabaseChanged => CustomPartsDatabase.CustomPartsFileWasChanged;

        /// <summary>The recent and favourite parts of the user.</summary>
        public PartListsManager PartListManager => BWServiceLocator.Current.GetInstance<PartListsManager>();

        protected PrinterServicesWrapper PrinterServicesWrapper => BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();

        protected ILog Logger => LogManager.GetLogger(GetType());

        public PartsDatabase StandardPartsDatabase => BWServiceLocator.Current.GetInstance<PartsDatabase>();

        protected ApplicationSettings ApplicationSettings => BWServiceLocator.Current.GetInstance<ApplicationSettings>();

        protected IWorkspaceService WorkspaceService => BWServiceLocator.Current.GetInstance<IWorkspaceService>();

        /// <summary>Adds a view to the workspace as a new tab and selects it.</summary>
        protected WorkspaceItem AddToWorkspace(IWorkspaceContent view)
        {
            return WorkspaceService.Add(view);
        }

        protected Dispatcher Dispatcher => BWServiceLocator.Current.GetInstance<Dispatcher>();

        /// <summary>The dialog bound for content T (ManagePartsApp binds them at start).</summary>
        protected IModalDialog<T> GetDialog<T>() where T : System.Windows.FrameworkElement, new()
        {
            return BWServiceLocator.Current.GetInstance<IModalDialog<T>>();
        }

        /// <summary>A new dialog showing a new content of type T.</summary>
        protected ModalDialog<T> CreateDialog<T>() where T : System.Windows.FrameworkElement, new()
        {
            return new ModalDialog<T>();
        }

        /// <summary>The properties marked in error; subclasses add their own checks.</summary>
        public virtual string[] Validate()
        {
            return _propertyErrors.ToArray();
        }

        public virtual void ClearValidation()
        {
            ShowInlineErrors = false;
            ClearPropertyErrors();
        }

        public void SetPropertyError(string propertyName)
        {
            _propertyErrors.Add(propertyName);
            RaisePropertyChanged(propertyName);
        }

        public void ClearPropertyErrors()
        {
            var names = _propertyErrors.ToArray();
            _propertyErrors.Clear();
            foreach (var name in names)
            {
                RaisePropertyChanged(name);
            }
        }

        public virtual string this[string columnName] => _propertyErrors.Contains(columnName) ? columnName : string.Empty;

        public string Error => string.Join(System.Environment.NewLine, Validate());

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }

        /// <summary>Marks the view model modified (a child view model reported a change).</summary>
        protected void RaiseModification()
        {
            IsModified = true;
        }

        /// <summary>Raises the change of a property that the user edits, and marks the view model modified.</summary>
        protected void RaiseModification<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression);
            IsModified = true;
        }
    }
}
