namespace LorraBex
{
    /// <summary>
    /// Byte link to the bootloader; BootloaderSession talks through it, SerialTransport implements it.
    /// </summary>
    public interface IKxTransportBase
    {
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
        bool IsConnected();
        void Flush();
    }
}
