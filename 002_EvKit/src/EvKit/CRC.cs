namespace EvKit
{
    /// <summary>
    /// The crc object of a board-config part: polynomial, initial value and output XOR as hex
    /// strings ("0x1021"), and whether input bytes and the result are bit-reflected.
    /// </summary>
    public class CRC
    {
        public string Polynomial { get; set; }
        public string Initial_value { get; set; }
        public bool Reflect_input { get; set; }
        public bool Reflect_output { get; set; }
        public string Xor_output { get; set; }
    }
}
