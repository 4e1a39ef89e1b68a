/*
 * Lets an image sit inline in text by hosting an Image inside an InlineUIContainer, with Width,
 * Height and Source forwarded to that image. Icons start at 16 by 16. Source is the content
 * property, so element content in XAML sets the image source.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace TORVOVO.Presentation
{
	[Serializable]
	[ContentProperty("Source")]
	public class InlineIcon : InlineUIContainer
	{
		private Image iconImage = new Image();

		public InlineIcon()
		{
			Child = iconImage;
			Width = 16;
			Height = 16;
		}

		public double Width
		{
			get
			{
				return iconImage.Width;
			}
			set
			{
				iconImage.Width = value;
			}
		}

		public double Height
		{
			get
			{
				return iconImage.Height;
			}
			set
			{
				iconImage.Height = value;
			}
		}

		public ImageSource Source
		{
			get
			{
				return iconImage.Source;
			}
			set
			{
				iconImage.Source = value;
			}
		}
	}
}
