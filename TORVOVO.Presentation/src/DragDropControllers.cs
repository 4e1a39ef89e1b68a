using System.Windows;

namespace TORVOVO.Presentation
{
	/// <summary>Decides what an element attached through DragDropController lets the user drag.</summary>
	public interface IDragSourceController
	{
		bool CanStartDrag(object source);

		void StartDragDrop(object source, out IDataObject data, out DragDropEffects effect);

		void QueryContinueDrag(object source, QueryContinueDragEventArgs args);

		void GiveFeedback(object source, GiveFeedbackEventArgs args);
	}

	/// <summary>Decides what an element attached through DragDropController accepts.</summary>
	public interface IDropTargetController
	{
		/// <summary>Sets args.Effects to the effect allowed for the dragged data.</summary>
		void CanDrop(object target, DragEventArgs args);

		void Drop(object target, DragEventArgs args);
	}
}
