/*
 * An attached FormattedText string for a TextBlock that holds inline XAML markup, which the change
 * handler parses into the TextBlock's Inlines. The two StringBuilder extensions build such markup
 * from Run and LineBreak elements serialised with XamlWriter, so code can compose the string
 * before assigning it to FormattedText.
 */
using System;
using System.IO;
using System.Text;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Linq;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// https://stackoverflow.com/a/44938699
    /// TextBlock rich text
    /// <xNeM:TextBlock Margin="5" Width="180">
    ///        <xNeM:TextBlockBehavior.FormattedText>
    ///        Plain <Bold> BOLD </Bold><Italic Foreground="#FFA345DD"> Italics</Italic><Bold>z</Bold>
    ///          and parameterized red text <Run Foreground="#FFFA5045"> {0} {1}</Run>
    ///          A <LineBreak/> new <LineBreak/> line.
    ///          <Underline>This is underlined.</Underline>
    ///        </xNeM:TextBlockBehavior.FormattedText>
    ///  </xNeM:TextBlock>
    /// </summary>
    [Serializable()]
    public static class TextBlockBehavior
    {
        #region FormattedText

        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText",
                                                typeof(string),
                                                typeof(TextBlockBehavior),
                                                new PropertyMetadata(HandleFormattedTextChanged));

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        /// <summary>
        /// A null value or a null target is skipped, so this setter cannot clear the property. The
        /// change handler turns a null set by other means into empty text.
        /// </summary>
        public static void SetFormattedText(DependencyObject obj, string value)
        {
            if (FormattedTextProperty != null && value != null && obj != null)
            {
                obj.SetValue(FormattedTextProperty, value);
            }
        }

        /// <summary>
        /// The optional formatter styles the Run, for example by setting Foreground, before it is
        /// serialised. The builder is returned for chaining.
        /// </summary>
        public static StringBuilder AppendFormattedRun(this StringBuilder builder, string text, Action<Run> formatter = null)
        {
            var run = new Run(text);
            if (formatter != null)
            {
                formatter(run);
            }

            builder.Append(XamlWriter.Save(run));
            return builder;
        }

        public static StringBuilder AppendFormattedNewLine(this StringBuilder builder)
        {
            var lineBreak = new LineBreak();
            builder.Append(XamlWriter.Save(lineBreak));
            return builder;
        }
        #endregion

        /// <summary>
        /// The target must be a TextBlock or the cast throws. The existing inlines are cleared
        /// before parsing, so markup that fails to parse throws from XamlReader.Load and leaves the
        /// TextBlock empty.
        /// </summary>
        private static void HandleFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (TextBlock)d;
            string sNew = Convert.ToString(e.NewValue);
            textBlock.Inlines.Clear();

            // Wrapping the text in a TextBlock element lets plain text and inline tags parse
            // together as its content. For example, "Plain <Bold>x</Bold>" yields a Run followed
            // by a Bold.
            var sXaml = $"<TextBlock>{sNew}</TextBlock>";

            Byte[] bytes = Encoding.UTF8.GetBytes(sXaml);

            using (var stream = new MemoryStream(bytes))
            {
                var context = new ParserContext();
                // Preserve keeps the spaces around inline elements, such as the one after "Plain",
                // which default XAML whitespace handling could collapse or trim.
                context.XmlSpace = "preserve";
                // Maps unprefixed tags to the WPF presentation namespace and the w prefix to this
                // assembly's namespace, so the markup needs no xmlns declarations of its own.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("w", "clr-namespace:TORVOVO.Presentation;assembly=TORVOVO.Presentation");
                var tb = (TextBlock)XamlReader.Load(stream, context);
                // The array snapshot keeps the loop from enumerating the parsed TextBlock's
                // Inlines while each inline is added to the target.
                foreach (var inline in tb.Inlines.ToArray())
                {
                    textBlock.Inlines.Add(inline);
                }
            }
        }
    }
}
