using System;



namespace MelvoVex.Kraken
{
	/// <summary>
	/// Check methods return the exception, or null when the argument is valid, so the caller can
	/// throw it or collect it. Throw methods throw that same exception.
	/// </summary>
	public static class ValidationHelper
	{
		/// <summary>
		/// Checks to see if the argument is passing in null; if so, then this method returns the ArgumentNullException object.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentNull(Object value, string argumentName)
		{
			return CheckIfArgumentNull(value, argumentName, null);
		}
		/// <summary>
		/// Only a null reference fails here. A boxed value type is never null.
		/// </summary>
		public static Exception CheckIfArgumentNull(Object value, string argumentName, string message)
		{
			if (value == null)
			{
				return new ArgumentNullException(argumentName, message);
			}
			return null;
		}
		public static void ThrowIfArgumentNull(Object value, string argumentName)
		{
			Exception ex = CheckIfArgumentNull(value, argumentName, null);
			if (ex != null) throw ex;
		}
		public static void ThrowIfArgumentNull(Object value, string argumentName, string message)
		{
			Exception ex = CheckIfArgumentNull(value, argumentName, message);
			if (ex != null) throw ex;
		}

		/// <summary>
		/// Checks to see if the supplied argument value is less than the supplied minimum value.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentOutOfRange<T>(T value, String argumentName, T minValue) where T : IComparable
		{
			// The default message is built with String.Format from minValue, so it shows that
			// value's ToString text.
			return CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, String.Format("Value must be greater than or equal to {0}.", minValue));
		}
		/// <summary>
		/// Checks to see if the supplied argument value falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue) where T : IComparable
		{
			return CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, maxValue, String.Format("Value must be between {0} and {1}.", minValue, maxValue));
		}
		/// <summary>
		/// Checks to see if the supplied argument value is less than the supplied minimum value.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, String message) where T : IComparable
		{
			// Validate the parameter
			Exception nullEx = CheckIfArgumentNull(value, argumentName);
			// For value types this test never fails, because boxing a value type never yields
			// null.
			if (nullEx != null)
				return nullEx;
			
			// The non-generic CompareTo receives minValue boxed. The bound is inclusive, so a
			// value equal to minValue passes.
			if (value.CompareTo(minValue) < 0)
			{
				return new ArgumentOutOfRangeException(argumentName, value, message);
			}
				
			return null;
		}		
		/// <summary>
		/// Checks to see if the supplied argument value falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue, String message) where T : IComparable
		{
			// The same message is used whichever bound is broken.
			return CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, maxValue, message, message);
		}
		/// <summary>
		/// Checks to see if the supplied argument value falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <param name="minMessage"></param>
		/// <param name="maxMessage"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue, String minMessage, String maxMessage) where T : IComparable
		{
			// Validate the parameter
			Exception nullEx = CheckIfArgumentNull(value, argumentName);
			if (nullEx != null)
				return nullEx;

			// The lower bound is tested first. If minValue exceeds maxValue, every value fails,
			// and values below minValue get minMessage.
			if (value.CompareTo(minValue) < 0)
			{
				return new ArgumentOutOfRangeException(argumentName, value, minMessage);
			}
			// maxValue itself is accepted.
			if (value.CompareTo(maxValue) > 0)
			{
				return new ArgumentOutOfRangeException(argumentName, value, maxMessage);
			}

			return null;
		}

		/// <summary>
		/// Checks to see if the value is less than the supplied minimum value.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		public static void ThrowIfArgumentOutOfRange<T>(T value, String argumentName, T minValue) where T : IComparable
		{
			Exception ex = CheckIfArgumentOutOfRange<T>(value, argumentName, minValue);
			if (ex != null) throw ex;
		}
		/// <summary>
		/// Checks to see if the throw falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		public static void ThrowIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue) where T : IComparable
		{
			Exception ex = CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, maxValue);
			if (ex != null) throw ex;
		}
		/// <summary>
		/// Checks to see if the value is less than the supplied minimum value.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="message"></param>
		public static void ThrowIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, String message) where T : IComparable
		{
			Exception ex = CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, message);
			if (ex != null) throw ex;
		}
		/// <summary>
		/// Checks to see if the value falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <param name="message"></param>
		public static void ThrowIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue, String message) where T : IComparable
		{
			// Calls the six-argument check directly with message for both bounds, which gives the
			// same result as the five-argument check.
			Exception ex = CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, maxValue, message, message);
			if (ex != null) throw ex;
		}
		/// <summary>
		/// Checks to see if the value falls outside the supplied range.
		/// </summary>
		/// <typeparam name="?"></typeparam>
		/// <param name="value"></param>
		/// <param name="argumentName"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <param name="minMessage"></param>
		/// <param name="maxMessage"></param>
		public static void ThrowIfArgumentOutOfRange<T>(T value, String argumentName, T minValue, T maxValue, String minMessage, String maxMessage) where T : IComparable
		{
			Exception ex = CheckIfArgumentOutOfRange<T>(value, argumentName, minValue, maxValue, minMessage, maxMessage);
			if (ex != null) throw ex;
		}
		

		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then returns an exception object
		/// so that the calling code can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentStringEmpty(string value, string argumentName)
		{
			return CheckIfArgumentStringEmpty(value, argumentName, null);
		}
		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then returns an exception object
		/// so that the calling code can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		[CLSCompliant(false)]
		public static Exception CheckIfArgumentStringEmpty(ref string value, string argumentName)
		{
			return CheckIfArgumentStringEmpty(ref value, argumentName, null);
		}
		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then returns an exception object
		/// so that the calling code can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static Exception CheckIfArgumentStringEmpty(string value, string argumentName, string message)
		{
			// Null gives ArgumentNullException and whitespace-only gives ArgumentException. The
			// two constructors take argumentName and message in opposite order.
			if (value == null)
			{
				return new ArgumentNullException(argumentName, message);
			}
			// The trimmed copy is only tested, never kept, so the caller's string stays unchanged.
			if (value.Trim().Length <= 0)
			{
				return new ArgumentException(message, argumentName);
			}
            return null;
		}
		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then modifies
		/// the supplied argument to the trimmed version and returns an exception object so that the calling code
		/// can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		[CLSCompliant(false)]
		public static Exception CheckIfArgumentStringEmpty(ref string value, string argumentName, string message)
		{
			if (value == null)
			{
				return new ArgumentNullException(argumentName, message);
			}
			// The caller's variable is replaced by the trimmed text before the empty test, so a
			// whitespace-only argument comes back as an empty string alongside the exception.
			value = value.Trim();
			if (value.Length <= 0)
			{
				return new ArgumentException(message, argumentName);
			}

			return null;
		}

		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then ThrowsIf an exception object so that the calling code
		/// can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string ThrowIfArgumentStringEmpty(string value, string argumentName)
		{
			// value is a copy here, so ref only updates this local. The trimmed text reaches the
			// caller only through the return value.
			Exception ex = CheckIfArgumentStringEmpty(ref value, argumentName, null);
			if (ex != null) throw ex;
			return value;
		}
		/// <summary>
		/// Checks to see if the value is either null or empty (after trim has been executed on it), then ThrowsIf an exception object
		/// so that the calling code can determine what to do with it.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static string ThrowIfArgumentStringEmpty(string value, string argumentName, string message)
		{
			// As above, callers must use the returned string to get the trimmed text.
			Exception ex = CheckIfArgumentStringEmpty(ref value, argumentName, message);
			if (ex != null) throw ex;
			return value;
		}		
	}
}
