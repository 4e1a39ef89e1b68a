/*
 * Exposes a label entity to UI Automation clients such as screen readers. The peer reports the
 * entity's name, a control-type word picked from the entity's type, and a read-only Value pattern
 * whose text depends on that type. It also reports a status string of rotation, bounds and colors.
 * For zone containers it creates one child peer per contained entity, and each child peer uses the
 * same owner element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

using Microsoft.Win32;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.UDF
{
    public class EntityBaseAutomationPeer : UIElementAutomationPeer, IValueProvider
    {
        private EntityBase m_entity;
        public EntityBase Entity
        {
            get { return m_entity; }
            set { m_entity = value; }
        }
        /// <summary>
        /// This is kept between calls, so an entity that matches none of the types in
        /// GetLocalizedControlTypeCore gets the last word set, or the empty string.
        /// </summary>
        private string m_LocalizedControl = string.Empty;
        public EntityBaseAutomationPeer(UIElement owner, EntityBase entity)
            : base(owner)
        {
            this.m_entity = entity;
        }


        protected override string GetNameCore()
        {
            return this.Entity.Name;
        }

        /// <summary>
        /// The type checks run in order and each match overwrites the last one, so if an entity
        /// matches more than one type, the last matching check decides the word.
        /// </summary>
        protected override string GetLocalizedControlTypeCore()
        {
            if (this.Entity is ZoneContainerEntity)
            {

                ZoneContainerEntity _entity = (ZoneContainerEntity)this.Entity;
                m_LocalizedControl = "stacked text";
            }
            if (this.Entity is RichTextEntity)
            {
                RichTextEntity _entity = (RichTextEntity)this.Entity;
                m_LocalizedControl = "text";
            }
            if (this.Entity is BarcodeEntity)
            {
                BarcodeEntity _entity = (BarcodeEntity)this.Entity;
                m_LocalizedControl = "barcode";
            }
            if (this.Entity is ImageEntity)
            {
                ImageEntity _entity = (ImageEntity)this.Entity;
                m_LocalizedControl = "image";
            }
            return m_LocalizedControl;
        }

        /// <summary>
        /// Returns itself for the Value pattern, so clients reach Value, IsReadOnly and SetValue
        /// through this same object.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
                return this;
            else
                return base.GetPattern(patternInterface);
        }

        public virtual bool IsReadOnly
        {
            get { return true; }
        }
        /// <summary>
        /// SetValue stores its argument here. The Value getter overwrites it for rich text, barcode
        /// and image entities, so the stored text is returned only for other entity types.
        /// </summary>
        private string m_value;

        /// <summary>
        /// Gives the rich text's plain text, the barcode's data string or the image's file path, in
        /// that order of checks.
        /// </summary>
        public virtual string Value
        {
            get
            {
                if (this.Entity is RichTextEntity)
                {
                    RichTextEntity _entity = (RichTextEntity)this.Entity;
                    m_value = _entity.Value.Text;
                }
                if (this.Entity is BarcodeEntity)
                {
                    BarcodeEntity _entity = (BarcodeEntity)this.Entity;
                    m_value = _entity.Value;
                }
                if (this.Entity is ImageEntity)
                {
                    ImageEntity _entity = (ImageEntity)this.Entity;
                    m_value = _entity.FilePath;
                }
                return m_value;

            }

        }

        /// <summary>
        /// Only the cached string changes; the entity itself is not modified.
        /// </summary>
        public virtual void SetValue(string value)
        {
            m_value = value;
        }

        /// <summary>
        /// Builds text such as "&lt;Rotation&gt; 0&lt;Bounds&gt; 1.2 3 40 10&lt;RotatedBounds&gt;
        /// ... ,&lt;ForeColor&gt; ... ,&lt;BackColor&gt; ...", with each coordinate rounded to one
        /// decimal place. _item is assigned only after every step succeeds, so if any call throws,
        /// an empty string is returned rather than a partial one.
        /// </summary>
        protected override string GetItemStatusCore()
        {
            string _item = String.Empty;
            try
            {
                StringBuilder _strbuilder = new StringBuilder("<Rotation> ");
                _strbuilder.Append(Entity.Rotation.ToString());
                System.Windows.Rect _bounds = Entity.GetBounds();
                _strbuilder.Append("<Bounds> ");
                _strbuilder.Append(Convert.ToString(Math.Round(_bounds.X, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_bounds.Y, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_bounds.Width, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_bounds.Height, 1)));

                System.Windows.Rect _rotatedBounds = Entity.GetRotatedBounds();
                _strbuilder.Append("<RotatedBounds> ");
                _strbuilder.Append(Convert.ToString(Math.Round(_rotatedBounds.X, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_rotatedBounds.Y, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_rotatedBounds.Width, 1)));
                _strbuilder.Append(" ");
                _strbuilder.Append(Convert.ToString(Math.Round(_rotatedBounds.Height, 1)));
                _strbuilder.Append(",<ForeColor> ");
                _strbuilder.Append(Entity.ForeColor.ToString());
                _strbuilder.Append(",<BackColor> ");
                _strbuilder.Append(Entity.BackColor.ToString());
                _item = _strbuilder.ToString();
            }
            catch (Exception)
            {
                // Do nothing, the call to GetBounds might fail since the text you are erasing may not be able to create a good textlayout object
            }
            return _item;


        }


        /// <summary>
        /// A new list of new peers is built on every call. Entities that are not zone containers,
        /// and a null entity, give an empty list.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> _peerChildrens = new List<AutomationPeer>();
            if (Entity != null && Entity is ZoneContainerEntity)
            {
                foreach (EntityBase _entity in ((ZoneContainerEntity)Entity).LabelEntities)
                {
                    _peerChildrens.Add(new EntityBaseAutomationPeer(this.Owner, _entity));
                }
            }
            return _peerChildrens;
        }
    }
}
