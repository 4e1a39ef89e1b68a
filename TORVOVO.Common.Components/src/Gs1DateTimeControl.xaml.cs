using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1DateTimeControl.xaml
    /// </summary>
    public partial class Gs1DateTimeControl : VELMENIXUserControl
    {
        #region Fields

        /// <summary>
        /// Identifies the <see cref="CalculateDateTimeCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CalculateDateTimeCommandProperty =
            DependencyProperty.Register(
                nameof(CalculateDateTimeCommand),
                typeof(ICommand),
                typeof(Gs1DateTimeControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="DateTimeText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DateTimeTextProperty =
            DependencyProperty.Register(
                nameof(DateTimeText),
                typeof(string),
                typeof(Gs1DateTimeControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private Cursor _dropAllowedCursor;
        private Cursor _dropNotAllowedCursor;

        #endregion

        #region Properties

        /// <summary>
        /// Command executed to calculate the date/time string from the selected Date/Time user string format.
        /// </summary>
        public ICommand CalculateDateTimeCommand
        {
            get => (ICommand)GetValue(CalculateDateTimeCommandProperty);
            set => SetValue(CalculateDateTimeCommandProperty, value);
        }

        /// <summary>
        /// Property for the date/time string shown in the dialog and sent to the barcode field via drag drop.
        /// </summary>
        public string DateTimeText
        {
            get => (string)GetValue(DateTimeTextProperty);
            set => SetValue(DateTimeTextProperty, value);
        }

        #endregion

        #region Constructor

        public Gs1DateTimeControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Drag

        private void OnDateBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border))
            {
                return;
            }

            // First try DateTimeText property
            var textToDrag = DateTimeText;

            // Fallback: read directly from the TextBlock inside the Border
            if (string.IsNullOrWhiteSpace(textToDrag))
            {
                if (border.Child is TextBlock tb)
                {
                    textToDrag = tb.Text;
                }
            }

            // Nothing is dragged when both sources are empty or whitespace.
            if (string.IsNullOrWhiteSpace(textToDrag))
            {
                return;
            }

            // Custom "cursor with text" while dragging
            border.GiveFeedback -= DragSourceGiveFeedback;
            border.GiveFeedback += DragSourceGiveFeedback;

            // Use a accent color
            _dropAllowedCursor = CreateCursor(textToDrag);
            // Both cursors are built from the same text, so allowed and not-allowed feedback look
            // the same.
            _dropNotAllowedCursor = CreateCursor(textToDrag);

            try
            {
                // DoDragDrop blocks until the drop completes or is cancelled, so the cleanup below
                // runs only after the drag ends.
                DragDrop.DoDragDrop(border, textToDrag, DragDropEffects.Move);
            }
            finally
            {
                // Cursors are disposed and the handler removed even if the drag throws, so
                // feedback from this drag cannot leak into the next.
                _dropAllowedCursor?.Dispose();
                _dropNotAllowedCursor?.Dispose();
                _dropAllowedCursor = null;
                _dropNotAllowedCursor = null;

                border.GiveFeedback -= DragSourceGiveFeedback;
            }
        }

        /// <summary>
        /// Creates a cursor adjusted to the theme color so that it is not warping depending on the background.
        /// </summary>
        private Cursor CreateCursor(string preview)
        {
            if (string.IsNullOrEmpty(preview))
            {
                return null;
            }

            // Text longer than 40 characters is cut to 40 and followed by "...", so a 50-character
            // value shows 43 characters.
            if (preview.Length > 40)
            {
                preview = preview.Substring(0, 40) + "...";
            }

            // Without the accent brush resource no cursor is made, and the feedback handler falls
            // back to the default cursors.
            var brush = (Brush)TryFindResource("L360PrimaryAccent");

            if (brush != null)
            {
                return CursorHelper.CreateCursor(preview, brush, DragDropEffects.Move);
            }

            return null;
        }

        /// <summary>
        /// Determines if the drop is permitted at the current location.
        /// </summary>
        private void DragSourceGiveFeedback(object s, GiveFeedbackEventArgs e)
        {
            // Custom cursors are used only when both exist; otherwise the system cursors are kept.
            if (_dropAllowedCursor != null && _dropNotAllowedCursor != null)
            {
                // Use the value for "allow" or "not allowed" from the cursor based on the possible effects.
                var cursorForEffect = e.Effects != DragDropEffects.None ? _dropAllowedCursor : _dropNotAllowedCursor;

                e.UseDefaultCursors = false;
                Mouse.SetCursor(cursorForEffect);
            }
            else
            {
                // Fallback if value cannot be created
                e.UseDefaultCursors = true;
            }

            // Marking the event handled stops other handlers from resetting the cursor.
            e.Handled = true;
        }

        #endregion
    }
}
