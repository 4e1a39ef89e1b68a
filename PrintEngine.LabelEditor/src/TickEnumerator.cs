/*
 * Produces the millimetre ticks of the ruler, each carrying its position, whether a number is
 * shown, and its height as a fraction of the ruler. The zoom picks the step between ticks, the
 * first labelled position and the spacing of later labels, while tick height depends on the step
 * count from the start. The class is both the sequence and its own enumerator. It hands out one
 * Tick object that each MoveNext overwrites, so a tick must be read before the next move.
 */
using System.Collections;
using System.Collections.Generic;

namespace PrintEngine.LabelEditor
{
    internal class Tick
    {
        public Tick() { }
        internal double Position { get; set; }
        internal bool DisplayText { get; set; }
        internal double TickSize { get; set; }
    }
    /// <summary>
    /// Determines the size and values of tick marks along the ruler.
    /// </summary>
    internal class TickEnumerator: IEnumerator<Tick>, IEnumerable<Tick>
    {
        private readonly double zoomFactor;

        /// <summary>
        /// Tick heights as fractions of the ruler height; DrawMM draws each one from the bottom
        /// edge.
        /// </summary>
        private const double FullThicksize = 1.0;
        private const double HalfThicksize = 0.5;
        private const double ThirdThicksize = 0.3;
        private const double QuarterThicksize = 0.2;

        private readonly int rulerLength;
        private readonly double increment;
        private readonly double firstMarked, markedInterval;

        /// <summary>
        /// position counts the distance walked from the start and drives tick sizes and the end
        /// test, while _startPosition is the absolute millimetre value and drives labels.
        /// </summary>
        private double position;
        private double _startPosition;
        private Tick tickInstance;

        public double Increment
        {
            get { return increment; }
        }
        
        public TickEnumerator(double zoomFactor, int rulerLength, double startPosition)
        {
            tickInstance = new Tick();
            this._startPosition = startPosition;
            position = 0;

            this.zoomFactor = zoomFactor;
            this.rulerLength = rulerLength;

            // Example: below zoom 75 ticks fall every 10 mm, labelled at 0 and then at 70, 170,
            // 270 and so on. From zoom 500 up, ticks fall every half millimetre.
            if (zoomFactor < 75)
            {
                this.firstMarked = 70;
                this.markedInterval = 100;
                this.increment = 10;
            }
            else if (zoomFactor < 100)
            {
                //In this mode the marked numbers indicate the 2 cm, and the 5 cm is thicker than the 1 cm indication                
                this.firstMarked = 20;
                this.markedInterval = 50;
                this.increment = 5;
            }
            else if (zoomFactor < 150)
            {
                this.firstMarked = 10;
                this.markedInterval = 20;
                this.increment = 1;
            }
            else if (zoomFactor < 500)
            {
                this.firstMarked = 10;
                this.markedInterval = 10;
                this.increment = 1;
            }
            else
            {
                this.firstMarked = 10;
                this.markedInterval = 10;
                this.increment = 0.5;
            } 
        }

        /// <summary>
        /// The tick is filled from the current values before both counters advance, so the first
        /// call yields the start. The sequence ends once position passes rulerLength: with a length
        /// of 30 and a step of 10, the calls yield start, start + 10 and start + 20, and the fourth
        /// returns false.
        /// </summary>
        public bool MoveNext()
        {
            tickInstance.Position = this._startPosition;
            tickInstance.DisplayText = this.DisplayText();
            tickInstance.TickSize = this.GetTickSize(tickInstance.DisplayText);

            this._startPosition = this._startPosition + this.increment;
            this.position += this.increment;
            return this.position <= this.rulerLength;            
        }

        /// <summary>
        /// Labelled ticks are full height. Otherwise the zoom band and the step count from the
        /// start choose half, third or quarter height, and a case that no rule matches returns 0.
        /// </summary>
        private double GetTickSize(bool displayText)
        {
            if (displayText)
            {
                return TickEnumerator.FullThicksize;
            }

            if (zoomFactor < 75)
            {
                if (position % 10 == 0)
                {
                    return TickEnumerator.ThirdThicksize;
                }
            }
            else
            {
                if (zoomFactor < 100)
                {
                    if (position % 10 == 0)
                    {
                        return TickEnumerator.HalfThicksize;
                    }

                    if (position % 5 == 0)
                    {
                        return TickEnumerator.ThirdThicksize;
                    }
                }
                else
                {   
                    if(zoomFactor < 150)
                    {
                        if (position % 10 == 0)
                        {
                            return TickEnumerator.HalfThicksize;
                        }

                        if (position % 5 == 0)
                        {
                            return TickEnumerator.ThirdThicksize;
                        }

                        return TickEnumerator.QuarterThicksize;
                    }
                    else
                    {
                        if (position % 5 == 0)
                        {
                            return TickEnumerator.HalfThicksize;
                        }

                        if (zoomFactor >= 500)
                        {
                            if (position%5%1 == 0)
                            {
                                return TickEnumerator.ThirdThicksize;
                            }
                            return TickEnumerator.QuarterThicksize;
                        }
                        else
                        {
                            return TickEnumerator.ThirdThicksize;
                        }
                    }                    
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Below firstMarked only position 0 is labelled; from firstMarked on, a label falls every
        /// markedInterval. Example: firstMarked 20 and an interval of 50 label 0, 20, 70 and 120.
        /// </summary>
        private bool DisplayText()
        {
            if (this._startPosition < this.firstMarked)
            {
                return this._startPosition == 0;
            }
            return ((this._startPosition - this.firstMarked) % markedInterval == 0);
        }

        public void Reset()
        {
            this.position = 0;
            this.tickInstance = new Tick();
        }

        public Tick Current
        {
            get { return this.tickInstance; }
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        /// <summary>
        /// Each enumeration gets a new enumerator that starts at the current _startPosition, so a
        /// foreach leaves this instance unchanged.
        /// </summary>
        public IEnumerator<Tick> GetEnumerator()
        {
            return new TickEnumerator(this.zoomFactor, this.rulerLength, this._startPosition); 
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {            
        }
    }
}
