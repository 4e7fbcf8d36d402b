/*
 * Builds byte frames that program a device over a Bluetooth LE write characteristic, and parses
 * the notifications and version replies it sends back. Most frames share a 7-byte header: a
 * command byte, two more bytes, an ID byte, a big-endian 16-bit total length, and a subcommand
 * byte. Record-carrying frames then append one 6-byte record per entry of a static XMLDocument
 * array. Every frame goes out through BluetoothLEClass. The version parser writes the SerialNumber
 * and ModelNumber static fields on BluetoothLEClass, and lookup helpers map a ushort code to a
 * card name or file path through Constants.
 */
using System.Text;
using System.Threading.Tasks;
using System;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;
using System.IO;
using Buffer = System.Buffer;

namespace GarriNor
{
    internal class Commands
    {
        /// <summary>
        /// Searches Constants.OidCode from the start and returns the CardName entry at the index of
        /// the first match, or null when no code matches. It relies on CardName being index-aligned
        /// with OidCode and at least as long.
        /// </summary>
        public static string? GetCardName(ushort OidCode)
        {
            int m_Idx;
            for (m_Idx = 0; m_Idx < Constants.OidCode.Length; m_Idx++)
            {
                if (OidCode == Constants.OidCode[m_Idx])
                {
                    return Constants.CardName[m_Idx];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first path whose file name has the code as its second '-'-separated part,
        /// e.g. "x-12-y" matches 12, or null if none match. Each name checked must contain a '-'
        /// and a plain ushort in that part, or Split indexing or ushort.Parse throws.
        /// </summary>
        public static string? GetCardFilePath(ushort OidCode)
        {
            foreach (var item in Constants.FileCardCodingCardList)
            {
                var filename = System.IO.Path.GetFileName(item);
                if (OidCode == ushort.Parse(filename.Split("-")[1]))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the notification bytes into an array, which must hold at least 4 bytes, and at
        /// least 10 when byte 3 is 0xC1.
        /// </summary>
        public static ushort[] ReadBuffer(GattValueChangedEventArgs args)
        {
            byte[] m_Data = new byte[args.CharacteristicValue.Length];
            DataReader.FromBuffer(args.CharacteristicValue).ReadBytes(m_Data);

            if (m_Data != null)
            {
                byte IDNumber = m_Data[3];

                // For an ID of 0xC1 the result is {byte 7, bytes 8 and 9 big-endian}, e.g. 0x10
                // and 0x40 give 0x1040. Any other ID returns {0, 0}.
                if (IDNumber == 0xC1)
                {
                    int m_CardColorData = m_Data[7];
                    int m_CardNameData = (m_Data[8] << 8) | m_Data[9];

                    return new ushort[] { (ushort)m_CardColorData, (ushort)m_CardNameData };
                }
            }

            return new ushort[2];
        }
        
        /// <summary>
        /// コーディングを書き込みます
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SetCoding()
        {
            // Total frame size, header included, e.g. 3 records give 7 + 18 = 25, sent as length
            // bytes 0x00 and 0x19.
            var m_DataLength = 7 + (6 * XMLDocument.CodingDataCount);

            Byte[] header = new Byte[] {
                0xA1,
                0x00,
                0x00,
                0xC1,
                (byte)(m_DataLength >> 8),
                (byte)(m_DataLength & 0xFF),
                0x01
                };

            var sendBuf = new Byte[m_DataLength];

            // The header fills bytes 0 to 6, so record i starts at offset 7 + 6i, e.g. i = 2
            // covers bytes 19 to 24.
            Buffer.BlockCopy(header, 0, sendBuf, 0, 7);

            for (int i = 0; i < XMLDocument.CodingDataCount; i++)
            {
                // Only CodingData[0] is checked. When it is null, it becomes the start card with
                // four zero parameters.
                if (XMLDocument.CodingData[0] == null)
                {
                    XMLDocument.CodingData[0] = new ushort[] { Constants.CARD_START, 0, 0, 0, 0 };
                }

                // Field 0 is split into high and low bytes. Fields 1 to 4 keep only their low
                // byte, so values above 255 are truncated.
                sendBuf[7 + (i * 6) + 0] = (byte)(XMLDocument.CodingData[i][0] >> 8 & 0xFF);
                sendBuf[7 + i * 6 + 1] = (byte)(XMLDocument.CodingData[i][0] & 0xFF);
                sendBuf[7 + i * 6 + 2] = (byte)(XMLDocument.CodingData[i][1]);
                sendBuf[7 + i * 6 + 3] = (byte)(XMLDocument.CodingData[i][2]);
                sendBuf[7 + i * 6 + 4] = (byte)(XMLDocument.CodingData[i][3]);
                sendBuf[7 + i * 6 + 5] = (byte)(XMLDocument.CodingData[i][4]);
            }

            // A null WriteCharacteristic, a failed write or any exception all yield false, and
            // exceptions are swallowed here.
            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    if (await BluetoothLEClass.GattWriteCharacteristic(sendBuf))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Button Codingを書き込みます
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SetButtonCoding()
        {
            // Same frame layout and header as SetCoding, but there is no null substitution. Each
            // ButtonCodingData entry below the count must be non-null with at least five elements.
            var m_DataLength = 7 + (6 * XMLDocument.ButtonCodingDataCount);

            Byte[] header = new Byte[] {
                0xA1,
                0x00,
                0x00,
                0xC1,
                (byte)(m_DataLength >> 8),
                (byte)(m_DataLength & 0xFF),
                0x01
                };

            var sendBuf = new Byte[m_DataLength];

            Buffer.BlockCopy(header, 0, sendBuf, 0, 7);

            for (int i = 0; i < XMLDocument.ButtonCodingDataCount; i++)
            {
                sendBuf[7 + (i * 6) + 0] = (byte)(XMLDocument.ButtonCodingData[i][0] >> 8 & 0xFF);
                sendBuf[7 + i * 6 + 1] = (byte)(XMLDocument.ButtonCodingData[i][0] & 0xFF);
                sendBuf[7 + i * 6 + 2] = (byte)(XMLDocument.ButtonCodingData[i][1]);
                sendBuf[7 + i * 6 + 3] = (byte)(XMLDocument.ButtonCodingData[i][2]);
                sendBuf[7 + i * 6 + 4] = (byte)(XMLDocument.ButtonCodingData[i][3]);
                sendBuf[7 + i * 6 + 5] = (byte)(XMLDocument.ButtonCodingData[i][4]);
            }

            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    if (await BluetoothLEClass.GattWriteCharacteristic(sendBuf))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Drawingを書き込みます
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> SetDrawing()
        {
            // Same frame layout and header as SetCoding, filled from DrawingData. Every entry
            // below DrawingDataCount must be non-null.
            var m_DataLength = 7 + 6 * XMLDocument.DrawingDataCount;

            Byte[] header = new Byte[] {
                0xA1,
                0x00,
                0x00,
                0xC1,
                (byte)(m_DataLength >> 8),
                (byte)(m_DataLength & 0xFF),
                0x01
                };

            var sendBuf = new Byte[m_DataLength];

            Buffer.BlockCopy(header, 0, sendBuf, 0, 7);

            for (int i = 0; i < XMLDocument.DrawingDataCount; i++)
            {
                sendBuf[7 + (i * 6) + 0] = (byte)(XMLDocument.DrawingData[i][0] >> 8 & 0xFF);
                sendBuf[7 + i * 6 + 1] = (byte)(XMLDocument.DrawingData[i][0] & 0xFF);
                sendBuf[7 + i * 6 + 2] = (byte)(XMLDocument.DrawingData[i][1]);
                sendBuf[7 + i * 6 + 3] = (byte)(XMLDocument.DrawingData[i][2]);
                sendBuf[7 + i * 6 + 4] = (byte)(XMLDocument.DrawingData[i][3]);
                sendBuf[7 + i * 6 + 5] = (byte)(XMLDocument.DrawingData[i][4]);
            }

            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    if (await BluetoothLEClass.GattWriteCharacteristic(sendBuf))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Functionを書き込みます
        /// </summary>
        /// <param name="FunctionCodingIndex"></param>
        /// <returns></returns>
        public static async Task<bool> SetFunction(ushort FunctionCodingIndex)
        {
            // Length comes from the count of the selected function table. FunctionCodingIndex must
            // be a valid index into both FunctionDataCount and FunctionData.
            var m_DataLength = 7 + (6 * XMLDocument.FunctionDataCount[FunctionCodingIndex]);

            // Index 0 selects subcommand 0xF1 and every other index selects 0xF2. The command byte
            // for function frames is 0xA2.
            var HeaderID = FunctionCodingIndex == 0 ? (byte)0xF1 : (byte)0xF2;

            Byte[] header = new Byte[] {
                0xA2,
                0x00,
                0x00,
                0xC1,
                (byte)(m_DataLength >> 8),
                (byte)(m_DataLength & 0xFF),
                HeaderID
                };

            var sendBuf = new Byte[m_DataLength];

            Buffer.BlockCopy(header, 0, sendBuf, 0, 7);

            // The loop stops one record short of the count, so the final 6-byte slot keeps the
            // zeros from array creation. With a count of 4, records 0 to 2 are written and bytes
            // 25 to 30 stay 0.
            for (int i = 0; i < XMLDocument.FunctionDataCount[FunctionCodingIndex] - 1; i++)
            {
                sendBuf[7 + (i * 6) + 0] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][0] >> 8 & 0xFF);
                sendBuf[7 + i * 6 + 1] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][0] & 0xFF);
                sendBuf[7 + i * 6 + 2] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][1]);
                sendBuf[7 + i * 6 + 3] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][2]);
                sendBuf[7 + i * 6 + 4] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][3]);
                sendBuf[7 + i * 6 + 5] = (byte)(XMLDocument.FunctionData[FunctionCodingIndex][i][4]);
            }

            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    if (await BluetoothLEClass.GattWriteCharacteristic(sendBuf))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static async Task<bool> SetPause()
        {
            // Fixed 7-byte frame with no records. Unlike the record senders, it neither checks
            // WriteCharacteristic nor catches exceptions, so a failing write surfaces to the
            // caller.
            if(await BluetoothLEClass.GattWriteCharacteristic(new Byte[] { 0xA0, 0x00, 0x00, 0xC1, 0x00, 0x07, 0x00 }))
            {
                return true;
            }
            return false;
        }

