// Written for the build: the surrogates with which the editor writes its label objects and property
// snapshots through a BinaryFormatter, for its undo history (EditorSurface) and for the clipboard
// (ClipboardHelper).
using System.Runtime.Serialization;
using System.Windows.Media;
using PrintEngine.LabelProperties;

namespace PrintEngine.LabelEditor
{
    public static class LabelObjectSurrogates
    {
        /// <summary>
        /// Font and rich text properties go through their surrogates (which reattach them to the
        /// surface that the context names), and WPF's Color, which the entities hold for their
        /// colours and fonts and which is not serializable itself, as its four channels.
        /// </summary>
        public static SurrogateSelector CreateSelector(StreamingContext context)
        {
            var selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(FontProperties), context, new FontPropertiesSerializationSurrogate());
            selector.AddSurrogate(typeof(RichTextProperties), context, new RichTextPropertiesSerializationSurrogate());
            selector.AddSurrogate(typeof(Color), context, new ColorSurrogate());
            return selector;
        }

        private sealed class ColorSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                var color = (Color)obj;
                info.AddValue("A", color.A);
                info.AddValue("R", color.R);
                info.AddValue("G", color.G);
                info.AddValue("B", color.B);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                return Color.FromArgb(info.GetByte("A"), info.GetByte("R"), info.GetByte("G"), info.GetByte("B"));
            }
        }
    }
}
