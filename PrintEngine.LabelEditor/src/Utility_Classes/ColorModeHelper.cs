/*
 * Works out and applies label color modes (monochrome, spot color, full color, alternate color)
 * for label entities in the editor, using a fixed 64-color main palette and spot colors read once
 * from the ribbon colors of a parts database. The spot color, spot color name and regulatory lists
 * are static, so every instance shares them, and the first instance that loads a non-empty ribbon
 * list fills the spot cache for all later ones. The alternate colors list is per instance and is
 * matched against the spot lists to find its names, so the spot colors must be loaded before
 * alternate colors are resolved. IdentifyColorModeAndApplyToEntities picks a mode from the colors
 * in use and the printer's abilities, while ApplyCurrentColorToEntities and UpdateDefaultColor
 * push the mode the editor has already selected onto entities and onto the editor defaults.
 */
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.Utility_Classes
{
    public sealed class ColorModeHelper
    {
        /// <summary>
        /// Fallback color used whenever no usable spot, alternate or existing entity color is
        /// found.
        /// </summary>
        private static readonly Color _defaultColor = Colors.Black;

        /// <summary>
        /// Fixed palette of 64 colors built once when the type is first used and shared by all
        /// instances; nothing in this class changes it.
        /// </summary>
        private static readonly IEnumerable<Color> _mainColors = new List<Color>()
        {
            (Color)ColorConverter.ConvertFromString("#000000"),
            (Color)ColorConverter.ConvertFromString("#363636"),
            (Color)ColorConverter.ConvertFromString("#565656"),
            (Color)ColorConverter.ConvertFromString("#7c7c7c"),
            (Color)ColorConverter.ConvertFromString("#a4a4a4"),
            (Color)ColorConverter.ConvertFromString("#c8c8c8"),
            (Color)ColorConverter.ConvertFromString("#dadada"),
            (Color)ColorConverter.ConvertFromString("#ffffff"),
            (Color)ColorConverter.ConvertFromString("#ff0000"),
            (Color)ColorConverter.ConvertFromString("#ff9900"),
            (Color)ColorConverter.ConvertFromString("#ffff00"),
            (Color)ColorConverter.ConvertFromString("#00ff00"),
            (Color)ColorConverter.ConvertFromString("#00ffff"),
            (Color)ColorConverter.ConvertFromString("#0000ff"),
            (Color)ColorConverter.ConvertFromString("#9900ff"),
            (Color)ColorConverter.ConvertFromString("#ff00ff"),
            (Color)ColorConverter.ConvertFromString("#f4cccc"),
            (Color)ColorConverter.ConvertFromString("#fce5cd"),
            (Color)ColorConverter.ConvertFromString("#fff2cc"),
            (Color)ColorConverter.ConvertFromString("#d9ead3"),
            (Color)ColorConverter.ConvertFromString("#d0e0e3"),
            (Color)ColorConverter.ConvertFromString("#cfe2f3"),
            (Color)ColorConverter.ConvertFromString("#d9d2e9"),
            (Color)ColorConverter.ConvertFromString("#ead1dc"),
            (Color)ColorConverter.ConvertFromString("#ea9999"),
            (Color)ColorConverter.ConvertFromString("#f9cb9c"),
            (Color)ColorConverter.ConvertFromString("#ffe599"),
            (Color)ColorConverter.ConvertFromString("#b6d7a8"),
            (Color)ColorConverter.ConvertFromString("#a2c4c9"),
            (Color)ColorConverter.ConvertFromString("#9fc5e8"),
            (Color)ColorConverter.ConvertFromString("#b4a7d6"),
            (Color)ColorConverter.ConvertFromString("#d5a6bd"),
            (Color)ColorConverter.ConvertFromString("#e06666"),
            (Color)ColorConverter.ConvertFromString("#f6b26b"),
            (Color)ColorConverter.ConvertFromString("#ffd966"),
            (Color)ColorConverter.ConvertFromString("#93c47d"),
            (Color)ColorConverter.ConvertFromString("#76a5af"),
            (Color)ColorConverter.ConvertFromString("#6fa8dc"),
            (Color)ColorConverter.ConvertFromString("#8e7cc3"),
            (Color)ColorConverter.ConvertFromString("#c27ba0"),
            (Color)ColorConverter.ConvertFromString("#cc0000"),
            (Color)ColorConverter.ConvertFromString("#e69138"),
            (Color)ColorConverter.ConvertFromString("#f1c232"),
            (Color)ColorConverter.ConvertFromString("#6aa84f"),
            (Color)ColorConverter.ConvertFromString("#45818e"),
            (Color)ColorConverter.ConvertFromString("#3d85c6"),
            (Color)ColorConverter.ConvertFromString("#674ea7"),
            (Color)ColorConverter.ConvertFromString("#a64d79"),
            (Color)ColorConverter.ConvertFromString("#990000"),
            (Color)ColorConverter.ConvertFromString("#b45f06"),
            (Color)ColorConverter.ConvertFromString("#bf9000"),
            (Color)ColorConverter.ConvertFromString("#38761d"),
            (Color)ColorConverter.ConvertFromString("#134f5c"),
            (Color)ColorConverter.ConvertFromString("#0b5394"),
            (Color)ColorConverter.ConvertFromString("#351c75"),
            (Color)ColorConverter.ConvertFromString("#741b47"),
            (Color)ColorConverter.ConvertFromString("#660000"),
            (Color)ColorConverter.ConvertFromString("#783f04"),
            (Color)ColorConverter.ConvertFromString("#7f6000"),
            (Color)ColorConverter.ConvertFromString("#274e13"),
            (Color)ColorConverter.ConvertFromString("#0c343d"),
            (Color)ColorConverter.ConvertFromString("#073763"),
            (Color)ColorConverter.ConvertFromString("#20124d"),
            (Color)ColorConverter.ConvertFromString("#4c1130")
        };

        /// <summary>
        /// Ribbon colors loaded from the parts database; shared by all instances and filled only
        /// once while it holds at least one color.
        /// </summary>
        private static IEnumerable<Color> _spotColors;

        /// <summary>
        /// Names for the spot colors, in the same order as _spotColors, so index j in one matches
        /// index j in the other.
        /// </summary>
        private static IEnumerable<string> _spotColorNames;

        /// <summary>
        /// Per-instance display colors of the chosen alternate color set; it is an empty list when
        /// no valid set id is given.
        /// </summary>
        private IEnumerable<Color> _alternateColors;

        /// <summary>
        /// Spot color names for the alternate colors that exactly match a spot color; alternate
        /// colors with no match add no name, so this list can be shorter than _alternateColors.
        /// </summary>
        private static IEnumerable<string> _alternateColorNames;

        /// <summary>
        /// This list and the two below are filled only by InitializeColorLists and stay null until
        /// it has run.
        /// </summary>
        private static IEnumerable<Color> _regulatoryColorsANSI;

        private static IEnumerable<Color> _regulatoryColorsISO;

        private static IEnumerable<Color> _syranexSafetyColors;

        #region Constructors and Properties

        public ColorModeHelper(PartsDatabase partsDB)
        {
            // Spot colors are loaded before alternate colors because alternate color names are
            // looked up by index in the spot lists.
            InitializeSpotColors(partsDB);
            InitializeAlternateColors();
        }

        public ColorModeHelper(MetaPartsDatabase metaPartsDB)
        {
            InitializeSpotColors(metaPartsDB);
            InitializeAlternateColors();
            // Only this constructor fills the regulatory and safety lists; with the other
            // constructors those properties return whatever an earlier call left in the static
            // fields, or null.
            InitializeColorLists();
        }

        public ColorModeHelper(MetaPartsDatabase metaPartsDB, string alternateColorId = null)
        {
            InitializeSpotColors(metaPartsDB);
            // A null or unparsable id gives an empty alternate color list.
            InitializeAlternateColors(alternateColorId);
        }

        public ColorModeHelper(PartsDatabase partsDB, string alternateColorId = null)
        {
            InitializeSpotColors(partsDB);
            InitializeAlternateColors(alternateColorId);
        }

        public IEnumerable<Color> MainColors { get { return _mainColors; } }

        public IEnumerable<Color> SpotColors { get { return _spotColors; } }

        public IEnumerable<string> SpotColorNames { get { return _spotColorNames; } }

        public IEnumerable<Color> AlternateColors { get { return _alternateColors; } }

        public IEnumerable<string> AlternateColorNames { get { return _alternateColorNames; } }

        public IEnumerable<Color> RegulatoryColorsANSI { get { return _regulatoryColorsANSI; } }

        public IEnumerable<Color> RegulatoryColorsISO { get { return _regulatoryColorsISO; } }

        public IEnumerable<Color> SyranexSafetyColors { get { return _syranexSafetyColors; } }

        #endregion

        #region Public Methods

        public void ApplyCurrentColorToEntities(EntityBase[] labelEntities, EditorControl editorControl)
        {
            // A null or empty array leaves the entities and the editor defaults unchanged.
            if (labelEntities == null || !labelEntities.Any())
                return;

            var editorSurface = editorControl.EditorSurface;
            // Full color and ISO regulatory labels keep whatever colors the entities already have.
            if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.FullColor ||
                editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.RegulatoryISO)
            {
                return;
            }
            else if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.Monochrome)
            {
                // Monochrome labels take the fore color of the topmost shape on the label that is
                // not one of the entities being changed, so new entities match what is already
                // printed.
                var uniqueEntityColor = GetExistingEntityColorFromLabel(labelEntities, editorControl);
                if (!uniqueEntityColor.HasValue)
                {
                    var uniqueEntityColors = labelEntities.GroupBy(x => x.BackColor);
                    // When no other shape exists, the entities keep their shared back color only
                    // if they all have the same one and it is a ribbon color. Example: three
                    // entities all with a red that is in the ribbon list give red; one red and one
                    // blue entity give black.
                    uniqueEntityColor = uniqueEntityColors.Count() == 1 && _spotColors.Contains(uniqueEntityColors.First().Key) ? uniqueEntityColors.First().Key : _defaultColor;
                }

                // The chosen color also becomes the editor default, so entities created afterwards
                // use it too.
                editorSurface.DefaultProperties.LabelEntityProperties.ForeColor = uniqueEntityColor.Value;
                editorSurface.DefaultProperties.LabelEntityProperties.BackColor = uniqueEntityColor.Value;

                foreach (var entity in labelEntities)
                {
                    entity.ForeColor = editorSurface.DefaultProperties.LabelEntityProperties.ForeColor ?? _defaultColor;

                    // Barcodes and rich text keep their own back color; only their fore color is
                    // changed.
                    if (!(entity is BarcodeEntity) && !(entity is RichTextEntity))
                    {
                        entity.BackColor = editorSurface.DefaultProperties.LabelEntityProperties.BackColor ?? _defaultColor;
                    }
                }
            }
            else if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.SpotColor)
            {
                // In spot color mode each entity is handled on its own: its fore color is kept if
                // it is a ribbon color, else it becomes black, and its back color is set to the
                // same value.
                foreach (var entity in labelEntities)
                {
                    var entityColor = _defaultColor;
                    if (_spotColors.Contains(entity.ForeColor))
                    {
                        entityColor = entity.ForeColor;
                    }

                    entity.ForeColor = entityColor;

                    if (!(entity is BarcodeEntity) && !(entity is RichTextEntity))
                    {
                        entity.BackColor = entityColor;
                    }
                }
            }
        }

        /// <summary>
        /// Works out the color mode from every color the entities use, minus the label color and
        /// transparent, and adjusts entities when the printer can't print that mode. Returns null
        /// for a null or empty list; otherwise returns the mode that was applied.
        /// </summary>
        public ColorType? IdentifyColorModeAndApplyToEntities(List<EntityBase> labelEntities, PrinterTypeInfo printerTypeInfo, Color labelColor)
        {
            if (labelEntities == null || !labelEntities.Any())
                return null;

            var allColors = new List<Color>();
            var colorComparer = new ColorEqualityComparer();

            // Only back colors are collected from plain entities; barcodes and rich text add their
            // colors through their own GetColors extensions below.
            var entityColors = new List<Color>(labelEntities.Where(x => !(x is BarcodeEntity) && !(x is RichTextEntity)).Select(i => i.BackColor).Distinct());
            allColors.AddRange(entityColors);

            //BARCODE does not have background color
            var barcodeForeColors = new List<Color>(labelEntities.Where(e => e is BarcodeEntity).Select(i => (BarcodeEntity)i).GetColors());
            allColors.AddRange(barcodeForeColors);

            // if there is a richtextentity then it has a rgcolor in there that must be accounted
            var richTextEntityColors = new List<Color>(labelEntities.Where(e => e is RichTextEntity).Select(i => (RichTextEntity)i).GetColors());
            allColors.AddRange(richTextEntityColors);

            //if there is image entity in the label then we need to also store the correct rgbequivalent to honor spotcolors/fullcolor
            var imageColors = new List<Color>(labelEntities.Where(e => e is ImageEntity).Select(i => (ImageEntity)i).GetColors());
            var formImageColors = new List<Color>();
            foreach (Color imageColor in imageColors)
            {
                // Image colors are mapped to their spot equivalents before they are compared with
                // the ribbon list.
                Color spotColor = SpotColorUtility.Map(imageColor);
                formImageColors.Add(spotColor);
            }

            allColors.AddRange(formImageColors);

            var excludeColors = new List<Color>();
            excludeColors.Add(Colors.Transparent);
            excludeColors.Add(labelColor);
            // When the label is white, white is already removed as the label color. On a colored
            // label, white is removed only if a mapped image color is white, so white image areas
            // alone don't push the label into a multi-color mode.
            if (!colorComparer.Equals(labelColor, Colors.White) && formImageColors.Contains(Colors.White, colorComparer))
            {
                excludeColors.Add(Colors.White);
            }

            // Filtering uses ColorEqualityComparer, then Distinct removes repeated colors so each
            // color counts once.
            var uniqueColors = new List<Color>(allColors.Where(c => !excludeColors.Contains(c, colorComparer)).Distinct());

            //Determine Color mode Based on Color and Apply to Entities
            ColorType selectedColorType;

            // A single remaining color that is a ribbon color means monochrome. Example: a white
            // label with only black text, where black is a ribbon color, leaves one color and
            // gives Monochrome.
            if (uniqueColors.Count() == 1 && _spotColors.Contains(uniqueColors.First()))
            {
                selectedColorType = ColorType.Monochrome;
            }
            else
            {
                // With several colors, or one that isn't a ribbon color, the mode is spot color if
                // every color is a ribbon color, and full color as soon as one is not.
                selectedColorType = ColorType.SpotColor;
                foreach (var color in uniqueColors)
                {
                    if (!_spotColors.Contains(color, colorComparer))
                    {
                        selectedColorType = ColorType.FullColor;
                        break;
                    }
                }

                // If the printer can't print the chosen mode, the label falls back to monochrome.
                // Every entity and the direct members of any group are reset to black, and images
                // are flagged to be printed in monochrome.
                if ((selectedColorType == ColorType.SpotColor && !printerTypeInfo.CanPrintSpotColor) ||
                    (selectedColorType == ColorType.FullColor && !printerTypeInfo.CanPrintFullColor))
                {
                    selectedColorType = ColorType.Monochrome;

                    foreach (var entity in labelEntities)
                    {
                        SetDefaultColor(entity);

                        if (entity is ImageEntity)
                        {
                            var imageEntity = entity as ImageEntity;
                            imageEntity.MonochormizeImage = true;
                        }

                        if (entity is GroupEntity)
                        {
                            var groupEntity = entity as GroupEntity;
                            foreach (var e in groupEntity.EntityList)
                            {
                                SetDefaultColor(e);
                            }
                        }
                    }
                }
                else if ((selectedColorType == ColorType.FullColor && printerTypeInfo.CanPrintFullColor) ||
                         (selectedColorType == ColorType.SpotColor && printerTypeInfo.CanPrintSpotColor))
                {
                    // If the printer can print the mode, images are flagged to keep their colors.
                    // The monochrome result from the single-color check above changes no entities.
                    foreach (var entity in labelEntities)
                    {
                        if (entity is ImageEntity)
                        {
                            var imageEntity = entity as ImageEntity;
                            imageEntity.MonochormizeImage = false;
                        }
                    }
                }
            }

            return selectedColorType;
        }

        /// <summary>
        /// Sets the editor's default fore, back and font color to fit the label's selected color
        /// mode. A null control, full color or ISO regulatory leaves the defaults unchanged.
        /// </summary>
        public void UpdateDefaultColor(EditorControl editorControl)
        {
            if (editorControl == null)
                return;

            var editorSurface = editorControl.EditorSurface;

            if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.FullColor ||
                editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.RegulatoryISO)
            {
                return;
            }

            // The current default back color is the starting value; each mode below keeps it only
            // if it is valid for that mode.
            var color = editorSurface.DefaultProperties.LabelEntityProperties.BackColor;
            if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.Monochrome)
            {
                // In monochrome, the color of the topmost existing shape wins over the current
                // default.
                var uniqueEntityColor = GetExistingEntityColorFromLabel(editorControl);
                if (uniqueEntityColor.HasValue)
                {
                    color = uniqueEntityColor;
                }
                else if (!color.HasValue || !_spotColors.Contains(color.Value))
                {
                    //Default to black
                    color = _defaultColor;
                }
            }
            else if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.SpotColor)
            {
                if (!color.HasValue || !_spotColors.Contains(color.Value))
                {
                    //Default to black
                    color = _defaultColor;
                }
            }
            else if (editorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.AlternateColor)
            {
                // An alternate color label keeps the current color only if it is in the set.
                // Otherwise it uses black when black is in the set or the set is empty, and the
                // first set color otherwise. Example: set {red, blue} with default green gives
                // red; an empty set gives black.
                if (!color.HasValue || !_alternateColors.Contains(color.Value))
                {
                    if (_alternateColors.Contains(_defaultColor) || _alternateColors.Count() == 0)
                    {
                        color = _defaultColor;
                    }
                    else
                    {
                        color = _alternateColors.FirstOrDefault();
                    }
                }
            }

            // Any other mode leaves color as the current back color, which is written to all three
            // defaults, possibly as null.
            editorSurface.DefaultProperties.LabelEntityProperties.ForeColor = color;
            editorSurface.DefaultProperties.LabelEntityProperties.BackColor = color;
            editorSurface.DefaultProperties.FontProperties.Color = color;
        }

        #region Alternate Colors

        /// <summary>
        /// Replaces this instance's alternate colors with the display colors of the set whose id is
        /// given, and rebuilds the matching spot color names.
        /// </summary>
        public void InitializeAlternateColors(string alternateColorSetId = null)
        {
            Guid alternateColorSetIdGuid;
            // A blank or non-GUID id clears the colors and returns before the names are rebuilt,
            // so _alternateColorNames keeps its earlier value.
            if (string.IsNullOrWhiteSpace(alternateColorSetId) || !Guid.TryParse(alternateColorSetId, out alternateColorSetIdGuid))
            {
                _alternateColors = new List<Color>();
                return;
            }

            var alternateColorSet = AlternateColorHelper.GetAlternateColorSetById(alternateColorSetIdGuid);
            // An unknown set id gives an empty list rather than null.
            _alternateColors = alternateColorSet?.GetAllDisplayColors() ?? new List<Color>();

            var temp = new List<string>();
            // Each alternate color takes the name of the first ribbon color with exactly the same
            // ARGB value. This requires the spot lists to be loaded and kept in matching order.
            for (int i = 0; i < _alternateColors.Count(); i++)
            {
                for (int j = 0; j < _spotColors.Count(); j++)
                {
                    if (_alternateColors.ElementAt(i) == _spotColors.ElementAt(j))
                    {
                        temp.Add(_spotColorNames.ElementAt(j));
                        break;
                    }          
                }
            }

            _alternateColorNames = temp;
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the static regulatory and safety lists each time it is called; all instances
        /// see the new lists.
        /// </summary>
        public static void InitializeColorLists()
        {
            _regulatoryColorsANSI = new List<Color>()
            {
                (Color)ColorConverter.ConvertFromString("#921824"),
                (Color)ColorConverter.ConvertFromString("#ff9300"),
                (Color)ColorConverter.ConvertFromString("#ffc700"),
                (Color)ColorConverter.ConvertFromString("#007b5f"),
                (Color)ColorConverter.ConvertFromString("#0072ce"),
                (Color)ColorConverter.ConvertFromString("#742077"),
                (Color)ColorConverter.ConvertFromString("#000000")
            };

            _regulatoryColorsISO = new List<Color>()
            {
                (Color)ColorConverter.ConvertFromString("#921824"),
                (Color)ColorConverter.ConvertFromString("#ff9300"),
                (Color)ColorConverter.ConvertFromString("#ffc700"),
                (Color)ColorConverter.ConvertFromString("#007b5f"),
                (Color)ColorConverter.ConvertFromString("#0072ce"),
                (Color)ColorConverter.ConvertFromString("#000000")
            };

            _syranexSafetyColors = new List<Color>()
            {
                (Color)ColorConverter.ConvertFromString("#841520"),
                (Color)ColorConverter.ConvertFromString("#D9714C"),
                (Color)ColorConverter.ConvertFromString("#F3C03A"),
                (Color)ColorConverter.ConvertFromString("#568D55"),
                (Color)ColorConverter.ConvertFromString("#4A5E92"),
                (Color)ColorConverter.ConvertFromString("#3F91D4"),
                (Color)ColorConverter.ConvertFromString("#C7E1F0"),
                (Color)ColorConverter.ConvertFromString("#ECC9C4"),
                (Color)ColorConverter.ConvertFromString("#8E4D8C"),
                (Color)ColorConverter.ConvertFromString("#64534D"),
                (Color)ColorConverter.ConvertFromString("#928263"),
                (Color)ColorConverter.ConvertFromString("#C2974E"),
                (Color)ColorConverter.ConvertFromString("#CEBB8E"),
                (Color)ColorConverter.ConvertFromString("#A5A5A5"),
                (Color)ColorConverter.ConvertFromString("#000000")
            };
        }

        /// <summary>
        /// Resets an entity to black; barcodes and rich text keep their back color because only
        /// their fore color is used.
        /// </summary>
        private void SetDefaultColor(EntityBase entity)
        {
            entity.ForeColor = _defaultColor;
            if (!(entity is BarcodeEntity) && !(entity is RichTextEntity))
            {
                entity.BackColor = _defaultColor;
            }
        }

        /// <summary>
        /// Gets the fore color of the last entity in the ZOrder on the label that is not a preprinted graphic
        /// </summary>
        /// <param name="editorControl"></param>
        /// <returns></returns>
        private Color? GetExistingEntityColorFromLabel(EditorControl editorControl)
        {
            var editorSurface = editorControl.EditorSurface;

            Color? labelColor = null;

            //Gets the last entity in the ZOrder
            var shape = editorSurface.GetLabelSurfaces().SelectMany(x => x.Labels).SelectMany(x => x.GetShapes()).LastOrDefault(x => !x.LabelEntity.IsPreprintedGraphic());

            if(shape != null)
            {
                if (shape is GroupShape)
                {
                    // For a group, the fore color of the last member in the group's entity list
                    // stands for the whole group.
                    var entity = ((shape as GroupShape).LabelEntity as GroupEntity).EntityList.Last();
                    labelColor = entity.ForeColor;
                }
                else
                {
                    //There is a problem with the last object being a default Barcode so we cant do a check for the background color
                    labelColor = shape.LabelEntity.ForeColor;
                }
            }
            
            // Null when the label has no qualifying shape, which lets callers fall back to other
            // rules.
            return labelColor;
        }

        /// <summary>
        /// Gets the fore color of the last entity in the ZOrder on the label, excluding the given entities and preprinted graphics
        /// </summary>
        /// <param name="labelEntities"></param>
        /// <param name="editorControl"></param>
        /// <returns></returns>
        private Color? GetExistingEntityColorFromLabel(EntityBase[] labelEntities, EditorControl editorControl)
        {
            var editorSurface = editorControl.EditorSurface;

            Color? labelColor = null;

            //Gets the last entity in the ZOrder that is not one of the given entities and not a preprinted graphic
            var shape = editorSurface.GetLabelSurfaces().SelectMany(x => x.Labels).SelectMany(x => x.GetShapes()).LastOrDefault(x => labelEntities != null && !labelEntities.Contains(x.LabelEntity) && !x.LabelEntity.IsPreprintedGraphic());

            if (shape != null)
            {
                if (shape is GroupShape)
                {
                    // As in the overload above, a group is represented by its last member's fore
                    // color.
                    var entity = ((shape as GroupShape).LabelEntity as GroupEntity).EntityList.Last();
                    labelColor = entity.ForeColor;
                }
                else
                {
                    //There is a problem with the last object being a default Barcode so we cant do a check for the background color
                    labelColor = shape.LabelEntity.ForeColor;
                }
            }

            return labelColor;
        }

        private void InitializeSpotColors(PartsDatabase partsDB)
        {
            // A null database leaves any spot colors that are already loaded unchanged.
            if (partsDB == null)
                return;

            // Skips the reload while the shared cache holds colors, so the first database with
            // ribbon colors sets them for every instance.
            if (_spotColors != null && _spotColors.Count() > 0)
                return;

            InitializeSpotColors(partsDB.RibbonColors);
        }

        private void InitializeSpotColors(MetaPartsDatabase metaPartsDB)
        {
            if (metaPartsDB == null)
                return;

            if (_spotColors != null && _spotColors.Count() > 0)
                return;

            InitializeSpotColors(metaPartsDB.RibbonColors);
        }

        /// <summary>
        /// Shared loader used by both database overloads; it also guards against a null list and an
        /// already filled cache itself.
        /// </summary>
        private void InitializeSpotColors(IEnumerable<RibbonColor> ribbonColors)
        {
            if (ribbonColors == null)
                return;

            if (_spotColors != null && _spotColors.Count() > 0)
                return;

            // Each ribbon color is rebuilt as a WPF Color from its alpha, red, green and blue
            // channels. An empty ribbon list leaves an empty cache, so a later call can still load
            // colors.
            _spotColors = new ObservableCollection<Color>(ribbonColors.Select(rc => Color.FromArgb(rc.Color.A, rc.Color.R, rc.Color.G, rc.Color.B)));

            var currentLanguage = Thread.CurrentThread.CurrentUICulture.Name;
            // Uses the localized name for the current UI culture when one exists, otherwise the
            // stored name; the selector also writes that result back into each ribbon color's
            // Name, so the source objects change as a side effect.
            _spotColorNames = new List<string>(ribbonColors.Select(rc => rc.Name = string.IsNullOrEmpty(rc.GetLocalizedColor(currentLanguage)) ? rc.Name : rc.GetLocalizedColor(currentLanguage)));
        }

        #endregion
    }
}
