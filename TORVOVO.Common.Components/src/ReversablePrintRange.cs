/*
 * A label range with print counts that clamps every input to at least 1 and derives a Subtotal
 * from them. Each setter raises change notifications for its own property and for Subtotal, so a
 * bound total refreshes whenever any input changes. Clone makes an independent copy with the same
 * four values.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.ComponentModel;

    public class ReversablePrintRange : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// All four counts start at 1, so a new range prints a single label once.
        /// </summary>
        private int m_startLabel = 1;
        private int m_endLabel = 1;
        private int m_copies = 1;
        private int m_labelCopies = 1;

        /// <summary>
        /// Values below 1, zero and negatives included, are stored as 1; for example, setting 0
        /// stores 1. The other three setters clamp the same way.
        /// </summary>
        public int StartLabel
        {
            get { return this.m_startLabel; }
            set
            {
                if (value < 1)
                {
                    this.m_startLabel = 1;
                }
                else
                {
                    this.m_startLabel = value;
                }

                this.NotifyPropertyChanged("StartLabel");
                this.NotifyPropertyChanged("Subtotal");
            }
        }

        /// <summary>
        /// EndLabel may be lower than StartLabel, because Subtotal counts the range in either
        /// direction.
        /// </summary>
        public int EndLabel
        {
            get { return this.m_endLabel; }
            set
            {
                if (value < 1)
                {
                    this.m_endLabel = 1;
                }
                else
                {
                    this.m_endLabel = value;
                }

                this.NotifyPropertyChanged("EndLabel");
                this.NotifyPropertyChanged("Subtotal");
            }
        }

        public int Copies
        {
            get { return this.m_copies; }
            set
            {
                if (value < 1)
                {
                    this.m_copies = 1;
                }
                else
                {
                    this.m_copies = value;
                }

                this.NotifyPropertyChanged("Copies");
                this.NotifyPropertyChanged("Subtotal");
            }
        }

        public int LabelCopies
        {
            get { return this.m_labelCopies; }
            set
            {
                if (value < 1)
                {
                    this.m_labelCopies = 1;
                }
                else
                {
                    this.m_labelCopies = value;
                }

                this.NotifyPropertyChanged("Subtotal");
                this.NotifyPropertyChanged("LabelCopies");
            }
        }

        /// <summary>
        /// Counts the labels in the inclusive range in either direction, times both copy counts.
        /// Example: start 5, end 2, copies 3 and label copies 2 give (3 + 1) * 3 * 2 = 24, the same
        /// as start 2, end 5.
        /// </summary>
        public int Subtotal
        {
            get
            {
                return (Math.Abs(this.m_endLabel - this.m_startLabel) + 1) * this.m_copies * this.m_labelCopies;
            }
        }

        /// <summary>
        /// Marks the event's backing field as non-serialized, so subscribers are not carried along
        /// if the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Assigns the fields directly and bypasses the setters, so no notifications are raised and
        /// the copy starts with no subscribers.
        /// </summary>
        public ReversablePrintRange Clone()
        {
            var clone = new ReversablePrintRange()
            {
                m_startLabel = this.m_startLabel,
                m_endLabel = this.m_endLabel,
                m_copies = this.m_copies,
                m_labelCopies = this.m_labelCopies
            };

            return clone;
        }

        #endregion
    }
}
