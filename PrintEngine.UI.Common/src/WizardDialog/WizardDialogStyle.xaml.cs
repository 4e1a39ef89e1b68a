/*
 * Carries the wizard window's appearance settings as dependency properties, so they can be set
 * from XAML, styles or bindings rather than only from code. Each setting pairs a static
 * registration with a plain property that only reads or writes through GetValue and SetValue. The
 * settings cover the flow bar, the content of five dialog buttons, three page templates, and
 * fonts, brushes and sizes with fixed defaults.
 */
#region

using System.Windows;
using System.Windows.Media;

#endregion

namespace PrintEngine.UI.Common.WizardDialog
{
  
	public class WizardDialogStyle : DependencyObject
	{
		/// <summary>
		/// Registration runs once for the type; the default of true shows the flow bar unless a
		/// caller turns it off.
		/// </summary>
		public static readonly DependencyProperty FlowBarIsVisibleProperty =
			DependencyProperty.Register("FlowBarIsVisible", typeof(bool), typeof(WizardDialogStyle),
										new PropertyMetadata(true));

		/// <summary>
		/// WPF bindings and styles write through SetValue directly and skip this wrapper, so any
		/// logic added to a setter here would not run for them.
		/// </summary>
		public bool FlowBarIsVisible
		{
			get { return (bool)GetValue(FlowBarIsVisibleProperty); }
			set { SetValue(FlowBarIsVisibleProperty, value); }
		}

		/// <summary>
		/// Registered without metadata, so the value is null until a brush is set.
		/// </summary>
		public static readonly DependencyProperty FlowBarBackgroundProperty =
			DependencyProperty.Register("FlowBarBackground", typeof(Brush), typeof(WizardDialogStyle));

		public Brush FlowBarBackground
		{
			get { return (Brush)GetValue(FlowBarBackgroundProperty); }
			set { SetValue(FlowBarBackgroundProperty, value); }
		}

		/// <summary>
		/// Typed as object so button content can be text or any other content; with no default it
		/// is null until set.
		/// </summary>
		public static readonly DependencyProperty CancelButtonContentProperty =
			DependencyProperty.Register("CancelButtonContent", typeof(object), typeof(WizardDialogStyle));

		public object CancelButtonContent
		{
			get { return GetValue(CancelButtonContentProperty); }
			set { SetValue(CancelButtonContentProperty, value); }
		}

		public static readonly DependencyProperty BackButtonContentProperty =
			DependencyProperty.Register("BackButtonContent", typeof(object), typeof(WizardDialogStyle));

		public object BackButtonContent
		{
			get { return GetValue(BackButtonContentProperty); }
			set { SetValue(BackButtonContentProperty, value); }
		}

		public static readonly DependencyProperty NextButtonContentProperty =
			DependencyProperty.Register("NextButtonContent", typeof(object), typeof(WizardDialogStyle));

		public object NextButtonContent
		{
			get { return GetValue(NextButtonContentProperty); }
			set { SetValue(NextButtonContentProperty, value); }
		}

		public static readonly DependencyProperty FinishButtonContentProperty =
			DependencyProperty.Register("FinishButtonContent", typeof(object), typeof(WizardDialogStyle));

		public object FinishButtonContent
		{
			get { return GetValue(FinishButtonContentProperty); }
			set { SetValue(FinishButtonContentProperty, value); }
		}

		public static readonly DependencyProperty HelpButtonContentProperty =
			DependencyProperty.Register("HelpButtonContent", typeof(object), typeof(WizardDialogStyle));

		public object HelpButtonContent
		{
			get { return GetValue(HelpButtonContentProperty); }
			set { SetValue(HelpButtonContentProperty, value); }
		}

		/// <summary>
		/// This and the next two templates have no default and stay null until a style or caller
		/// sets them.
		/// </summary>
		public static readonly DependencyProperty AvailablePageTemplateProperty =
			DependencyProperty.Register("AvailablePageTemplate", typeof(DataTemplate), typeof(WizardDialogStyle));

		public DataTemplate AvailablePageTemplate
		{
			get { return (DataTemplate)GetValue(AvailablePageTemplateProperty); }
			set { SetValue(AvailablePageTemplateProperty, value); }
		}

		public static readonly DependencyProperty UnavailablePageTemplateProperty =
			DependencyProperty.Register("UnavailablePageTemplate", typeof(DataTemplate), typeof(WizardDialogStyle));

		public DataTemplate UnavailablePageTemplate
		{
			get { return (DataTemplate)GetValue(UnavailablePageTemplateProperty); }
			set { SetValue(UnavailablePageTemplateProperty, value); }
		}

		public static readonly DependencyProperty CurrentPageTemplateProperty =
			DependencyProperty.Register("CurrentPageTemplate", typeof(DataTemplate), typeof(WizardDialogStyle));

