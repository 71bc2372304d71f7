/*
 * Holds firmware block header fields, a buffer of text lines kept in a temp file, and static
 * helpers that decode and build S-records. ParseHeader reads a hex-text header made of an 8-digit
 * magic word and an 8-digit record count, then one entry per record: a packed info word, three
 * 8-digit lengths and two 24-digit ASCII-hex text fields, each becoming an NSR.
 * BlocktoAsciiHexArray packs a Block back into the same layout. FileData writes every added line
 * to its own temp file, and enumeration or WriteToFile seeks that same stream back to the start,
 * so reading and writing share one stream position. The Make* helpers build S0 and S3 records,
 * with checksums from GetCheckSumHex, and StripSRecord and GetAddress take records apart.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;

namespace FirmwareGenerator
{
    /// <summary>
    /// Header of one block as decoded by ParseHeader and re-encoded by BlocktoAsciiHexArray.
    /// </summary>
    public class Block
    {
        //Length Fields
        public int CompressedDataLength;
        public int UnCompressedDataLength;
        public int BlockByteLength;
        public int BlockBytesWritten;

        //Header Fields
        public int DataFormat;
        /// <summary>
        /// In the packed info word, BlockType is bits 24–31, SoftwareID bits 8–23, HardwareID bits
        /// 2–7 and DataFormat bits 0–1.
        /// </summary>
        public int BlockType;
        public int SoftwareID;
        public int HardwareID;
        public string FileName;
        /// <summary>
        /// ParseHeader reads this field and ReservedData from 24 hex digits, which is 12
        /// characters; BlocktoAsciiHexArray writes their UTF-8 bytes unpadded, so the layout only
        /// round-trips when each holds 12 single-byte characters.
        /// </summary>
        public string SoftwareVersion;
        public string ReservedData;
    }

    /// <summary>
    /// Keeps lines on disk, not in memory; the one FileStream serves the writer and every reader.
    /// </summary>
    public class FileData:System.Collections.IEnumerable
    {
        public string fileName;
        public FileStream filestream;
        public StreamWriter writer;
        public StreamReader reader;

        /// <summary>
        /// Counts Add calls, not lines: a byte-array Add may write several lines or part of one.
        /// </summary>
        public int Count;

        public FileData()
        {
            FileMode mode;

            // The directory is created if absent, and the GUID name gives each instance a new
            // file.
            var path = @"C:\ProgramData\Velrara\FirmwareTools\TempFileProcessingDirectory";
            Directory.CreateDirectory(path);
            fileName = path + "\\" + string.Format("{0}.txt", Guid.NewGuid());

            // A fresh GUID name normally does not exist yet, so Create is the usual mode.
            if (File.Exists(fileName))
            {
                mode = FileMode.Append;
            }
            else
            {
                mode = FileMode.Create;
            }

            // ReadWrite access lets GetEnumerator and WriteToFile read back through this same
            // stream.
            filestream = new FileStream(fileName, mode, FileAccess.ReadWrite, FileShare.ReadWrite);
            // Default encoding here matches the readers in GetEnumerator and WriteToFile, so lines
            // read back unchanged.
            writer = new StreamWriter(filestream, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Runs at garbage collection, so the temp file lasts as long as the object is reachable;
        /// an error from Close is ignored and the file is still deleted.
        /// </summary>
        ~FileData()
        {
            try
            {
                filestream.Close();
            }
            catch (Exception) { }

            if( File.Exists(fileName) )
                File.Delete(fileName);

        }

        /// <summary>
        /// Reopens the temp file after Close, starting at position 0, so later Adds write from the
        /// start of the file; on failure only a message is printed and the old fields stay.
        /// </summary>
        public void Open()
        {
            try
            {
                filestream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                writer = new StreamWriter(filestream, System.Text.Encoding.Default);
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to Open filestream");
            }
        }

        /// <summary>
        /// Only the stream is closed; the writer was flushed after each Add, so no text is lost,
        /// but Add and enumeration need Open first.
        /// </summary>
        public void Close()
        {
            try
            {
                filestream.Close();
            }
            catch (Exception)
            {
                Console.WriteLine("Filestream already closed");
            }

            
        }

        public void Add(string srecord)
        {
            Count++;
            // Flushing each line puts it in the file before any enumeration seeks and reads the
            // shared stream.
            writer.WriteLine(srecord);
            writer.Flush();
        }

        public void Add(byte[] srecord)
        {
            Count++;
            // No line end is appended, so the bytes must carry their own, as StrToByteArray's CR
            // LF does.
            string s = System.Text.Encoding.Default.GetString(srecord);
            writer.Write(s);
            writer.Flush();
        }

        public System.Collections.Generic.IEnumerator<string> GetEnumerator()
        {
            // Reading moves the stream position the writer also uses; a full pass leaves it at the
            // end of the file.
            filestream.Seek(0, System.IO.SeekOrigin.Begin);
            // This reader is not disposed, since disposing it would close the shared stream.
            StreamReader reader = new StreamReader(filestream, System.Text.Encoding.Default);
            string line;
            while ((line = reader.ReadLine()) != null)
                yield return line;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void AddRange(FileData data)
        {
            // Each line is written again with WriteLine, so Count grows by the number of lines
            // read.
            foreach (string s in data)
            {
                Add(s);
            }
        }

        public void AddRange(string[] data)
        {

            foreach (string s in data)
                Add(s);
        }

        /// <summary>
        /// Replaces the target file. The buffer is read with the Default encoding and written as
        /// UTF-8 without a BOM.
        /// </summary>
        public void WriteToFile(string filename)
        {

            //UTF8Encoding(false) does not add the EF BB BF byte order mark (BOM) to the output
            filestream.Seek(0, System.IO.SeekOrigin.Begin);
            UTF8Encoding noBOM = new UTF8Encoding(false);
            StreamReader reader = new StreamReader(filestream, System.Text.Encoding.Default);
            // Passing false truncates any existing target file.
            StreamWriter writer = new StreamWriter(filename, false, noBOM);
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                writer.WriteLine(line);
            }
            // Only the output writer is closed; closing the reader would close the temp file's
            // stream.
            writer.Close();
        }
    }

    /// <summary>
    /// One block: its decoded header plus its S-record lines, each NSR owning its own temp file.
    /// </summary>
    public class NSR
    {
        public Block Header;
        public FileData Srecords;

        public NSR()
        {
            Header = new Block();
            Srecords = new FileData();
        }

        public string FileName
        {
            get { return Header.FileName; }
            set { Header.FileName = value; }
        }

        public int SoftwareID
        {
            get { return Header.SoftwareID; }
            set { }
        }

        public string SoftwareVersionGet()
        {
            return Header.SoftwareVersion;
        }

        public string SoftwareIdAsString()
        {
            // X8 gives eight upper-case hex digits, e.g. 0x1234 becomes "00001234".
            return Header.SoftwareID.ToString("X8");
        }

        public string HardwareIdAsString()
        {
            return Header.HardwareID.ToString("X8");
        }

        public int BlockType
        {
            get { return Header.BlockType; }
            set { Header.BlockType = value; }
        }

        public string ReserveDataGet()
        {
            return Header.ReservedData;
        }
    }

    public class SupportFunctions
    {
        /// <summary>
        /// Matches ParseHeader's character counts: 16 = magic plus count (8 + 8), and 80 per record
        /// = four 8-digit words plus two 24-digit text fields.
        /// </summary>
        public const int HEADER_SIZE = 16;
        public const int BLOCK_HEADER_SIZE = 80;

        /// <summary>
        /// Cuts the first length characters off s and parses them as hex, e.g. "01010102…" with 8
        /// yields 0x01010102 and leaves the rest; eight digits from 80000000 up parse as negative
        /// ints.
        /// </summary>
        public static int RemoveLengthReturnInt(ref string s, int length)
        {
            string ret = s.Substring(0, length);
            s = s.Remove(0, length);

            return Int32.Parse(ret, System.Globalization.NumberStyles.HexNumber);
        }


        /// <summary>
        /// Header is consumed front to back; the result is appended to _nsrs without clearing it,
        /// and too short a string throws from Substring.
        /// </summary>
        public static void ParseHeader(ref System.Collections.Generic.List<NSR> _nsrs, string Header, bool consoleApp)
        {

            if (_nsrs == null)
                throw new System.SystemException("NULL NSR LIST PASSED INTO FUNCTION PARSE HEADER");
            //**************************************************************************
            //HEADER MUST BE 01 01 01 02 as bytes
            int hdr = RemoveLengthReturnInt(ref Header, 8);
            if (hdr != 0x01010102)
            {
                string strErr = "INVALID FILE FORMAT";
                // A console caller ends the process with exit code 1; otherwise a message box is
                // shown and an exception thrown.
                if (consoleApp)
                {
                    Console.WriteLine("");
                    Console.WriteLine(strErr);
                    Environment.Exit(1);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(strErr);
                    throw new SystemException(strErr);
                }
            }
            //**************************************************************************
            ///Decode the number of NSR Records
            int NSR_Count = RemoveLengthReturnInt(ref Header, 8);
            //**************************************************************************
            //Setup Temps for info about the NSR
            for (int i = 0; i < NSR_Count; i++)
            {

                NSR nsr = new NSR();
                // Example: info 0x0112340D gives BlockType 0x01, SoftwareID 0x1234, HardwareID
                // (0x0C >> 2) = 3 and DataFormat 1.
                int info = (RemoveLengthReturnInt(ref Header, 8));
                // 0xFF000000 is a uint, so this AND is done as long and keeps the top byte
                // positive even when info is negative, e.g. 0xFF… gives 255.
                nsr.Header.BlockType = (int)((info & 0xFF000000) >> 24);
                nsr.Header.SoftwareID = ((info & 0x00FFFF00) >> 8);
                nsr.Header.HardwareID = ((info & 0x000000FC) >> 2);
                nsr.Header.DataFormat = (info & 0x00000003);

                //**************************************************************************
                //Decode and store in temp var, the Compressed Data Length
                nsr.Header.CompressedDataLength = RemoveLengthReturnInt(ref Header, 8);
                //**************************************************************************
                //Decode and store in temp var, the Uncompressed Data Length
                nsr.Header.UnCompressedDataLength = RemoveLengthReturnInt(ref Header, 8);
                //**************************************************************************
                //Decode and store in temp var, the Total Byte Length
                nsr.Header.BlockByteLength = RemoveLengthReturnInt(ref Header, 8);
                //**************************************************************************    
                //Decode and store in temp var, the Software Version Field
                nsr.Header.SoftwareVersion = SupportFunctions.AsciiHexToAscii(Header.Substring(0,24));
                // 24 hex digits decode to 12 characters, one per digit pair.
                Header = Header.Remove(0, 24);
                //**************************************************************************  
                //Decode and store in temp var, the Reserved Data Field
                nsr.Header.ReservedData = SupportFunctions.AsciiHexToAscii(Header.Substring(0, 24));
                Header = Header.Remove(0, 24);
                //**************************************************************************
                _nsrs.Add(nsr);              
                //**************************************************************************
            }
        }

        /// <summary>
        /// Returns only the data digits of a record; S1, S2, S5, S9 and any other type throw.
        /// </summary>
        public static string StripSRecord(string s)
        {
            string temp = "";
            if (s.StartsWith("S0"))
            {
                // Comment and S05 records carry no checksum, so only the first 8 characters go;
                // "S0050000FF AB " keeps "FF AB ".
                if (s.Contains("0000FF ") || s.Contains("000005 "))
                    temp = s.Substring(8, s.Length - 8);//Strip of the S, records length byte, address information, and the check sum. THIS S0 is the Comment Record.
                else
                    temp = s.Substring(8, s.Length - 10);//Strip of the S, records length byte, address information, and the check sum
                
            }
            else if (s.StartsWith("S3"))
            {
                // S3 and S7 share the layout type (2), count (2), address (8), so e.g.
                // "S30600001000AA3F" yields "AA".
                temp = s.Substring(12, s.Length - 14);//Strip off the S, records length byte, address information, and the check sum
            }
            else if (s.StartsWith("S7"))
            {
                temp = s.Substring(12, s.Length - 14);//Strip off the S, records length byte, address information, and the check sum
            }
            else
            {
                throw new System.SystemException("ERROR: INVALID SRecord FORMAT.");
            }
            return temp;
        }

        /// <summary>
        /// S0 has a 4-digit address and S3/S7 an 8-digit one; any other type gives -1, and 8-digit
        /// addresses from 80000000 up come back negative.
        /// </summary>
        public static int GetAddress(string Srecord)
        {
            string Address = null;
            if (Srecord.StartsWith("S0"))
            {
                Address = Srecord.Substring(4, 4);
            }
            else if (Srecord.StartsWith("S3"))
            {
                Address = Srecord.Substring(4, 8);
            }
            else if (Srecord.StartsWith("S7"))
            {
                Address = Srecord.Substring(4, 8);
            }

            if (Address != null)
            {
                return Int32.Parse(Address, System.Globalization.NumberStyles.HexNumber);
            }
            return -1;
        }


        static byte GetCheckSum(byte[] b)
        {
            byte check_sum = 0;

            for (int i = 0; i < b.Length; i++)
                check_sum += b[i];

            // One's complement of the byte sum, which wraps mod 256: bytes 05 00 00 give 0xFA.
            check_sum = (byte)(0xFF - check_sum);
            return check_sum;
        }

        public static byte[] StrToByteArray(string str)
        {
            byte[] buffer = new UTF8Encoding().GetBytes(str);
            System.Collections.Generic.List<byte> Bytesstr = new System.Collections.Generic.List<byte>(buffer);

            // CR LF ends the line, which FileData.Add(byte[]) does not add itself.
            Bytesstr.Add(0x0D);
            Bytesstr.Add(0x0A);

            return Bytesstr.ToArray();
        }

        public static byte[] GetCheckSum16Bit(System.Collections.Generic.List<byte> bytes)
        {
            short sum = 0;

            // Reads little-endian word pairs; an odd byte count throws on bytes[i + 1].
            for (int i = 0; i < bytes.Count; i += 2)
            {
                sum += (short)(((bytes[i + 1] << 8) | (bytes[i])) & 0xFFFF);
            }
            // Two's complement, so the words plus the checksum sum to 0 mod 65536: words 1 and 2
            // give 0xFFFD, in machine byte order from BitConverter.
            sum = (short)((0 - sum) & 0xFFFF);
            byte[] checksum = BitConverter.GetBytes(sum);
            return checksum;
        }


        public static byte[] IntToByteArray(int value)
        {
            // Big-endian: 0x01020304 gives 01 02 03 04; ByteArraytoInt reverses it and needs at
            // least four bytes.
            return new byte[4] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)(value) };
        }

        public static int ByteArraytoInt(byte[] value)
        {
            return (value[0] << 24) | (value[1] << 16) | (value[2] << 8) | (value[3]);
        }

        public static int HexStringToInt(string s)
        {
            // Upper-casing first lets one Replace drop both "0x" and "0X", e.g. "0x1A" gives 26.
            return Int32.Parse(s.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.HexNumber);
        }

        public static String BlocktoAsciiHexArray(Block block)
        {
            // Each field is masked to its width, so out-of-range values are cut, e.g. HardwareID
            // 0x41 is stored as 0x01.
            int info = ((block.BlockType & 0xFF) << 24) | ((block.SoftwareID & 0xFFFF) << 8) | ((block.HardwareID & 0x3F)<<2) | (block.DataFormat & 0x03);
            System.Collections.Generic.List<byte> BytesBlock = new System.Collections.Generic.List<byte>();

            BytesBlock.AddRange(IntToByteArray(info));

            BytesBlock.AddRange(IntToByteArray(block.CompressedDataLength));

            BytesBlock.AddRange(IntToByteArray(block.UnCompressedDataLength));
            
            BytesBlock.AddRange(IntToByteArray(block.BlockByteLength));

            
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            // A null SoftwareVersion or ReservedData makes GetBytes throw.
            BytesBlock.AddRange(encoding.GetBytes(block.SoftwareVersion));
            
            BytesBlock.AddRange(encoding.GetBytes(block.ReservedData));
            
            String blockHeader = "";
            for(int i = 0; i < BytesBlock.Count; i++)
            {
                // Two hex digits per byte: the four words give 32 digits before the text fields.
                blockHeader +=  BytesBlock[i].ToString("X2");
            }
            return blockHeader;
        }


        /// <summary>
        /// Builds a checksumless S0 whose count is half the UTF-8 byte length; "AB" becomes "0000FF
        /// AB " (10 bytes) and "S0050000FF AB ".
        /// </summary>
        public static String MakeCommentRecord(String data)
        {
            string SRecord = "0000FF "+data;
            int length = System.Text.Encoding.UTF8.GetBytes(SRecord).Length;
            if ((length & 0x01) == 1)
            {
                SRecord += " ";
                length++;
            }
            byte byteCount = (byte)(length / 2);

            return ("S0" + byteCount.ToString("X2") + SRecord);
        }

        public static String MakeS05Record(String data)
        {
            string SRecord = "000005 " + data;
            // Same as MakeCommentRecord but measured in UTF-16 characters, so non-ASCII data gives
            // a different count.
            if ((SRecord.Length & 0x01) == 1)
            {
                SRecord += " ";
            }
            byte byteCount = (byte)(SRecord.Length / 2);

            return ("S0" + byteCount.ToString("X2") + SRecord);
        }

        public static String MakeS0Record(string data)
        {
            // Count = data bytes + 2 address + 1 checksum; data "4849" gives 05, record
            // "S0050000484969".
            byte ByteCount = (byte)((data.Length/2)+3);
            string d = ByteCount.ToString("X2") + "0000" + data;
            return ("S0" + d + GetCheckSumHex(d));
        }

        public static String MakeSrecord(byte[] HexData,int Address)
        {
            // Count = data + 4 address + 1 checksum and wraps past 255, so at most 250 data bytes
            // fit; {0xAA} at 0x1000 gives "S30600001000AA3F".
            byte ByteCount = (byte)(HexData.Length + 4 + 1);
            string d = "";
            foreach(byte b in HexData)
            {
                d += b.ToString("X2");
            }

            string SRecord = ByteCount.ToString("X2") + Address.ToString("X8") + d;
            SRecord = ("S3" + SRecord + GetCheckSumHex(SRecord));
            return SRecord;
        }

        public static String MakeSrecord(string AsciiHexData, int Address)
        {
            // An odd-length hex string rounds the count down and makes GetCheckSumHex fail.
            byte ByteCount = (byte)((AsciiHexData.Length/2) + 4 + 1);

            string SRecord = ByteCount.ToString("X2") + Address.ToString("X8") + AsciiHexData;
            SRecord = ("S3" + SRecord + GetCheckSumHex(SRecord));
            return SRecord;
        }

        public static String GetCheckSumHex(string s)
        {
            byte ret=0;
            // An odd length prints a message, then the last lone digit makes Substring throw.
            if ((s.Length & 0x01) != 0)
            {
                Console.WriteLine("INVALID SRECORD, Line Length: {0} Record {1}", s.Length, s);
            }
            for (int i = 0; i < s.Length; i += 2)
            {
                ret += byte.Parse(s.Substring(i ,2), System.Globalization.NumberStyles.HexNumber);
            }
            // Pairs are summed mod 256 and complemented: "0600001000AA" sums to 0xC0, giving "3F".
            ret = (byte)(0xFF - ret);
            return ret.ToString("X2");
        }

        public static string AsciiHexToAscii(string s)
        {
            string ret = "";

            // A trailing odd digit is ignored, and values above 0x7F become the matching Latin-1
            // characters.
            for (int i = 0; (i + 1) < s.Length; i += 2)
            {
                int c = Int32.Parse(s.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                ret += ((char)c).ToString();
            }

            return ret;
        }

        public static string AsciiToAsciiHex(string s)
        {
            string ret = "";

            foreach (char c in s)
            {
                // The byte cast drops the high byte of any character above 0xFF; StringToByteArray
                // casts the same way.
                ret +=  ((byte)c).ToString("X2");
            }

            return ret;
        }

        public static byte[] StringToByteArray(string s)
        {
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();

            foreach (char c in s)
            {
                list.Add((byte)c);
            }

            return list.ToArray();
        }

        public static System.Collections.Generic.List<byte> HexString_to_bytes(string s)
        {
            System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();

            // An odd-length string throws on the last lone digit.
            for (int i = 0; i < s.Length; i+=2)
            {
                string b = s.Substring(i, 2);
                list.Add(byte.Parse(b, System.Globalization.NumberStyles.HexNumber));
            }

            return list;
        }
    }
}
