/*
 * WPF helpers for placing and dimming windows and for searching element trees. StartupInCenterOf
 * and OnOwnerWindowLocationChanged set Top and Left so that a window's center lines up with the
 * center of a control or of an owner window. DarkenAndBlur and RemoveDarkenAndBlur are a pair: the
 * first dims and blurs a window, and the second restores it. The search methods walk up through
 * visual or logical parents, or down through visual children, and match by type.
 */
using TELRALOR.Common.UI.Views.Dialogs;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace TELRALOR.Common.Extensions
{
    public static class UIExtensions
    {
        /// <summary>
        /// Start up the provided <see cref="Window"/> in the center of the current view.
        /// </summary>
        /// <param name="window">Target <see cref="Window"/>.</param>
        /// <param name="userControl">Current view.</param>
        public static void StartupInCenterOf(this Window window, UserControl userControl)
        {
            // userControl must be inside a window; its top-left corner is translated into that
            // window's coordinates before centering.
            var owner = Window.GetWindow(userControl);
            var point = userControl.TransformToAncestor(owner).Transform(new Point(0, 0));
            // Uses window.Height and Width rather than the actual sizes, so those must be set
            // before the call. For example, owner Top 100, control offset 50, control height 400
            // and window height 200 give Top 250.
            window.Top = owner.Top + point.Y + (userControl.ActualHeight / 2) - window.Height / 2;
            window.Left = owner.Left + point.X + (userControl.ActualWidth / 2) - window.Width / 2;
        }

        /// <summary>
        /// Apply 50% opacity and <see cref="BlurEffect"/> to the current window.
        /// </summary>
        /// <param name="window">Current <see cref="Window"/>.</param>
        public static void DarkenAndBlur(this Window window)
        {
            window.Opacity = 0.5;
            // Replaces any effect already on the window.
            window.Effect = new BlurEffect();
        }

        /// <summary>
        /// Reset the current <see cref="Window"/>'s opacity to default, and remove
        /// <see cref="BlurEffect"/>.
        /// </summary>
        /// <param name="window">Current <see cref="Window"/>.</param>
        public static void RemoveDarkenAndBlur(this Window window)
        {
            // Unlike DarkenAndBlur, this ignores a null window. Clearing Effect removes any
            // effect, not only the blur.
            if (window != null)
            {
                window.Opacity = 1;
                window.Effect = null;
            }
        }

        public static T FindVisualAncestor<T>(this FrameworkElement child) where T : class
        {
            // Starts at the parent, so child itself is never returned even if it is a T; null
            // means no visual ancestor matched.
            DependencyObject ancestor = VisualTreeHelper.GetParent(child);
            while (ancestor != null && !(ancestor is T))
            {
                ancestor = VisualTreeHelper.GetParent(ancestor);
            }
            return ancestor as T;
        }

        public static T FindAncestor<T>(this FrameworkElement child) where T : class
        {
            DependencyObject ancestor = child.Parent;
            // Follows logical Parent links. The walk stops at the first parent that is a T or is
            // not a FrameworkElement, and returns null unless that parent is a T.
            while (ancestor is FrameworkElement element && !(ancestor is T))
            {
                ancestor = element.Parent;
            }
            return ancestor as T;
        }

        /// <summary>
        /// Lazy depth-first search of the visual tree. Each match comes before its own descendants,
        /// matches nested inside other matches are included, and parent itself is never checked.
        /// </summary>
        public static IEnumerable<T> FindDescendants<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is null)
                {
                    continue;
                }

                if (child is T childOfT)
                {
                    yield return childOfT;
                }

                foreach (var grandchild in FindDescendants<T>(child))
                {
                    yield return grandchild;
                }
            }
        }

        /// <summary>
        /// Takes an event handler's parameters. Nothing happens unless sender is a Window and the
        /// dialog is not null. The dialog is centered using its own actual size but the owner's
        /// Height and Width.
        /// </summary>
        public static void OnOwnerWindowLocationChanged(this WaitingDialog dialog, object sender, System.EventArgs e)
        {
            var ownerWindow = sender as Window;
            if (ownerWindow == null || dialog is null)
                return;

            dialog.Top = ownerWindow.Top + (ownerWindow.Height) / 2 - dialog.ActualHeight / 2;
            dialog.Left = ownerWindow.Left + ownerWindow.Width / 2 - dialog.ActualWidth / 2;
        }
    }
}
