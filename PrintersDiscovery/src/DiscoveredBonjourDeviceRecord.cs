using System;
using System.Linq;
using System.Text;
using PrintEngine.Logging;
namespace PrintersDiscovery
{
	/// <summary>
	/// When a network device is (re)discovered
	/// we attempt to build a record of it with this information
	/// </summary>
	internal class DiscoveredBonjourDeviceRecord
	{
		/// <summary>
		/// This property is used by the code
		/// that removes network devices for which
		/// no activity has been detected in a long time.
		/// An exception to this behavior is enabled for
		/// devices for which the ActivityLog has recorded
		/// recent activity - this keeps active printers fresh.
		/// </summary>
		public bool WasRediscovered { get; set; }
		/// <summary>
		/// PrinterName keeps the raw full name, still escaped and with its type and domain suffix,
		/// while ServiceName holds the decoded first label.
		/// </summary>
		public string PrinterName { get; private set; } = null;
		public string ServiceName { get; private set; } = null;
		public string HostName { get; private set; } = null;

		private DiscoveredBonjourDeviceRecord(
			string fullName,
			string hostName,
			bool wasRediscovered = true)
		{
			PrinterName = fullName;
			ServiceName = PluckServiceNameFromFullName(fullName);
			HostName = hostName;
			WasRediscovered = wasRediscovered;
		}

		/// <summary>
		/// Returns null instead of throwing when construction fails, so callers must check the
		/// result before using it.
		/// </summary>
		internal static DiscoveredBonjourDeviceRecord Create(
			string fullName,
			string hostName,
			bool wasRediscovered = true)
		{
			try
			{
				return new DiscoveredBonjourDeviceRecord(
					fullName,
					hostName,
					wasRediscovered);
			}
			catch (Exception ex)
			{
				ProxyLogger.Instance.Error(ex);
				// The details message is logged in its own try so that a failure while formatting
				// it cannot escape from Create.
				try
				{
					ProxyLogger.Instance.Error(
						$"Could Not Create DiscoveredBonjourRecord - " +
						$"fullName = \"{fullName}\" " +
						$"hostName = \"{hostName}\" " +
						$"wasRediscovered = \"{wasRediscovered}\"");
				}
				catch (Exception exInner)
				{
					ProxyLogger.Instance.Error(exInner);
				}
				return null;
			}
		}

		/// <summary>
		/// A null, empty or whitespace name gives an empty string. For example,
		/// "My\032Printer\.2._ipp._tcp.local." gives "My Printer.2".
		/// </summary>
		private static string PluckServiceNameFromFullName(string fullName)
		{
			if (string.IsNullOrWhiteSpace(fullName))
			{
				return string.Empty;
			}

			// There are potential issues when reading a printer name
			// from a DNS-SD full name. The following articles
			// are informative about how the Full Name iss created
			// and what special characters need to be dealt with:
			// - https://tools.ietf.org/html/draft-cheshire-dnsext-multicastdns-11
			// - https://tools.ietf.org/html/draft-cheshire-dnsext-dns-sd-04#section-4.1.1

			// This "encoding" replaces a space \032 with just a space.
			fullName = fullName.Replace(@"\032", @" ");

			// This function will escape special characters,
			// and remove non-printer-name text found after the
			// end of the service name (text saying it is the FullName).
			StringBuilder printerNameSB = new StringBuilder(fullName.Length);

			// The index moves by 1, 2 or 4 depending on the escape, so it is advanced inside the
			// loop body.
			for (int i = 0; i < fullName.Length; )
			{
				// The full name appends stuff describing it is for an IPP Printer at the end of the string.
				// When we encounter the first section of that text, we can stop -
				// having built the original service name out of the full name.
				if (fullName[i] == '.')
				{
					// Only an unescaped dot ends the first label, because escaped dots are
					// consumed two characters at a time below.
					break;
				}

				// Potential escaped characters...
				// - Found at https://tools.ietf.org/html/draft-cheshire-dnsext-dns-sd-04#section-4.1.1
				// ---> A literal dot inside a component of a name is expressed as \. (backslash dot).
				// ---> A literal backslash inside a component of a name is expressed as \\ (two backslashes).
				// ---> Other non-printing ASCII characters inside a service name component are expressed as \ddd,
				//      where ddd is the decimal value of the character (with leading zeroes where necessary to
				//      make three digits).
				if (fullName[i] == '\\')
				{
					// If there is no room for an encoded character, then there are none...
					if (!((i + 1) < fullName.Length))
					{
						// A trailing lone backslash is kept as a literal character.
						printerNameSB.Append(fullName[i]);
						i++; // consume the character, and continue.
						continue;
					}

					// Escaped backslashes are decoded here, so a "\032" text left over from the
					// earlier blanket Replace is still treated as a space.
					switch (fullName[i + 1])
					{
						case '\\':
							printerNameSB.Append(@"\");
							i += 2; // consume the escaped characters and continue.
							continue;
						case '.':
							printerNameSB.Append(@".");
							i += 2; // consume the escaped characters and continue.
							continue;
						default:
							// no match - fall through to check for other special
							// char.
							break;
					}

					// If there is not room for a non printing ASCII character, then we're done.
					if (!((i + 3) < fullName.Length))
					{
						// Fewer than three characters follow the backslash, so a \ddd escape
						// cannot fit and the backslash is kept as is.
						printerNameSB.Append(fullName[i]);
						i++; // consume the character, and continue.
						continue;
					}

					char firstDigit = fullName[i + 1];
					char secondDigit = fullName[i + 2];
					char thirdDigit = fullName[i + 3];

					bool isNonPrintableAsciiCharacter =
						(char.IsDigit(firstDigit) && char.IsDigit(secondDigit) && char.IsDigit(thirdDigit));

					if (!isNonPrintableAsciiCharacter)
					{
						printerNameSB.Append(fullName[i]);
						i++; // consume the character, and continue.
						continue;
					}

					// "\065" gives 0*100 + 6*10 + 5 = 65. Values above 255 wrap in the byte cast,
					// so "\300" becomes 44.
					byte nonPrintingAsciiChar =
						(byte)(((firstDigit - '0') * 100) +
							((secondDigit - '0') * 10) +
							(thirdDigit - '0'));

					// replace non printable ASCII characters with the character.
					printerNameSB.Append(System.Convert.ToChar(nonPrintingAsciiChar));
					// This consumes the backslash and all three digits.
					i += 4; // consume the escaped characters; and continue.
					continue;
				}

				// otherwise, - this is a normal character to add to the name.
				printerNameSB.Append(fullName[i]);
				i++;
			}
			return printerNameSB.ToString();
		}
	}
}
