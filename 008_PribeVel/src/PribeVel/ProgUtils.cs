/*
 * Turns a firmware image file into a flat byte buffer and returns a word-aligned length.
 * ConvertToBin either decodes an Intel HEX file record by record, using Ascii2Hex for every hex
 * digit, or copies a raw file as it is. It then patches a checksum word into the first 32 bytes
 * and, unless told to keep it, blanks a fixed area with FillFlashBufferWithChar. All work goes
 * into the caller's list, which the methods index directly, so the list must be large enough for
 * every offset they touch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvoro.CB.Exceptions;

namespace PribeVel
{
    internal static class ProgUtils
    {
        // maskdefinition:
        const uint LPC_FLASHMASK = 0xFFC00000;

        /// <summary>
        /// A file whose name contains ".hex" (case-sensitive) is decoded as Intel HEX; any other
        /// file is taken as raw binary. The returned length is the highest data end offset, or the
        /// raw file size, rounded up to a multiple of four. The list itself can be longer because
        /// of padding. Throws CommunicationException on a line that does not begin with ':' or on a
        /// linear address outside the first window.
        /// </summary>
        public static int ConvertToBin(string file, bool saveServiceData, ref List<byte> binaryContent)
        {

            int encode = 0;

            FileStream aFile = new FileStream(file, FileMode.Open);
            BinaryReader iFile = new BinaryReader(aFile);
            int length = 0;
            int linearBase = 0;
            int fileLength = (int)aFile.Length;
            // Starting capacity for the decoded image is twice the text size, so a 10,000 byte hex
            // file starts with a 20,000 byte buffer.
            int size = (fileLength * 2);
            byte[] fileData = new byte[fileLength];

            iFile.Read(fileData, 0, fileLength);

            iFile.Close();

            if (file.Contains(".hex"))
            {
                // Gaps that no record writes keep 0xFF. The count includes whatever the list
                // already holds, and data is indexed from the start of the list.
                for (; binaryContent.Count < size;)
                    binaryContent.Add(0xff);

                int address = 0;
                int recordBase = 0;
                int filePtr = 0;
                while (filePtr < fileLength)
                {
                    //ignore return and linefeeds
                    if (fileData[filePtr] == 0x0d)
                    {
                        filePtr++;
                        continue;
                    }

                    if (fileData[filePtr] == 0x0a)
                    {
                        filePtr++;
                        continue;
                    }

                    if (fileData[filePtr] != ':') //missing start-of-record
                    {
                        throw new CommunicationException("Missing start of record (':') wrong byte" + fileData[filePtr], ExceptionSeverity.Error);
                    }
                    filePtr++;
                    // Each field is read as ASCII hex digits, high nibble first; the ':' has
                    // already been skipped.
                    byte reclength = Ascii2Hex(fileData[filePtr++]);
                    reclength <<= 4;
                    reclength |= Ascii2Hex(fileData[filePtr++]);

                    ushort loadoffset = Ascii2Hex(fileData[filePtr++]);
                    loadoffset <<= 4;
                    loadoffset |= Ascii2Hex(fileData[filePtr++]);
                    loadoffset <<= 4;
                    loadoffset |= Ascii2Hex(fileData[filePtr++]);
                    loadoffset <<= 4;
                    loadoffset |= Ascii2Hex(fileData[filePtr++]);

                    // Adds the load offset to the base set by the last address record. For example,
                    // base 0x00010000 with offset 0x0100 gives 0x00010100.
                    address = recordBase + (int)loadoffset;

                    byte rectype = Ascii2Hex(fileData[filePtr++]);
                    rectype <<= 4;
                    rectype |= Ascii2Hex(fileData[filePtr++]);

                    if (rectype == 0) //data record
                    {
                        encode = 1;
                        // Doubles the buffer until the record fits, filling the new part with
                        // 0x00. For example, size 0x8000 and a record ending at offset 0x9000
                        // grows it to 0x10000.
                        while (address + (int)reclength - linearBase > size)
                        {
                            size = size << 1;
                            while (binaryContent.Count < size)
                                binaryContent.Add(0x00);
                        }

                        // Offsets are relative to linearBase, so an image based at 0x1FC00000
                        // starts at index zero.
                        if (address + (int)reclength - linearBase > length)    //keep track of total binary length
                            length = address + (int)reclength - linearBase;

                        for (int i = 0; i < reclength; i++)
                        {
                            byte temp = Ascii2Hex(fileData[filePtr++]);
                            temp <<= 4;
                            temp |= Ascii2Hex(fileData[filePtr++]);

                            binaryContent[address + i - linearBase] = temp;
                        }

                    }
                    else if (rectype == 1)
                    {
                        break; //this is end of file record... stop here
                    }
                    else if (rectype == 2) //extended segment address record
                    {
                        // The first digit replaces address rather than shifting into it, so the
                        // earlier address is dropped. "1000" becomes 0x1000, and the shift by four
                        // below makes a base of 0x10000.
                        for (int i = 0; i < reclength * 2; i++)
                        {
                            address <<= 4;
                            if (i == 0)
                            {
                                address = Ascii2Hex(fileData[filePtr++]);
                            }
                            else
                            {
                                address |= Ascii2Hex(fileData[filePtr++]);
                            }
                        }
                        address <<= 4;
                        recordBase = address;
                    }
                    else if (rectype == 3) //start segment address record (start the execution somewhere else)
                    {
                        for (int i = 0; i < reclength * 2; i++)
                        {
                            address <<= 4;
                            if (i == 0)
                            {
                                address = Ascii2Hex(fileData[filePtr++]);
                            }
                            else
                            {
                                address |= Ascii2Hex(fileData[filePtr++]);
                            }
                        }
                        // recordBase is left untouched, so this record does not move later data.
                        address <<= 8;
                    }
                    else if (rectype == 4) //Linear Address Record
                    {
                        for (int i = 0; i < reclength * 2; i++)
                        {
                            address <<= 4;
                            if (i == 0)
                            {
                                address = Ascii2Hex(fileData[filePtr++]);
                            }
                            else
                            {
                                address |= Ascii2Hex(fileData[filePtr++]);
                            }
                        }

                        // A value of "0001" becomes a base of 0x00010000.
                        address <<= 16;
                        recordBase = address;

                        // Until a data record has been seen, each linear record resets linearBase
                        // to the 4 MB window kept by the mask; 0x1FFF0000 masked gives 0x1FC00000.
                        // After data, a later record must stay in that window.
                        if (encode == 0)
                        {
                            linearBase = (int)(address & LPC_FLASHMASK);
                        }
                        else
                        {
                            if ((address & LPC_FLASHMASK) != linearBase)
                            {
                                throw new CommunicationException("New Extended Linear Address Record [04] out of memory range", ExceptionSeverity.Error);
                            }
                        }
                    }
                    while (fileData[filePtr++] != 0x0A) ;

                }
            }
            else
            {
                binaryContent.AddRange(fileData);
                length = fileLength;
                // The raw image gets (length % 180) + 10 bytes of 0xFF after it, so a 1,000 byte
                // file gets 110.
                for (int i = ((length % 180) + 10); i > 0; i--)
                {
                    binaryContent.Add(0xFF);
                }
            }


            int crcValue;
            crcValue = 0;
            int i2;
            // The checksum needs at least 32 bytes in the list. Bytes 20 to 23 are zeroed first so
            // the old value does not enter the sum.
            for (i2 = 0; i2 < 4; i2++)
            {
                binaryContent[i2 + 20] = 0x00; //erase existing crc first
            }

            // Adds the first 32 bytes as eight little-endian 32-bit words, wrapping on int
            // overflow.
            int pt2 = 0;
            while (pt2 < (32)) //total 32 longword
            {
                crcValue += binaryContent[pt2++];
                crcValue += binaryContent[pt2++] << 8;
                crcValue += binaryContent[pt2++] << 16;
                crcValue += binaryContent[pt2++] << 24;
            }

            // Storing the negated sum little-endian at bytes 20 to 23 makes the eight words add up
            // to zero modulo 2^32.
            crcValue = -crcValue;
            for (int i3 = 0; i3 < 4; i3++)
            {
                binaryContent[i3 + 20] = (byte)(crcValue >> (8 * i3));
            }

            // Rounds up to a whole word, so 1001 becomes 1004; the loop body runs at most once.
            while (length % 4 != 0)
                length = ((length + 3) / 4) * 4;


            // Overwrites bytes 0x1000 to 0x1FFF with 0xFF, so the list must hold at least 0x2000
            // bytes or this throws.
            if (!saveServiceData)
            {
                //clear all service data
                FillFlashBufferWithChar(0x1000, 0x1000, 0xff, binaryContent);
            }

            return length;
        }

        /// <summary>
        /// Maps one ASCII hex digit in either case to a value from 0 to 15. Any other byte yields 0
        /// without an error, so a malformed digit decodes as zero.
        /// </summary>
        public static byte Ascii2Hex(byte c)
        {
            if ((c >= 0x30) && (c <= 0x39))
                return (byte)(c - 0x30);
            else if ((c >= 0x41) && (c <= 0x46))
                return (byte)(c - 0x41 + 10);
            else if ((c >= 0x61) && (c <= 0x66))
                return (byte)(c - 0x61 + 10);
            else
                return 0;
        }

        /// <summary>
        /// Overwrites range items starting at startaddress. It never grows the list, so any index
        /// past its end throws ArgumentOutOfRangeException.
        /// </summary>
        private static void FillFlashBufferWithChar(int startaddress, int range, byte fillChar, List<byte> binaryContent)
        {
            for (int i = 0; i < range; i++)
            {
                binaryContent[startaddress + i] = fillChar;
            }
        }
    }
}
