/*
 * Lets XAML attach drag-source and drop-target controllers to any UIElement, and forwards WPF
 * drag-and-drop events to them. Setting either attached property runs PropertyChangedCallback. It
 * removes the static handlers when an old controller was present and adds them when a new one is
 * set, so replacing one controller with another keeps a single set of handlers. Each handler looks
 * up the controller on the sender when the event fires, so a changed property value redirects
 * events without resubscribing. A drag begins on MouseMove, with the source controller supplying
 * the data and the allowed effects.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TORVOVO.Presentation
{
	public static class DragDropController
	{
	    // Public Static Fields //
		public static readonly DependencyProperty DragSourceControllerProperty =
			DependencyProperty.RegisterAttached("DragSourceController", typeof(IDragSourceController), typeof(DragDropController),
				new UIPropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty DropTargetControllerProperty =
			DependencyProperty.RegisterAttached("DropTargetController", typeof(IDropTargetController), typeof(DragDropController),
				new UIPropertyMetadata(null, PropertyChangedCallback));

	    // Public Static Methods //
		public static IDropTargetController GetDropTargetController(DependencyObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentException("obj");
			}

			return (IDropTargetController)obj.GetValue(DropTargetControllerProperty);
		}

		public static void SetDropTargetController(DependencyObject obj, IDropTargetController value)
		{
			if (obj == null)
			{
				throw new ArgumentException("obj");
			}

			obj.SetValue(DropTargetControllerProperty, value);
		}

		public static IDragSourceController GetDragSourceController(DependencyObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentException("obj");
			}

			return (IDragSourceController)obj.GetValue(DragSourceControllerProperty);
		}

		public static void SetDragSourceController(DependencyObject obj, IDragSourceController value)
		{
			if (obj == null)
			{
				throw new ArgumentException("obj");
			}

			obj.SetValue(DragSourceControllerProperty, value);
		}

	    // Private Static Methods //
		private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// On a DependencyObject that is not a UIElement, the value is stored but no events are
			// hooked.
			if (d is UIElement element)
			{
				if (e.Property == DragSourceControllerProperty)
				{
					// Old handlers are removed before new ones are added. The handlers are static
					// methods, so removal matches the delegates added for any earlier controller.
					if (e.OldValue != null)
					{
						UnsubscribeDragDropSourceEvents(element);
					}

					if (e.NewValue != null)
					{
						SubscribeDragDropSourceEvents(element);
					}
				}

				if (e.Property == DropTargetControllerProperty)
				{
					if (e.OldValue != null)
					{
						// AllowDrop Must Be Set To False To Avoid Exception
						element.AllowDrop = false;
						UnsubscribeDragDropTargetEvents(element);
					}

					if (e.NewValue != null)
					{
						SubscribeDragDropTargetEvents(element);
						// AllowDrop is switched on only after the target handlers are in place,
						// mirroring the order used when they are removed.
						element.AllowDrop = true;
					}
				}
			}
		}

		private static void SubscribeDragDropTargetEvents(UIElement element)
		{
			DragDrop.AddDragEnterHandler(element, HandleDragEnterEvent);
			DragDrop.AddDragOverHandler(element, HandleDragOverEvent);
			DragDrop.AddDropHandler(element, HandleDropEvent);
		}

		private static void UnsubscribeDragDropTargetEvents(UIElement element)
		{
			DragDrop.RemoveDropHandler(element, HandleDropEvent);
			DragDrop.RemoveDragOverHandler(element, HandleDragOverEvent);
			DragDrop.RemoveDragEnterHandler(element, HandleDragEnterEvent);
		}
		
		private static void SubscribeDragDropSourceEvents(UIElement element)
		{
			DragDrop.AddGiveFeedbackHandler(element, HandleGiveFeedbackEvent);
			DragDrop.AddQueryContinueDragHandler(element, HandleQueryContinueDragEvent);
			element.MouseMove += HandleMouseEvent;
		}

		private static void UnsubscribeDragDropSourceEvents(UIElement element)
		{
			element.MouseMove -= HandleMouseEvent;
			DragDrop.RemoveQueryContinueDragHandler(element, HandleQueryContinueDragEvent);
			DragDrop.RemoveGiveFeedbackHandler(element, HandleGiveFeedbackEvent);
		}

		/// <summary>
		/// The drop is forwarded unchanged with no effect reset; the controller decides what the
		/// drop does.
		/// </summary>
		private static void HandleDropEvent(object sender, DragEventArgs e)
		{
			var obj = (DependencyObject)sender;
			var dropTargetController = GetDropTargetController(obj);
			dropTargetController?.Drop(sender, e);
		}

		private static void HandleDragEnterEvent(object sender, DragEventArgs e)
		{
			// Effects are reset to None before the controller is asked, so a drop is refused
			// unless CanDrop sets an effect. With no controller attached, the element shows
			// no-drop feedback.
			e.Effects = DragDropEffects.None;
			var obj = (DependencyObject)sender;
			var dropTargetController = GetDropTargetController(obj);
			dropTargetController?.CanDrop(sender, e);
		}

		private static void HandleDragOverEvent(object sender, DragEventArgs e)
		{
			// Same reset as DragEnter, repeated for each DragOver event, which WPF keeps raising
			// while the pointer moves over the element.
			e.Effects = DragDropEffects.None;
			var obj = (DependencyObject)sender;
			var dropTargetController = GetDropTargetController(obj);
			dropTargetController?.CanDrop(sender, e);
		}

		/// <summary>
		/// These source events reach the controller only while a drag started from this element is
		/// running.
		/// </summary>
		private static void HandleGiveFeedbackEvent(object sender, GiveFeedbackEventArgs e)
		{
			var obj = (DependencyObject)sender;
			var dragSourceController = GetDragSourceController(obj);
			dragSourceController?.GiveFeedback(sender, e);
		}

		private static void HandleQueryContinueDragEvent(object sender, QueryContinueDragEventArgs e)
		{
			var obj = (DependencyObject)sender;
			var dragSourceController = GetDragSourceController(obj);
			dragSourceController?.QueryContinueDrag(sender, e);
		}

		private static void HandleMouseEvent(object sender, MouseEventArgs e)
		{
			// Any exception from the controller or from DoDragDrop is swallowed, so a failed drag
			// leaves the mouse move otherwise unaffected.
			try 
			{
				// A drag starts only when the left button is down during the move and no other
				// handler has already marked the event handled.
				if (e.LeftButton == MouseButtonState.Pressed && !e.Handled)
				{
					var dependancyObject = (DependencyObject)sender;

					var dragSourceController = GetDragSourceController(dependancyObject);
					if (dragSourceController != null && dragSourceController.CanStartDrag(dependancyObject))
					{
						dragSourceController.StartDragDrop(dependancyObject, out IDataObject dataObject, out DragDropEffects allowedEffects);
						// The event is marked handled before DoDragDrop, which blocks until the
						// drag ends. Outer elements see the bubbling MouseMove as handled, so they
						// do not start a second drag from the same move.
						e.Handled = true;
						DragDrop.DoDragDrop(dependancyObject, dataObject, allowedEffects);
					}
				}
			}
			catch { }
		}
	}
}
