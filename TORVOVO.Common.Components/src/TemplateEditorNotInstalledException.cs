/*
 * Exception with no members of its own; its three constructors pass an optional message and inner
 * exception straight to System.Exception.
 */
namespace TORVOVO.Common.Components
{
    using System;

    public class TemplateEditorNotInstalledException : Exception
    {
        public TemplateEditorNotInstalledException()
        {
        }

        public TemplateEditorNotInstalledException(string message) : base(message)
        {
        }

        public TemplateEditorNotInstalledException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
