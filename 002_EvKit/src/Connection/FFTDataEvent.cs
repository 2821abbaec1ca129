/*
 * Event arguments that carry one array of complex values in FFT_DATA.
 */
using System;
using System.Numerics;

namespace Connection
{
    public class FFTDataEvent : EventArgs
    {
        public Complex[] FFT_DATA { get; set; }
    }
}