        public static async Task<bool> SetReboot()
        {
            // Fixed frame with command 0xC0, ID 0xC2 and subcommand 0x02. Its failure handling
            // matches SetPause.
            if(await BluetoothLEClass.GattWriteCharacteristic(new Byte[] { 0xC0, 0x00, 0x00, 0xC2, 0x00, 0x07, 0x02 }))
            {
                return true;
            }
            return false;
        }

        public static int[] MusicNotes = new int[] {
            0x1040,
            0x1041,
            0x1004,
            0x0FC0,
            0x1006,
            0x0FC2,
            0x1008,
            0x0FC4,
            0x0FC6,
            0x100B,
            0x0FC8,
            0x100D,
            0x0FCA,
            0x100F,
            0x0FCC,
            0x0FCE,
            0x1012,
            0x0FD0,
            0x1014,
            0x0FD2,
            0x0FD4,
            };

        public static async Task<bool> SetMusicNote()
        {
            var m_DataLength = 7 + (6 * XMLDocument.MusicDataCount);

            // Bytes 0 and 1 of the music header are both 0xA3, unlike the other record frames.
            Byte[] header = new Byte[] {
                0xA3,
                0xA3,
                0x00,
                0xC1,
                (byte)(m_DataLength >> 8),
                (byte)(m_DataLength & 0xFF),
                0x01
                };

            var sendBuf = new Byte[m_DataLength];

            Buffer.BlockCopy(header, 0, sendBuf, 0, 7);

            for (int i = 0; i < XMLDocument.MusicDataCount; i++)
            {
                var data0 = XMLDocument.MusicData[i][0];
                // Codes in the inclusive range 0x13F6 to 0x13FD, eight values, are sent as 0x0FD3.
                // For example, 0x13F8 goes out as bytes 0x0F, 0xD3, and codes outside the range
                // pass through unchanged.
                if((data0 >= 0x13F6) & (data0 <= 0x13FD))
                {
                    data0 = 0x0FD3;
                }

                sendBuf[7 + (i * 6) + 0] = (byte)(data0 >> 8 & 0xFF);
                sendBuf[7 + i * 6 + 1] = (byte)(data0 & 0xFF);
                sendBuf[7 + i * 6 + 2] = (byte)(XMLDocument.MusicData[i][1]);
                sendBuf[7 + i * 6 + 3] = (byte)(XMLDocument.MusicData[i][2]);
                sendBuf[7 + i * 6 + 4] = (byte)(XMLDocument.MusicData[i][3]);
                sendBuf[7 + i * 6 + 5] = (byte)(XMLDocument.MusicData[i][4]);
            }

            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    if (await BluetoothLEClass.GattWriteCharacteristic(sendBuf))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }

