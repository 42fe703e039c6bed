using System;


namespace MineNo
{
    /// <summary>
    ///  Represents errors that occur during firmware rewriting. Occurs when power supply device sends bad response for successful operation completion.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class SerialPortImproperDeviceResponseException : Exception
    {
        #region Constants
        /// <summary>
        /// The text is fixed, because the only constructor takes no message or inner exception.
        /// </summary>
        private const string message = "Power supply failed to respond back with successful completion character";
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPortImproperDeviceResponseException"/> class.
        /// </summary>
        public SerialPortImproperDeviceResponseException() :
            base(message)
        {
        }
        #endregion
    }
}
