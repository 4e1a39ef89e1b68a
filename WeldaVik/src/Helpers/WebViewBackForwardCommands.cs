/*
 * Tracks whether a hosted browser control can go back or forward and exposes the result as
 * bindable dependency properties. ConnectCommands takes the control's back and forward commands
 * and subscribes to their CanExecuteChanged events. The first time either command reports it can
 * execute, the matching flag turns true and that handler unsubscribes itself, so a flag, once
 * raised, stays raised. DisconnectCommands removes any handler still attached and lowers any
 * raised flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.MEF.Contracts;

namespace TORVOVO.Shell.Helpers
{
    public class WebViewBackForwardCommands : DependencyObject
    {
        public bool IsBackVisible
        {
            get { return (bool)GetValue(IsBackVisibleProperty); }
            set { SetValue(IsBackVisibleProperty, value); }
        }

        public bool IsForwardVisible
        {
            get { return (bool)GetValue(IsForwardVisibleProperty); }
            set { SetValue(IsForwardVisibleProperty, value); }
        }

        internal ICommand GoBackCommand
        {
            get { return (ICommand)GetValue(GoBackCommandProperty); }
            set { SetValue(GoBackCommandProperty, value); }
        }

        internal ICommand GoForwardCommand
        {
            get { return (ICommand)GetValue(GoForwardCommandProperty); }
            set { SetValue(GoForwardCommandProperty, value); }
        }

        /// <summary>
        /// Both flags start false and stay false until the matching command first reports that it
        /// can execute.
        /// </summary>
        public static readonly DependencyProperty IsBackVisibleProperty = DependencyProperty.Register("IsBackVisible", typeof(bool), typeof(WebViewBackForwardCommands), new PropertyMetadata(false));

        public static readonly DependencyProperty IsForwardVisibleProperty = DependencyProperty.Register("IsForwardVisible", typeof(bool), typeof(WebViewBackForwardCommands), new PropertyMetadata(false));

        /// <summary>
        /// Both command properties start as an unconnected RoutedCommand and only hold the
        /// browser's commands after ConnectCommands runs.
        /// </summary>
        public static readonly DependencyProperty GoBackCommandProperty = DependencyProperty.Register("GoBackCommand", typeof(ICommand), typeof(WebViewBackForwardCommands), new PropertyMetadata(new RoutedCommand()));

        public static readonly DependencyProperty GoForwardCommandProperty = DependencyProperty.Register("GoForwardCommand", typeof(ICommand), typeof(WebViewBackForwardCommands), new PropertyMetadata(new RoutedCommand()));

        internal void ConnectCommands(ICefSharpControl webView)
        {
            GoBackCommand = webView.BackCommand;
            GoForwardCommand = webView.ForwardCommand;

            GoBackCommand.CanExecuteChanged += CanGoBackChanged;
            GoForwardCommand.CanExecuteChanged += CanGoForwardChanged;
        }

        internal void DisconnectCommands()
        {
            // A raised flag means its handler has already removed itself, so only a lowered flag
            // still has a subscription to remove. A raised flag is reset to false instead.
            if (!IsBackVisible)
            {
                GoBackCommand.CanExecuteChanged -= CanGoBackChanged;
            }
            else
            {
                IsBackVisible = false;
            }

            if (!IsForwardVisible)
            {
                GoForwardCommand.CanExecuteChanged -= CanGoForwardChanged;
            }
            else
            {
                IsForwardVisible = false;
            }
        }

        private void CanGoForwardChanged(object sender, EventArgs e)
        {
            // The sender is asked CanExecute(null). The flag is raised once and the handler is
            // detached, so later changes that turn navigation off do not lower the flag again.
            if ((sender as ICommand).CanExecute(null))
            {
                if (!IsForwardVisible)
                {
                    IsForwardVisible = true;
                    GoForwardCommand.CanExecuteChanged -= CanGoForwardChanged;
                }
            }
        }

        private void CanGoBackChanged(object sender, EventArgs e)
        {
            if ((sender as ICommand).CanExecute(null))
            {
                if (!IsBackVisible)
                {
                    IsBackVisible = true;
                    GoBackCommand.CanExecuteChanged -= CanGoBackChanged;
                }
            }
        }
    }
}
