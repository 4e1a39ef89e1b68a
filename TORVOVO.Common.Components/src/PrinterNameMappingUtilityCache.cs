/*
 * While any instance is alive, PrinterNameMappingUtility keeps the loaded XML root in these static
 * fields. During that time, saves only mark the data dirty instead of writing the file. Disposing
 * the last live instance writes the file once if it is dirty, then clears the shared state. Nested
 * instances share one cache.
 */
using System;
using System.Xml.Linq;

namespace TORVOVO.Common.Components
{
    public class PrinterNameMappingUtilityCache : IDisposable
    {
        internal static int CacheCounter = 0;
        internal static XElement Root;
        internal static string FilePath;
        internal static bool IsDirty;

        /// <summary>
        /// Keeps a second Dispose from decrementing the shared counter again.
        /// </summary>
        private bool disposed = false;

        public PrinterNameMappingUtilityCache()
        {
            CacheCounter++;
        }

        void IDisposable.Dispose()
        {
            if (!this.disposed)
            {
                CacheCounter--;

                this.disposed = true;

                // Only the last instance flushes. Because CacheCounter is now zero, Save writes to
                // disk instead of just setting IsDirty.
                if ((CacheCounter == 0) && (Root != null))
                {
                    try
                    {
                        if (IsDirty)
                        {
                            PrinterNameMappingUtility.Save(Root, FilePath);
                        }
                    }
                    finally
                    {
                        // Cleared even if saving throws, so the next scope reloads from the file.
                        Root = null;
                        FilePath = null;
                        IsDirty = false;
                    }
                }
            }
        }
    }
}
