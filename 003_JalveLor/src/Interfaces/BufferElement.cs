namespace JalveLor.Interfaces
{
    /// <summary>
    /// One line of a console buffer.
    /// </summary>
    public class BufferElement
    {
        public string ReceivedMessage { get; set; }
    }
}
