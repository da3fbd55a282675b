/*
 * Builds the exceptions the library throws, each with a fixed English message, so callers write
 * "throw ExFactory.X(...)". Simpler overloads forward to more general ones, ending at the plain
 * exception constructor. Interpolated types print their full name, so typeof(string) reads
 * "System.String".
 */
namespace AndroidCtrl.Internal
{
    public static class ExFactory
    {
        #region Methods (25)

        /// <summary>
        /// ArgumentException takes the message first, while ArgumentNullException and
        /// ArgumentOutOfRangeException take the parameter name first. Every helper here takes the
        /// name first and puts each argument where its constructor expects it.
        /// </summary>
        public static System.ArgumentException Argument(string paramName, string msg)
            => new System.ArgumentException(msg, paramName);
        /// <summary>
        /// The enum value interpolates as its name, so the message reads "The provided None is no
        /// valid value ...".
        /// </summary>
        public static System.ArgumentException ArgumentADBridgeModeNone(string paramName)
            => Argument(paramName, $"The provided {AndroidCtrl.ADB.BridgeMode.None} is no valid value to initialize the {typeof(AndroidCtrl.ADB.ADBridge)}.");
        public static System.ArgumentNullException ArgumentNull(string paramName, string msg)
            => new System.ArgumentNullException(paramName, msg);
        public static System.ArgumentNullException ArgumentNull(string paramName, System.Type paramType)
            => ArgumentNull(paramName, $"The provided {paramType} is null.");
        /// <summary>
        /// Empty strings also get an ArgumentNullException, not a plain ArgumentException, so one
        /// catch covers both cases. For example, an empty kernel path in FastbootClient.Boot yields
        /// "The provided System.String is null or empty."
        /// </summary>
        public static System.ArgumentNullException ArgumentNullOrEmpty(string paramName, System.Type paramType)
            => ArgumentNull(paramName, $"The provided {paramType} is null or empty.");
        public static System.ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string msg)
            => new System.ArgumentOutOfRangeException(paramName, msg);
        /// <summary>
        /// The value is formatted with the invariant culture, so -1 always reads "-1". With
        /// allowedRange "0 to 100", the message becomes "The provided value (-1) is out of range,
        /// the allowed range is 0 to 100."
        /// </summary>
        public static System.ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, long paramValue, string allowedRange)
            => ArgumentOutOfRange(paramName, paramValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), allowedRange);
        public static System.ArgumentOutOfRangeException ArgumentOutOfRange(string paramName, string paramValue, string allowedRange)
            => ArgumentOutOfRange(paramName, $"The provided value ({paramValue}) is out of range, the allowed range is {allowedRange}.");
        /// <summary>
        /// FileNotFoundException takes the message first and the file path second, the reverse of
        /// this helper's order.
        /// </summary>
        public static System.IO.FileNotFoundException FileNotFound(string filePath, string msg)
            => new System.IO.FileNotFoundException(msg, filePath);
        public static System.IO.FileNotFoundException FileNotFound(string filePath)
            => FileNotFound(filePath, "The provided file couldn't be found.");
        public static System.FormatException Format(string msg)
            => new System.FormatException(msg);
        public static System.IndexOutOfRangeException IndexOutOfRange(string paramName)
            => new System.IndexOutOfRangeException($"The provided {paramName} is out of range.");
        public static System.InvalidOperationException InvalidOperation(string msg)
            => new System.InvalidOperationException(msg);
        public static System.InvalidOperationException InvalidOperation(string msg, System.Exception innerException)
            => new System.InvalidOperationException(msg, innerException);
        public static System.IO.IOException IO(string msg)
            => new System.IO.IOException(msg);
        public static System.NotImplementedException NotImplemented(string msg)
            => new System.NotImplementedException(msg);
        public static System.NotImplementedException NotImplementedFeature(System.Type objectType)
            => NotImplemented($"This feature is currently not implemented by {objectType}.");
        public static System.NotSupportedException NotSupported(string msg)
            => new System.NotSupportedException(msg);
        /// <summary>
        /// A null array is joined as an empty one, so no exception is raised while building the
        /// message; ("a", "b") yields "The device doesn't support the a, b feature(s)."
        /// </summary>
        public static System.NotSupportedException NotSupportedFeature(params string[] features)
            => NotSupported($"The device doesn't support the {string.Join(", ", features ?? new string[0])} feature(s).");
        /// <summary>
        /// A null or empty name drops the parenthesised part, so the message names only the type.
        /// The seek and write variants below follow the same pattern.
        /// </summary>
        public static System.NotSupportedException NotSupportedRead(string paramName, System.Type paramType)
            => string.IsNullOrEmpty(paramName) ?
                NotSupported($"The {paramType} doesn't support reading.") :
                NotSupported($"The {paramType} ({paramName}) doesn't support reading.");
        public static System.NotSupportedException NotSupportedSeek(string paramName, System.Type paramType)
            => string.IsNullOrEmpty(paramName) ?
                NotSupported($"The {paramType} doesn't support seeking.") :
                NotSupported($"The {paramType} ({paramName}) doesn't support seeking.");
        public static System.NotSupportedException NotSupportedWrite(string paramName, System.Type paramType)
            => string.IsNullOrEmpty(paramName) ?
                NotSupported($"The {paramType} doesn't support writing.") :
                NotSupported($"The {paramType} ({paramName}) doesn't support writing.");
        public static System.NullReferenceException NullReference(string msg)
            => new System.NullReferenceException(msg);
        public static System.NullReferenceException NullReferenceADBridgeNoClient()
            => NullReference($"Couldn't fetch the {typeof(AndroidCtrl.ADB.IADBClient)}, which is assigned to the provided {typeof(IDeviceInfo)}.");
        /// <summary>
        /// A null object name leaves the exception's message as just msg.
        /// </summary>
        public static System.ObjectDisposedException ObjectDisposed(string msg)
            => new System.ObjectDisposedException(null, msg);

        #endregion Methods
    }
}
