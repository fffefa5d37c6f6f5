/*
 * Exception used to wrap download, parse and checksum failures with a resource message, offering
 * the three usual ApplicationException constructors.
 */
using System;

namespace Jalmenex.Updater
{
    /// <summary>
    /// Исключительная ситуация.
    /// </summary>
    public class UpdaterException : ApplicationException
    {
        public UpdaterException()
        { }

        public UpdaterException(string message)
            : base(message)
        { }

        public UpdaterException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
