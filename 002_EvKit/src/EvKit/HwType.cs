namespace EvKit
{
    using System.ComponentModel;

    /// <summary>Declare all HW the SW is able to connect to.</summary>
    public enum HWType
    {
        /// <summary>The original IoT device.</summary>
        [Description("Solnoto IoT device")]
        Solnoto_IoT,

        /// <summary>Arduino board.</summary>
        [Description("Arduino board")]
        Arduino,

        /// <summary>Nordic semiconductor NRF?-DK board (NRF51-DK, NRF52-DK etc).</summary>
        [Description("Nordic NRF?-DK board")]
        Nordic_NRF_DK,

        /// <summary>Some unknown device. We probably can't do anythin with this but we need it</summary>
        [Description("Some unknown device")]
        Unknown,
    }
}
