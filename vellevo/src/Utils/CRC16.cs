/*
 * Computes the 16-bit CRC carried by the YModem packets, using polynomial 0x1021 and a zero
 * starting register. Message bits enter the register one at a time, most significant bit of each
 * byte first, and sixteen zero bits are pushed through at the end so the result is the remainder
 * of the message times x^16.
 */
using System;
using Semver;
using System.Buffers.Binary;

namespace vellevo.Utils
{
    /// <summary>
    /// Functions to calculate the CRC16 code.
    /// </summary>
    public static class CRC16
    {
        /// <summary>
        /// Shifts one message bit into the low end of the register; if the bit pushed out of the
        /// top was 1, the register is reduced by XOR with the polynomial.
        /// </summary>
        private static UInt16 CRC_UpdateCRC16(UInt16 crc_in, UInt16 incr)
        {
            UInt16 MSB = (UInt16)(crc_in >> 15);
            UInt16 ShiftLeft = (UInt16)(crc_in << 1);
            if (incr > 0)
            {
                ShiftLeft++;
            }
            if (MSB > 0)
            {
                var xored = ShiftLeft ^ 4129; // polynomial 0x1021
                return (UInt16)xored;

            }

            return ShiftLeft;
        }
        private static UInt16 CRC_CalcCRC16(byte[] pdata, int size)
        {            
            int arrayIdx = 0;
            UInt16 result = 0;
            while (size > 0)
            {
                byte i = 0x80;
                while (i > 0)
                {
                    // The mask walks 0x80 down to 0x01, so the argument is nonzero exactly when
                    // that bit of the byte is set.
                    result = CRC_UpdateCRC16(result, (ushort)(pdata[arrayIdx] & i));
                    i = (byte)(i >> 1);
                }
                size--;
                arrayIdx++;
            }
            // These sixteen zero bits flush the message through the register; without them the
            // last two bytes would not be fully reduced.
            byte j = 0;
            while (j < 16)
            {
                result = CRC_UpdateCRC16(result, 0);
                j++;
            }
            return result;
        }

        /// <summary>
        /// Returns the two CRC bytes in BitConverter order, low byte first on little-endian hosts;
        /// only the first payloadLength bytes are read.
        /// </summary>
        public static byte[] CRC(byte[] payload, int payloadLength)
        {
           return BitConverter.GetBytes(CRC_CalcCRC16(payload, payloadLength)); // Each time we build a file YModem, the checksum is recalculated
        }

    }
}
