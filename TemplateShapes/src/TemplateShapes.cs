/*
 * Provides the label editor's template placeholders for images and rich text. The property classes
 * hold editable template settings, raise change notifications from every setter, and write
 * themselves onto an entity through TemplateObjectHelper. Each holder gathers matching entities
 * from a selection, including direct children of groups, copies their values into itself and a
 * snapshot, and writes back only when exactly one entity was found. The shapes read and write the
 * same settings directly on their LabelEntity, and the tools create entities flagged as templates
 * and set their starting values. LoadFromEntities must run before IsChanged or
 * ApplyChangesToEntities, because both compare against the snapshot it takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace TemplateShapes
{
    /// <summary>
    /// Editable image template settings, used on their own as a snapshot or copy and as the base of
    /// the holder. Each setter stores its value and then raises PropertyChanged with the property's
    /// name, so bound views refresh on every assignment, even when the value is unchanged.
    /// </summary>
    [Serializable()]
    public class TemplateImageProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
    {
        private string _prompt;
        public string Prompt
        {
            get
            {
                return _prompt;
            }
            set
            {
                _prompt = value;
                OnPropertyChanged("Prompt");
            }
        }

        private string _defaultImagePath;
        public string DefaultImagePath
        {
            get
            {
                return _defaultImagePath;
            }
            set
            {
                _defaultImagePath = value;
                OnPropertyChanged("DefaultImagePath");
            }
        }

        private bool _centerImageInBoundingBox;
        public bool CenterImageInBoundingBox
        {
            get
            {
                return _centerImageInBoundingBox;
            }
            set
            {
                _centerImageInBoundingBox = value;
                OnPropertyChanged("CenterImageInBoundingBox");
            }
        }

        private bool _MaintainImageAspectRatioLoadingIntoBoundingBox;
        public bool MaintainImageAspectRatioLoadingIntoBoundingBox
        {
            get
            {
                return _MaintainImageAspectRatioLoadingIntoBoundingBox;
            }
            set
            {
                _MaintainImageAspectRatioLoadingIntoBoundingBox = value;
                OnPropertyChanged("MaintainImageAspectRatioLoadingIntoBoundingBox");
            }
        }


        #region IEntityProperties Members
        /// <summary>
        /// Writes all four settings through TemplateObjectHelper. An entity that is not an
        /// EntityWithDynamicProperties, or a null one, is skipped with no error because the as-cast
        /// yields null.
        /// </summary>
        public void ApplyTo(EntityBase entity)
        {
            EntityWithDynamicProperties imageEntity = entity as EntityWithDynamicProperties;
            if (imageEntity == null)
                return;

            TemplateObjectHelper.SetTemplatePrompt(imageEntity, Prompt);
            TemplateObjectHelper.SetDefaultImagePath(imageEntity, DefaultImagePath);
            TemplateObjectHelper.SetCenterImageFlag(imageEntity, CenterImageInBoundingBox);
            TemplateObjectHelper.SetMainRatioImageFlag(imageEntity, MaintainImageAspectRatioLoadingIntoBoundingBox);
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Builds a new instance and fills it with CopyTo. The result is a separate object, so
        /// later edits to this instance leave the copy unchanged.
        /// </summary>
        public TemplateImageProperties Clone()
        {
            return CopyTo(new TemplateImageProperties());
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Assigns through the target's setters, so the target raises PropertyChanged for each
        /// value it receives. It returns the same target so Clone and the holder's snapshot step
        /// can both use it.
        /// </summary>
        protected TemplateImageProperties CopyTo(TemplateImageProperties properties)
        {
            properties.Prompt = this.Prompt;
            properties.DefaultImagePath = this.DefaultImagePath;
            properties.CenterImageInBoundingBox = this.CenterImageInBoundingBox;
            return properties;
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers the event is null and nothing is raised. The method is virtual, so a
        /// subclass can override it.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// One editing session for image template settings over a selection. The inherited properties
    /// hold the current, editable values and _original holds the baseline that IsChanged compares
    /// against.
    /// </summary>
    public class TemplateImagePropertyHolder : TemplateImageProperties, IPropertyHolder
    {
        #region Private members
        /// <summary>
        /// Entities found by the last ReloadNewValues. The constructor starts it as an empty list,
        /// so ApplyPropertiesToEntities writes nothing before a load.
        /// </summary>
        private IEnumerable<EntityWithDynamicProperties> _imageEntities;
        /// <summary>
        /// Baseline copy, filled by LoadFromEntities through CopyTo and by ResetOriginal.
        /// </summary>
        private readonly TemplateImageProperties _original;
        #endregion

        #region Constructor
        public TemplateImagePropertyHolder()
        {
            _imageEntities = new List<ImageEntity>();
            _original = new TemplateImageProperties();
        }
        #endregion

        #region IPropertyHolder Members
        /// <summary>
        /// Reloads first and snapshots second, so the baseline matches the freshly read values and
        /// IsChanged is false immediately afterwards. In the reverse order the snapshot would hold
        /// the values from before the reload.
        /// </summary>
        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            ReloadNewValues(labelEntities);
            CopyTo(_original);
        }

        /// <summary>
        /// Unless exactly one entity is found, Prompt and DefaultImagePath are set to null and the
        /// two flags keep whatever they held before. For example, two selected images give Count 2
        /// and no selection gives Count 0, and both clear the strings.
        /// </summary>
        public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            _imageEntities = GetAllEntityWithDynamicPropertiesEntities(labelEntities);
            if (_imageEntities.Count() != 1)
            {
                Prompt = null;
                DefaultImagePath = null;
            }
            else
            {
                // The count is exactly one here, so this loop reads a single entity.
                foreach (var entity in _imageEntities)
                {
                    Prompt = TemplateObjectHelper.GetTemplatePrompt(entity);
                    DefaultImagePath = TemplateObjectHelper.GetDefaultImagePath(entity);
                    CenterImageInBoundingBox = entity.IsImageCentered();
                    MaintainImageAspectRatioLoadingIntoBoundingBox = TemplateObjectHelper.GetMainRatioImageFlag(entity);
                }
            }
        }

        /// <summary>
        /// IsChanged compares only DefaultImagePath and Prompt, so this method writes only when one
        /// of those differs from the baseline. ApplyPropertiesToEntities writes without that check.
        /// </summary>
        public void ApplyChangesToEntities()
        {
            if (!IsChanged())
                return;

            ApplyPropertiesToEntities();
        }

        /// <summary>
        /// Writes only when exactly one entity was loaded, which mirrors ReloadNewValues clearing
        /// the strings for any other count. A null collection or any other count writes nothing.
        /// </summary>
        public void ApplyPropertiesToEntities()
        {
            if (_imageEntities != null && _imageEntities.Count() == 1)
            {
                foreach (var entity in _imageEntities)
                {
                    ApplyTo(entity);
                }
            }
        }

        /// <summary>
        /// Uses ordinal string inequality, so a change between null and an empty string counts as a
        /// change.
        /// </summary>
        public bool IsChanged()
        {
            return _original.DefaultImagePath != DefaultImagePath ||
                   _original.Prompt != Prompt;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Collects matching entities at the top level plus those one level inside each
        /// GroupEntity. Groups nested within groups are not searched. For example, one image next
        /// to a group that holds another image yields two entities, which makes ReloadNewValues
        /// clear the strings.
        /// </summary>
        private IEnumerable<EntityWithDynamicProperties> GetAllEntityWithDynamicPropertiesEntities(IEnumerable<EntityBase> labelEntities)
        {
            var entities = labelEntities.OfType<EntityWithDynamicProperties>().ToList();

            var groupEntities = labelEntities.Where(x => x is GroupEntity);
            // The foreach cast cannot fail because the Where step above kept only GroupEntity
            // items.
            foreach (GroupEntity entity in groupEntities)
            {
                entities.AddRange(entity.EntityList.OfType<EntityWithDynamicProperties>());
            }

            return entities;
        }

        /// <summary>
        /// Makes the current prompt and path the new baseline, so IsChanged returns false until one
        /// of them is edited again.
        /// </summary>
        public void ResetOriginal()
        {
            _original.Prompt = Prompt;
            _original.DefaultImagePath = DefaultImagePath;
        }

        /// <summary>
        /// Returns a separate copy of the baseline, so the caller cannot alter the holder's
        /// snapshot through it.
        /// </summary>
        public IEntityProperties CloneOriginalState()
        {
            return _original.Clone();
        }

        /// <summary>
        /// Returns a separate copy of the current values, taken through the base Clone.
        /// </summary>
        public IEntityProperties CloneNewState()
        {
            return Clone();
        }
        #endregion
    }

    /// <summary>
    /// Keeps no settings of its own. Every template property reads and writes the shape's
    /// LabelEntity through TemplateObjectHelper, and the cast to EntityWithDynamicProperties throws
    /// InvalidCastException if LabelEntity is of another type.
    /// </summary>
    public class TemplateImageShape : ImageShape, ITemplatePromptShape
    {
        #region ITemplatePromptShape Members
        public string PromptText
        {
            get
            {
                return TemplateObjectHelper.GetTemplatePrompt((EntityWithDynamicProperties)LabelEntity);
            }
            set
            {
                TemplateObjectHelper.SetTemplatePrompt((EntityWithDynamicProperties)LabelEntity, value);
            }
        }

        public string DefaultImagePath
        {
            get
            {
                return TemplateObjectHelper.GetDefaultImagePath((EntityWithDynamicProperties)LabelEntity);
            }
            set
            {
                TemplateObjectHelper.SetDefaultImagePath((EntityWithDynamicProperties)LabelEntity, value);
            }
        }

        public bool CenterImageInBoundingBoxFlag
        {
            get
            {
                // The getter calls IsImageCentered on LabelEntity without the cast, while the
                // setter casts before calling the helper.
                return LabelEntity.IsImageCentered();
            }
            set
            {
                TemplateObjectHelper.SetCenterImageFlag((EntityWithDynamicProperties)LabelEntity, value);
            }
        }

        public bool MaintainImageAspectRatioLoadingIntoBoundingBoxFlag
        {
            get
            {
                return TemplateObjectHelper.GetMainRatioImageFlag((EntityWithDynamicProperties)LabelEntity);
            }
            set
            {
                TemplateObjectHelper.SetMainRatioImageFlag((EntityWithDynamicProperties)LabelEntity, value);
            }
        }

        public TemplateImageShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }

        /// <summary>
        /// Does nothing for image shapes. The text shape's version prepares hint text instead.
        /// </summary>
        public void UpdateForTemplateRun()
        {
        }
        #endregion
    }

    public class TemplateImageTool : ImageTool
    {
        /// <summary>
        /// Declared with new, so it hides the base tool's ToolGuid. It is stored as the entity's
        /// ShapeTypeId and passed to ShapeFactory to pick the shape type.
        /// </summary>
        public new static readonly Guid ToolGuid = new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1");

        /// <summary>
        /// Creates an image entity in the given bounds and marks it as a template and placeholder.
        /// It also sets NeedsMonochromizationEval and then applies the surface's default
        /// properties. The four settings are filled only when the factory returns a
        /// TemplateImageShape: empty prompt and path, with centering and aspect ratio both on. Any
        /// other shape type is returned without them.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var labelEntity = MakeCoreEntities.CreateImage(label.Region, bounds, string.Empty, false);
            labelEntity.IsTemplate = true;
            labelEntity.ShapeTypeId = ToolGuid;
            labelEntity.SetProperty(DynamicPropertyConstants.Placeholder, true);
            labelEntity.SetProperty("NeedsMonochromizationEval", true);

            var editorSurfaceProperties = label.EditorSurfaceProperties;
            editorSurfaceProperties.DefaultProperties.Apply(labelEntity);

            var shape = (IShape)ShapeFactory.GetShape(ToolGuid, labelEntity, label.LabelNumber);
            var imageShape = shape as TemplateImageShape;

            if (imageShape != null)
            {
                imageShape.PromptText = "";
                imageShape.DefaultImagePath = "";
                imageShape.CenterImageInBoundingBoxFlag = true;
                imageShape.MaintainImageAspectRatioLoadingIntoBoundingBoxFlag = true;
            }

            return shape;
        }

    }

    /// <summary>
    /// Editable text template settings. HasPickList is nullable, and ReloadNewValues sets it to
    /// null when several text entities are selected at once.
    /// </summary>
    [Serializable()]
    public class TemplateTextProperties : IEntityProperties, ICloneable, INotifyPropertyChanged
    {
        #region Templated Properties
        private bool? _hasPickList;
        public bool? HasPickList
        {
            get
            {
                return _hasPickList;
            }
            // Setting the flag to null or false also clears PickList, so a pick list never stays
            // behind a flag that is off. In that case PropertyChanged fires for both properties.
            set
            {
                _hasPickList = value;
                OnPropertyChanged("HasPickList");
                if (_hasPickList == null || _hasPickList == false) PickList = null;
            }
        }

        private IDictionary<string, IEnumerable<string>> _pickList;
        public IDictionary<string, IEnumerable<string>> PickList
        {
            get
            {
                return _pickList;
            }
            set
            {
                _pickList = value;
                OnPropertyChanged("PickList");
            }
        }

        private string _prompt;
        public string Prompt
        {
            get
            {
                return _prompt;
            }
            set
            {
                _prompt = value;
                OnPropertyChanged("Prompt");
            }
        }
        #endregion

        #region IEntityProperties Members
        /// <summary>
        /// Applies only to RichTextEntity and ignores any other entity. HasPickList == true turns a
        /// null flag into false before it is written.
        /// </summary>
        public void ApplyTo(EntityBase entity)
        {
            if (entity is RichTextEntity)
            {
                var textEntity = entity as RichTextEntity;

                TemplateObjectHelper.SetHasPickList(textEntity, HasPickList == true);
                TemplateObjectHelper.SetPickList(textEntity, PickList);
                TemplateObjectHelper.SetTemplatePrompt(textEntity, Prompt);
            }
        }
        #endregion

        #region ICloneable Members
        public TemplateTextProperties Clone()
        {
            return CopyTo(new TemplateTextProperties());
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// HasPickList is copied first because its setter clears the target's PickList when it is
        /// off. Assigning PickList first would have it erased. The pick list is deep-copied only
        /// when the flag is true.
        /// </summary>
        protected TemplateTextProperties CopyTo(TemplateTextProperties properties)
        {
            properties.HasPickList = HasPickList;
            if (HasPickList != null && HasPickList == true)
                properties.PickList = ClonePicklist(PickList);
            else
                properties.PickList = null;

            properties.Prompt = Prompt;
            return properties;
        }

        /// <summary>
        /// Copies into a new dictionary with a new List for each key, so adding to or removing from
        /// the copy's lists does not touch the source. A null picklist throws
        /// NullReferenceException in the foreach, so callers pass it only when HasPickList is true.
        /// </summary>
        protected IDictionary<string, IEnumerable<string>> ClonePicklist(IDictionary<string, IEnumerable<string>> picklist)
        {
            var tmpPickList = new Dictionary<string, IEnumerable<string>>();
            foreach (KeyValuePair<string, IEnumerable<string>> kv in picklist)
                tmpPickList[kv.Key] = new List<string>(kv.Value);
            return tmpPickList;

        }

        /// <summary>
        /// A null list is equal only to another null list. Otherwise both must have the same count
        /// and the same keys, and for each key the values must match in order. For example, {"A":
        /// ["x","y"]} against {"A": ["y","x"]} returns false at index 0, although the two hold the
        /// same strings.
        /// </summary>
        protected bool ComparePicklists(IDictionary<string, IEnumerable<string>> picklist1, IDictionary<string, IEnumerable<string>> picklist2)
        {
            if (picklist1 == null && picklist2 == null)
                return true;

            if (picklist1 != null && picklist2 == null ||
               picklist1 == null && picklist2 != null)
                return false;

            if (picklist1.Count != picklist2.Count)
                return false;

            if (picklist1.Keys.Any(key => !(picklist2.ContainsKey(key))))
                return false;

            if (picklist2.Keys.Any(key => !(picklist1.ContainsKey(key))))
                return false;

            foreach (var key in picklist1.Keys)
            {
                // if the counts aren't the same, they're obviously not equal
                if (picklist1[key].Count() != picklist2[key].Count())
                    return false;

                // get the arrays
                string[] first = picklist1[key].ToArray();
                // Both sequences are turned into arrays so that elements can be compared by
                // position.
                string[] second = picklist2[key].ToArray();

                // iterate over the elements
                for (int i = 0; i < picklist1[key].Count(); i++)
                {
                    // if the elements aren't the same, then the arrays aren't
                    if (first[i] != second[i])
                        return false;
                }
            }

            if (picklist1.Count != picklist2.Count)
                return false;

            return true;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised. The method is virtual, so a
        /// subclass can override it.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
    /// <summary>
    /// Editing session for text template settings, with the same load, snapshot, compare and apply
    /// cycle as the image holder. Here the baseline also holds a deep copy of the pick list.
    /// </summary>
    public class TemplateTextPropertyHolder : TemplateTextProperties, IPropertyHolder
    {
        #region Private members
        private IEnumerable<RichTextEntity> _textEntities;
        private readonly TemplateTextProperties _original;
        #endregion

        #region Constructor
        public TemplateTextPropertyHolder()
        {
            _textEntities = new List<RichTextEntity>();
            _original = new TemplateTextProperties();
        }
        #endregion

        #region IPropertyHolder Members
        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            ReloadNewValues(labelEntities);
            CopyTo(_original);
        }

        /// <summary>
        /// More than one entity clears all three values. Exactly one copies that entity's values.
        /// With zero entities the loop does not run, so the values left from the previous load stay
        /// in place. Setting HasPickList to null already clears PickList, so the PickList = null
        /// line repeats that.
        /// </summary>
        public void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            _textEntities = GetAllRichTextEntities(labelEntities);
            if (_textEntities.Count() > 1)
            {
                HasPickList = null;
                PickList = null;
                Prompt = null;
            }
            else
            {
                foreach (var entity in _textEntities)
                {
                    Prompt = TemplateObjectHelper.GetTemplatePrompt(entity);
                    HasPickList = TemplateObjectHelper.GetHasPickList(entity);
                    // The pick list is read only when the flag is true, which keeps PickList null
                    // whenever the flag is off.
                    if (HasPickList == true)
                        PickList = TemplateObjectHelper.GetPickList(entity);
                    else
                        PickList = null;
                }
            }
        }

        public void ApplyChangesToEntities()
        {
            if (!IsChanged())
                return;

            ApplyPropertiesToEntities();
        }

        /// <summary>
        /// Writes only when exactly one entity was loaded. A null collection or any other count
        /// writes nothing.
        /// </summary>
        public void ApplyPropertiesToEntities()
        {
            if (_textEntities != null && _textEntities.Count() == 1)
            {
                foreach (var entity in _textEntities)
                    ApplyTo(entity);
            }
        }

        /// <summary>
        /// Reports a change when the flag differs, the pick lists differ under ComparePicklists, or
        /// the prompt differs. For example, with the flag still true and the same keys, swapping
        /// two values within one key counts as a change.
        /// </summary>
        public bool IsChanged()
        {
            return (!(HasPickList == _original.HasPickList &&
                   ComparePicklists(PickList, _original.PickList)) ||
                   Prompt != _original.Prompt);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Same collection rule as the image holder: top-level RichTextEntity objects plus those
        /// one level inside each group.
        /// </summary>
        private IEnumerable<RichTextEntity> GetAllRichTextEntities(IEnumerable<EntityBase> labelEntities)
        {
            var entities = labelEntities.OfType<RichTextEntity>().ToList();

            var groupEntities = labelEntities.Where(x => x is GroupEntity);
            foreach (GroupEntity entity in groupEntities)
            {
                entities.AddRange(entity.EntityList.OfType<RichTextEntity>());
            }

            return entities;
        }

        /// <summary>
        /// Makes the current values the baseline. The pick list is deep-copied so that later
        /// in-place edits to the current lists still show up in IsChanged.
        /// </summary>
        public void ResetOriginal()
        {
            _original.Prompt = Prompt;
            _original.HasPickList = HasPickList;
            if (HasPickList == true)
                _original.PickList = ClonePicklist(PickList);
            else
                _original.PickList = null;
        }

        /// <summary>
        /// Returns a copy of the baseline, including a deep copy of its pick list when its flag is
        /// true.
        /// </summary>
        public IEntityProperties CloneOriginalState()
        {
            return _original.Clone();
        }

        /// <summary>
        /// Returns a copy of the current values, built through the base Clone.
        /// </summary>
        public IEntityProperties CloneNewState()
        {
            return Clone();
        }
        #endregion
    }

    /// <summary>
    /// Template text shape whose settings live on its RichTextEntity. The cast in the
    /// RichTextEntity property throws InvalidCastException if LabelEntity is of another type.
    /// </summary>
    public class TemplateTextShape : RichTextShape, ITemplatePromptShape
    {
        public RichTextEntity RichTextEntity
        {
            get
            {
                return (RichTextEntity)LabelEntity;
            }
        }

        #region ITemplatePromptShape Members
        public string PromptText
        {
            get
            {
                return TemplateObjectHelper.GetTemplatePrompt(RichTextEntity);
            }
            set
            {
                TemplateObjectHelper.SetTemplatePrompt(RichTextEntity, value);
            }
        }

        public bool HasPickList
        {
            get
            {
                return TemplateObjectHelper.GetHasPickList(RichTextEntity);
            }
            set
            {
                TemplateObjectHelper.SetHasPickList(RichTextEntity, value);
            }
        }

        public IDictionary<string, IEnumerable<string>> PickList
        {
            get
            {
                return TemplateObjectHelper.GetPickList(RichTextEntity);
            }
            set
            {
                TemplateObjectHelper.SetPickList(RichTextEntity, value);
            }
        }

        public TemplateTextShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
        }

        /// <summary>
        /// Passes the current prompt to TemplateObjectHelper.SetUpHintText for this entity.
        /// </summary>
        public void UpdateForTemplateRun()
        {
            TemplateObjectHelper.SetUpHintText(RichTextEntity, PromptText);
        }
        #endregion
    }

    public class TemplateTextTool : WrapRichTextTool
    {
        public new static readonly Guid ToolGuid = new Guid("F69D13A3-48FB-4ABB-97D5-64414CC15B2B");
        /// <summary>
        /// Minimum size in inches. CreateShapeFromRect compares these against bounds that have
        /// already been converted from dots to inches.
        /// </summary>
        public const double MinimumWidthInches = .126;
        public const double MinimumHeightInches = .126;
        /// <summary>
        /// Creates a click-placed text entity at the first point, so the list must hold at least
        /// one point. It is always marked as a template and placeholder, kept when its text is
        /// empty, and given an empty hint. IsNewShape is set only when the factory returns a
        /// RichTextShape.
        /// </summary>
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            var labelEntity = MakeCoreEntities.CreateRichText(label.Region, points[0], string.Empty);
            labelEntity.ShapeTypeId = ToolGuid;
            labelEntity.IsTemplate = true;
            TemplateObjectHelper.SetIsPlaceholder(labelEntity, true);
            var editorSurfaceProperties = label.EditorSurfaceProperties;
            editorSurfaceProperties.DefaultProperties.Apply(labelEntity);
            labelEntity.PreserveOnEmptyText = true;
            labelEntity.HintText.Text = "";

            var shape = (IShape)ShapeFactory.GetShape(ToolGuid, labelEntity, label.LabelNumber);
            var textShape = shape as RichTextShape;
            if (textShape != null)
            {
                textShape.IsNewShape = true;
            }

            return shape;
        }

        /// <summary>
        /// Creates a wrap text entity, then decides placeholder status. The check uses OR, so one
        /// dimension at or over 0.126 is enough. For example, 0.5 by 0.05 inches becomes a wrapping
        /// template placeholder, while 0.1 by 0.1 becomes plain, non-wrapping, non-template text.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var labelEntity = MakeCoreEntities.CreateWrapRichText(label.Region, bounds);
            labelEntity.ShapeTypeId = ToolGuid;
            //create it as a placeholder if drawn past 0.126" min
            if ((bounds.Width >= MinimumWidthInches || bounds.Height >= MinimumHeightInches))
            {
                TemplateObjectHelper.SetIsPlaceholder(labelEntity, true);
                labelEntity.IsWrapText = true;
                labelEntity.IsTemplate = true;
                labelEntity.PreserveOnEmptyText = true;
            }
            else
            {
                labelEntity.IsWrapText = false;
                labelEntity.IsTemplate = false;
                labelEntity.PreserveOnEmptyText = false;
            }
            var editorSurfaceProperties = label.EditorSurfaceProperties;
            editorSurfaceProperties.DefaultProperties.Apply(labelEntity);

            // The as-cast yields null if the factory returns another type, and the next line would
            // then throw NullReferenceException.
            var templateTextShape = ShapeFactory.GetShape(ToolGuid, labelEntity, label.LabelNumber) as TemplateTextShape;
            templateTextShape.PromptText = "";
            templateTextShape.HasPickList = false;


            labelEntity = templateTextShape.LabelEntity as RichTextEntity;
            // Replaces the hint with a new document holding one centered paragraph, which gets an
            // italic run at the entity's font size and with empty text.
            labelEntity.HintText = new RichTextDocument();
            var paragraph = new RichTextParagraph();
            paragraph.TextAlignment = System.Windows.TextAlignment.Center;
            labelEntity.HintText.Paragraphs.Add(paragraph);
            var run = new RichTextRun();
            run.Font = new UdfFont
            {
                Size = labelEntity.Value.Font.Size,
                Italic = true
            };
            run.Text = "";
            labelEntity.HintText.Paragraphs[labelEntity.Value.Paragraphs.Count - 1].Runs.Add(run);
            return templateTextShape;
        }
        /// <summary>
        /// Finishes a drag. With no preview there is nothing to do. Otherwise the release point is
        /// snapped to the grid and, if configured, constrained to the label. Each axis is then
        /// forced to span at least 12 dots.
        /// </summary>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (ShapePreview == null)
                return;

            var point = e.GetPosition(CurrentLabel);

            var snappedPoint = CurrentLabel.SnapPointToGrid(point);

            if (CurrentLabel.ConstrainObjectsOnLabel)
                snappedPoint = CurrentLabel.ConstrainPointToLabel(snappedPoint);

            // check to see if point is < minimum width or height
            var deltaX = Math.Abs(snappedPoint.X - AnchorPoint.X);
            var deltaY = Math.Abs(snappedPoint.Y - AnchorPoint.Y);


            // 12 dots = 0.126"
            if (deltaX < 12)
                snappedPoint = new Point((AnchorPoint.X + 12), snappedPoint.Y);
            // A span under 12 dots is always extended right or down from the anchor, whatever the
            // drag direction. For example, with the anchor at (100,50) and release at (95,200),
            // deltaX is 5, so the point becomes (112,200).
            if (deltaY < 12)
                snappedPoint = new Point(snappedPoint.X, (AnchorPoint.Y + 12));

            // force the last point to be inside the label viewport so we get Reverse Timing
            if (!CurrentLabel.ZoneContains(snappedPoint))
            {
                // Cancels the drawing: removes the preview, allows the label to change again and
                // creates no shape.
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                AllowCurrentLabelToChange = true;
                ShapePreview = null;
                return;
            }

            // The WPF Rect built from two corner points starts at the smaller coordinates, so any
            // drag direction gives a positive size. DotsToInches puts it in the units the
            // minimum-size check expects.
            var shape = CreateShapeFromRect(CurrentLabel, new Rect(AnchorPoint, snappedPoint).DotsToInches());
            FitTextToLabel(shape);
            AdjustShapeForLabelViewRotation(shape);
            using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
            {
                // FinishMouseUp runs inside the surface's change block, which is closed by the
                // using statement even if FinishMouseUp throws.
                FinishMouseUp(ShapePreview, shape, CurrentLabel);
            }
            //Don't open up non-wrap RichText for editing
            if (!((RichTextEntity)shape.LabelEntity).IsWrapText)
                shape.OpenForEditing();
            // Clears the ruler tracking line with an empty rect, then switches to the pointer tool
            // and updates the cursor. The last two lines reset drawing state in the same way as
            // the cancel branch.
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            AllowCurrentLabelToChange = true;
            ShapePreview = null;
        }
    }

    /// <summary>
    /// Implemented by both template shapes, so the shared prompt and the before-run step can be
    /// used without knowing whether the shape holds an image or text.
    /// </summary>
    public interface ITemplatePromptShape
    {
        #region Interface declarations
        string PromptText { get; set; }

        void UpdateForTemplateRun();
        #endregion
    }
}
