using System;
using System.Numerics;

namespace libsarvmono
{
    /// <summary>
    /// One fingerprint of one region of one frame. ID is the region (0 the whole frame, 1-9 the
    /// quadrants, 99 as clsMatcherV4 is asked), IDFrame the frame number from 1, Hash the 64-bit
    /// perceptual hash and Red, Blue, Green the region's colour from 0 to 255.
    /// </summary>
    public class clsHashColor
    {
        public clsHashColor()
        {
        }
        public int ID { get; set; }
        public int IDFrame { get; set; }
        public ulong Hash { get; set; }
        public int Red { get; set; }
        public int Blue { get; set; }
        public int Green { get; set; }

        /// <summary>
        /// Percentage of the 64 bits that are equal: (64 - bits that differ) * 100 / 64.
        /// </summary>
        public static double Similarity(ulong Hash1, ulong Hash2)
        {
            int diferentes = BitOperations.PopCount(Hash1 ^ Hash2);
            return (64 - diferentes) * 100d / 64;
        }

        public static double Similarity(clsHashColor Huella1, clsHashColor Huella2)
        {
            return Similarity(Huella1.Hash, Huella2.Hash);
        }
    }
}
