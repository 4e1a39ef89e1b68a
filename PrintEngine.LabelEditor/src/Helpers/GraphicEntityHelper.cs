/*
 * Reads and writes the monochrome flag on image or group entities, and copies monochromization,
 * picklist and placeholder-bounds settings between entities as dynamic properties. Each copy moves
 * a key only when the source has it. Placeholder bounds count as recorded only when all four X, Y,
 * Width and Height doubles exist and width and height are positive.
 * EnsureOriginalGraphicPlaceholderBounds or CopyOriginalGraphicPlaceholderBoundsProperties must
 * have stored a record before RestoreOriginalGraphicPlaceholderBounds can do anything.
 */
using System;
using System.Windows;
using PrintEngine.LabelEditor.Helpers;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.Helpers
{
    public static class GraphicEntityHelper
    {
        /// <summary>
        /// Returns the flag for an image or group entity and null for any other type, including a
        /// null argument, so callers can tell "not applicable" apart from false.
        /// </summary>
        public static bool? ReadMonochormizeImage(EntityBase eb)
        {
            var imgEnt = eb as ImageEntity;
            var grpEnt = eb as GroupEntity;

            if (imgEnt != null)
            {
                return imgEnt.MonochormizeImage;
            }
            else if (grpEnt != null)
            {
                return grpEnt.MonochormizeImage;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Targets that are neither image nor group entities, including null, are ignored without
        /// error.
        /// </summary>
        public static void WriteMonochormizeImage(EntityBase target, bool value)
        {
            var imgEnt = target as ImageEntity;
            var grpEnt = target as GroupEntity;

            if (imgEnt != null)
            {
                imgEnt.MonochormizeImage = value;
            }
            else if (grpEnt != null)
            {
                grpEnt.MonochormizeImage = value;
            }
        }

        /// <summary>
        /// The mode is looked up as a string and the three factors as doubles, so each key is
        /// checked with the lookup that matches its type before removal.
        /// </summary>
        public static void ClearMonochromizationProperties(EntityWithDynamicProperties dyn)
        {
            if (dyn.ContainsStringPropertyKey("SelectedMonochromizationMode"))
            {
                dyn.RemoveStringProperty("SelectedMonochromizationMode");
            }
            if (dyn.ContainsDoublePropertyKey("BrightnessFactor"))
            {
                dyn.RemoveDoubleProperty("BrightnessFactor");
            }
            if (dyn.ContainsDoublePropertyKey("ContrastFactor"))
            {
                dyn.RemoveDoubleProperty("ContrastFactor");
            }
            if (dyn.ContainsDoublePropertyKey("BinaryThresholdFactor"))
            {
                dyn.RemoveDoubleProperty("BinaryThresholdFactor");
            }
        }
        /// <summary>
        /// Copies only the keys the source has; a key missing on the source is left as it is on the
        /// target, not removed.
        /// </summary>
        public static void CopyMonochromizationProperties(EntityWithDynamicProperties source, EntityWithDynamicProperties target)
        {
            if (source.ContainsStringPropertyKey("SelectedMonochromizationMode"))
            {
                target.SetProperty("SelectedMonochromizationMode", source.GetStringProperty("SelectedMonochromizationMode"));
            }
            if (source.ContainsDoublePropertyKey("BrightnessFactor"))
            {
                target.SetProperty("BrightnessFactor", source.GetDoubleProperty("BrightnessFactor"));
            }
            if (source.ContainsDoublePropertyKey("ContrastFactor"))
            {
                target.SetProperty("ContrastFactor", source.GetDoubleProperty("ContrastFactor"));
            }
            if (source.ContainsDoublePropertyKey("BinaryThresholdFactor"))
            {
                target.SetProperty("BinaryThresholdFactor", source.GetDoubleProperty("BinaryThresholdFactor"));
            }
        }

        /// <summary>
        /// Does nothing if either entity is null or the source has no picklist.
        /// </summary>
        public static void CopyPicklistPropertiesIfPresent(EntityWithDynamicProperties source, EntityWithDynamicProperties target)
        {
            if (source != null && target != null && source.HasPickList())
            {
                //set the has picklist
                target.SetProperty("HAS_PICKLIST", true);

                //and the single locale if it exists.
                if (source.ContainsStringPropertyKey("LOCALE"))
                {
                    var locales = source.GetStringProperty("LOCALE");
                    target.SetProperty("LOCALE", locales);
                    // LOCALE holds locale names separated by '|'; for "en|fr||de" this copies
                    // PICKLIST_en, PICKLIST_fr and PICKLIST_de, because the empty entry is
                    // dropped, and skips any of them the source lacks.
                    foreach (var l in locales.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        string propKey = string.Format("PICKLIST_{0}", l);
                        if (source.ContainsStringPropertyKey(propKey))
                        {
                            target.SetProperty(propKey, source.GetStringProperty(propKey));
                        }
                    }

                    // This sits inside the LOCALE branch, so the default graphic path is not
                    // copied when the source has no LOCALE key.
                    if (source.ContainsStringPropertyKey("PicklistDefaultGraphicPath"))
                    {
                        target.SetProperty("PicklistDefaultGraphicPath", source.GetStringProperty("PicklistDefaultGraphicPath"));
                    }
                }
            }
        }

        /// <summary>
        /// Uses an ordinal, case-insensitive compare, so ".PNG" matches ".png", and two null
        /// strings compare as equal.
        /// </summary>
        public static bool HasExt(string ext, string compareTo)
        {
            return string.Equals(ext, compareTo, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A record with zero or negative width or height counts as absent, so later Ensure calls
        /// overwrite it.
        /// </summary>
        public static bool HasOriginalGraphicPlaceholderBounds(EntityWithDynamicProperties entity)
        {
            return entity != null &&
                   entity.ContainsDoublePropertyKey("GraphicPlaceholderOriginalBoundsX") &&
                   entity.ContainsDoublePropertyKey("GraphicPlaceholderOriginalBoundsY") &&
                   entity.ContainsDoublePropertyKey("GraphicPlaceholderOriginalBoundsWidth") &&
                   entity.ContainsDoublePropertyKey("GraphicPlaceholderOriginalBoundsHeight") &&
                   entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsWidth") > 0 &&
                   entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsHeight") > 0;
        }

        /// <summary>
        /// Stores the current position and size only when no valid record exists, so repeated calls
        /// keep the first snapshot.
        /// </summary>
        public static void EnsureOriginalGraphicPlaceholderBounds(EntityWithDynamicProperties entity)
        {
            if (entity == null)
            {
                return;
            }

            if (HasOriginalGraphicPlaceholderBounds(entity))
            {
                return;
            }

            entity.SetProperty("GraphicPlaceholderOriginalBoundsX", entity.Position.X);
            entity.SetProperty("GraphicPlaceholderOriginalBoundsY", entity.Position.Y);
            entity.SetProperty("GraphicPlaceholderOriginalBoundsWidth", entity.Width);
            entity.SetProperty("GraphicPlaceholderOriginalBoundsHeight", entity.Height);
        }

        /// <summary>
        /// The target is left untouched when the source has no valid record.
        /// </summary>
        public static void CopyOriginalGraphicPlaceholderBoundsProperties(EntityWithDynamicProperties source, EntityWithDynamicProperties target)
        {
            if (!HasOriginalGraphicPlaceholderBounds(source) || target == null)
            {
                return;
            }

            target.SetProperty("GraphicPlaceholderOriginalBoundsX", source.GetDoubleProperty("GraphicPlaceholderOriginalBoundsX"));
            target.SetProperty("GraphicPlaceholderOriginalBoundsY", source.GetDoubleProperty("GraphicPlaceholderOriginalBoundsY"));
            target.SetProperty("GraphicPlaceholderOriginalBoundsWidth", source.GetDoubleProperty("GraphicPlaceholderOriginalBoundsWidth"));
            target.SetProperty("GraphicPlaceholderOriginalBoundsHeight", source.GetDoubleProperty("GraphicPlaceholderOriginalBoundsHeight"));
        }

        public static void RestoreOriginalGraphicPlaceholderBounds(EntityWithDynamicProperties entity)
        {
            if (!HasOriginalGraphicPlaceholderBounds(entity))
            {
                return;
            }

            var originalWidth = entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsWidth");
            var originalHeight = entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsHeight");
            entity.Position = new Point(
                entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsX"),
                entity.GetDoubleProperty("GraphicPlaceholderOriginalBoundsY"));

            // Groups are restored through Resize with scale factors rather than by setting Width
            // and Height. For example, a 2 by 1 group restoring to 4 by 3 gets scaleX 2 and scaleY
            // 3.
            if (entity is GroupEntity group)
            {
                // A group with zero width or height would give infinite scale factors, so it keeps
                // its current size and only its position is restored.
                if (group.Width > 0 && group.Height > 0)
                {
                    var scaleX = originalWidth / group.Width;
                    var scaleY = originalHeight / group.Height;
                    group.Resize(scaleX, scaleY);
                }
            }
            else
            {
                entity.Width = originalWidth;
                entity.Height = originalHeight;
            }
        }
    }
}
