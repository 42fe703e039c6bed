/*
 * Defines the updater's error types: each subclass of UpdaterException fixes its own user-facing
 * message, and the base class can show that message in an error dialog. The serial-port errors
 * come from the port wrapper's exception translation and retry loops. The file errors cover
 * reading the master and slave flash files. cancellationException stands apart from this hierarchy
 * and derives directly from Exception.
 */
using System;
using System.Windows;

namespace MineNo
{
    public class UpdaterException : Exception
    {
        /// <summary>
        /// No subclass changes this, so every error dialog shares the same caption.
        /// </summary>
        private string windowCaption = "Programming Error";

        public UpdaterException(string message) : base(message)
        {
        }

        /// <summary>
        /// Shows Message in a modal WPF message box with one OK button and an error icon, blocking
        /// the calling thread until the user closes it.
        /// </summary>
        public void displayError()
        {
            MessageBox.Show(Message, windowCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }


    /// <summary>
    /// Each subclass passes a fixed constant to the base constructor, so the text is the same on
    /// every throw.
    /// </summary>
    public class SerialPortOpenException : UpdaterException
    {
        private const string errorMessage = "The COM port does not exist or could not be opened.";
        public SerialPortOpenException() : base(errorMessage) { }
    }

    public class SlaveSerialPortUnauthorizedAccessException : UpdaterException
    {
        private const string errorMessage = "Access to the serial port is denied.\nCheck to make sure another application isn't using the serial port.";
        public SlaveSerialPortUnauthorizedAccessException() : base(errorMessage) { }
    }

    public class SlaveSerialPortInvalidOperationException : UpdaterException
    {
        private const string errorMessage = "Attempting to open an already open serial port.";
        public SlaveSerialPortInvalidOperationException() : base(errorMessage) { }
    }

    public class SerialPortFailedToClose : UpdaterException
    {
        private const string errorMessage = "Error while closing the serial port.";
        public SerialPortFailedToClose() : base(errorMessage) { }
    }

    public class SerialReadingFromClosedPort : UpdaterException
    {
        private const string errorMessage = "Attempting to read from a closed serial port.";
        public SerialReadingFromClosedPort() : base(errorMessage) { }
    }

    /// <summary>
    /// Raised when a ReadTo call times out. The serial send routines catch this type to retry, so
    /// it only reaches callers if they read the port directly.
    /// </summary>
    public class SerialTimeoutForAcknowledgement : UpdaterException
    {
        private const string errorMessage = "Timed out waiting for message acknowledgement from the serial port.";
        public SerialTimeoutForAcknowledgement() : base(errorMessage) { }
    }

    public class SerialWriteToClosedPort : UpdaterException
    {
        private const string errorMessage = "Attempting to write to a close serial port.";
        public SerialWriteToClosedPort() : base(errorMessage) { }
    }

    public class SerialWriteTimeoutException : UpdaterException
    {
        private const string errorMessage = "Serial port timed out during a write operation.";
        public SerialWriteTimeoutException() : base(errorMessage) { }
    }

    /// <summary>
    /// Thrown once either send routine has used up its retry allowance, replacing the timeout that
    /// caused the last failure.
    /// </summary>
    public class SerialPortMaxRetriesException : UpdaterException
    {
        private const string errorMessage = "Failed to communicate with serial port after maximum retry attempts.";
        public SerialPortMaxRetriesException() : base(errorMessage) { }
    }

    public class MasterFileRanOutOfReadMemory : UpdaterException
    {
        private const string errorMessage = "Ran out of memory while reading the master flash file.";
        public MasterFileRanOutOfReadMemory() : base(errorMessage) { }
    }

    public class MasterFileIOError : UpdaterException
    {
        private const string errorMessage = "An error occurred while reading the master flash file.";
        public MasterFileIOError() : base(errorMessage) { }
    }

    public class SlaveFileRanOutOfReadMemory : UpdaterException
    {
        private const string errorMessage = "Ran out of memory while reading the slave flash file.";
        public SlaveFileRanOutOfReadMemory() : base(errorMessage) { }
    }

    public class SlaveFileIOError : UpdaterException
    {
        private const string errorMessage = "An error occurred while reading the slave flash file.";
        public SlaveFileIOError() : base(errorMessage) { }
    }

    public class FileUnauthorizedAccess : UpdaterException
    {
        private const string errorMessage = "Don't have the required permission to open the {0} flash file.";
        /// <summary>
        /// The message is built before the base constructor runs, which is why getErrorString has
        /// to be static.
        /// </summary>
        public FileUnauthorizedAccess(FileType type) : base(getErrorString(type)) { }

        private static string getErrorString(FileType type)
        {
            // Only masterFlash gives "master"; every other FileType value gives "slave". Example:
            // masterFlash produces "Don't have the required permission to open the master flash
            // file."
            string fileTypeString = (type == FileType.masterFlash) ? "master" : "slave";
            return String.Format(errorMessage, fileTypeString);
        }
    }

    /// <summary>
    /// Not an UpdaterException, so handlers that catch UpdaterException pass over it. It has no
    /// displayError method, and its Message is the default one supplied by Exception.
    /// </summary>
    public class cancellationException : Exception
    {

    }
}
