namespace CommLayer
{
    /// <summary>
    /// What a request asked for, and how the device answered it.
    /// </summary>
    public enum ReadWriteStatus
    {
        Read,
        Write,
        Success,
        Failed
    }

    /// <summary>
    /// A device's answer to a request.
    /// </summary>
    public class CommunicationMessage
    {
        /// <summary>
        /// The bytes read; the requested length even when the read failed.
        /// </summary>
        public byte[] Data { get; set; }

        public ReadWriteStatus Result { get; set; }
    }
}
