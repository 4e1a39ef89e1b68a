/*
 * Routed event data describing a change to the editor surface's items, using collection-change
 * actions: a remove carries an index, an add carries the new element, and any other action carries
 * only the action. No constructor passes a RoutedEvent to the base, so the raiser must set
 * RoutedEvent before raising it.
 */
using System;
using System.Collections.Specialized;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class EditorSurfaceItemsChangedEventArgs : RoutedEventArgs
    {
        private int _removeIndex;
        private UIElement _newItem;
        private NotifyCollectionChangedAction _action;
        public int RemoveIndex
        {
            get { return _removeIndex; }
            set { _removeIndex = value; }
        }

        public UIElement NewItem
        {
            get { return _newItem; }
            set { _newItem = value; }
        }

        public NotifyCollectionChangedAction Action
        {
            get { return _action; }
        }

        /// <summary>
        /// Action stays Remove even if RemoveIndex is later changed; NewItem stays null.
        /// </summary>
        public EditorSurfaceItemsChangedEventArgs(int removeIndex)
        {
            _removeIndex = removeIndex;
            _action = NotifyCollectionChangedAction.Remove;
        }

        public EditorSurfaceItemsChangedEventArgs(UIElement newItem)
        {
            _newItem = newItem;
            _action = NotifyCollectionChangedAction.Add;
        }

        /// <summary>
        /// For actions with no item data; RemoveIndex stays 0 and NewItem null.
        /// </summary>
        public EditorSurfaceItemsChangedEventArgs(NotifyCollectionChangedAction action)
        {
            _action = action;
        }
    }
}
