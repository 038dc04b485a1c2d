/*
 * Decodes raw actuator readings into values for display. It reads channel numbers from names,
 * direction, end-of-stroke and error flags from two status-word layouts, a millimetre position,
 * and a per-channel error test. GetDirectionStatus and GetPJ2DirectionStatus each pack bit fields
 * of a status word into a StatusChanel flag set. GetDirection then reduces such a set to one
 * DirectionStatus by a fixed priority order. GetActiveChannels turns the globally activated
 * channel enum values into channel numbers, and all members are static with no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.MVP;
using RenviNix.Tabs.Actuators;
using Calvoro.CB.SDT.SDK.Controls;

namespace RenviNix.Helpers
{
    public static class ActuatorDataHelper
    {
        /// <summary>
        /// Reads the number after a "Ch" prefix: "Ch12" gives 12, "Ch3x" gives 3. Any other name
        /// gives 0, and a name shorter than three characters throws on Substring.
        /// </summary>
        public static uint GetActuatorNum(string name)
        {
            uint num = 0;
            if(name.StartsWith("Ch"))
            {
                // When both parses fail, TryParse sets num to 0, so a name such as "Chx" returns
                // 0.
                if(!uint.TryParse(name.Substring(2, Math.Min(2, name.Length - 2)), out num))
                    uint.TryParse(name.Substring(2, 1), out num);
            }
            return num;
        }

        /// <summary>
        /// Layout with direction in bits 0-1, end-of-stroke or error state in bits 2-3 and lost
        /// position in bit 6. Worked example: 0x45 gives direction 1 (OutDirection), state (0x45
        /// &amp; 12) &gt;&gt; 2 = 1 (OutEos), and bit 6 set (LostPosition).
        /// </summary>
        public static StatusChanel GetDirectionStatus(uint value)
        {
            StatusChanel status = StatusChanel.None;

            uint direction = value & 3;
            switch (direction)
            {
                case 1:
                    {
                        status |= StatusChanel.OutDirection;
                        break;
                    }
                case 2:
                    {
                        status |= StatusChanel.InDirection;
                        break;
                    }
                // Direction code 3 adds no flag, unlike code 3 in bits 2-3, which adds Error.
                case 3:
                    {
                        break;
                    }
            }

            uint errorState = (value & 12) >> 2;
            switch (errorState)
            {
                case 1:
                    {
                        status |= StatusChanel.OutEos;
                        break;
                    }
                case 2:
                    {
                        status |= StatusChanel.InEos;
                        break;
                    }
                case 3:
                    {
                        status |= StatusChanel.Error;
                        break;
                    }
            }

            if ( (value & 0x40) == 0x40 )
            {
                status |= StatusChanel.LostPosition;
            }

            return status;
        }


        /// <summary>
        /// Second layout: direction in bits 6-7, end-of-stroke in bits 4-5, lost position in bit 3
        /// and a three-valued error code in bits 0-1. Worked example: 0x9A gives direction 2
        /// (InDirection), end-of-stroke 1 (OutEos), bit 3 set (LostPosition) and error 2 (Error2).
        /// A code of 3 in the direction or end-of-stroke field adds nothing.
        /// </summary>
        public static StatusChanel GetPJ2DirectionStatus(uint value)
        {
            StatusChanel status = StatusChanel.None;

            uint direction = ( value & 0xC0 ) >> 6;
            switch (direction)
            {
                case 1:
                    {
                        status |= StatusChanel.OutDirection;
                        break;
                    }
                case 2:
                    {
                        status |= StatusChanel.InDirection;
                        break;
                    }
            }

            uint errorState = (value & 0x30) >> 4;
            switch (errorState)
            {
                case 1:
                    {
                        status |= StatusChanel.OutEos;
                        break;
                    }
                case 2:
                    {
                        status |= StatusChanel.InEos;
                        break;
                    }
            }

            if ((value & 0x08) == 0x08)
            {
                status |= StatusChanel.LostPosition;
            }

            uint error = value & 3;
            switch (error)
            {
                case 1:
                    {
                        status |= StatusChanel.Error1;
                        break;
                    }
                case 2:
                    {
                        status |= StatusChanel.Error2;
                        break;
                    }
                case 3:
                    {
                        status |= StatusChanel.Error3;
                        break;
                    }
            }

            return status;
        }

        /// <summary>
        /// Takes the last two characters of each activated channel's enum name as its number, and
        /// if they don't parse, only the last character. A name ending "12" gives 12 and one ending
        /// "h3" gives 3. Names with no trailing digit are skipped, and the order follows the
        /// enumeration of SDTGlobal.ActivatedChannels.
        /// </summary>
        internal static  List< uint> GetActiveChannels()
        {
            List< uint> list = new List< uint>();
            foreach (Enum value in SDTGlobal.ActivatedChannels.ToEnumerable())
            {
                int length = value.ToString().Length;
                string enumStr = value.ToString().Substring(length - 2);
                uint enumNum;
                if(uint.TryParse(enumStr,out enumNum))
                {
                    list.Add(enumNum);
                }
                else
                {
                    var enumstr1 = value.ToString().Last().ToString();
                    if (uint.TryParse(enumstr1, out enumNum))
                    {
                        list.Add(enumNum);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The first matching branch wins, so direction flags outrank end-of-stroke flags, which
        /// outrank a lone LostPosition. For example, InDirection | InEos | LostPosition gives
        /// PositionLostIn, not PositionLostEOSIn. A set with none of the tested flags stays None.
        /// </summary>
        public static DirectionStatus GetDirection(StatusChanel status)
        {
            var result = DirectionStatus.None;
            // Exact equality: NoData with no other flag set; NoData combined with a direction
            // falls to the next branches.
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
                if (CheckFlag(status, StatusChanel.LostPosition))
                    result = DirectionStatus.PositionLostIn;
                else
                    result = DirectionStatus.In;
            }
            else if (CheckFlag(status, StatusChanel.OutDirection))
            {
                if (CheckFlag(status, StatusChanel.LostPosition))
                    result = DirectionStatus.PositionLostOut;
                else
                    result = DirectionStatus.Out;
            }
            else if (CheckFlag(status, StatusChanel.InEos))
            {
                if (CheckFlag(status, StatusChanel.LostPosition))
                    result = DirectionStatus.PositionLostEOSIn;
                else
                    result = DirectionStatus.InEos;
            }
            else if (CheckFlag(status, StatusChanel.OutEos))
            {
                if (CheckFlag(status, StatusChanel.LostPosition))
                    result = DirectionStatus.PositionLostEOSOut;
                else
                    result = DirectionStatus.OutEos;
            }
            else if (CheckFlag(status, StatusChanel.LostPosition))
            {
                result = DirectionStatus.PositionLost;
            }

            return result;
        }

        /// <summary>
        /// True only when every bit of flag is also set in status.
        /// </summary>
        private static bool CheckFlag(StatusChanel status, StatusChanel flag)
        {
            return (status & flag) == flag;
        }

        /// <summary>
        /// The low 16 bits are read as a signed value in tenths, then rounded to whole millimetres,
        /// with Math.Round sending halves to the even neighbour. Examples: 0xFFF6 is -10 and gives
        /// -1; 125 is 12.5 and gives 12; 135 gives 14.
        /// </summary>
        public static double ConvertPositionToMM(uint position)
        {
            short currPosition = (short)position;
            return Math.Round((double)currPosition / 10);
        }

        /// <summary>
        /// Actuators 1-4 report an error when bits 2-3 are both set and higher-numbered ones in bits 0-1,
        /// matching the two decoders above.
        /// </summary>
        public static bool GetErrorStatusOnChannel(uint actNum, uint directionStatus)
        {
            // Example: actuator 3 with 0x0C is in error; actuator 5 with 0x0C is not, since its
            // bits 0-1 are clear.
            if ((actNum <= 4 && (directionStatus & 0x0C) == 0x0C) ||
                (actNum > 4 && (directionStatus & 3) != 0x0))
                return true;
            return false;
        }
    }
}
