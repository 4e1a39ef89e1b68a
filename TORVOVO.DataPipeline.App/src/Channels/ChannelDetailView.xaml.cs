/*
 * Fills the channel detail text block from a resource string of inline XAML markup. It parses the
 * markup into a temporary TextBlock, moves those inlines into the view, then binds the links to
 * ChannelViewModel's static commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;



namespace TORVOVO.DataPipeline.App.Channels
{
    /// <summary>
    /// Interaction logic for ChannelDetailView.xaml
    /// </summary>
    public partial class ChannelDetailView : UserControl
    {
        public ChannelDetailView()
        {
            InitializeComponent();
            // InitializeComponent must run first, because it creates ServiceMessagingTextBlock.
            ServiceMessagingParsing(Properties.Resources.ServiceUserLogonMessaging);
        }

        private void ServiceMessagingParsing(string inputString)
        {
            ServiceMessagingTextBlock.Inlines.Clear();
            // Wrapping the text lets inline markup such as runs and hyperlinks parse as one
            // element; text that is not valid XAML makes the load throw.
            var tempXml = string.Format("<TextBlock>{0}</TextBlock>", inputString);
            var bytes = Encoding.UTF8.GetBytes(tempXml);
            using (var stream = new MemoryStream(bytes))
            {
                var context = new ParserContext
                {
                    XmlSpace = "preserve"
                };

                // Maps the default namespace to the WPF presentation namespace, so unprefixed
                // element names resolve.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");


                var source = XamlReader.Load(stream, context) as TextBlock;

                // Loops over a snapshot, so moving each inline out of the source does not change
                // the collection being enumerated.
                foreach (var inline in source.Inlines.ToArray())
                {
                    ServiceMessagingTextBlock.Inlines.Add(inline);
                }
            }

            if (inputString.Contains("<Hyperlink"))
            {
                var hyperlink = ServiceMessagingTextBlock.Inlines.OfType<Hyperlink>().ToArray();
                if (hyperlink != null)
                {
                    // These static commands are assigned only in the ChannelViewModel constructor,
                    // so a view model must exist before this view for the links to act.
                    hyperlink[0].Command = ChannelViewModel.OpenWindowsServicesCommand;
                    hyperlink[1].Command = ChannelViewModel.OpenHelpTopicCommand;
                }
            }
        }
    }
}
