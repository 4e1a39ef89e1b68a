/*
 * Holds the state of one terminal block piece: its Id, the Guids of the zones, text, image and
 * separator entities tied to it, its pitch, and flags and positions used when blocks are dragged
 * and dropped. The properties are plain stores whose setters skip the write when the value is
 * unchanged and raise no notification. Pitch is kept in inches and set only through SetPitch. The
 * static reset helper clears the start flag and position on a whole collection before a
 * drag-and-drop pass.
 */
using PrintEngine.LabelEditor;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TORVOVO.Common.Components
{
    public class TerminalBlockPiece
    {
        /// <summary>
        /// Marks a piece that has no start position yet; both the constructor and the reset helper
        /// assign it.
        /// </summary>
        public const int DEFAULT_POSITION_FOR_DRAG_AND_DROP = -1;

        #region private members

        private Guid _id;
        private ObservableCollection<Guid> _zones;
        private Guid _textEntityOne;
        private Guid _textEntityTwo;
        /// <summary>
        /// Always in inches, whatever unit the caller used; it stays zero until SetPitch is first
        /// called.
        /// </summary>
        private double _pitchInInch;
        private bool _isCustomizedLength;
        private bool _isStartBlock;
        private bool _isSpacerBlock;
        private TerminalBlockSeparatorType _separatorType;
        private ObservableCollection<Guid> _separators;
        private bool _isFixedError;
        private int _labelIndex;
        private int _startPosition;
        private Guid _imageEntity;
        private bool _isTopper;
        #endregion

        #region public properties

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
            }
        }

        public ObservableCollection<Guid> Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                // A null assignment is ignored, so Zones keeps the list made in the constructor or
                // the last non-null one and is never null.
                if (value == null)
                {
                    return;
                }

                _zones = value;
            }
        }

        public Guid TextEntityOne
        {
            get
            {
                return _textEntityOne;
            }
            set
            {
                if (_textEntityOne == value)
                {
                    return;
                }

                _textEntityOne = value;
            }
        }

        public Guid TextEntityTwo
        {
            get
            {
                return _textEntityTwo;
            }
            set
            {
                if (_textEntityTwo == value)
                {
                    return;
                }

                _textEntityTwo = value;
            }
        }

        public double PitchInMillimeter
        {
            get
            {
                // Derived on each read from the stored inch value, so it follows the latest
                // SetPitch whatever unit was passed there.
                return _pitchInInch.FromInches(RulerUnit.Millimeter);
            }
        }

        /// <summary>
        /// Read-only; changes go through SetPitch, which converts from the caller's unit first.
        /// </summary>
        public double PitchInInch
        {
            get
            {
                return _pitchInInch;
            }
            //do not implemented, use SetPitch instead
        }

        public bool IsCustomizedLength
        {
            get
            {
                return _isCustomizedLength;
            }
            set
            {
                if (_isCustomizedLength == value)
                {
                    return;
                }

                _isCustomizedLength = value;
            }
        }

        public bool IsStartBlock
        {
            get
            {
                return _isStartBlock;
            }
            set
            {
                if (_isStartBlock == value)
                {
                    return;
                }

                _isStartBlock = value;
            }
        }

        public bool IsSpacerBlock
        {
            get
            {
                return _isSpacerBlock;
            }
            set
            {
                if (_isSpacerBlock == value)
                {
                    return;
                }

                _isSpacerBlock = value;
            }
        }

        public TerminalBlockSeparatorType SeparatorType
        {
            get
            {
                return _separatorType;
            }
            set
            {
                if (_separatorType == value)
                {
                    return;
                }

                _separatorType = value;
            }
        }

        public ObservableCollection<Guid> Separators
        {
            get
            {
                return _separators;
            }
            set
            {
                // Unlike Zones, only an assignment of the same reference is skipped here, so null
                // is stored as given.
                if (_separators == value)
                {
                    return;
                }

                _separators = value;
            }
        }

        public bool IsFixedError
        {
            get
            {
                return _isFixedError;
            }
            set
            {
                if (_isFixedError == value)
                {
                    return;
                }

                _isFixedError = value;
            }
        }

        public int LabelIndex
        {
            get
            {
                return _labelIndex;
            }
            set
            {
                if (_labelIndex == value)
                {
                    return;
                }

                _labelIndex = value;
            }
        }

        public int StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                if (_startPosition == value)
                {
                    return;
                }

                _startPosition = value;
            }
        }

        public Guid ImageEntity
        {
            get
            {
                return _imageEntity;
            }
            set
            {
                if (_imageEntity == value)
                {
                    return;
                }

                _imageEntity = value;
            }
        }

        public bool IsTopper
        {
            get
            {
                return _isTopper;
            }
            set
            {
                if (_isTopper == value)
                {
                    return;
                }

                _isTopper = value;
            }
        }

        #endregion

        #region constructors

        public TerminalBlockPiece()
        {
            // Every new piece gets a fresh Id. Fields not set here keep their type defaults, so
            // TextEntityOne is Guid.Empty, pitch and LabelIndex are zero, and IsCustomizedLength
            // and IsFixedError are false.
            _id = Guid.NewGuid();
            _zones = new ObservableCollection<Guid>();
            _separators = new ObservableCollection<Guid>();

            _isStartBlock = false;
            _isSpacerBlock = false;
            _separatorType = TerminalBlockSeparatorType.None;

            // A new piece starts at -1, the same value the reset helper restores.
            _startPosition = DEFAULT_POSITION_FOR_DRAG_AND_DROP;
            _textEntityTwo = Guid.Empty;
            _imageEntity = Guid.Empty;
            _isTopper = false;
        }

        #endregion

        #region public methods

        public void SetPitch(double pitch, RulerUnit unitOfMeasure)
        {
            // Converts from the given unit to inches before storing, so later reads of PitchInInch
            // and PitchInMillimeter share one source value.
            _pitchInInch = pitch.ToInches(unitOfMeasure);
        }

        public static void InitializeStartAndPositionBlockForDragAndDrop(ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // ToList copies the items into a separate list before iterating, and only each piece's
            // properties change, so the collection itself is not modified and raises no change
            // event. A null collection makes ToList throw ArgumentNullException.
            blockItems.ToList().ForEach(b =>
            {
                b.IsStartBlock = false;
                // For example, a piece with IsStartBlock true and StartPosition 3 leaves here with
                // false and -1, as if newly constructed.
                b.StartPosition = TerminalBlockPiece.DEFAULT_POSITION_FOR_DRAG_AND_DROP;
            });
        }

        #endregion
    }
}