		public DataTemplate CurrentPageTemplate
		{
			get { return (DataTemplate)GetValue(CurrentPageTemplateProperty); }
			set { SetValue(CurrentPageTemplateProperty, value); }
		}

		/// <summary>
		/// The default must match the registered type exactly: the boxed int 12 fits typeof(int),
		/// while a double literal such as 12.0 would make registration throw when the type is first
		/// used.
		/// </summary>
		public static readonly DependencyProperty WDFontSizeProperty =
	DependencyProperty.Register("WDFontSize", typeof(int),
								typeof(WizardDialogStyle), new FrameworkPropertyMetadata(12));

		public int WDFontSize
		{
			get { return (int)GetValue(WDFontSizeProperty); }
			set { SetValue(WDFontSizeProperty, value); }
		}

		/// <summary>
		/// The default is a shared frozen instance from Brushes, so one object serves every
		/// instance that keeps the default and it cannot be modified in place.
		/// </summary>
		public static readonly DependencyProperty WDBackgroundProperty =
			DependencyProperty.Register("WDBackground", typeof(SolidColorBrush),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(Brushes.White));

		public SolidColorBrush WDBackground
		{
			get { return (SolidColorBrush)GetValue(WDBackgroundProperty); }
			set { SetValue(WDBackgroundProperty, value); }
		}

		/// <summary>
		/// Typed as SolidColorBrush, so gradient or image brushes cannot be assigned here.
		/// </summary>
		public static readonly DependencyProperty PageCaptionTextBlockForegroundProperty =
			DependencyProperty.Register("PageCaptionTextBlockForeground", typeof(SolidColorBrush),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(Brushes.RoyalBlue));

		public SolidColorBrush PageCaptionTextBlockForeground
		{
			get { return (SolidColorBrush)GetValue(PageCaptionTextBlockForegroundProperty); }
			set { SetValue(PageCaptionTextBlockForegroundProperty, value); }
		}

		/// <summary>
		/// Defaults to the shared WhiteSmoke brush, frozen like the other Brushes defaults.
		/// </summary>
		public static readonly DependencyProperty PageInfoStackPanelBackgroundProperty =
			DependencyProperty.Register("PageInfoStackPanelBackground", typeof(SolidColorBrush),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(Brushes.WhiteSmoke));

		public SolidColorBrush PageInfoStackPanelBackground
		{
			get { return (SolidColorBrush)GetValue(PageInfoStackPanelBackgroundProperty); }
			set { SetValue(PageInfoStackPanelBackgroundProperty, value); }
		}

		/// <summary>
		/// This and the following four sizes are ints with defaults 600, 210, 3, 75 and 5, so
		/// fractional values such as 2.5 cannot be stored.
		/// </summary>
		public static readonly DependencyProperty DialogFlowGridMaxHeightProperty =
			DependencyProperty.Register("DialogFlowGridMaxHeight", typeof(int),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(600));

		public int DialogFlowGridMaxHeight
		{
			get { return (int)GetValue(DialogFlowGridMaxHeightProperty); }
			set { SetValue(DialogFlowGridMaxHeightProperty, value); }
		}

		public static readonly DependencyProperty PagesListBoxWidthProperty =
			DependencyProperty.Register("PagesListBoxWidth", typeof(int),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(210));

		public int PagesListBoxWidth
		{
			get { return (int)GetValue(PagesListBoxWidthProperty); }
			set { SetValue(PagesListBoxWidthProperty, value); }
		}

		public static readonly DependencyProperty WDButtonPaddingProperty =
			DependencyProperty.Register("WDButtonPadding", typeof(int),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(3));

		public int WDButtonPadding
		{
			get { return (int)GetValue(WDButtonPaddingProperty); }
			set { SetValue(WDButtonPaddingProperty, value); }
		}

		public static readonly DependencyProperty WDButtonMinWidthProperty =
			DependencyProperty.Register("WDButtonMinWidth", typeof(int),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(75));

		public int WDButtonMinWidth
		{
			get { return (int)GetValue(WDButtonMinWidthProperty); }
			set { SetValue(WDButtonMinWidthProperty, value); }
		}

		/// <summary>
		/// The metadata carries only a default, with no layout or inheritance flags, so changing
		/// this value does not by itself request a new measure or arrange.
		/// </summary>
		public static readonly DependencyProperty WDButtonMarginProperty =
			DependencyProperty.Register("WDButtonMargin", typeof(int),
										typeof(WizardDialogStyle), new FrameworkPropertyMetadata(5));

		public int WDButtonMargin
		{
			get { return (int)GetValue(WDButtonMarginProperty); }
			set { SetValue(WDButtonMarginProperty, value); }
		}
	}
}
