namespace PrintEngine.LabelEditor
{
    using System;
    using System.Windows;

    /// <summary>
    /// Provides an ability to suppress (temporary disable) SelectionChanged events.
    /// </summary>
    public class SelectionChangedController
    {
        /// <summary>
        /// Gets a value indicating whether the SelectionChanged event can be raised.
        /// </summary>
        /// <value>
        /// <c>true</c> if the SelectionChanged event can be raised; otherwise, <c>false</c>.
        /// </value>
        public bool AllowRaiseSelectionChangedEvent
        {
            // Events are allowed only when no suppression block is open.
            get { return this.Counter == 0; }
        }

        private int Counter { get; set; }

        private EditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionChangedController"/> class.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        public SelectionChangedController(EditorSurface editorSurface)
        {
            this.Counter = 0;
            this.EditorSurface = editorSurface;
        }

        /// <summary>
        /// Suppresses the SelectionChanged event.
        /// </summary>
        /// <returns></returns>
        public IDisposable SuppressSelectionChanged()
        {
            return new SuppressSelectionBlock(this, false);
        }

        /// <summary>
        /// Suppresses the SelectionChanged event, except when suppressEventDuringDispose is true.
        /// </summary>
        /// <param name="suppressEventDuringDispose">if set to <c>true</c> [suppress event after dispose].</param>
        /// <returns></returns>
        public IDisposable SuppressSelectionChanged(bool suppressEventDuringDispose)
        {
            return new SuppressSelectionBlock(this, suppressEventDuringDispose);
        }

        private void BeginChange()
        {
            ++this.Counter;
        }

        /// <summary>
        /// The event fires only when the outermost block closes and that block did not ask for
        /// silence. The flag of inner blocks has no effect.
        /// </summary>
        private void EndChange(bool suppressEventDuringDispose)
        {
            --this.Counter;

            if (this.AllowRaiseSelectionChangedEvent && !suppressEventDuringDispose)
            {
                // The surface handler runs first, then the routed Label.SelectionChangedEvent is
                // raised with the controller as the source.
                this.EditorSurface.OnSelectionChanged();
                this.EditorSurface.RaiseEvent(new RoutedEventArgs(Label.SelectionChangedEvent, this));
            }
        }

        /// <summary>
        /// Increments on construction, so each block must be disposed exactly once or events stay
        /// suppressed.
        /// </summary>
        private class SuppressSelectionBlock : IDisposable
        {
            public SelectionChangedController SelectionChangedController { get; private set; }

            public bool SuppressEventDuringDispose { get; private set; }

            public SuppressSelectionBlock(SelectionChangedController controller, bool suppressEventDuringDispose)
            {
                this.SelectionChangedController = controller;
                this.SuppressEventDuringDispose = suppressEventDuringDispose;
                controller.BeginChange();
            }

            public void Dispose()
            {
                this.SelectionChangedController.EndChange(this.SuppressEventDuringDispose);
            }
        }
    }
}
