using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using System.Linq;

namespace PrintEngine.LabelEditor
{
    public class ShapeAutomationPeer : ShapeBaseAutomationPeer, ISelectionItemProvider, IValueProvider, ITransformProvider
    {
        #region Properties  

        private ShapeBase Shape
        {
            get
            {
                return (ShapeBase) Owner;
            }
        }

        #endregion Properties

        #region AutomationPeer
        
        private string _value = string.Empty;

        public ShapeAutomationPeer(ShapeBase shape)
            : base(shape)
        {
        }

        protected override string GetHelpTextCore()
        {
            string text = AutomationProperties.GetHelpText(Shape);
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            var entity = Shape.LabelEntity as EntityWithDynamicProperties;
            if (entity != null && entity.ContainsStringPropertyKey("AutomationHelpText"))
            {
                return entity.GetStringProperty("AutomationHelpText");
            }

            if (entity != null && entity.ContainsDoublePropertyKey(_value))
            {
                return string.Format("{0}", entity.GetDoubleProperty(_value));
            }

            return string.Empty;
        }

        protected override string GetAutomationIdCore()
        {
            string automationId = AutomationProperties.GetAutomationId(Shape);
            if (!string.IsNullOrWhiteSpace(automationId))
            {
                return automationId;
            }

            var entity = Shape.LabelEntity as EntityWithDynamicProperties;
            if (entity != null && entity.ContainsStringPropertyKey("AutomationId"))
            {
                return entity.GetStringProperty("AutomationId");
            }

            return base.GetAutomationIdCore();
        }

        protected override string GetItemStatusCore()
        {
            return base.GetItemStatusCore();
        }

        protected override string GetNameCore()
        {
            string automationName = AutomationProperties.GetName(Shape);
            if (!string.IsNullOrWhiteSpace(automationName))
            {
                return automationName;
            }

            var entity = Shape.LabelEntity as EntityWithDynamicProperties;
            if (entity != null && entity.ContainsStringPropertyKey("AutomationName"))
            {
                string name = entity.GetStringProperty("AutomationName");
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            string idName = GetAutomationIdCore();
            if(!string.IsNullOrWhiteSpace(idName))
            {
                return idName;
            }

            return GetClassNameCore();
        }

        protected override string GetClassNameCore()
        {
            return Shape.GetType().Name;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return "shape";
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.SelectionItem ||
                patternInterface == PatternInterface.Transform)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        protected override bool IsOffscreenCore()
        {
            try
            {
                var editorSurface = ToolBase.CurrentEditorSurface as EditorSurface;
                if (editorSurface == null)
                {
                    return true;
                }

                var shapeControl = (ShapeBase)Owner;
                if (shapeControl == null || shapeControl.LabelEntity == null)
                {
                    return true;
                }

                if (ParentLabel == null || ParentLabel.EditorSurfaceProperties == null)
                {
                    return true;
                }

                // While loading the UDF file, it is possible that internally ShapeLayers are recreated for the Label ResulutionBitmap etc.
                // During this process ShapeAutomationPeer may be requested for Shape peers. However, Shape peers in this situation are not useful.
                if (PresentationSource.FromVisual(shapeControl) == null)
                {
                    return true;
                }

                var editorSurfaceRect = new Rect(
                    editorSurface.HorizontalOffset,
                    editorSurface.VerticalOffset,
                    editorSurface.ViewportWidth,
                    editorSurface.ViewportHeight);

                var shapeRect = new Rect(shapeControl.BoundsInDots.X,
                    shapeControl.BoundsInDots.Y,
                    shapeControl.BoundsInDots.Width,
                    shapeControl.BoundsInDots.Height);

                shapeRect = new Rect(shapeControl.TranslatePoint(shapeRect.TopLeft, editorSurface), shapeRect.Size);

                var zoomTransX = ParentLabel.EditorSurfaceProperties.ZoomFactor / 100.0;
                shapeRect = new ScaleTransform(zoomTransX, zoomTransX).TransformBounds(shapeRect);

                var shapeClickablePoint = GetClickablePoint(shapeRect);

                return !editorSurfaceRect.Contains(shapeClickablePoint);
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }

        protected override Point GetClickablePointCore()
        {
            var rect = GetBoundingRectangleCore();

            return GetClickablePoint(rect);
        }

        protected override Rect GetBoundingRectangleCore()
        {
            if (ParentLabel != null && ParentLabel.EditorSurfaceProperties != null && Shape.LabelEntity != null)
            {
                // While loading the UDF file, it is possible that internally ShapeLayers are recreated for the Label ResulutionBitmap etc.
                // During this process ShapeAutomationPeer may be requested for Shape peers. However, Shape peers in this situation are not useful.
                if (PresentationSource.FromVisual(Shape) == null)
                    return Rect.Empty;

                Rect shapeScreenRect = Shape.BoundsInDots;
                Point shapeScreenPoint = Shape.PointToScreen(new Point(0, 0));

                var zoomTransX = ParentLabel.EditorSurfaceProperties.ZoomFactor / 100.0;
                Rect actualBounds = new ScaleTransform(zoomTransX, zoomTransX).TransformBounds(shapeScreenRect);
                actualBounds = new TranslateTransform(shapeScreenPoint.X, shapeScreenPoint.Y).TransformBounds(actualBounds);

                return actualBounds;
            }

            return base.GetBoundingRectangleCore();
        }

        protected override AutomationPeer GetPeerFromPointCore(Point point)
        {
            var rect = GetBoundingRectangleCore();
            if (!rect.IsEmpty && rect.Contains(point))
            {
                return this;
            }

            return base.GetPeerFromPointCore(point);
        }

        protected override  List<AutomationPeer> GetChildrenCore()
        {
            var children = new List<AutomationPeer>();
            if (Shape == null)
            {
                return children;
            }

            // While loading the UDF file, it is possible that internally ShapeLayers are recreated for the Label ResulutionBitmap etc.
            // During this process ShapeAutomationPeer may be requested for Shape peers. However, Shape peers in this situation are not useful.
            if (PresentationSource.FromVisual(Shape) == null)
            {
                return children;
            }

            var handleLayer = HandleLayer.GetHandleLayer(Shape);
            if (handleLayer == null)
            {
                return children;
            }

            var handles = handleLayer.GetAdorners(Shape);
            if (handles != null)
            {
                foreach (var handle in handles)
                {
                    var handleBase = handle as HandleBase;
                    if (handleBase != null)
                    {
                        children.Add(new HandleBaseAutomationPeer(handleBase));
                    }
                }
            }

            return children;
        }

        #endregion AutomationPeer

        #region ISelectionItemProvider
        /// <summary>
        /// In a multiple-selection container in which adding does not remove other selected items, this method selects the element, but does not remove any previous selection.        
        /// </summary>
        public void AddToSelection()
        {
            ParentLabel.SelectTheShape(Shape);
        }

        /// <summary>
        /// This property returns true if the element is selected
        /// </summary>
        public bool IsSelected
        {
            get { return Shape.IsSelected; }
        }

        /// <summary>
        /// Removes the element from the current selection.
        /// </summary>
        public void RemoveFromSelection()
        {
            ParentLabel.DeselectTheShape(Shape);
        }

        /// <summary>
        /// This method is designed to deselect all other items in the container and select just that item
        /// </summary>
        public virtual void Select()
        {
            // Clear selection in all scenarios.
            ParentLabel.DeselectAllShapes();
            ParentLabel.SelectTheShape(Shape);
        }

        /// <summary>
        /// This property retrieves the IRawElementProviderSimple interface of the element that implements 
        /// the ISelectionProvider interface 
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                if (ParentLabel == null)
                {
                    return null;
                }

                return ProviderFromPeer(UIElementAutomationPeer.FromElement(ParentLabel));
            }
        }

