using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;


namespace PrintEngine.Common
{
	/// <summary>
	/// Argument and state checks that throw with a formatted message.
	/// </summary>
	[Obsolete("This is a duplicate of PE.Common.ExceptionHelper and was added to reduce assembly dependencies")]
	public static class ExceptionHelper
	{
		/// <summary>
		/// Determines whether the exception is file system exception
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		/// 	<c>true</c> if [is file system exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFileSystemException(Exception exception)
		{
			return exception is System.IO.IOException
				|| exception is System.UnauthorizedAccessException;

		}

		/// <summary>
		/// Determines whether the exception is critical.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		///     <c>true</c> if [is critical exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsCriticalException(Exception exception)
		{
			return IsVeryCriticalException(exception)
				|| exception is SEHException
				|| exception is SecurityException
				|| exception is NullReferenceException
				;
		}

		/// <summary>
		/// Determines whether the exception is very critial (stack overflow, out of memory)
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		/// 	<c>true</c> if [is very critical exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVeryCriticalException(Exception exception)
		{
			return exception is StackOverflowException
				|| exception is OutOfMemoryException
				|| exception is ThreadAbortException
				;
		}

		/// <summary>
		/// Determines whether the exception is type convertion exception
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		/// 	<c>true</c> if [is type convertion exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsTypeConvertionException(Exception exception)
		{
			return exception is InvalidCastException
				|| exception is FormatException
				|| exception is OverflowException
				|| exception is ArgumentException
				;
		}

		/// <summary>
		/// Throws when argValue is absent from set; an empty set always throws. Array.IndexOf
		/// compares with Equals.
		/// </summary>
		public static void EnsureArgumentBelongsToSet<T>(T argValue, string argName, string message, params T[] set)
		{
			//use index overload as T can be valuetype
			if (Array.IndexOf(set, argValue) < 0)
				throw new ArgumentException(message, argName);
		}

		public static void EnsureArgumentNotNull([ValidatedNotNull] object argValue, string argName)
		{
			if (argValue == null)
				throw new ArgumentNullException(argName);
		}

		public static void EnsureArgumentNotEmpty([ValidatedNotNull] string argValue, string argName, string message)
		{
			// Only the exact empty string fails; whitespace passes, and null passes here too.
			if (argValue == string.Empty)
				throw new ArgumentException(message, argName);
		}

		public static void EnsureArgumentNotNullOrEmpty([ValidatedNotNull] string argValue, string argName, string whenEmptyMessage)
		{
			// The null check runs first, so null reports ArgumentNullException rather than the
			// empty message.
			EnsureArgumentNotNull(argValue, argName);
			EnsureArgumentNotEmpty(argValue, argName, whenEmptyMessage);
		}

		public static void EnsureArgumentNotNullOrEmpty([ValidatedNotNull] string argValue, string argName)
		{
			EnsureArgumentNotNull(argValue, argName);
			EnsureArgumentNotEmpty(argValue, argName, "Parameter cannot be an empty string");
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void EnsureNotNull(object value, string message, params object[] parameters)
		{
			if (value == null)
			{
				// The message is formatted only when parameters are given, so a message with
				// literal braces and no parameters is safe from FormatException.
				var msg = (parameters == null || parameters.Length == 0)
				          	? message
				          	: string.Format(CultureInfo.CurrentCulture, message, parameters);
				throw new InvalidOperationException(msg);
			}
		}

		/// <summary>
		/// Zero is accepted; only negative values throw.
		/// </summary>
		public static void EnsureArgumentNotLessZero(int argValue, string argName)
		{
			if (argValue < 0)
			{
				throw new ArgumentException("Argument is less than zero", argName);
			}
		}

		/// <summary>
		/// Attribute to mark argument that is checked for null; used by code analyzer
		/// ReSharper/FxCopy
		/// </summary>
		[AttributeUsage(AttributeTargets.Parameter)]
		public sealed class ValidatedNotNullAttribute : Attribute { }
	}
}