        public static async Task<bool> SetLineTracing(byte Start)
        {
            // The caller's Start byte becomes the subcommand byte 6 of an otherwise fixed frame.
            if(await BluetoothLEClass.GattWriteCharacteristic(new Byte[] { 0xA4, 0x00, 0x00, 0xC1, 0x00, 0x07, Start }))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends through the fast-write path with ID 0xC0. The write result and any exception are
        /// ignored and true is always returned, so callers cannot detect a failed send.
        /// </summary>
        public static async Task<bool> SetPauseToStepper()
        {
            try
            {
                if (BluetoothLEClass.WriteCharacteristic != null)
                {
                    await BluetoothLEClass.GattFastWriteCharacteristic(new Byte[] { 0xA0, 0x00, 0x00, 0xC0, 0x00, 0x07, 0x00 });
                }
            }
            catch (Exception)
            { }
            return true;
        }

        public static async Task<bool> GetVersion()
        {
            // The returned value reports only whether the request was written. The reply is parsed
            // by GattParseGetVersionReceived, which expects the same 0xA1 and 0xB0 bytes.
            if (await BluetoothLEClass.GattWriteCharacteristic(new Byte[] { 0xA1, 0xA2, 0x00, 0xB0, 0x00, 0x07, 0x01 }))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Data must hold at least 7 bytes for the first reads. A false result leaves SerialNumber
        /// and ModelNumber unchanged.
        /// </summary>
        public static bool GattParseGetVersionReceived(byte[] Data)
        {
            byte by = Data[0];
            int IDNumber = Data[3];
            _ = Data[6];
            // The reply is accepted only when it echoes 0xA1 in byte 0 and 0xB0 in byte 3, as sent
            // by GetVersion.
            if (by != 0xA1 || IDNumber != 0xB0)
            {
                return false;
            }
            // The declared length is big-endian in bytes 4 and 5. Any value below 24 rejects the
            // reply, with 9 taking the same false path as the rest.
            int m_DataLength = (Data[4] << 8) + Data[5];
            if (m_DataLength < 24)
            {
                if (m_DataLength == 9)
                {
                    _ = Data[6];
                    return false;
                }
                return false;
            }
            // Bytes 7 to 18, twelve bytes, are decoded as UTF-8 into SerialNumber. Only the first
            // 12 slots of the 20-byte buffer are used.
            byte[] array = new byte[20];
            for (int i = 7; i < 19; i++)
            {
                array[i - 7] = Data[i];
            }
            BluetoothLEClass.SerialNumber = Encoding.UTF8.GetString(array, 0, 12);
            byte[] array2 = new byte[20];
            // Bytes 24 to 29 are decoded but the string is discarded. Data must still hold at
            // least 30 bytes here, whatever the declared length says.
            for (int j = 24; j < 30; j++)
            {
                array2[j - 24] = Data[j];
            }
            Encoding.UTF8.GetString(array2, 0, 6);
            // ModelNumber is rebuilt only when byte 7 is neither 0 nor 255. Its six characters are
            // bytes 7 and 8, '-', bytes 19 and 20, then 'C', or 'D' when bytes 9 and 10 are 'A'
            // and '0'. For example, "AB", "A0" and "12" in those positions give "AB-12D".
            if (Data[7] != 0 && Data[7] != 255)
            {
                byte[] array3 = new byte[20];
                array3[0] = Data[7];
                array3[1] = Data[8];
                array3[2] = (byte)'-';
                array3[3] = Data[19];
                array3[4] = Data[20];
                array3[5] = (byte)'C';
                if (Data[9] == 'A' && Data[10] == '0')
                {
                    array3[5] = (byte)'D';
                }
                BluetoothLEClass.ModelNumber = Encoding.UTF8.GetString(array3, 0, 6);
            }
            // True means the header and length checks passed and SerialNumber was set, even when
            // ModelNumber was left as it was.
            return true;
        }

    }
}
