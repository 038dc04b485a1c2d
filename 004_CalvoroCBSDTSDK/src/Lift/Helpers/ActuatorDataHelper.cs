/*
 * Static helpers that turn raw lift status words and channel names into SDT-side values. Two
 * decoders unpack a status word into combined StatusChanel flags, each using its own bit layout.
 * GetDirection then reduces those flags to a single DirectionStatus by a fixed priority. The
 * remaining helpers parse actuator numbers from names, convert tenths of a millimetre to
 * millimetres, and test the error bits for a channel; the only outside state read is
 * SDTGlobal.ActivatedChannels.
 */
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lift.Helpers
{
    public static class ActuatorDataHelper
    {
        /// <summary>
        /// Getting ordinal number of actuator from channels name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static uint GetActuatorNum(string name)
        {
            uint actNum = 0;
            // Only the third character is parsed, so "Ch3" and "Ch37" both yield 3. Without the
            // "Ch" prefix, or when that character is not a digit, the result stays 0.
            if (name.StartsWith("Ch")) uint.TryParse(name.Substring(2, 1), out actNum);
            return actNum;
        }

        /// <summary>
        /// Convert Direction status from Lift to SDT
        /// </summary>
        /// <param name="value">Direction status from LIFT</param>
        /// <returns>Enum StatusChanel</returns>
        public static StatusChanel GetDirectionStatus(uint value)
        {
            var status = StatusChanel.None;

            // Bits 1-0 hold the direction: 01 is out and 10 is in, while 11 and 00 add no
            // direction flag. For example, value 0b0110 gives direction 10, which is InDirection.
            uint direction = value & 0b00000011;
            switch (direction)
            {
                case 0b00000001:
                    status |= StatusChanel.OutDirection;
                    break;

                case 0b00000010:
                    status |= StatusChanel.InDirection;
                    break;

                case 0b00000011:
                    break;

                default:
                    break;
            }

            // Bits 3-2 hold the end-of-stroke state, and 11 in this field is reported as Error.
            // For example, 0b00001100 gives eos 3, which adds Error.
            uint eos = (value & 0b00001100) >> 2;
            switch (eos)
            {
                case 0b00000001:
                    status |= StatusChanel.OutEos;
                    break;

                case 0b00000010:
                    status |= StatusChanel.InEos;
                    break;

                case 0b11:
                    status |= StatusChanel.Error;
                    break;

                default:
                    break;
            }

            if ((value & 0b01000000) == 0b01000000)
            {
                status |= StatusChanel.LostPosition;
            }

            return status;
        }

        /// <summary>
        /// Decodes the PJ2 layout: direction in bits 7-6, end of stroke in bits 5-4, lost position
        /// in bit 3 and an error code in bits 1-0. For example, 0b10001001 yields InDirection,
        /// LostPosition and Error1.
        /// </summary>
        public static StatusChanel GetPJ2DirectionStatus(uint value)
        {
            StatusChanel status = StatusChanel.None;

            uint direction = (value & 0b11000000) >> 6;
            switch (direction)
            {
                case 0b01:
                    status |= StatusChanel.OutDirection;
                    break;

                case 0b10:
                    status |= StatusChanel.InDirection;
                    break;
            }

            uint eos = (value & 0b00110000) >> 4;
            switch (eos)
            {
                case 0b01:
                    status |= StatusChanel.OutEos;
                    break;

                case 0b10:
                    status |= StatusChanel.InEos;
                    break;
            }

            if ((value & 0b00001000) == 0b00001000)
            {
                status |= StatusChanel.LostPosition;
            }

            // Unlike GetDirectionStatus, a value of 11 in the end-of-stroke field adds nothing
            // here; errors come only from this two-bit code, mapped to Error1-Error3.
            uint error = (value & 0b11);
            switch (error)
            {
                case 0b01:
                    status |= StatusChanel.Error1;
                    break;

                case 0b10:
                    status |= StatusChanel.Error2;
                    break;

                case 0b11:
                    status |= StatusChanel.Error3;
                    break;
            }

            return status;
        }

        internal static List<uint> GetActiveChannels()
        {
            List<uint> activeChannels = new List<uint>();
            // Each enum name yielded for the activated channels should end in its number. The last
            // two characters are tried first so that two-digit channels parse: "Ch12" gives 12,
            // while "Ch5" fails on "h5" and falls back to "5". Names with no trailing digit are
            // skipped.
            foreach (Enum item in SDTGlobal.ToEnumerable(SDTGlobal.ActivatedChannels))
            {
                int lenght = item.ToString().Length;

                string actuatorNum = item.ToString().Substring(lenght - 2);
                uint convert = 0;
                if (uint.TryParse(actuatorNum, out convert))
                {
                    activeChannels.Add(convert);
                }
                else
                {
                    string item2 = item.ToString().Last().ToString();
                    if (uint.TryParse(item2, out convert))
                    {
                        activeChannels.Add(convert);
                    }
                }
            }
            return activeChannels;
        }

        /// <summary>
        /// Convert Direction status from Lift to SDT
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static DirectionStatus GetDirection(StatusChanel status)
        {
            DirectionStatus result = DirectionStatus.None;
            // An exact NoData match wins first, then NoData combined with a direction. After that,
            // direction outranks end of stroke, which outranks bare LostPosition, and LostPosition
            // turns each case into its PositionLost variant. For example,
            // InDirection|InEos|LostPosition gives PositionLostIn.
            if (status == StatusChanel.NoData)
            {
                result = DirectionStatus.NoData;
            }
            else if (CheckFlag(status, StatusChanel.InDirection) && CheckFlag(status, StatusChanel.NoData))
            {
                result = DirectionStatus.NoDataIn;
            }
            else if (CheckFlag(status, StatusChanel.OutDirection) && CheckFlag(status, StatusChanel.NoData))
            {
                result = DirectionStatus.NoDataOut;
            }
            else if (CheckFlag(status, StatusChanel.InDirection))
            {
                if (CheckFlag(status, StatusChanel.LostPosition)) result = DirectionStatus.PositionLostIn;
                else result = DirectionStatus.In;
            }
            else if (CheckFlag(status, StatusChanel.OutDirection))
            {
                if (CheckFlag(status, StatusChanel.LostPosition)) result = DirectionStatus.PositionLostOut;
                else result = DirectionStatus.Out;
            }
            else if(CheckFlag(status, StatusChanel.InEos))
            {
                if (CheckFlag(status, StatusChanel.LostPosition)) result = DirectionStatus.PositionLostEOSIn;
                else result = DirectionStatus.InEos;
            }
            else if (CheckFlag(status, StatusChanel.OutEos))
            {
                if (CheckFlag(status, StatusChanel.LostPosition)) result = DirectionStatus.PositionLostEOSOut;
                else result = DirectionStatus.OutEos;
            }
            else if(CheckFlag(status, StatusChanel.LostPosition))
            {
                result = DirectionStatus.PositionLost;
            }
            return result;
        }

        private static bool CheckFlag(StatusChanel status, StatusChanel flag)
        {
            // True only when every bit of flag is also set in status.
            return (status & flag) == flag;
        }

        /// <summary>
        /// Convert argument units mm/10 to mm
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static double ConvertPositionToMM(uint position)
        {
            // The cast keeps the low 16 bits as a signed value, so 0xFFF6 becomes -10 and yields
            // -1 mm. Math.Round uses banker's rounding: 1234 gives 123, and 125 gives 12.
            short convert = (short)position;
            return Math.Round(convert / 10.0);
        }

        /// <summary>
        /// For channels up to 4, this matches the Error case of GetDirectionStatus. Above 4, any
        /// nonzero value in bits 1-0 counts, which is the same field GetPJ2DirectionStatus maps to
        /// Error1-Error3. For example, channel 6 with 0b01 returns true.
        /// </summary>
        public static bool GetErrorStatusOnChannel(uint actNum, uint directionStatus)
        {
            // Channels up to 4, including 0, report an error when bits 3-2 are both set. Higher channels test bits 1-0.
            if ((actNum <= 4 && (directionStatus & 0b00001100) == 0b00001100) || (actNum > 4 && ((directionStatus & 0b00000011) != 0))) return true;
            else return false;
        }
    }
}
