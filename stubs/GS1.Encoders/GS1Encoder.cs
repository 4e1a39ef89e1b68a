// Stand-in for the GS1 syntax engine wrapper (GS1.Encoders.GS1Encoder), whose native library is not
// shipped here. It only lets the code compile: creating an encoder fails as a missing native library
// does, so FullGs1StringValidator.CreateIfAvailable returns null and callers use the managed validator.
using System;

namespace GS1.Encoders
{
    public class GS1Encoder : IDisposable
    {
        public GS1Encoder()
        {
            throw new DllNotFoundException("The native GS1 syntax engine library is not available.");
        }

        public string AIdataStr
        {
            get { throw new DllNotFoundException("The native GS1 syntax engine library is not available."); }
            set { throw new DllNotFoundException("The native GS1 syntax engine library is not available."); }
        }

        public void Dispose()
        {
        }
    }
}
