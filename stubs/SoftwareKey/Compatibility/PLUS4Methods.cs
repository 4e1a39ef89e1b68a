// Stand-in for com.softwarekey.Client.Compatibility.ProtectionPLUS4.PLUS4Methods: the codes of
// activation by phone. The user reads two codes to the vendor, who answers with an activation
// code; TCode turns the three codes and the licence's seed into the trigger code that the licence
// file must hold. (The formulas are this stand-in's own.)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.softwarekey.Client.Licensing;

namespace com.softwarekey.Client.Compatibility.ProtectionPLUS4
{
    public static class PLUS4Methods
    {
        private const int CodeRange = 900000000;
        private const int CodeBase = 100000000;

        /// <summary>A new random nine-digit code for this activation session.</summary>
        public static int GenerateUserCode1Value()
        {
            var bytes = new byte[4];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return CodeBase + (int)(BitConverter.ToUInt32(bytes, 0) % CodeRange);
        }

        /// <summary>A nine-digit code derived from this computer's identifiers; the same on every call.</summary>
        public static int GenerateUserCode2Value(IEnumerable<SystemIdentifier> identifiers)
        {
            var text = string.Join("\n", identifiers.Select(i => i.ToString().ToUpperInvariant()).OrderBy(s => s, StringComparer.Ordinal));
            return ToCode(text);
        }

        /// <summary>The trigger code for these codes and seed: nine digits, never 0.</summary>
        public static int TCode(int activationCode, int userCode1, int userCode2, int seed)
        {
            return ToCode(string.Join(":", activationCode, userCode1, userCode2, seed));
        }

        private static int ToCode(string text)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                return CodeBase + (int)(BitConverter.ToUInt32(hash, 0) % CodeRange);
            }
        }
    }
}
