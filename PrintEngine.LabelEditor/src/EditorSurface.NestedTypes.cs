/*
 * Holds helper types nested in the editor surface: a history entry that merges several undo steps
 * into one composite and runs every undo or redo inside a disposable block built for the current
 * surface, a signed side selector, and delegate signatures for pasting linked objects and changing
 * z-order.
 */
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        private class WrapHistoryItem : IHistoryItemEx
        {
            private IEditorSurface editorSurface;
            private IHistoryItem baseItem;
            /// <summary>
            /// Called on each undo and redo with the current surface, which is null until the
            /// property is set; the returned object is disposed after the composite step finishes,
            /// so its setup spans the whole operation.
            /// </summary>
            private Func<IEditorSurface, IDisposable> blockFactory;

            public WrapHistoryItem(IEnumerable<IHistoryItem> items, Func<IEditorSurface, IDisposable> blockFactory)
            {
                baseItem = new CompositeHistoryItem(items);
                this.blockFactory = blockFactory;
            }

            void IHistoryItem.Redo()
            {
                using (blockFactory(EditorSurface))
                {
                    baseItem.Redo();
                }
            }

            void IHistoryItem.Undo()
            {
                using (blockFactory(EditorSurface))
                {
                    baseItem.Undo();
                }
            }

            public IEditorSurface EditorSurface
            {
                get => editorSurface;
                set
                {
                    editorSurface = value;
                    // The surface reaches the composite only when it implements the extended
                    // interface; otherwise only this wrapper holds it.
                    if (baseItem is IHistoryItemEx ei)
                        ei.EditorSurface = value;
                }
            }
        }

        public enum SpecificSide
        {
            /// <summary>
            /// First and Second take opposite signs around zero, which means Both.
            /// </summary>
            First = -1,
            Both = 0,
            Second = 1
        }

        public delegate bool PasteLinkedObjectsHandler(object sender, EventArgs e);

        private delegate void ChangeZOrderDelegate(LabelContent labelContent, EntityBase entity);
    }
}
