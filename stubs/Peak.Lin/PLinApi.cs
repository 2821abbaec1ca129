// Stand-in for PEAK's PLIN-API (Peak.Lin), the driver interface of the PLIN-USB LIN adapter,
// which is not served here. The adapter is a device: this stand-in holds only the types that
// EvKit's LIN code uses, and no adapter is ever present.
namespace Peak.Lin
{
    /// <summary>The checksum model of a LIN frame.</summary>
    public enum TLINChecksumType : byte
    {
        /// <summary>Checksum over the protected identifier and the data (LIN 2.x).</summary>
        cstEnhanced = 2
    }
}