        #endregion

        #region IValueProvider
        /// <summary>
        /// This property returns true if the element is read only
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This method sets the element's value
        /// </summary>
        /// <param name="value">This is the value to set</param>
        public virtual void SetValue(string value)
        {
            _value = value;
        }

        /// <summary>
        /// This property retrieves the element's value
        /// </summary>
        public virtual string Value
        {
            get
            {
                return _value;
            }
        }
        #endregion

        #region ITransformProvider
        /// <summary>
        /// This property checks if the element can be moved.
        /// </summary>
        public bool CanMove
        {
            get
            {              
                return true;
            }
        }

        /// <summary>
        /// This property checks if the element can be resized.
        /// </summary>
        public bool CanResize
        {
            get 
            {
                return true; 
            }
        }

        /// <summary>
        /// This property checks if the element can be rotated.
        /// </summary>
        public bool CanRotate
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// This method moves the element to the specified location.
        /// </summary>
        /// <param name="x">The target x coordinate.</param> 
        /// <param name="y">The target y coordinate.</param>
        public void Move(double x, double y)
        {
            Shape.MoveShape(new Point(x, y), false);
            ParentLabel.RedrawAllShapes();
        }

        /// <summary>
        /// This method changes the element size.
        /// </summary>
        /// <param name="width">The width the UI Element should be resized to.</param> 
        /// <param name="height">The height the UI Element should be resized to.</param>
        public void Resize(double width, double height)
        {
            Shape.LabelEntity.Width = width.DotsToInches();
            Shape.LabelEntity.Height = height.DotsToInches();
            Shape.OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// This method rotates the element based on the specied degree.
        /// </summary>
        /// <param name="degrees">The rotation in degrees</param>
        void ITransformProvider.Rotate(double degrees)
        {
            Shape.LabelEntity.Rotation = degrees;
            Shape.InvalidateVisual();
        }

        #endregion

        #region Custom Method
        private Point GetClickablePoint(Rect bounds)
        {
            return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }
        #endregion
    }
}
