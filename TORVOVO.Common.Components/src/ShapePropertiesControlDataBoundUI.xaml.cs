/*
 * Extends ShapePropertiesControlBase with a dependency property holding a list of data-bound
 * object editor ids, and gives the control its own automation peer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using TORVOVO.Common.Components;
using PrintEngine.LabelShapePropertiesControl;
using PrintEngine.UDF.Logic.DataModel;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for ShapePropertiesControlDataBoundUI.xaml
    /// </summary>
    public partial class ShapePropertiesControlDataBoundUI : ShapePropertiesControlBase
    {
        #region Dependency properties

        /// <summary>
        /// Holds a List&lt;string&gt; with no default. Replacing the list notifies bindings, but
        /// adding or removing items in place does not, since List raises no change events.
        /// </summary>
        public List<string> AvailableDataBoundObjectEditorsList
        {
            get
            {
                return (List<string>) GetValue(AvailableDataBoundObjectEditorsListProperty);
            }
            set
            {
                SetValue(AvailableDataBoundObjectEditorsListProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for AvailableDataBoundObjectEditorsList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AvailableDataBoundObjectEditorsListProperty =
            DependencyProperty.Register("AvailableDataBoundObjectEditorsList",
                typeof(List<String>),
                typeof(ShapePropertiesControlDataBoundUI));

        #endregion Dependency Properties

        #region Constructors

        public ShapePropertiesControlDataBoundUI()
        {
            InitializeComponent();
        }

        #endregion Constructors

        /// <summary>
        /// The returned peer reports the control's runtime type name as its class name. It also
        /// adds a peer for the DataBoundObjectIndicatorControl that GetChild returns, so UI
        /// automation can reach that indicator.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ShapePropertiesControlDataBoundUIAutomationPeer(this);
        }
    }
}
