namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    using System;

    /// <summary>
    /// Exception thrown by MqttClient
    /// </summary>
    public class MqttClientException : ApplicationException
    {
        // error code for the exception
        private MqttClientErrorCode errorCode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">Exception error code</param>
        public MqttClientException(MqttClientErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Error code for the exception
        /// </summary>
        public MqttClientErrorCode ErrorCode
        {
            get { return this.errorCode; }
            // The code can be replaced after construction, so a handler may read a value different
            // from the one the exception was thrown with.
            set { this.errorCode = value; }
        }
    }
}
