/*
 * Stores the two settings that control how image work is split across threads, and the setters
 * reject values below 1. With the defaults (one thread, threshold Int32.MaxValue), both parallel
 * helpers call the operation once over the whole image.
 */
using System;

namespace ImageProcessing
{
    public class ParallelConfigInfo
    {
        private int _maxDegreeOfParallelism;
        private int _parallelismThreshold;

        public int MaxDegreeOfParallelism
        {
            get { return _maxDegreeOfParallelism; }
            set
            {
                if (value > 0)
                    _maxDegreeOfParallelism = value;
                else
                    throw new ArgumentOutOfRangeException("The MaxDegreeOfParallelism property cannot be less than 1.");
            }
        }

        /// <summary>
        /// This is a pixel count. The row helper allows one task per this many pixels, and the
        /// trapezoid helper needs a block of at least this many pixels before it splits the image.
        /// </summary>
        public int ParallelismThreshold
        {
            get { return _parallelismThreshold; }
            set
            {
                if (value > 0)
                    _parallelismThreshold = value;
                else
                    throw new ArgumentOutOfRangeException("The ParallelismThreshold property cannot be less than 1.");
            }
        }

        public ParallelConfigInfo()
        {
            MaxDegreeOfParallelism = 1;
            ParallelismThreshold = Int32.MaxValue;
        }

        public ParallelConfigInfo(int degreeOfParallelism, int parallelismThreshold)
        {
            MaxDegreeOfParallelism = degreeOfParallelism;
            ParallelismThreshold = parallelismThreshold;
        }
    }
}
