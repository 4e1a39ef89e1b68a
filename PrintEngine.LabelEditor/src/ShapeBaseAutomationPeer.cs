/*
 * Exposes a label shape to UI Automation. Its item status is a text snapshot of the shape's
 * entity, its error state and its fonts. Its automation id comes from explicit settings or from
 * the shape's position among its label's children. The parent label is found by walking up the
 * visual tree on every access, and both index properties depend on it. ShapeAutomationPeer builds
 * on this class and uses ParentLabel for selection and on-screen checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF;
using PrintEngine.Renderers;
using System.Linq;
using PrintEngine.UI.Common.Utils;
using System.Text;

namespace PrintEngine.LabelEditor
{
    public class ShapeBaseAutomationPeer : UIElementAutomationPeer
    {
        #region Properties  

        private ShapeBase Shape
        {
            get
            {
                return (ShapeBase) Owner;
            }
        }

        /// <summary>
        /// Looked up through VisualUtils.FindAncestor on each access rather than cached; null when
        /// no Label is found above the shape.
        /// </summary>
        protected Label ParentLabel
        {
            get
            {
                return VisualUtils.FindAncestor(Shape, typeof(Label)) as Label;
            }
        }

        /// <summary>
        /// One-based position of the shape among the parent label's ShapeBase children. It is 0
        /// when the shape is not among them, because IndexOf gives -1, and -1 when there is no
        /// parent label.
        /// </summary>
        protected int Index
        {
            get
            {
                if(ParentLabel  == null)
                {
                    return -1;
                }

                return ParentLabel.Children.OfType<ShapeBase>().ToList().IndexOf(Shape) + 1;
            }
        }

        /// <summary>
        /// Like Index, but counts only children whose runtime type equals this shape's. Example:
        /// children of types A, B, A give the second A a TypeIndex of 2 and an Index of 3.
        /// </summary>
        protected int TypeIndex
        {
            get
            {
                if(ParentLabel == null)
                {
                    return -1;
                }

                return ParentLabel.Children.OfType<ShapeBase>().Where(shape => shape.GetType() == Shape.GetType()).ToList().IndexOf(Shape) + 1;
            }
        }

        #endregion Properties

        #region AutomationPeer

        public ShapeBaseAutomationPeer(ShapeBase shape)
            : base(shape)
        {
        }

        /// <summary>
        /// Builds one comma-separated string of tagged fields, such as "&lt;Bounds&gt; x y w
        /// h,&lt;ForeColor&gt; ...". The string is assigned only once it is complete, so a
        /// NullReferenceException thrown along the way returns an empty string rather than a
        /// partial one.
        /// </summary>
        protected override string GetItemStatusCore()
        {
            // Constant true; it is OR-ed into isError below for each validation error that belongs
            // to this shape's entity.
            bool errors = true;
            var itemStatus = string.Empty;
            try
            {
                if (Shape != null && Shape.LabelEntity != null)
                {
                    EntityBase entity = Shape.LabelEntity;

                    var strBuilder = new StringBuilder("<Bounds> ");
                    // Position and size are rounded to three decimals, so 1.23456 becomes 1.235;
                    // Convert.ToString uses the current culture, so the decimal separator follows
                    // it.
                    strBuilder.Append(Convert.ToString(Math.Round(entity.Position.X, 3)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(entity.Position.Y, 3)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(entity.Width, 3)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(entity.Height, 3)));
                    strBuilder.Append(",<ForeColor> ");
                    strBuilder.Append(entity.ForeColor.ToString());
                    strBuilder.Append(",<BackColor> ");
                    strBuilder.Append(entity.BackColor.ToString());
                    strBuilder.Append(",<IsLocked> ");
                    strBuilder.Append(entity.IsLocked.ToString());
                    strBuilder.Append(",<Rotation> ");
                    strBuilder.Append(entity.Rotation.ToString());
                    strBuilder.Append(",<IsVisibleOnScreen> ");
                    strBuilder.Append(entity.CanShowOnScreen.ToString());

                    // Starts false and collects several checks with OR: the image or renderer
                    // check chosen by shape type id, validation errors, and the pitch bounds
                    // check. Any one of them failing marks the shape in error.
                    bool isError = false;
                    // Check for dynamically generated image errors
                    if (entity.ShapeTypeId == Guid.Parse("006A4243-C44E-47D3-86E4-690ADD99A87E") || entity.ShapeTypeId == Guid.Parse("A01C2EE7-92DC-4E37-B440-D677516414B1"))
                    {
                        isError |= entity.IsDynamicallyGeneratedImageInErrorState();
                    }
                    // Check for invalid renderer data.
                    else if (entity.ShapeTypeId == Guid.Parse("9CA4BBBE-7CF5-441B-984D-BF378F122262"))
                    {
                        // The renderer is chosen by the entity's TypeId, not its ShapeTypeId; an
                        // invalid result from IsDataValid marks the error.
                        var renderer = RendererFactory.GetRenderer(entity.TypeId);
                        isError |= !renderer.IsDataValid(entity);
                    }
                    // Check for Validation Errors
                    var editorSurface = ParentLabel.EditorSurfaceProperties as EditorSurface;
                    // With no parent label the line above throws NullReferenceException, which the
                    // handler below turns into an empty status.
                    if (editorSurface != null)
                    {
                        // Gets all errors for the shape's owner label, then keeps only those whose
                        // EntityId equals this entity's ID.
                        var attributeErrors = editorSurface.CheckForLabelErrors(Shape.OwnerLabelNumber);
                        foreach (var error in attributeErrors)
                        {
                            if (Shape.LabelEntity.ID == error.EntityId)
                            {
                                isError |= errors;
                            }
                        }
                    }
                    // Check for entity's exceed pitch bounds error.
                    isError |= !ParentLabel.IsInBounds(Shape);

                    strBuilder.Append(",<IsInErrorState> ");
                    strBuilder.Append(isError);

                    // Rotated bounds are rounded to one decimal, unlike the three decimals used
                    // for the plain bounds.
                    var rotatedBounds = entity.GetRotatedBounds();
                    strBuilder.Append(",<RotatedBounds> ");
                    strBuilder.Append(Convert.ToString(Math.Round(rotatedBounds.X, 1)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(rotatedBounds.Y, 1)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(rotatedBounds.Width, 1)));
                    strBuilder.Append(" ");
                    strBuilder.Append(Convert.ToString(Math.Round(rotatedBounds.Height, 1)));

                    // Extract UDF Font details
                    List<UdfFont> fonts = new List<UdfFont>();
                    if (entity is RichTextEntity)
                    {
                        // Only the runs of the first paragraph are reported. The null-conditional
                        // chain yields null when the value or its first paragraph is missing,
                        // which the check below allows for.
                        fonts = (entity as RichTextEntity).Value?.Paragraphs.FirstOrDefault()?.Runs.Select(x => x.Font).ToList();
                    }
                    else if (entity is BarcodeEntity)
                    {
                        // A barcode contributes its single font; other entity types leave the list
                        // empty and add no font fields.
                        fonts.Add((entity as BarcodeEntity).Font);
                    }

                    if (fonts != null && fonts.Any())
                    {
                        // Each font appends its own FontFamily and FontSize pair, so three runs
                        // give three pairs even if the fonts repeat; a size of 16 is written as
                        // 12.
                        foreach (var val in fonts)
                        {
                            strBuilder.Append(",<FontFamily> ");
                            strBuilder.Append(val.FontFamily);
                            strBuilder.Append(",<FontSize> ");
                            // Convert from DIPs to Points
                            strBuilder.Append(val.Size * 0.75);
                        }
                    }
                    itemStatus = strBuilder.ToString();
                }
            }
            catch (NullReferenceException)
            {
                // This usually happens while adding a column to the UDF file, does not affect editor functionality.                   
            }

            return itemStatus;
        }

        /// <summary>
        /// Tries, in order, an id set through AutomationProperties, then the entity's
        /// "AutomationId" dynamic string property, then the shape's type name with its TypeIndex
        /// (for example "A_2"), and finally the base implementation.
        /// </summary>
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

            if (TypeIndex > 0)
            {
                return string.Format("{0}_{1}", Shape.GetType().Name, TypeIndex);
            }

            if(Index > 0)
            {
                return string.Format("{0}_{1}", Shape.GetType().Name, Index);
            }

            return base.GetAutomationIdCore();
        }

        /// <summary>
        /// Returning true here and below puts the peer in both the control view and the content
        /// view of the automation tree.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return true;
        }

        protected override bool IsContentElementCore()
        {
            return true;
        }

        #endregion AutomationPeer
    }
}
