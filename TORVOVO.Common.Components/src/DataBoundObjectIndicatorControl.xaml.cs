/*
 * Shows an indicator button for a label shape that tells which data-bound editor the shape uses
 * and whether that editor can be opened for it. Each time the control becomes visible, it first
 * extends the caller's editor list based on the running process's friendly name. It then asks
 * CurrentEditorAndDataBoundHelper for the shape's editor, sub type and data-bound flag, and
 * derives IsDataBoundObjectEditingEnabled from them. Finally it sets the button's icon and brushes
 * from EditorsIndicatorsFactory. The control is its own DataContext, so bindings in its markup
 * resolve against these dependency properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Syranex.GS1;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Core.Application;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using TextConstants = TORVOVO.Common.Components.Constants.TextConstants;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DataBoundObjectIndicatorControl.xaml
    /// </summary>
    public partial class DataBoundObjectIndicatorControl : UserControl
    {
        /// <summary>
        /// The shape whose editor state is shown; it must be set before the control becomes
        /// visible, since the visibility handler passes it to the helper and may dereference it in
        /// IsCounterAndCustomLite.
        /// </summary>
        public static readonly DependencyProperty ControlledShapeProperty = DependencyProperty.Register("ControlledShape", typeof(ShapeBase), typeof(DataBoundObjectIndicatorControl));
        /// <summary>
        /// Editor names for which editing may be enabled. Entries are added to this list in place,
        /// so the caller's own list instance grows. It has no default, so it stays null unless set;
        /// the additions skip a null list, but the enable check calls Contains on it when the
        /// helper returns an editor without an explicit data-bound flag.
        /// </summary>
        public static readonly DependencyProperty AvailableDataBoundObjectEditorsListProperty = DependencyProperty.Register("AvailableDataBoundObjectEditorsList", typeof(List<string>), typeof(DataBoundObjectIndicatorControl));
        public static readonly DependencyProperty CurrentEditorProperty = DependencyProperty.Register("CurrentEditor", typeof(string), typeof(DataBoundObjectIndicatorControl));
        /// <summary>
        /// Defaults to false until the helper's AllowDataBound value is copied in on the next
        /// visibility change.
        /// </summary>
        public static readonly DependencyProperty AllowDataBoundObjectPropertiesProperty = DependencyProperty.Register("AllowDataBoundObjectProperties", typeof(bool), typeof(DataBoundObjectIndicatorControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ButtonBackgroundProperty = DependencyProperty.Register("ButtonBackground", typeof(SolidColorBrush), typeof(DataBoundObjectIndicatorControl));
        public static readonly DependencyProperty ButtonOverBackgroundProperty = DependencyProperty.Register("ButtonOverBackground", typeof(SolidColorBrush), typeof(DataBoundObjectIndicatorControl));
        public static readonly DependencyProperty ButtonPressedBackgroundProperty = DependencyProperty.Register("ButtonPressedBackground", typeof(SolidColorBrush), typeof(DataBoundObjectIndicatorControl));
        /// <summary>
        /// Raw icon bytes taken from the indicator info in InitButtonAppearance.
        /// </summary>
        public static readonly DependencyProperty ButtonIconProperty = DependencyProperty.Register("ButtonIcon", typeof(byte[]), typeof(DataBoundObjectIndicatorControl));
        public static readonly DependencyProperty IsDataBoundObjectEditingEnabledProperty = DependencyProperty.Register("IsDataBoundObjectEditingEnabled", typeof(bool), typeof(DataBoundObjectIndicatorControl));
        /// <summary>
        /// One static command instance shared by every indicator control, so a single command
        /// binding for it matches all of them.
        /// </summary>
        public static RoutedCommand DataBoundObjectAction = new RoutedCommand();

        public ShapeBase ControlledShape
        {
            get => (ShapeBase)GetValue(ControlledShapeProperty);
            set => SetValue(ControlledShapeProperty, value);
        }

        /// <summary>
        /// Plain CLR property, so setting it raises no change notification; it only feeds
        /// EditorsIndicatorsFactory together with CurrentEditor.
        /// </summary>
        public string SubType { get; set; }

        public List<string> AvailableDataBoundObjectEditorsList
        {
            get => (List<string>)GetValue(AvailableDataBoundObjectEditorsListProperty);
            set => SetValue(AvailableDataBoundObjectEditorsListProperty, value);
        }

        public string CurrentEditor
        {
            get => (string)GetValue(CurrentEditorProperty);
            set => SetValue(CurrentEditorProperty, value);
        }

        public bool AllowDataBoundObjectProperties
        {
            get => (bool)GetValue(AllowDataBoundObjectPropertiesProperty);
            set => SetValue(AllowDataBoundObjectPropertiesProperty, value);
        }

        public SolidColorBrush ButtonBackground
        {
            get => (SolidColorBrush)GetValue(ButtonBackgroundProperty);
            set => SetValue(ButtonBackgroundProperty, value);
        }

        public SolidColorBrush ButtonOverBackground
        {
            get => (SolidColorBrush)GetValue(ButtonOverBackgroundProperty);
            set => SetValue(ButtonOverBackgroundProperty, value);
        }

        public SolidColorBrush ButtonPressedBackground
        {
            get => (SolidColorBrush)GetValue(ButtonPressedBackgroundProperty);
            set => SetValue(ButtonPressedBackgroundProperty, value);
        }

        public byte[] ButtonIcon
        {
            get => (byte[])GetValue(ButtonIconProperty);
            set => SetValue(ButtonIconProperty, value);
        }

        public bool IsDataBoundObjectEditingEnabled
        {
            get => (bool)GetValue(IsDataBoundObjectEditingEnabledProperty);
            set => SetValue(IsDataBoundObjectEditingEnabledProperty, value);
        }

        public DataBoundObjectIndicatorControl()
        {
            // Set before InitializeComponent so markup bindings see the control's own properties
            // instead of a DataContext inherited from a parent.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Supplies a peer that also exposes the extension action button to UI Automation.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DataBoundObjectIndicatorControlAutomationPeer(this);
        }

        /// <summary>
        /// Only the transition to visible re-reads the shape, so changes made to the shape while
        /// the control was hidden appear the next time it is shown.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                InitializeDataBoundObjectProperties();
            }
        }

        /// <summary>
        /// The list additions must run before the enable check below, because that check uses
        /// Contains on the extended list.
        /// </summary>
        private void InitializeDataBoundObjectProperties()
        {
            IncludeCombineFieldsToolToAvailableDataBoundEditorList();
            IncludeRfidToolToAvailableDataBoundEditorList();

            var currentEditorAndDataBound = CurrentEditorAndDataBoundHelper.GetCurrentEditorAndAllowDataBound(ControlledShape);
            CurrentEditor = currentEditorAndDataBound.Editor;
            AllowDataBoundObjectProperties = currentEditorAndDataBound.AllowDataBound;
            SubType = currentEditorAndDataBound.SubType;

            // The explicit flag always wins. For example, IsDataBoundObject = false disables
            // editing even when the editor is listed. Without a flag, editing is on only when the
            // editor is listed and the shape is not counter-bound under the lite application. With
            // no editor name, editing is off.
            if (currentEditorAndDataBound.IsDataBoundObject.HasValue)
            {

                IsDataBoundObjectEditingEnabled = currentEditorAndDataBound.IsDataBoundObject.Value;
            }
            else if (!string.IsNullOrEmpty(currentEditorAndDataBound.Editor))
            {

                IsDataBoundObjectEditingEnabled = !IsCounterAndCustomLite(ControlledShape) && AvailableDataBoundObjectEditorsList.Contains(CurrentEditor);
            }
            else
            {
                IsDataBoundObjectEditingEnabled = false;
            }

            // With no editor, the icon and brushes are not touched, so whatever appearance was set
            // earlier stays in place.
            if (!string.IsNullOrEmpty(currentEditorAndDataBound.Editor))
            {
                InitButtonAppearance();
            }
        }

        /// <summary>
        /// True only when the shape's entity is an IDataBoundEntity, its design resolves the
        /// entity's data scheme, that scheme's adapter is a SerializedCounterDataAdapter and the
        /// process name equals CUSTOM_LITE_APP_NAME. A non-data-bound entity or an unresolved
        /// scheme gives false.
        /// </summary>
        private bool IsCounterAndCustomLite(ShapeBase controlledShape)
        {
            

            bool answer = false;


            IDataBoundEntity dataBoundEntity = controlledShape.LabelEntity as IDataBoundEntity;
            if (dataBoundEntity != null)
            {
                Guid dataSchemeId = dataBoundEntity.DataSchemeId;
                // Assumes the entity has a ParentRegion with an OwnerDesign; the scheme is looked
                // up by the entity's DataSchemeId.
                UdfDataScheme dataScheme = controlledShape.LabelEntity.ParentRegion.OwnerDesign.GetDataScheme(dataSchemeId);
                // The current AppDomain's friendly name identifies which application is running;
                // for the default domain this is normally the executable's file name.
                string appName = AppDomain.CurrentDomain.FriendlyName;
                if (dataScheme != null)
                {
                    answer = (dataScheme.DataAdapter is SerializedCounterDataAdapter)  && IsCustomLiteApp(appName);
                }
            }

            return answer;
        }

        /// <summary>
        /// Exact, case-sensitive string comparison against the lite application constant.
        /// </summary>
        private bool IsCustomLiteApp(string appName)
        {
            bool answer = false;

            if (appName == ApplicationConstants.CUSTOM_LITE_APP_NAME)
            {
                answer = true;
            }

            return answer;
        }

        /// <summary>
        /// Adds COMBINE_FIELDS_TOOL only under the three listed application names. The Contains
        /// check keeps repeated visibility changes from adding it twice.
        /// </summary>
        private void IncludeCombineFieldsToolToAvailableDataBoundEditorList()
        {
            var appName = AppDomain.CurrentDomain.FriendlyName;

            if ((appName == ApplicationConstants.CUSTOM_PRO_APP_NAME || appName == ApplicationConstants.TEXTLABELS || appName == ApplicationConstants.PRINTSTATION)
                && (AvailableDataBoundObjectEditorsList != null && !AvailableDataBoundObjectEditorsList.Contains(ApplicationConstants.COMBINE_FIELDS_TOOL))
            )
            {
                AvailableDataBoundObjectEditorsList.Add(ApplicationConstants.COMBINE_FIELDS_TOOL);
            }
        }
        /// <summary>
        /// Same pattern for "RFIDEncoder", allowed only under the pro and lite application names;
        /// the Contains check again prevents duplicates.
        /// </summary>
        private void IncludeRfidToolToAvailableDataBoundEditorList()
        {
            var appName = AppDomain.CurrentDomain.FriendlyName;

            if ((appName == ApplicationConstants.CUSTOM_PRO_APP_NAME || appName == ApplicationConstants.CUSTOM_LITE_APP_NAME)
                && (AvailableDataBoundObjectEditorsList != null && !AvailableDataBoundObjectEditorsList.Contains("RFIDEncoder"))
            )
            {
                AvailableDataBoundObjectEditorsList.Add("RFIDEncoder");
            }
        }

        /// <summary>
        /// Creates new brushes from the factory's colors on every call, replacing the previous
        /// brush instances rather than changing their colors.
        /// </summary>
        private void InitButtonAppearance()
        {
            var shapeEditorIndicatorInfo = EditorsIndicatorsFactory.CreateBoundObjectIndicator(CurrentEditor, SubType);
            ButtonIcon = shapeEditorIndicatorInfo.Icon;
            ButtonBackground = new SolidColorBrush(shapeEditorIndicatorInfo.ButtonBackground);
            ButtonOverBackground = new SolidColorBrush(shapeEditorIndicatorInfo.ButtonOverBackground);
            ButtonPressedBackground = new SolidColorBrush(shapeEditorIndicatorInfo.ButtonPressedBackground);
        }
    }
}
