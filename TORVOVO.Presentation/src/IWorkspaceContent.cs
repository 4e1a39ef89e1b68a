using System;

namespace TORVOVO.Presentation
{
	/// <summary>Content shown in one workspace tab (a label editor, a job, ...).</summary>
	public interface IWorkspaceContent
	{
		string Name { get; }

		event EventHandler<ValueChangedEventArgs<string>> NameChanged;

		event EventHandler Closed;

		bool CanClose();

		/// <summary>Closes the content unless it refuses (e.g. the user cancels saving).</summary>
		bool TryClose();

		/// <summary>Closes the content, discarding unsaved changes.</summary>
		void ForceClose();

		void Refresh();

		void OnActivated();

		void OnDeactivated();
	}
}
