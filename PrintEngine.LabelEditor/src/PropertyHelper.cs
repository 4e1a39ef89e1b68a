/*
 * Changes and reads style values shared by all labels, all label surfaces and the editor surface.
 * The update methods build a new Style that copies the setters of the current master style, or of
 * the resource or default style when there is no master yet. They replace the setter for one
 * property, apply the new style to every matching child, and store it as the new master on the
 * editor surface, so successive updates accumulate. The getters resolve a style in a similar order
 * and return the first matching setter's value, or else the property's default metadata value.
 */
namespace PrintEngine.LabelEditor
{
    using System.Windows;
    using System.Linq;

    /// <summary>
    /// Provides methods for property manipulation
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>
        /// Update style of all labels.
        /// </summary>
        /// <param name="editorSurface">The editor surface which contains all labels.</param>
        /// <param name="property">The property to update</param>
        /// <param name="value">The new value</param>
        public static void UpdateAllLabels(EditorSurface editorSurface, DependencyProperty property, object value)
        {
            // A new Style is built each time because WPF seals a style once it is applied, so the
            // current master cannot be edited in place.
            var style = new Style();

            Style labelStyle = null;
            // The stored master style wins. On the first call the implicit style resource keyed by
            // the Label type is tried, then Label.GetDefaultStyle.
            if (editorSurface.MasterLabelStyle == null)
            {
                labelStyle = editorSurface.TryFindResource(typeof(Label)) as Style;
            }
            else
            {
                labelStyle = editorSurface.MasterLabelStyle;
            }

            if (labelStyle == null)
            {
                labelStyle = Label.GetDefaultStyle();
            }

            // OfType<Setter> skips other setter kinds such as EventSetter. The existing setter for
            // the property is left out so the new one replaces it rather than sitting beside it.
            // The other Setter instances are shared with the old style, not copied.
            foreach (Setter s in labelStyle.Setters.OfType<Setter>())
            {
                if (s.Property != property)
                {
                    style.Setters.Add(s);
                }
            }
            
            var masterSetter = new Setter(property, value);
            style.Setters.Add(masterSetter);
            
            // Only labels hosted in LabelSurface children receive the style. Other children of the
            // editor surface are not touched.
            foreach (var labelSurface in editorSurface.Children.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    label.Style = style;
                }
            }

            // The next update starts from this style. For example, updating FontSize and then
            // Foreground leaves both setters in the master.
            editorSurface.MasterLabelStyle = style;
        }

        /// <summary>
        /// Updates the label surfaces.
        /// </summary>
        /// <param name="editorSurface">The editor surface which contains all label surfaces.</param>
        /// <param name="property">The property to update</param>
        /// <param name="value">The new value</param>
        public static void UpdateAllLabelSurfaces(EditorSurface editorSurface, DependencyProperty property, object value)
        {
            // Uses the same copy-and-replace pattern as UpdateAllLabels, but the resulting style
            // is applied to the label surfaces themselves.
            var style = new Style();

            Style labelSurfaceStyle = null;
            if (editorSurface.MasterLabelSurfaceStyle == null)
            {
                labelSurfaceStyle = editorSurface.TryFindResource(typeof(LabelSurface)) as Style;
            }
            else
            {
                labelSurfaceStyle = editorSurface.MasterLabelSurfaceStyle;
            }

            if (labelSurfaceStyle == null)
            {
                labelSurfaceStyle = LabelSurface.GetDefaultStyle();
            }

            foreach (Setter s in labelSurfaceStyle.Setters.OfType<Setter>())
            {
                if (s.Property != property)
                {
                    style.Setters.Add(s);
                }
            }

            var masterSetter = new Setter(property, value);
            style.Setters.Add(masterSetter);

            foreach (var labelSurface in editorSurface.Children.OfType<LabelSurface>())
            {
                labelSurface.Style = style;
            }

            editorSurface.MasterLabelSurfaceStyle = style;
        }

        /// <summary>
        /// Gets the value in label surface style.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <returns></returns>
        public static object GetValueInLabelSurfaceStyle(EditorSurface editorSurface, DependencyProperty dependencyProperty)
        {
            // Resolution differs from the update path. There is no GetDefaultStyle fallback;
            // instead the current Style of the first LabelSurface child is used.
            Style labelSurfaceStyle = null;

            if (editorSurface.MasterLabelSurfaceStyle != null)
            {
                labelSurfaceStyle = editorSurface.MasterLabelSurfaceStyle;
            }
            else
            {
                labelSurfaceStyle = editorSurface.TryFindResource(typeof(LabelSurface)) as Style;
            }

            if (labelSurfaceStyle == null)
            {
                var labelSurface = editorSurface.Children.OfType<LabelSurface>().FirstOrDefault();
                if (labelSurface != null)
                {
                    labelSurfaceStyle = labelSurface.Style;
                }
            }

            if (labelSurfaceStyle != null)
            {
                // The first setter for the property wins. Without a style or a matching setter,
                // the result comes from the fallback below.
                foreach (Setter s in labelSurfaceStyle.Setters)
                {
                    if (s.Property == dependencyProperty)
                    {
                        return s.Value;
                    }
                }
            }

            // DefaultMetadata is the property's registration default, not a type-specific
            // override, so the result may differ from what an element would actually show.
            return dependencyProperty.DefaultMetadata.DefaultValue;
        }

        /// <summary>
        /// Gets the value in editor surface style.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <returns></returns>
        public static object GetValueInEditorSurfaceStyle(EditorSurface editorSurface, DependencyProperty dependencyProperty)
        {
            // Here the editor surface's own Style is read first and then its type-keyed resource.
            // No master style is involved.
            Style editorSurfaceStyle = editorSurface.Style;
            if (editorSurfaceStyle == null)
            {
                editorSurfaceStyle = editorSurface.TryFindResource(typeof(EditorSurface)) as Style;
            }

            if (editorSurfaceStyle != null)
            {
                foreach (Setter s in editorSurfaceStyle.Setters)
                {
                    if (s.Property == dependencyProperty)
                    {
                        return s.Value;
                    }
                }
            }

            return dependencyProperty.DefaultMetadata.DefaultValue;
        }

        /// <summary>
        /// Gets the value in label style.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="dependencyProperty">The dependency property.</param>
        /// <returns></returns>
        public static object GetValueInLabelStyle(EditorSurface editorSurface, DependencyProperty dependencyProperty)
        {
            Style labelStyle = null;

            if (editorSurface.MasterLabelStyle != null)
            {
                labelStyle = editorSurface.MasterLabelStyle;
            }
            else
            {
                labelStyle = editorSurface.TryFindResource(typeof(Label)) as Style;
            }

            if (labelStyle == null)
            {
                // Falls back to the style of the first label on the first label surface. With no
                // surfaces or no labels, the property default is returned.
                var label = editorSurface.Children.OfType<LabelSurface>().FirstOrDefault();
                if (label != null)
                {
                    var labelControl = label.Labels.FirstOrDefault();
                    if (labelControl != null)
                    {
                        labelStyle = labelControl.Style;
                    }
                }
            }

            if (labelStyle != null)
            {
                foreach (Setter s in labelStyle.Setters)
                {
                    if (s.Property == dependencyProperty)
                    {
                        return s.Value;
                    }
                }
            }

            return dependencyProperty.DefaultMetadata.DefaultValue;
        }
    }
}
