/*
 * Turns date/time format expressions into a Base64 string of BinaryFormatter output for data
 * import, and reads them back. Reading goes through DateTimeBinder, which maps the
 * Databinding.DateTimeData type names onto this namespace's expression and token types and refuses
 * types outside a fixed set. After reading, every command token is set to the given date with
 * UseSystemDateTime off. Further overloads convert the result into the Databinding.DateTimeData
 * expression type by writing its tokens with UdfBinaryWriter and reading them back as the new
 * token classes.
 */
namespace PrintEngine.UDF.Version1
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;

	using PrintEngine.Logging;
	using PrintEngine.UDF.Version1.Subsystems.ParserDateTime;

	public static class DateTimeExpressionExtensions
	{
		/// <summary>
		/// Serializes with BinaryFormatter and Base64-encodes the bytes. A SerializationException
		/// is logged at debug level and gives an empty string; the stream is closed in both cases.
		/// </summary>
		public static string GetSerializedFormatStringForDataImport(
			this DateTimeExpression expression)
		{
			MemoryStream ms = new MemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();

			try
			{
				formatter.Serialize(ms, expression);
				byte[] bytes = ms.ToArray();
				return Convert.ToBase64String(bytes);
			}
			catch (SerializationException ex)
			{
				ProxyLogger.Instance.Debug(ex);
				return string.Empty;
			}
			finally
			{
				ms.Close();
			}
		}

		/// <summary>
		/// Returns false, with expression left null, for null or empty input, text that is not
		/// Base64, a SerializationException during reading, or a null result. Exceptions of other
		/// types are not caught.
		/// </summary>
		public static bool TryParseSerializedFormatForDataImport(
			string formatToParse, DateTime dateTime, out DateTimeExpression expression)
		{
			expression = null;

			if (string.IsNullOrEmpty(formatToParse))
				return false;

			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(formatToParse);
			}
			catch (FormatException ex)
			{
				ProxyLogger.Instance.Debug(ex);
				return false;
			}

			MemoryStream ms = new MemoryStream(bytes);
			BinaryFormatter formatter = new BinaryFormatter();
			// Set before Deserialize so that every type name in the stream passes through
			// DateTimeBinder.BindToType.
			formatter.Binder = new DateTimeBinder();

			try
			{
				expression = (DateTimeExpression)formatter.Deserialize(ms);
			}
			catch (SerializationException ex)
			{
				ProxyLogger.Instance.Debug(ex);
				return false;
			}
			finally
			{
				ms.Close();
			}

			if (expression == null)
				return false;

			// We need to identify ourselves to the parser for Data Import
			foreach (DateTimeToken token in expression.AsEnumerable())
			{
				// Each command token gets the passed date and stops using the system time.
				if (token is CommandToken)
				{
					((CommandToken)token).Date = dateTime;
					((CommandToken)token).UseSystemDateTime = false;
				}
			}
			return true;
		}

		/// <summary>
		/// Parses into the old type first, then copies token by token through a memory stream. The
		/// stream holds a count, then each token's TypeId followed by its own data. On reading,
		/// each id selects a new CommandToken or LiteralToken, which then reads its own data.
		/// Writing and reading use separate fresh contexts.
		/// </summary>
		public static bool TryParseSerializedFormatForDataImport(
		string formatToParse, DateTime dateTime, out PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression expression)
		{
			expression = null;

			PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression newExpression = new PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression();
			DateTimeExpression oldExpression;
			if (!TryParseSerializedFormatForDataImport(formatToParse, dateTime, out oldExpression))
				return false;

			// Copy the old expression data into the new version type
			using (var memStream = new MemoryStream())
			{
				var writeContext = new UdfSerializationContext();
				var writer = new UdfBinaryWriter(memStream);

				// Write the count
				writer.Write(oldExpression.Tokens.Count);

				// Write the entity ids
				foreach (DateTimeToken token in oldExpression.Tokens)
				{
					writer.Write(token.TypeId);
					token.Serialize(writer, writeContext);
				}

				memStream.Seek(0, SeekOrigin.Begin);
				var reader = new PrintEngine.UDF.UdfBinaryReader(memStream);
				var readContext = new PrintEngine.UDF.UdfSerializationContext();

				// Get the count
				int tokenCount = reader.ReadInt32();

				// Create each entity and ask it to deserialize itself
				for (int i = 0; i < tokenCount; i++)
				{
					PrintEngine.UDF.Databinding.DateTimeData.DateTimeToken token = null;
					Guid tokenTypeId = reader.ReadGuid();
					if (tokenTypeId == CommandToken.TokenGuid)
					{
						token = new PrintEngine.UDF.Databinding.DateTimeData.CommandToken();
					}
					else if (tokenTypeId == LiteralToken.TokenGuid)
					{
						token = new PrintEngine.UDF.Databinding.DateTimeData.LiteralToken();
					}

					// An unknown token id throws InvalidFileFormatException instead of returning
					// false.
					if (token == null)
						throw new InvalidFileFormatException("invalid command token id: " + tokenTypeId.ToString());

					token.Deserialize(reader, readContext);
					newExpression.AddToken(token);
				}
			}
			// Assigned only after every token has been read, so expression stays null if anything
			// above throws.
			expression = newExpression;

			return true;
		}

		/// <summary>
		/// Command tokens are set to DateTime.Now taken at the time of the call.
		/// </summary>
		public static bool TryParseSerializedFormatForDataImport(
			string formatToParse, out DateTimeExpression expression)
		{
			return TryParseSerializedFormatForDataImport(formatToParse, DateTime.Now, out expression);
		}

		public static bool TryParseSerializedFormatForDataImport(
			string formatToParse, out PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression expression)
		{
			return TryParseSerializedFormatForDataImport(formatToParse, DateTime.Now, out expression);
		}

	}

	/// <summary>
	/// Maps the four Databinding.DateTimeData type names to their counterparts in this namespace,
	/// so a stream naming either family reads back as this namespace's types. List types are
	/// accepted only as List&lt;T&gt; whose element type passes IsPermittedElementType, and other
	/// names only as listed in the comment further down; everything else throws
	/// SerializationException.
	/// </summary>
	class DateTimeBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(PrintEngine.UDF.Databinding.DateTimeData.DateTimeExpression).FullName)
			{
				return typeof(DateTimeExpression);
			}
			else if (typeName == typeof(PrintEngine.UDF.Databinding.DateTimeData.DateTimeToken).FullName)
			{
				return typeof(DateTimeToken);
			}
			else if (typeName == typeof(PrintEngine.UDF.Databinding.DateTimeData.CommandToken).FullName)
			{
				return typeof(CommandToken);
			}
			else if (typeName == typeof(PrintEngine.UDF.Databinding.DateTimeData.LiteralToken).FullName)
			{
				return typeof(LiteralToken);
			}
			else if (typeName.StartsWith("System.Collections.Generic.List"))
			{
				// The list type name is resolved through UdfBinaryReader, not Type.GetType, and
				// the result is then checked for being a List<> with a permitted element.
				Type listType = UdfBinaryReader.GetTypeWithNewAssemblyVersion(typeName);
				if (listType != null && listType.IsGenericType &&
					listType.GetGenericTypeDefinition() == typeof(List<>) &&
					IsPermittedElementType(listType.GetGenericArguments()[0]))
				{
					return listType;
				}
				throw new SerializationException("Unexpected type in date/time format: " + typeName);
			}

			// Other types must be this namespace's expression and token types, enums, primitives or
			// value types from the core library; anything else is refused.
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type != null &&
				(type == typeof(DateTimeExpression) || typeof(DateTimeToken).IsAssignableFrom(type) ||
				type.IsEnum || type.IsPrimitive || (type.IsValueType && type.Assembly == typeof(object).Assembly)))
			{
				return type;
			}
			throw new SerializationException("Unexpected type in date/time format: " + typeName);
		}

		/// <summary>
		/// Permits tokens from either family, primitives, enums and string.
		/// </summary>
		private static bool IsPermittedElementType(Type elementType)
		{
			return typeof(DateTimeToken).IsAssignableFrom(elementType) ||
				typeof(PrintEngine.UDF.Databinding.DateTimeData.DateTimeToken).IsAssignableFrom(elementType) ||
				elementType.IsPrimitive || elementType.IsEnum || elementType == typeof(string);
		}
	}
}
