/*
 * Exception types for the program's error cases: serial-port and GPIB link access, opening hex
 * files, reading EEPROM data, unknown flash sectors and a broken bootloader protocol. All of them
 * derive directly from Exception and add no members. Each offers a message-only constructor and a
 * message-plus-originator constructor, so a caught low-level error can be rethrown under one of
 * these names without losing its cause.
 */
using System;


namespace MineNo
{
    /// <summary>
    /// Because these derive from Exception and not from framework types such as
    /// UnauthorizedAccessException, a catch for the framework type will not catch them. Callers
    /// must catch these exact types or Exception.
    /// </summary>
    public class SlaveGPIBSerialPortUnauthorizedAccessException : Exception
    {
        public SlaveGPIBSerialPortUnauthorizedAccessException(string message) : base(message)
        { }

        /// <summary>
        /// The originator is passed to the base constructor, so it becomes InnerException and keeps
        /// the underlying stack trace and message.
        /// </summary>
        public SlaveGPIBSerialPortUnauthorizedAccessException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SerialPortArgumentException : Exception
    {
        public SerialPortArgumentException(string message) : base(message)
        { }

        public SerialPortArgumentException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SerialPortArgumentOutOfRangeException : Exception
    {
        public SerialPortArgumentOutOfRangeException(string message) : base(message)
        { }

        public SerialPortArgumentOutOfRangeException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SerialPortIOException : Exception
    {
        public SerialPortIOException(string message) : base(message)
        { }

        public SerialPortIOException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SlaveGPIBSerialPortInvalidOperationException : Exception
    {
        public SlaveGPIBSerialPortInvalidOperationException(string message) : base(message)
        { }

        public SlaveGPIBSerialPortInvalidOperationException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SerialPortTimeoutException : Exception
    {
        public SerialPortTimeoutException(string message) : base(message)
        { }

        public SerialPortTimeoutException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class SerialPortArgumentNullException : Exception
    {
        public SerialPortArgumentNullException(string message) : base(message)
        { }

        public SerialPortArgumentNullException(string message, System.Exception originator) : base(message, originator)
        { }

    }

    /// <summary>
    /// The hex-file group mirrors the file-system failures that can occur when opening a hex file
    /// by path.
    /// </summary>
    public class HexFileSecurityException : Exception
    {
        public HexFileSecurityException(string message) : base(message)
        { }

        public HexFileSecurityException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class HexFileFileNotFoundException : Exception
    {
        public HexFileFileNotFoundException(string message) : base(message)
        { }

        public HexFileFileNotFoundException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class HexFileUnauthorizedAccessException : Exception
    {
        public HexFileUnauthorizedAccessException(string message) : base(message)
        { }

        public HexFileUnauthorizedAccessException(string message, System.Exception originator) : base(message, originator)
        { }

    }
    public class HexFileDirectoryNotFoundException : Exception
    {
        public HexFileDirectoryNotFoundException(string message) : base(message)
        { }

        public HexFileDirectoryNotFoundException(string message, System.Exception originator) : base(message, originator)
        { }

    }

    /// <summary>
    /// This type and UnknownFlashSector lack the Exception suffix, but they are still ordinary
    /// Exception subclasses.
    /// </summary>
    public class UnableToReadEepromData : Exception
    {
        public UnableToReadEepromData(string message) : base(message)
        { }

        public UnableToReadEepromData(string message, System.Exception originator) : base(message, originator)
        { }

    }

    public class UnknownFlashSector : Exception
    {
        private const string default_error = "Unkown flash sector";

        /// <summary>
        /// With the optional parameter, new UnknownFlashSector() with no arguments uses
        /// default_error as its message.
        /// </summary>
        public UnknownFlashSector(string message = default_error) : base(message)

        { }

        /// <summary>
        /// The two-argument overload has no default, so a message must be supplied whenever an
        /// inner exception is attached.
        /// </summary>
        public UnknownFlashSector(string message, System.Exception originator) : base(message, originator)
        { }

    }

    public class SSTBootloaderProtocolException : Exception
    {
        private const string default_error = "SST Bootloader Protocol Broken";

        /// <summary>
        /// As with UnknownFlashSector, calling this constructor with no arguments falls back to
        /// default_error.
        /// </summary>
        public SSTBootloaderProtocolException(string message = default_error) : base(message)

        { }

        public SSTBootloaderProtocolException(string message, System.Exception originator) : base(message, originator)
        { }

    }

}
