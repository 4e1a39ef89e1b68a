using System;
using System.Diagnostics.CodeAnalysis;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App
{
    public class AboutViewModel
    {

        [SuppressMessage("NDepend", "ND1300:AvoidNonReadOnlyPublicFields", Justification = "WPF Binding paradigm")]
        public string ReleaseDate
        {
            get;
            set;
        }

        [SuppressMessage("NDepend", "ND1300:AvoidNonReadOnlyPublicFields", Justification = "WPF Binding paradigm")]
        public string Version
        {
            get;
            set;
        }

        [SuppressMessage("NDepend", "ND1300:AvoidNonReadOnlyPublicFields", Justification = "WPF Binding paradigm")]
        public string CopyRight
        {
            get;
            set;
        }

        public AboutViewModel()
        {
            // The command is built once here, so bindings always find a ready instance.
            CloseWindowCommand = new DelegateCommand<IModalDialogContent>(CloseWindow);
        }

        public DelegateCommand<IModalDialogContent> CloseWindowCommand { get; private set; }

        /// <summary>
        /// Does nothing when the content or its Dialog is null. Otherwise it sets DialogResult to
        /// true before Close, so the caller sees the dialog as accepted.
        /// </summary>
        private static void CloseWindow(Presentation.IModalDialogContent dlgContent)
        {
            if (dlgContent != null && dlgContent.Dialog != null)
            {
                Presentation.IModalDialog parentWindow = dlgContent.Dialog;
                parentWindow.DialogResult = true;
                parentWindow.Close();
            }
        }
    }
}
