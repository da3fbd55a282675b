/*
 * Builds standard .NET exception objects with uniform English messages. Every method returns the
 * exception rather than throwing it, so callers write throw ExFactory.X(...) and the stack trace
 * starts at the throw site. Overloads that take a Type or a value compose a message and delegate
 * to the plain-message overload of the same kind.
 */
using System;
using System.Globalization;
using System.IO;
using SharedUI.Internal;

namespace SharedUI.Tools
{
    public static class ExFactory
    {
        /// <summary>
        /// The framework constructor takes the message first and the parameter name second, the
        /// reverse of ArgumentNullException and ArgumentOutOfRangeException below, which is why the
        /// arguments are swapped here.
        /// </summary>
        public static ArgumentException Argument(string paramName, string msg)
        {
            return new ArgumentException(msg, paramName);
        }

        public static ArgumentNullException ArgumentNull(string paramName, string msg)
        {
            return new ArgumentNullException(paramName, msg);
        }

        /// <summary>
        /// The Type is interpolated by its full name, so ArgumentNull("window", typeof(Window))
        /// gives "The provided System.Windows.Window is null."
        /// </summary>
        public static ArgumentNullException ArgumentNull(string paramName, Type paramType)
        {
            return ArgumentNull(paramName, $"The provided {paramType} is null.");
        }

        public static ArgumentNullException ArgumentNullOrEmpty(string paramName, Type paramType)
        {
            return ArgumentNull(paramName, $"The provided {paramType} is null or empty.");
        }

        public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string msg)
        {
            return new ArgumentOutOfRangeException(paramName, msg);
        }

        /// <summary>
        /// The invariant culture keeps the value text, such as the minus sign, independent of the
        /// user's locale. ArgumentOutOfRange("count", -5, "0 to 10") yields "The provided value
        /// (-5) is out of range, the allowed range is 0 to 10."
        /// </summary>
        public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, long paramValue, string allowedRange)
        {
            return ArgumentOutOfRange(paramName, paramValue.ToString(CultureInfo.InvariantCulture), allowedRange);
        }

        public static ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string paramValue, string allowedRange)
        {
            return ArgumentOutOfRange(paramName, $"The provided value ({paramValue}) is out of range, the allowed range is {allowedRange}.");
        }

        /// <summary>
        /// FileNotFoundException takes the message first and the path second, and the path becomes
        /// its FileName property.
        /// </summary>
        public static FileNotFoundException FileNotFound(string filePath, string msg)
        {
            return new FileNotFoundException(msg, filePath);
        }

        public static FileNotFoundException FileNotFound(string filePath)
        {
            return FileNotFound(filePath, "The provided file couldn't be found.");
        }

        public static FormatException Format(string msg)
        {
            return new FormatException(msg);
        }

        /// <summary>
        /// The name only fills the message, because IndexOutOfRangeException has no parameter-name
        /// property.
        /// </summary>
        public static IndexOutOfRangeException IndexOutOfRange(string paramName)
        {
            return new IndexOutOfRangeException("The provided " + paramName + " is out of range.");
        }

        public static InvalidOperationException InvalidOperation(string msg)
        {
            return new InvalidOperationException(msg);
        }

        public static IOException IO(string msg)
        {
            return new IOException(msg);
        }

        public static NotImplementedException NotImplemented(string msg)
        {
            return new NotImplementedException(msg);
        }

        public static NotImplementedException NotImplementedFeature(Type objectType)
        {
            return NotImplemented($"This feature is currently not implemented by {objectType}.");
        }

        public static NotSupportedException NotSupported(string msg)
        {
            return new NotSupportedException(msg);
        }

        /// <summary>
        /// A null or empty paramName drops the part in brackets, giving for example "The
        /// System.IO.Stream doesn't support reading."; the seek and write variants follow the same
        /// pattern.
        /// </summary>
        public static NotSupportedException NotSupportedRead(string paramName, Type paramType)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return NotSupported($"The {paramType} doesn't support reading.");
            }
            return NotSupported($"The {paramType} ({paramName}) doesn't support reading.");
        }

        public static NotSupportedException NotSupportedSeek(string paramName, Type paramType)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return NotSupported($"The {paramType} doesn't support seeking.");
            }
            return NotSupported($"The {paramType} ({paramName}) doesn't support seeking.");
        }

        public static NotSupportedException NotSupportedWrite(string paramName, Type paramType)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return NotSupported($"The {paramType} doesn't support writing.");
            }
            return NotSupported($"The {paramType} ({paramName}) doesn't support writing.");
        }

        public static NullReferenceException NullReference(string msg)
        {
            return new NullReferenceException(msg);
        }

        public static ObjectDisposedException ObjectDisposed(string msg)
        {
            return new ObjectDisposedException(null, msg);
        }
    }
}
