using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ComponentModel;
using System.Security;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.DirectoryServices.AccountManagement;

namespace FirmwareGenerator
{
    /// <summary>
    /// This class support converting from other formats to the format
    /// used to describe firmware in some Velrara bar code products
    /// </summary>
    public class NSR_Support
    {

        /// <summary>
        /// Shared by all instances. It counts hex characters where header blobs are split (0x60 =
        /// 96 characters, 48 bytes per record) but bytes in the binary converters (96 bytes per
        /// record).
        /// </summary>
        private static int _LineLength = 0x60;

        private readonly string temp_pathname = @"c:\ProgramData\HDFirmwareGenerator\";

        private readonly string execute_path;

        #region Constants and Data

        // default width of payload records

        /// <summary>
        /// sets or gets the byte width of the payload records
        /// </summary>
        static public int LINE_LENGTH
        {
            get { return _LineLength; }
            // Setting this changes the record width for every instance at once, including how
            // GenerateHeader rounds EndAddress.
            set { _LineLength = value; }
        }
        /// <summary>
        /// Three ASCII '0' characters follow the length byte in every DAT record, and
        /// CreateFDFromDatFile skips them as part of its four-byte record header.
        /// </summary>
        private readonly byte[] paddingBytes = { 0x30, 0x30, 0x30 };
        private readonly byte[] eolBytes = { 0x0D, 0x0A };		// CrLf  for DAT file

        /// <summary>
        /// Three zero bytes close the DAT file, and the reader sees them as a record of length 0.
        /// </summary>
        private readonly byte[] terminalBytes = new byte[3];	// nulls to end the .dat file
        #endregion

        /// <summary>
        /// Blocks are written in list order, and the FileName= comments follow the same order.
        /// Reading back assigns names by index, so reordering blocks changes which name each one
        /// gets.
        /// </summary>
        public class FirmwareDetails
        {
            public bool NewFormat;
            public bool includeCreatorDetails;

            /// <summary>
            /// Returns 0 for the new format and -1 for the old, the same offsets TEX_to_NSR and
            /// TXT_to_NSR use.
            /// </summary>
            public int StartAddressGet() 
            {
                // not going to parse StartAddress because it might be expressed in irregular form...
                return (NewFormat == true) ? 0: -1; 
            }

            /// <summary>
            /// This Function extracts the firmware footer and place it at end of the Payload in an NSR_Support.FirmwareDetails
            /// </summary>
            public void FirmwareFooterRelocate() 
            {
                // Only the first footer block is moved. When there is none, fdx ends at
                // Blocks.Count and nothing changes, and a footer that is already last stays put.
                int fdx = 0;
                for (; fdx < Blocks.Count; fdx++) 
                {
                    if (Blocks[fdx].BlockType == FIRMWARE_FOOTER) 
                    {
                        break;
                    }
                }
                if (fdx < Blocks.Count - 1) 
                {
                    // not in last block, so lets move it to last block
                    NSR tFooter = Blocks[fdx];
                    Blocks.RemoveAt(fdx);
                    Blocks.Add(tFooter);
                }     
            }

            public List<NSR> Blocks = new List<NSR>();                // by reference
            public StringList Comments = new StringList();            // by reference
            public String Application = String.Empty;
            public String Configuration = String.Empty;
            public String VID = String.Empty;
            public String PID = String.Empty;
            public String EC_Level = String.Empty;
            public String Interfaces = String.Empty;
            public String EndAddress = String.Empty;
            public String StartAddress = String.Empty;
            public String BPH_ID = String.Empty;
            public String PassThroughModel = String.Empty;
            public String SoftwareID = String.Empty;
            /// <summary>
            /// "0" means no Aladdin PID, and GenerateHeader then leaves out the 04 record.
            /// </summary>
            public String AladdinPID = "0";
            public String SWID = String.Empty;
            /// <summary>
            /// Header line index of the placeholder kept for the HDLFileSize record. It is -1 until
            /// GenerateHeader reserves it and is set only once per FirmwareDetails.
            /// </summary>
            public int s37SizeIndex = -1;

            public string ImageVersion = string.Empty;
        }


        Boolean recordFileSizes = false;
        public Boolean RecordFileSizes
        {
            set { recordFileSizes = value; }
            get { return recordFileSizes; }
        }



        /// <summary>
        /// Blocks of this type get no 031E marker in the old format and don't turn fileEndRecordID
        /// to 02.
        /// </summary>
        const int CONFIG_TYPE = 6;

        /// <summary>
        /// Hex block-type text "D" or "0D" parses to this value.
        /// </summary>
        const int FIRMWARE_FOOTER = 13;

        /// <summary>
        /// constructor that sets up environment to execute native executables
        /// to build compressed firmware images
        /// </summary>
        public NSR_Support() 
        {
            // make the folder that we use for temporary files, if needed
            if (Directory.Exists(temp_pathname) == false)
            {
                // The folder must exist before BIN_to_CFF_to_NSR switches the working directory
                // into it.
                Directory.CreateDirectory(temp_pathname);
            }
           
            execute_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!execute_path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator is kept for locating gzip.exe and gz2fw.exe next to the
                // assembly.
                execute_path += Path.DirectorySeparatorChar;
            }
           
            recordFileSizes = false;
        }

        /// <summary>
        /// This will pad the string input `s` by prepending a space, to make it have a character length of `bytes`.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static string ExpandToBytes(string s, int bytes) 
        {	// would like to have this be file-level-static utility, but unsure of C# conventions...
            // Strings already at or above the width are returned unchanged and never cut. "1.2"
            // padded to 12 becomes nine spaces followed by "1.2".
            while (s.Length < bytes) {
                s = " " + s;
            }
            return s;
        }

        /// <summary>
        /// Examines `fileName` a path to a file with a '.DAT' or '.S37' file extension
        /// and if valid calls one of `CreateFDFromDatFile` or `CreateFDFromS37File`
        /// appropriately.<br/><br/>
        /// For any other extension null is returned.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public FirmwareDetails CreateFDFromFile(string fileName, bool consoleApp)
        {
            FirmwareDetails fd = null;

            // The extension test ignores case, and anything other than .DAT or .S37 returns null.
            string extension = Path.GetExtension(fileName).ToUpper();
            if (extension == ".DAT")
            {
                fd = CreateFDFromDatFile(fileName, consoleApp);
            }
            else if (extension == ".S37")
            {
                fd = CreateFDFromS37File(fileName, consoleApp);
            }

            if (fd != null)
            {
                // Packages read back are marked so the creator details are written again when they
                // are regenerated.
                fd.includeCreatorDetails = true;
            }

            return fd;
        }

        /// <summary>
        /// This will try to open `fileName` as an .dat formatted file, which is copied to make an .s37 formatted file, and finally process the file into
        /// `CreateFDFromS37File`, appropriately.
        /// </summary>
        /// <param name="fileName">the path to the validated .dat formatted file</param>
        /// <param name="consoleApp">indicates if console or Presentation layer should be active upon 'error' condition</param>
        /// <returns></returns>
        private FirmwareDetails CreateFDFromDatFile(string fileName, bool consoleApp)
        {
            FirmwareDetails fd = null;
            string errorString = null;

            // Create .s37 file
            string s37TempFilePath = @"C:\ProgramData\Velrara\FirmwareTools\TempFileProcessingDirectory";
            Directory.CreateDirectory(s37TempFilePath);
            string s37TempFileName = s37TempFilePath + @"\temp.S37";

            try
            {
                // The temporary .S37 path is fixed, so its contents are overwritten on each call.
                using (FileStream destination = new FileStream(s37TempFileName, FileMode.Create, FileAccess.Write))
                {
                    // Open the DAT file to figure out how many bytes we need to chop out
                    using (FileStream source = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // 1024 bytes is more than the largest payload one length byte can
                        // describe, which is 255.
                        byte[] buffer = new byte[1024];

                        // The DAT file starts with eight ASCII hex characters, four for the PID
                        // and four for the EC level, written by DatRecordCreate ahead of the first
                        // record. A prefix that is not hex makes int.Parse throw and ends in the
                        // unknown-problem message.
                        source.Read(buffer, 0, 8);
                        string pidText = "";
                        string ecText = "";
                        pidText += (((char)buffer[0]).ToString());
                        pidText += (((char)buffer[1]).ToString());
                        pidText += (((char)buffer[2]).ToString());
                        pidText += (((char)buffer[3]).ToString());
                        ecText += (((char)buffer[4]).ToString());
                        ecText += (((char)buffer[5]).ToString());
                        ecText += (((char)buffer[6]).ToString());
                        ecText += (((char)buffer[7]).ToString());


                        int pidValue = int.Parse(pidText, System.Globalization.NumberStyles.HexNumber);
                        int ecValue = int.Parse(ecText, System.Globalization.NumberStyles.HexNumber);

                        int size4Bytes = 4;
                        byte[] header = new byte[size4Bytes];  // We should have 4 header bytes
                        byte payloadSize = 0;
                        // Each DAT record is a length byte, three padding bytes, then that many
                        // bytes of S-record text plus CR LF, so copying the payload alone rebuilds
                        // the S-record lines. For a 20-character S-record line the length byte is
                        // 22 and 22 bytes are copied. The three zero bytes closing the file read
                        // as a short header with length 0, so nothing is written for them and the
                        // next read ends the loop.
                        while (source.Read(header, 0, size4Bytes) > 0)
                        {
                            payloadSize = header[0];
                            source.Read(buffer, 0, payloadSize);
                            destination.Write(buffer, 0, payloadSize);
                        }
                    }

                }
            }
            catch (IOException)
            {
                errorString = string.Format("Failed to open the file <{0}>", fileName);
            }
            catch (SecurityException)
            {
                errorString = string.Format("A permissions problem was encountered when trying to open the file <{0}>", fileName);
            }
            catch (Exception)
            {
                errorString = string.Format("An unknown problem was encountered when processing the file <{0}>", fileName);
            }

            // On failure the temporary file is deleted. A console run then exits with code 1, and
            // a GUI run shows the message and throws MyException, so an error never returns
            // normally.
            if (errorString != null)
            {
                // something broke, so we'll note it and then bail
                File.Delete(s37TempFileName);
                if (consoleApp)
                {
                    Console.WriteLine("");
                    Console.WriteLine("ERROR: " + errorString);
                    Environment.Exit(1);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(errorString);
                    throw (new MyException());
                }
            }
            else
            {
                // we made the new .s37 file, so let's process it
                fd = CreateFDFromS37File(s37TempFileName, consoleApp);
                // The temporary copy is removed only after CreateFDFromS37File has finished
                // reading it.
                File.Delete(s37TempFileName);
            }
            return fd;
        }


        private long GetChunkSize(long fileSize)
        {
            // We don't want to have massive files (> 500 mb) read into memory all at once, so we'll divide up bigger files into better sized memory
            // mapped file instances, similarly we want to try to limit the hurt on smaller files. Insert arbitrary, untested numbers to fit needs.
            long chunkSize = fileSize;
            if (fileSize > 1024 * 1024 && fileSize < 250 * 1024 * 1024)
            {
                // between 1MB and 250MB, read out  32 sections
                chunkSize = fileSize / 32;
            }
            if (fileSize > 250 * 1024 * 1024 && fileSize < 1000 * 1024 * 1024)
            {
                // 250MB - 1000MB, read out  256 sections
                chunkSize = fileSize / 256;
            }
            else if (fileSize > 1000 * 1024 * 1024 && fileSize < 4 * 1000L * 1024L * 1024L)
            {
                // 1000MB - 4000MB, read out  512 sections
                chunkSize = fileSize / 512;
            }
            else if (fileSize > 4 * 1000L * 1024L * 1024L && fileSize < (8 * 1000L * 1024L * 1024L))
            {
                // 4000MB - 8000MB, read out  4096 sections
                chunkSize = fileSize / 4096;
            }
            else if (fileSize > 8 * 1000L * 1024L * 1024L)
            {
                // if it somehow goes beyond 8000MB, read out however many chunks, since that is pretty improbable
                chunkSize = fileSize / 32768;
            }
            return chunkSize;
        }



        /// <summary>
        /// This assumes file name contains pure S0/S1 S-formatted Hex records to make a FirmwareDetails object
        /// The Processed Text file from altia, and the '.s37' from CreateFDFromDatFile both have such forms.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="consoleApp"></param>
        /// <returns></returns>
        private FirmwareDetails CreateFDFromOldFormatS37(string fileName, bool consoleApp) 
        {
            FirmwareDetails fd = null;
            string errorString = null;
            try 
            {
                LinkedList<string> records = new LinkedList<string>();
                using (StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
                {
                    while (sr.EndOfStream == false) 
                    {
                       
                        string line = sr.ReadLine();
                        records.AddLast(line);
                    }
                } 


                StringList filename = new StringList();

                // pull out S0 comments
                var i = records.First;
                while (i != null) 
                {
                    LinkedListNode<string> j = i.Next; // step j

                    string record = i.Value;

                    // Lines not starting with S and S7 records are dropped before anything else is
                    // looked at.
                    if (record.StartsWith("S") == false || record.StartsWith("S7")) 
                    {
                        records.Remove(i);
                        i = j;
                        continue;
                    } 
                    else 
                    {
                        if (record.StartsWith("S0")) 
                        {
                            // look for FileName marker and FileSize markers
                            if (record.Contains("FileName=")) 
                            {
                                // The file name is the text between the first and the last double
                                // quote on the record.
                                int firstChar = record.IndexOf('"') + 1;
                                int secondChar = record.LastIndexOf('"') - 1;
                                filename.Add(record.Substring(firstChar, secondChar - firstChar + 1));
                                records.Remove(i);
                                i = j; // step i
                                continue;
                            } 
                            else if (record.Contains("FileSize=")) 
                            {
                                // we don't want this anymore, it's now not valid
                                records.Remove(i);
                                i = j;
                                // FileSize= records describe the file they came from, so they are
                                // discarded, and RecordFileSizes is set so that writing the
                                // package produces fresh ones.
                                RecordFileSizes = true;
                                continue;
                            }
                        }
                        // steps i
                        i = j;
                    }
                }



                NSR nsr;
                // pull out APID Comments
                string passThroughModel = string.Empty;

                StringList headerRecords = new StringList();
                while(true) 
                {	// first record is s0..
                    // The leading S0 records are the header. The loop assumes at least one non-S0
                    // record follows, since otherwise records.First becomes null and the error
                    // path runs.
                    string record = records.First.Value;
                    if (record.StartsWith("S0") == false) break;

                    if (record.Contains("APID=")) 
                    {
                        // The pass-through model is everything after the first space, trimmed and
                        // followed by two spaces.
                        passThroughModel = record.Substring(record.IndexOf(' ') + 1).Trim() + "  ";
                    } 
                    else 
                    {
                        headerRecords.Add(SupportFunctions.StripSRecord(record));
                    }
                    records.RemoveFirst();
                }


                fd = new FirmwareDetails();
                FillHeaderDetails(headerRecords, ref fd);
                fd.PassThroughModel = passThroughModel;
                // A first data record starting with 01010102 is the new-format header blob written
                // by NSR_List_to_S37_File. This method is only reached for old-format files, so
                // that case is sent to the error path.
                if (SupportFunctions.StripSRecord(records.First.Value).StartsWith("01010102"))
                {	// then had header data in first record, like in the DAT->S37 conversion
                    fd.NewFormat = true;
                    throw new Exception("New format when expected old format");
                }

                // get Firmware Image;
                nsr = new NSR();
                i = records.First;
                while (i != null) 
                {
                    LinkedListNode<string> j = i.Next; // step j
                    // The first record whose address reads as -1 ends the image, and that record
                    // and everything after it form the configuration block.
                    if (SupportFunctions.GetAddress(i.Value) == -1) 
                    { 
                        break;
                    }

                    nsr.Srecords.Add(i.Value);
                    i = j; // step i
                }

                if (nsr.Srecords.Count > 0) 
                {
                    nsr.Header.BlockByteLength = 0; // unknown
                    nsr.Header.BlockType = 0x02; // payload
                    nsr.Header.CompressedDataLength = 0; // uncompressed
                    nsr.Header.DataFormat = 0;
                    nsr.Header.HardwareID = 0; // unknown
                    nsr.Header.UnCompressedDataLength = 0;
                    nsr.Header.SoftwareID = 0; // unknown
                    nsr.Header.SoftwareVersion = "";
                    nsr.Header.ReservedData = "";
                    // With no FileName= records, the block name falls back to the application name
                    // from the header.
                    if (filename.Count > 0) nsr.Header.FileName = filename[0]; else nsr.Header.FileName = fd.Application;
                    fd.Blocks.Add(nsr);
                }

                // get Firmware Config
                nsr = new NSR();
                while (i != null) 
                {
                    LinkedListNode<string> j = i.Next; // step j
                    nsr.Srecords.Add(i.Value);
                    i = j;
                }

                if (nsr.Srecords.Count > 0) 
                {
                    nsr.Header.BlockByteLength = 0; // unknown
                    nsr.Header.BlockType = CONFIG_TYPE;
                    nsr.Header.CompressedDataLength = 0; // uncompressed
                    nsr.Header.DataFormat = 0;
                    nsr.Header.HardwareID = 0; // unknown
                    nsr.Header.UnCompressedDataLength = 0;
                    nsr.Header.SoftwareID = 0; // unknown
                    nsr.Header.SoftwareVersion = "";
                    nsr.Header.ReservedData = "";
                    // The configuration block takes the second file name. If there was only one
                    // name and no image block, that name belongs to it. Otherwise the
                    // configuration name from the header is used.
                    if (filename.Count > 1) nsr.Header.FileName = filename[1]; else if (filename.Count > 0 && fd.Blocks.Count == 0) nsr.Header.FileName = filename[0]; else nsr.Header.FileName = fd.Configuration;
                    fd.Blocks.Add(nsr);
                }
            } 
            catch (IOException) 
            {
                errorString = string.Format("Failed to open the file <{0}>", fileName);
            } 
            catch (SecurityException) 
            {
                errorString = string.Format("A permissions problem was encountered when trying to open the file <{0}>", fileName);
            } 
            catch (Exception) 
            {
                errorString = string.Format("An unknown problem was encountered when processing the file <{0}>", fileName);
            }

            if (errorString != null)
            {
                if (consoleApp)
                {
                    Console.WriteLine("");
                    Console.WriteLine("ERROR: " + errorString);
                    Environment.Exit(1);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(errorString);
                    throw (new MyException());
                }
            }
            return fd;
        }

        /// <summary>
        /// generates record list from s-rec file created October, November 2015
        /// </summary>
        private FirmwareDetails CreateFDFromS37File(string fileName, bool consoleApp) 
        {
            FirmwareDetails fd = new FirmwareDetails();

            string errorString = null;
            try 
            {
                LinkedList<string> records = new LinkedList<string>();
                long fileSize = new FileInfo(fileName).Length;
                StringList filename = new StringList();
                string passThroughModel = string.Empty;
                StringList headerRecords = new StringList();

                bool headerPayloadRead = false;
                long MMF_ChunkSize = 1024 * 1024;

                //As we read through the memory mapped file we need to prepend leftover lines from one memory chunk to the start of the next.
                //   Since the .Net stringbuilder does not let us append a char at the beginning of a string, this will be much less costly. This buffer
                StringBuilder leftOverBuf = new StringBuilder();

                Decoder ANSI_Dec = Encoding.Default.GetDecoder();
                MemoryMappedFileSecurity mmf_Security = new MemoryMappedFileSecurity();

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, mmf_Security, System.IO.HandleInheritability.None, false))
                {
                    long index = 0;
                    while (index < fileSize)
                    {
                        // Views are at most 1 MB, so the cast to int cannot overflow.
                        int readsize = (int)Math.Min(fileSize - index, MMF_ChunkSize);
                        using (MemoryMappedViewAccessor fa = mmf.CreateViewAccessor(index, readsize, MemoryMappedFileAccess.Read))
                        {
                            var buf = new byte[readsize];
                            fa.ReadArray(0, buf, 0, readsize);
                            
                            char[] charBuffer = new char[Encoding.Default.GetMaxCharCount(buf.Length)];


                            // The decoder is reused across chunks with flush false, so a
                            // multi-byte character split at a chunk boundary is completed from the
                            // next chunk.
                            int charLen = ANSI_Dec.GetChars(buf, 0, buf.Length, charBuffer, 0, false);
                            string convertedArrayFile = new String(charBuffer, 0, charLen);

                            leftOverBuf.Append(convertedArrayFile); // don't want records getting split across buffer seams, so append whatever is leftover from last loop

                            string[] lines = leftOverBuf.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                            leftOverBuf.Clear();

                            //if last buffer didn't end in a newline, then we have parsed a partial line, so append it to leftOverBuf to prepend to next loop's string.
                            if (!convertedArrayFile.EndsWith("\n")  && lines.Length!=0)
                            {
                                // A chunk that ends mid-line leaves its last piece unfinished, and
                                // that piece is held back and joined to the start of the next
                                // chunk. When the chunk ends with a newline, the last piece is
                                // empty and stays in lines, where the length test drops it.
                                leftOverBuf.Append(lines[lines.Length - 1]);

                                Array.Resize(ref lines, lines.Length -1);
                            }

                            // records holds only the lines of the current chunk. Anything that
                            // must survive across chunks lives in fd or in the header variables
                            // above the loop.
                            records.Clear();
                            foreach (string record in lines)
                            {
                                // Lines of four characters or fewer, including the empty piece
                                // after a final newline, are skipped before the count is parsed.
                                if (record.Length > 4)
                                {
                                    int recordSize = int.Parse(record.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                                    // An S-record line is 'S', a type digit, two count characters
                                    // and then count bytes as hex pairs, so its length must be
                                    // 2*count+4. With count 0x35 that is 110 characters. Lines
                                    // with trailing blanks or cut short fail this test and are
                                    // left out without notice.
                                    int recordActualSize = 2 * recordSize + 4;
                                    if (record.Length == recordActualSize)
                                    {
                                        records.AddLast(record);
                                    }
                                    else
                                    {
                                        Console.Write("hi");
                                    }
                                }
                            }

                            var i = records.First;
                            while (i != null)
                            {
                                LinkedListNode<string> j = i.Next; // step j
                                string record = i.Value;

                                if (record.StartsWith("S") == false || record.StartsWith("S7"))
                                {
                                    records.Remove(i);
                                    i = j;
                                    continue;
                                }
                                else
                                {
                                    if (record.StartsWith("S0"))
                                    {
                                        // look for FileName marker and FileSize markers
                                        if (record.Contains("FileName="))
                                        {
                                            int firstChar = record.IndexOf('"') + 1;
                                            int secondChar = record.LastIndexOf('"') - 1;
                                            filename.Add(record.Substring(firstChar, secondChar - firstChar + 1));
                                            records.Remove(i);
                                            i = j; // step i
                                            continue;
                                        }
                                        else if (record.Contains("FileSize="))
                                        {
                                            // we don't want this anymore, it's now not valid
                                            records.Remove(i);
                                            i = j;
                                            RecordFileSizes = true;
                                            continue;
                                        }
                                    }
                                    // steps i
                                    i = j;
                                }
                            }

                            // pull out APID Comments
                            while (records.Count > 0)
                            {	// first record is s0..
                                string record = records.First.Value;
                                if (record.StartsWith("S0") == false) break;

                                if (record.Contains("APID="))
                                {
                                    passThroughModel = record.Substring(record.IndexOf(' ') + 1).Trim() + "  ";
                                }
                                else
                                {
                                    headerRecords.Add(SupportFunctions.StripSRecord(record));
                                }
                                records.RemoveFirst();
                            }

                            // Header details and the format check are taken from the first chunk
                            // only, so every leading S0 header record has to lie within the first
                            // megabyte of the file. If that chunk holds no data record after the
                            // S0 records, records.First is null and the error path reports an
                            // unknown problem.
                            if (headerPayloadRead == false)
                            {
                                FillHeaderDetails(headerRecords, ref fd);
                                fd.PassThroughModel = passThroughModel;
                                if (SupportFunctions.StripSRecord(records.First.Value).StartsWith("01010102"))
                                {	// then had header data in first record, like in the DAT->S37 conversion
                                    fd.NewFormat = true;
                                }
                                else
                                {
                                    // An old-format file is read again below, so later chunks skip
                                    // this check.
                                    headerPayloadRead = true;
                                }
                            }

                            if (fd.NewFormat)
                            {
                                if (headerPayloadRead == false)
                                {
                                    StringBuilder sBuf = new StringBuilder();
                                    int sAddr = SupportFunctions.GetAddress(records.First.Value);
                                    while (records.Count > 0 && SupportFunctions.GetAddress(records.First.Value) == sAddr)
                                    {
                                        // The data a record carries is its count minus 5: four
                                        // address bytes and one checksum byte. With a count of
                                        // 0x35 the record holds 48 bytes, so the next header
                                        // record is expected 48 bytes higher. The header blob ends
                                        // at the first record that breaks this run of addresses.
                                        sAddr += int.Parse(records.First.Value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) - 5;
                                        sBuf.Append(SupportFunctions.StripSRecord(records.First.Value));
                                        records.RemoveFirst();
                                    }


                                    // ParseHeader is expected to fill fd.Blocks with one NSR per
                                    // block, each with its BlockByteLength, which drives the
                                    // filling loop below.
                                    SupportFunctions.ParseHeader(ref fd.Blocks, sBuf.ToString(), consoleApp);
                                    headerPayloadRead = true;
                                }

                                // Blocks are filled strictly in order. The byte counters live on
                                // the block headers, so a block left partly filled at the end of
                                // one chunk continues with the first records of the next. A record
                                // is never split, so a block can hold more bytes than
                                // BlockByteLength when record sizes don't line up with it.
                                for (int blockNumber = 0; blockNumber < fd.Blocks.Count; blockNumber++)
                                {
                                    if (fd.Blocks[blockNumber].Header.BlockBytesWritten < fd.Blocks[blockNumber].Header.BlockByteLength)
                                    {
                                        try
                                        {
                                            // Fill up that block
                                            while (records.Count != 0 && fd.Blocks[blockNumber].Header.BlockBytesWritten < fd.Blocks[blockNumber].Header.BlockByteLength)
                                            {
                                                String recordToAdd = records.First.Value;
                                                records.RemoveFirst();
                                                fd.Blocks[blockNumber].Srecords.Add(recordToAdd);
                                                fd.Blocks[blockNumber].Header.BlockBytesWritten += int.Parse(recordToAdd.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) - 5;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // A failed count parse stops filling this block for
                                            // the current chunk only. The record that caused it
                                            // has already been added.
                                            ;// nothing to do
                                        }
                                    }
                                }
                            }
                        }
                        index += MMF_ChunkSize;
                    }

                    // Pull out data from our NSRs
                    if (fd.NewFormat)
                    {
                        // File names are matched to blocks by position, in the order the FileName=
                        // records appeared. Blocks without one fall back to their SoftwareVersion
                        // text.
                        for (int blockNumber = 0; blockNumber < fd.Blocks.Count; blockNumber++)
                        {
                            // assign file name
                            if (filename.Count > blockNumber)
                            {
                                fd.Blocks[blockNumber].Header.FileName = filename[blockNumber];
                            }
                            else
                            {
                                fd.Blocks[blockNumber].Header.FileName = fd.Blocks[blockNumber].Header.SoftwareVersion;
                            }
                        }
                    }
                    else 
                    {
                        // An old-format file is read a second time from the start, and the
                        // FirmwareDetails built so far is replaced.
                        fd = CreateFDFromOldFormatS37(fileName, consoleApp);
                    }
                }
            } 
            catch (IOException) 
            {
                errorString = string.Format("Failed to open the file <{0}>", fileName);
            } 
            catch (SecurityException) 
            {
                errorString = string.Format("A permissions problem was encountered when trying to open the file <{0}>", fileName);
            } 
            catch (Exception) 
            {
                errorString = string.Format("An unknown problem was encountered when processing the file <{0}>", fileName);
            }

            if (errorString != null)
            {
                if (consoleApp)
                {
                    Console.WriteLine("");
                    Console.WriteLine("ERROR: " + errorString);
                    Environment.Exit(1);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(errorString);
                    throw (new MyException());
                }
            }
            return fd;
        }


        void FillHeaderDetails(StringList Header, ref FirmwareDetails returnValue) 
        {
            string allHeaderComments = "";
            Dictionary<string, string> s00Flagged = new Dictionary<string, string>();

            // weed strings that contain "03" that are not in payload
            Header.Remove("031E");

            // The 031E marker is removed first because old-format output places one after each
            // non-configuration block, and it would otherwise be taken as a header of type 03.
            foreach (string record in Header)
            {
                // Comment records arrive as "FF " plus text. Text that starts with REM is kept but
                // not searched for key=value pairs. Every comment is stored with a REM prefix, and
                // GenerateHeader writes them back.
                if (record.StartsWith("FF "))
                {
                    string commentText = record.Substring(3);
                    if (!commentText.StartsWith("REM "))
                    {
                        // Each comment is wrapped in spaces so CommentValueExtract always finds a
                        // space after the last value.
                        allHeaderComments += " " + commentText + " ";
                    }
                    returnValue.Comments.Add("REM " + commentText);
                }
                else
                {
                    string recordType = record.Substring(0, 2);
                    // Other records are keyed by their first two characters, and a later record of
                    // the same type replaces an earlier one.
                    s00Flagged[recordType] = record.Substring(2);
                }
            }

            // The App and Cfg values found here are overwritten below by the fixed-width fields of
            // the 01 record.
            returnValue.Application = CommentValueExtract(allHeaderComments, "App=");
            returnValue.Configuration = CommentValueExtract(allHeaderComments, "Cfg=");
            returnValue.VID = CommentValueExtract(allHeaderComments, "VID=");
            returnValue.PID = CommentValueExtract(allHeaderComments, "PID=");
            returnValue.EC_Level = CommentValueExtract(allHeaderComments, "EC=");
            returnValue.ImageVersion = CommentValueExtract(allHeaderComments, "ImageVersion=");

            returnValue.SoftwareID = CommentValueExtract(allHeaderComments, "SWID=");
            returnValue.SWID = returnValue.SoftwareID;

            // The 00 and 01 records must both be present, because a missing key throws
            // KeyNotFoundException.
            returnValue.Interfaces = s00Flagged["00"];
            string Info = s00Flagged["01"];
            // The two characters after the 01 type are the 02 or 03 that GenerateHeader writes as
            // fileEndRecordID.
            string dataFormat = Info.Substring(0, 2);

            // The 01 record is laid out as 2 + 20 + 20 + 20 + 8 + 8 = 78 characters: three
            // 10-character names as hex pairs, then the start and end address as 8 hex digits
            // each. A shorter record throws.
            returnValue.BPH_ID = SupportFunctions.AsciiHexToAscii(Info.Substring(2, 20));
            returnValue.Application = SupportFunctions.AsciiHexToAscii(Info.Substring(22, 20));
            returnValue.Configuration = SupportFunctions.AsciiHexToAscii(Info.Substring(42, 20));
            returnValue.StartAddress = Info.Substring(62, 8);
            returnValue.EndAddress = Info.Substring(70, 8);

            // An explicit SWID= comment wins. Otherwise the 04 record, when present, supplies the
            // SoftwareID.
            if (returnValue.SoftwareID == string.Empty)
            {
                if(s00Flagged.ContainsKey("04"))
                    returnValue.SoftwareID = s00Flagged["04"];  // use the alladin pid for the SoftwareID
            }
            // "0" means there was no 04 record, matching GenerateHeader, which writes one only
            // when AladdinPID is not "0".
            returnValue.AladdinPID = s00Flagged.ContainsKey("04") ? s00Flagged["04"]: "0";     // if set that's the aladdin pid.
        }

        /// <summary>
        /// extracts a token from the comment string `comments`. Tokens are denoted with a '=' immediately following the identifying key.<br/>
        /// The value of `field` will be searched for, and if present its value up to the next space character will be returned.<br/>
        /// Note that substrings may contain false positives akin to: ...XXXApp=\S+\s..."
        /// </summary>
        /// <param name="comments">full comment string to search</param>
        /// <param name="field">key to desired value</param>
        /// <returns></returns>
        private string CommentValueExtract(string comments, string field) 
        {
            string retVal = string.Empty;

            // Only the first occurrence of the key counts, and the value runs to the next space.
            // If no space follows, IndexOf returns -1 and Substring throws, so the comment text
            // must end in a space. A key with nothing after it gives an empty string.
            int startPosn = comments.IndexOf(field);
            if (startPosn >= 0)
                {
                startPosn += field.Length;

                // check valid key value occurred by spaces, or lack thereof
                retVal = comments.Substring(startPosn, comments.IndexOf(" ", startPosn) - startPosn);
                    }

            return retVal;
        }


        public bool IsTextBlockType(string type)
        {
            // Block types are hex text with or without a leading zero, so "6" and "06" both mean
            // CONFIG_TYPE.
            return type == "6" || type == "06";
        }

        public bool IsFirmwareFooterBlockType(string type)
        {
            return type == "D" || type == "0D";
        }


        /// <summary>
        /// create S-records from binary data
        /// file-buffer[0..3] Uncompressed Data Length
        /// file-buffer[4..7] Compressed Data Length
        /// </summary>
        public NSR CreateNSR(string Filename, string Compress, string SoftwareID, string HardwareID, string BlockType, string SoftwareVersion,
                              string ReservedData, int StartAddress, bool NewFileFormat)
        {
            NSR returnValue = null;

            string upperFilename = Filename.ToUpper();

            // Text blocks pick a converter by .TXT or .TEX anywhere in the upper-cased path. With
            // neither, returnValue stays null and the header assignments below fail.
            if (IsTextBlockType(BlockType)) 
            {
                if (upperFilename.Contains(".TXT"))
                {
                    returnValue = TXT_to_NSR(Filename, NewFileFormat);
                }
                else if (upperFilename.Contains(".TEX"))
                {
                    returnValue = TEX_to_NSR(Filename, NewFileFormat);
                }
            } 
            else if (IsFirmwareFooterBlockType(BlockType) == true)  
            {
                // Footer files are already S-records and are copied line by line.
                returnValue = SREC_to_NSR(Filename, NewFileFormat);   // new format probably not used though...
            }
            else 
            {
                bool compress = false;
                // Accepts "0", "1" or anything Boolean.Parse takes, such as "true" or "false" in
                // any case. Other text throws FormatException.
                if (Compress == "0") 
                {
                    compress = false;
                } 
                else if (Compress == "1") 
                {
                    compress = true;
                } 
                else 
                {
                    compress = Boolean.Parse(Compress);
                }
                // Intel HEX and .dfw images are picked by name as the text blocks are; any other
                // file is raw binary.
                if (upperFilename.Contains(".HEX"))
                {
                    returnValue = HEX_to_NSR(Filename, compress, StartAddress, NewFileFormat);
                }
                else if (upperFilename.Contains(".DFW"))
                {
                    returnValue = DFW_to_NSR(Filename, compress, StartAddress, NewFileFormat);
                }
                else
                {
                    returnValue = BIN_to_NSR(Filename, compress, StartAddress, NewFileFormat);
                }
		    }

            // The IDs and the block type are hex text, so "0D" becomes 13 and "06" becomes 6.
            returnValue.Header.SoftwareID = int.Parse(SoftwareID, NumberStyles.HexNumber);
            returnValue.Header.HardwareID = int.Parse(HardwareID, NumberStyles.HexNumber);
            returnValue.Header.BlockType = int.Parse(BlockType, NumberStyles.HexNumber);
            // Both fields are left-padded with spaces to 12 characters, and longer values stay
            // longer.
            returnValue.Header.SoftwareVersion = ExpandToBytes(SoftwareVersion, 12);
            returnValue.Header.ReservedData = ExpandToBytes(ReservedData, 12);
            // The path as given is stored as the block's file name.
            returnValue.Header.FileName = Filename;

            return returnValue;
        }

        /// <summary>
        /// generates the .s37 and .dat files for the firmware details that were passed in
        /// </summary>
        /// <param name="fd"></param>
        /// <param name="fileName"></param>
        public void GenerateFirmware(FirmwareDetails fd, string fileName) 
        {
            // if the path has a comma in it, then there is more than 1 file to process..
            int commaLocation = fileName.LastIndexOf(',');
            // Only the text before the last comma names the output, and a comma at position 0 is
            // not treated as a separator.
            if (commaLocation > 0)
            {
                fileName = fileName.Substring(0, commaLocation);
            }
            // The outputs get an upper-cased name with .S37 and .DAT extensions, and existing
            // files with those names are deleted first.
            fileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileName(fileName).ToUpper());
            fileName = Path.ChangeExtension(fileName, ".S37");
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            NSR_List_to_S37_File(fd, fileName);
            string outFileName = Path.ChangeExtension(fileName, ".DAT");
            if (File.Exists(outFileName))
            {
                File.Delete(outFileName);
            }
            // The DAT file is built from the S37 file just written, so this step has to come
            // second.
            S37_File_to_DAT_File(fileName, outFileName, fd.PID, fd.EC_Level);
        }

        /// <summary>
        /// This will take the contents of a file as byte stream, and convert it into its equivalent NSR payload.
        /// This will either convert raw binary, or a compressed binary image into the payload (depending on value of `compressResult`)
        /// This will convert the first section, where the actual payload is, depending on the `NewFileFormat` argument, with the newer
        /// S37 files preprending the uncompressed data length, and then the compressed data length so the LittleEndian interpetation of it
        /// will reflect the uncompressed data length first. If `false`, then this appears to be an old file format, which will have the compressed
        /// data length first, and then the uncompressed data length following it. 	 
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="compressResult"></param>
        /// <returns></returns>
        private NSR BIN_to_NSR(string Filename, bool compressResult, int startAddress, bool NewFileFormat){
            Console.WriteLine("Processing:" + Filename);
            NSR nsr = null;
            // Compression needs the whole file in memory, while uncompressed images are read
            // straight from the file.
            if (compressResult)
            {
                byte[] fileBytes = File.ReadAllBytes(Filename);
                nsr = BIN_to_CFF_to_NSR(fileBytes, startAddress, NewFileFormat);
            }
            else
            {
                nsr = BIN_File_to_NSR(Filename, startAddress, NewFileFormat);
            }
            return nsr;
        }

        /// <summary>
        /// this is similar to BIN_to_NSR , except it opens the path as a .hex file which has different
        /// formatting.  It eventually calls BIN_to_NSR, so has the same return structure...
        /// </summary>
        private NSR HEX_to_NSR(string Filename, bool compress, int startAddress, bool NewFileFormat)
        {
            Console.WriteLine("Processing:" + Filename);
            NSR returnValue = null;
            string[] fileLines = File.ReadAllLines(Filename);
            byte[] fileBytes = HEX_to_BIN(fileLines);
            if (compress)
            {
                returnValue = BIN_to_CFF_to_NSR(fileBytes, startAddress, NewFileFormat);
            }
            else
            {
                returnValue = BIN_to_NSR(fileBytes, startAddress, NewFileFormat);
            }
            return returnValue;
        }

        /// <summary>
        /// this is similar to BIN_to_NSR , except it opens the path as an exported '.dfw' file
        /// this is a special case of an .xml file that contains a CDATA block, which is then parsed in the
        /// same manner as an .hex file. Then calls BIN_to_NSR.
        /// </summary>
        private NSR DFW_to_NSR(string Filename, bool compress, int startAddress, bool NewFileFormat)
        {
            Console.WriteLine("Processing:" + Filename);
            NSR returnValue = null;

            // We need to extract the second block's text contents in a string array until end of file
            string fileText = File.ReadAllText(Filename);
            string startString = "<![CDATA[";
            string endString = "]]>";
            fileText = fileText.Remove(0, (fileText.IndexOf(startString) + startString.Length));
            fileText = fileText.Remove(fileText.IndexOf(endString));

            var stringArr = fileText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            byte[] fileBytes = HEX_to_BIN(stringArr);

            if (compress)
            {
                returnValue = BIN_to_CFF_to_NSR(fileBytes, startAddress, NewFileFormat);
            }
            else
            {
                returnValue = BIN_to_NSR(fileBytes, startAddress, NewFileFormat);
            }
            return returnValue;
        }

        private NSR TEX_to_NSR(string file, bool newFileFormat)
        {
            NSR nsr = new NSR();

            Console.WriteLine("Processing:" + file);

            Regex ConfigItem = new Regex(@"(?<ConfigItem>^[0123456789ABCDEF]+)(\s+#)?", RegexOptions.Compiled);
            string[] txtStrings = File.ReadAllLines(file);
            int fileOffset = (newFileFormat) ? 0 : -1;	// File offset is used in NSR creation.  0 for new file format, -1 for old file format- they write offsets differently
            int length = -1;
            foreach (string element in txtStrings)
            {
                if (element.Length > 0)
                {
                    // Lines before the first line starting with & are ignored, and length stays -1
                    // if there is no such line.
                    if (length < 0)
                    {
                        if (element[0] == '&')
                        {
                            length = 0;
                        }
                    }
                    else
                    {
                        string s = element.ToUpper();
                        // Only the leading run of hex digits counts, after upper-casing. Text
                        // after it, such as a # comment, is ignored.
                        string ConfigLine = ConfigItem.Match(s).Groups["ConfigItem"].Value;
                        int configLineLength = ConfigLine.Length;
                        if (configLineLength > 0) 
                        {
                            // The last two hex characters of each line are left out of the record,
                            // so "0C010B0022" gives the 4 bytes 0C010B00 and adds 4 to the length.
                            string temp = SupportFunctions.MakeSrecord(ConfigLine.Substring(0, configLineLength - 2), fileOffset);
                            nsr.Srecords.Add(temp);

                            // The old format writes every record at offset -1, while the new
                            // format advances the offset by the bytes written.
                            if (newFileFormat)
                            {
                                fileOffset += (configLineLength - 2) / 2;
                            }

                            length += (configLineLength - 2) / 2;
                        }
                    }
                }
            }
            nsr.Header.BlockByteLength = length;
            nsr.Header.CompressedDataLength = 0;					// we can set this...
            nsr.Header.UnCompressedDataLength = length;

            return nsr;
        }


        private NSR TXT_to_NSR(string filename, bool newFileFormat) 
        {
            NSR nsr = new NSR();

            Console.WriteLine("Processing:" + filename);

            Regex ConfigItem = new Regex(@"^\$(?<ConfigItem>\w+)\s*;*", RegexOptions.Compiled);
            string[] buffer = File.ReadAllLines(filename);	// presumably $0C010B0022
            int fileOffset = (newFileFormat) ? 0 : -1;    // File offset is used in NSR creation.  0 for new file format, -1 for old file format- they write offsets differently
            int length = -1;
            foreach (string line in buffer) 
            {
                // Only lines starting with $ count. The converted hex text is counted at two
                // characters per byte for both the offset and the length.
                if (line.StartsWith("$"))
                {
                    string t = SupportFunctions.AsciiToAsciiHex(ConfigItem.Match(line).Groups["ConfigItem"].Value);
                    nsr.Srecords.Add(SupportFunctions.MakeSrecord(t, fileOffset));
                    if (newFileFormat) 
                    {
                        fileOffset += t.Length / 2;
                    }
                    // length stays -1 when the file has no $ line.
                    if (length < 0) 
                    {
                        length = 0;
                    }
                    length += t.Length / 2;
                }
            }
            nsr.Header.BlockByteLength = length;
            nsr.Header.DataFormat = 0;
            nsr.Header.UnCompressedDataLength = length;
            nsr.Header.CompressedDataLength = 0;
            return nsr;
        }

        private NSR SREC_to_NSR(string filename, bool newFileFormat) 
        {
            NSR nsr = new NSR();

            Console.WriteLine("Processing:" + filename);

            string[] buffer = File.ReadAllLines(filename);
            int length = 0;
            foreach (string line in buffer) 
            {
                // Every line needs at least four characters, because a blank line makes Substring
                // throw. Records are copied unchanged, addresses included, and each adds its count
                // less the 4 address bytes and the checksum byte to the length.
                int recordCount = int.Parse(line.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);

                nsr.Srecords.Add(line);
                length += recordCount - 5;
            }
            nsr.Header.BlockByteLength = length;
            nsr.Header.DataFormat = 0;
            nsr.Header.UnCompressedDataLength = length;
            nsr.Header.CompressedDataLength = 0;
            return nsr;
        }

        /// <summary>
        /// Does the actual conversion from a CFF to NSR - where the CFF will be compressed data..
        /// </summary>
        /// <param name="bin"></param>
        /// <returns></returns>
        private NSR BIN_to_CFF_to_NSR(byte[] bin, int startAddress, bool NewFileFormat)
        {

            string originalWorkingDirectory = Directory.GetCurrentDirectory();

            // The relative temporary names below resolve against the temporary folder. The working
            // directory is process-wide and is set back at the end.
            Directory.SetCurrentDirectory(temp_pathname);
            Console.WriteLine(Directory.GetCurrentDirectory());

            string temp_file_name = "temp_bin_file";
            File.WriteAllBytes(temp_file_name + ".bin", bin);

            // encode it to .gz
            Process p1 = new Process();
            p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p1.StartInfo.FileName = Path.Combine(execute_path, "gzip.exe");
            // gzip writes temp_bin_file.bin.gz next to its input, which gz2fw.exe then reads.
            p1.StartInfo.Arguments = temp_file_name + ".bin";
            p1.Start();
            p1.WaitForExit();
            p1.Dispose();

            // convert .gz to CFF (firm ware format file)
            Process p2 = new Process();
            p2.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p2.StartInfo.FileName = Path.Combine(execute_path, "gz2fw.exe");
            p2.StartInfo.Arguments = temp_file_name + ".bin.gz " + temp_file_name + ".cff";
            p2.Start();
            p2.WaitForExit();
            p2.Dispose();

            // convert to NSR
            byte[] CFF_bytes = File.ReadAllBytes(temp_file_name + ".cff");
            // File.Delete does nothing for a file that is already gone, so it makes no difference
            // whether gzip left the .bin file in place.
            File.Delete(temp_file_name + ".bin");
            File.Delete(temp_file_name + ".bin.gz");
            File.Delete(temp_file_name + ".cff");
            Directory.SetCurrentDirectory(originalWorkingDirectory);
            return CFF_to_NSR(CFF_bytes, startAddress, NewFileFormat);
        }


        private byte[] MakeFFs(int count) 
        {
            byte[] tBytes = new byte[count];
            for (int i = 0; i < count; i++) 
            {
                tBytes[i] = 0xFF;
            }
            return tBytes;
        }


        /// <summary>
        /// hex file format description http://en.wikipedia.org/wiki/Intel_HEX
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        private byte[] HEX_to_BIN(string[] lines)
        {
            // "10010000214601360121470136007EFE09D2190140"
            Regex hexLine = new Regex(@":(?<Length>[0-9ABCDEF][0-9ABCDEF])(?<Address>[0-9ABCDEF][0-9ABCDEF][0-9ABCDEF][0-9ABCDEF])(?<Type>[0-9ABCDEF][0-9ABCDEF])(?<Data>[0-9ABCDEF]*)(?<CheckSum>[0-9ABCDEF][0-9ABCDEF])",
                                           RegexOptions.Compiled);
            List<byte> file = new List<byte>();
            int FFFF_Count = 0;
            foreach (string s in lines) 
            {
                if (s.StartsWith(":")) 
                {
                    Match match = hexLine.Match(s);
                    var length = int.Parse(match.Groups["Length"].Value, NumberStyles.HexNumber);
                    int address = int.Parse(match.Groups["Address"].Value, NumberStyles.HexNumber);
                    string rec_type = match.Groups["Type"].Value;
                    switch (rec_type) 
                    {
                        case "01":  // EOF
                            continue;
                        case "04":  // Extended Linear Address
						{
                            FFFF_Count = int.Parse(match.Groups["Data"].Value, NumberStyles.HexNumber) << 16 | address;
                            if (FFFF_Count != file.Count) 
                            {
                                file.AddRange(MakeFFs(FFFF_Count - file.Count));
                            }
                            continue;
						}    
                        case "00":  // Data Records
                             break;
                        default:
                            continue;
                    }
                    FFFF_Count = (int)((FFFF_Count & 0xFFFF0000) | address);
                    if (file.Count != FFFF_Count) 
                    {
                        file.AddRange(MakeFFs(FFFF_Count - file.Count));
                    }

                    file.AddRange(SupportFunctions.HexString_to_bytes(match.Groups["Data"].Value));
                }
            }
            return file.ToArray();
        }


        /// <summary>
        /// Convert a binary file into an NSR, skipping lines made of 0xFF only
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private NSR BIN_File_to_NSR(string filename, int startAddress, bool NewFileFormat)
        {
            NSR nsr = new NSR();
            int linePosition = 0;
            int nsrByteLength = 0;

            // leadingFFs ends up as the byte offset of the current record and is used as its
            // address.
            int leadingFFs = 0;

            // Read then NSR
            using (FileStream source = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {

                // Count all the starting 0xFF until we hit a valid byte
                for(; source.Length > linePosition; linePosition++)
                {
                    if (source.ReadByte() != 0xFF)
                    {
                        break;
                    }
                    leadingFFs++;
                }
                // ReadByte has already moved past the first non-FF byte, so the seek puts the
                // stream back on it.
                source.Seek(linePosition, SeekOrigin.Begin);
           
                int length = LINE_LENGTH;
                bool fail;

                // Data section
                for (; linePosition < source.Length; linePosition += LINE_LENGTH)
                {
                    // A record made only of 0xFF bytes is skipped, but the offset still advances,
                    // so later records keep their true addresses. A file that starts with 0x100 FF
                    // bytes has its first record at address 0x100.
                    fail = true;
                    length = LINE_LENGTH;
                    if (length + linePosition > source.Length)
                    {
                        length = (int)source.Length - linePosition;
                    }

                    byte[] buffer = new byte[length];
                    source.Read(buffer, 0, length);

                    foreach (byte b in buffer)
                    {
                        if (b != 0xFF)
                        {
                            fail = false;
                            break;
                        }
                    }
                    if (!fail)
                    {
                        string temp = SupportFunctions.MakeSrecord(buffer, leadingFFs);
                        nsr.Srecords.Add(temp);
                        nsrByteLength += length;
                    }
                    leadingFFs += length;
                }

                // Common section
                nsr.Header.BlockByteLength = nsrByteLength;
                // BlockByteLength counts only the bytes in emitted records, while
                // UnCompressedDataLength is the whole file. An empty or all-FF file gives no
                // records and a BlockByteLength of 0.
                nsr.Header.CompressedDataLength = 0;
                nsr.Header.DataFormat = 0;
                nsr.Header.UnCompressedDataLength =  (int) source.Length;
            }
            return nsr;
        }

        /// <summary>
        /// This works like BIN_File_to_NSR, for bytes already in memory.
        /// </summary>
        private NSR BIN_to_NSR(byte[] file_bytes, int startAddress, bool NewFileFormat) 
        {
            NSR nsr = new NSR();
            List<byte> file = new List<byte>(file_bytes);
            int linePosition = 0;
            int nsrByteLength = 0;

            int leadingFFs = 0;
            // Count all the starting 0xFF until we hit a valid byte
            for(; file.Count > linePosition; linePosition++ )
            {
                if (file[linePosition] != 0xFF)
                {
                    break;
                }
                leadingFFs++;
            }

            // Data section
            for (; linePosition < file.Count; linePosition += LINE_LENGTH)
            {
                int length = LINE_LENGTH;
                if (length + linePosition > file.Count)
                {
                    length = file.Count - linePosition;
                }
                bool fail = true;
                // The check stops at the end of the data when the last record is short.
                for (int index = 0; index < LINE_LENGTH && fail != false; index++)
                {

                    if (index + linePosition < file.Count && file[index + linePosition] != 0xFF)
                    {
                        fail = false;
                    }
                }
                if (!fail)
                {
                    string temp = SupportFunctions.MakeSrecord(file.GetRange(linePosition, length).ToArray(), leadingFFs);
                    nsr.Srecords.Add(temp);
                    nsrByteLength += length;
                }
                leadingFFs += LINE_LENGTH;
            }

            // Common section
            nsr.Header.BlockByteLength = nsrByteLength;
            nsr.Header.CompressedDataLength = 0;
            nsr.Header.DataFormat = 0;
            nsr.Header.UnCompressedDataLength = file.Count;
            return nsr;
        }


        /// <summary>
        /// Create an NSR from a CFF file read in
        /// </summary>
        /// <param name="CFF"></param>
        /// <returns></returns>
        private NSR CFF_to_NSR(byte[] CFF, int startAddress, bool NewFileFormat)
        {
            NSR nsr = new NSR();
            List<byte> cff = new List<byte>(CFF);
            byte[] temp = new byte[4];
            // The new format takes the two length words off the front of the payload. The old
            // format reads them and leaves them in the payload. Either way the CFF must hold at
            // least 8 bytes.
            if (NewFileFormat)
            {
                temp[0] = cff[0];
                temp[1] = cff[1];
                temp[2] = cff[2];
                temp[3] = cff[3];
                cff.RemoveRange(0, 4);
                nsr.Header.UnCompressedDataLength = SupportFunctions.ByteArraytoInt(temp);
                temp[0] = cff[0];
                temp[1] = cff[1];
                temp[2] = cff[2];
                temp[3] = cff[3];
                cff.RemoveRange(0, 4);
                nsr.Header.CompressedDataLength = SupportFunctions.ByteArraytoInt(temp);
            }
            else
            {
                temp[0] = cff[0];
                temp[1] = cff[1];
                temp[2] = cff[2];
                temp[3] = cff[3];
                nsr.Header.UnCompressedDataLength = SupportFunctions.ByteArraytoInt(temp);
                temp[0] = cff[4];
                temp[1] = cff[5];
                temp[2] = cff[6];
                temp[3] = cff[7];
                nsr.Header.CompressedDataLength = SupportFunctions.ByteArraytoInt(temp);
            }

            if (cff.Count % 4 != 0)
            {
                byte pad = 0xFF;
                int padCount = 4 - (cff.Count % 4);
                while (padCount-- > 0)
                {
                    cff.Add(pad);
                }
            }
		    // DataFormat 1 marks compressed data, while the other converters write 0.
		    nsr.Header.DataFormat = 1;
			// amend the CRC to the end of the payloads to match output of old-style tools.
			// either ways both old style and new style bootload the same on the Maestro

			if (NewFileFormat)
			{
				// The checksum is appended before BlockByteLength is taken, so it is counted
				// there.
				cff.AddRange(SupportFunctions.GetCheckSum16Bit(cff));
			}
	
            nsr.Header.BlockByteLength = cff.Count;
            
            // Each record's address is its offset in the payload plus startAddress.
            for (int i = startAddress; i < (cff.Count + startAddress); i += LINE_LENGTH)
            {
                int length = LINE_LENGTH;
                if (length + i - startAddress > cff.Count)
                {
                    length = cff.Count - (i - startAddress);
                }
                nsr.Srecords.Add(SupportFunctions.MakeSrecord(cff.GetRange(i - startAddress, length).ToArray(), i));
            }
            return nsr;
        }

        /// <summary>
        /// The record order here is what FillHeaderDetails reads back: comment records first, then
        /// the 00, 01 and optional 04 records.
        /// </summary>
        private string[] GenerateHeader(FirmwareDetails fd)
        {
            StringList returnHeader = new StringList();
            FileVersionInfo appVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            // The application name and version come from the entry assembly and the library ones
            // from the calling assembly, so the two lines can differ.
            var productCopyrightNote = String.Format("{0} {1} Application Copyright {2} by {3}", appVersionInfo.ProductName, appVersionInfo.ProductVersion, DateTime.Now.Year, appVersionInfo.CompanyName).Replace(" USA", "");

            FileVersionInfo libraryVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location);
            var productCopyrightNoteLib = String.Format("{0} {1} Library Copyright {2} by {3}", libraryVersionInfo.ProductName, libraryVersionInfo.ProductVersion, DateTime.Now.Year, libraryVersionInfo.CompanyName).Replace(" USA", "");

            returnHeader.Add(SupportFunctions.MakeCommentRecord(productCopyrightNote));

            if (fd.PassThroughModel != null && fd.PassThroughModel != string.Empty) 
            {
                returnHeader.Add(SupportFunctions.MakeS05Record(fd.PassThroughModel));
            }
            returnHeader.Add(SupportFunctions.MakeCommentRecord(productCopyrightNoteLib));
            // Each key's value is followed by a space, so CommentValueExtract can find where it
            // ends on readback. A value containing a space is cut at that space when read back.
            returnHeader.Add(SupportFunctions.MakeCommentRecord(string.Format("App={0} Cfg={1}", fd.Application, fd.Configuration)));
            returnHeader.Add(SupportFunctions.MakeCommentRecord(string.Format("VID={0} PID={1} EC={2}", fd.VID, fd.PID, fd.EC_Level)));

            returnHeader.Add(SupportFunctions.MakeCommentRecord(string.Format("ImageVersion={0}", fd.ImageVersion)));

            // Without a pass-through model, an AladdinPID of "0" needs a SWID. With one, both must
            // be non-empty, and "0" counts as present there.
            bool swidOrAladdinIsBad;
            if (fd.PassThroughModel == string.Empty)
            {
                // non-passthrough payloads require alladin pid != 0, and valid SWID
			    if (fd.AladdinPID == "0") 
                {
					// so mark as "Bad" when alladin is 0 and SWID is empty...
				    swidOrAladdinIsBad = fd.SWID == string.Empty; 
			    }
			    else
			    {
				    // with valid alladin pid, okay to have blank SWID...
				    swidOrAladdinIsBad = false;
			    }
            }
            else
            {
                // passthrough payloads require alladin pid and SWID both be valid, in future this pre-validation could be expanded to handle
                // more payload types..
                swidOrAladdinIsBad = fd.AladdinPID == string.Empty || fd.SWID == string.Empty;
            }
            if(swidOrAladdinIsBad)
            {
                throw new Exception("It's a violation to create a payload without a valid SoftwareID!");
            }

            if (fd.SWID != string.Empty)
            {
                returnHeader.Add(SupportFunctions.MakeCommentRecord(string.Format("SWID={0}", fd.SWID)));
            }
            if(fd.includeCreatorDetails == true)
            {
                string createdUTCHeaderLine = string.Format("Created {0} UTC", DateTime.UtcNow.ToString());
                // This is the Windows distinguished name of the current user
                string windowsDistinguishedName = null;
                try
                {
                    // UserPrincipal.Current can throw outside a domain. Any failure falls through
                    // to the machine and user name.
                    windowsDistinguishedName = UserPrincipal.Current.DistinguishedName;
                }
                catch { }

                if (windowsDistinguishedName == null || windowsDistinguishedName == string.Empty)
                {
                    windowsDistinguishedName = "Machine=" + Environment.MachineName + ", User=" + Environment.UserName;
                }
                
                // This is the security key stored in the registry
                string securityKey = (string)Registry.CurrentUser.CreateSubKey("SOFTWARE\\VELRARA\\HDFAT").GetValue("SecurityKey");

                returnHeader.Add(SupportFunctions.MakeCommentRecord(createdUTCHeaderLine));
                returnHeader.Add(SupportFunctions.MakeCommentRecord(windowsDistinguishedName));
                // CreateSubKey creates the key when it is missing. A missing value gives null,
                // which concatenates as an empty string.
                returnHeader.Add(SupportFunctions.MakeCommentRecord("Security key: " + securityKey));
            }

            // This stays 03 only when every block is a configuration block, which includes having
            // no blocks.
            string fileEndRecordID = "03"; // fileIsConfigOnly

            foreach (NSR nsr in fd.Blocks) {
                returnHeader.Add(SupportFunctions.MakeCommentRecord(string.Format("FileName=\"{0}\"", nsr.Header.FileName)));

                if (nsr.Header.BlockType != CONFIG_TYPE) 
                {
                        fileEndRecordID = "02";
                    }
            }

            if(RecordFileSizes)
            {
                foreach (NSR nsr in fd.Blocks)
                {
                    // A blank placeholder line is reserved once, just before the first FileSize
                    // record, and S37FileSizeInject later fills it with HDLFileSize. Because
                    // s37SizeIndex is kept on fd, a second call reserves nothing.
                    if (fd.s37SizeIndex < 0)
                    {
                        fd.s37SizeIndex = returnHeader.Count;
                        returnHeader.Add("");
                    }
                    returnHeader.Add(SupportFunctions.MakeCommentRecord(String.Format("FileSize={0}", nsr.Header.UnCompressedDataLength)));
                }
            }

            foreach (string comment in fd.Comments)
            {
                returnHeader.Add(SupportFunctions.MakeCommentRecord(comment));
            }

            returnHeader.Add(SupportFunctions.MakeS0Record(string.Format("00{0}", fd.Interfaces)));
            // Each name is left-aligned and padded to 10 characters before hex conversion, and
            // Substring keeps the first 20 hex characters, matching the widths FillHeaderDetails
            // reads. "APP" becomes "APP" plus seven spaces, and longer names are cut to 10
            // characters.
            string BPH_ASCII_HEX = SupportFunctions.AsciiToAsciiHex(string.Format("{0,-10}", fd.BPH_ID));
            string App_ASCII_HEX = SupportFunctions.AsciiToAsciiHex(string.Format("{0,-10}", fd.Application));
            string Cfg_ASCII_HEX = SupportFunctions.AsciiToAsciiHex(string.Format("{0,-10}", fd.Configuration));
            if(fd.NewFormat == false && fd.Blocks.Count > 0 && fd.Blocks[0].Header.CompressedDataLength != 0) 
            { 
                // need to make the endAddress be based on the image data not the compressed section.
                int BlockIndex =  fd.Blocks[0].Header.BlockByteLength;
                // The end address is rounded up to a multiple of LINE_LENGTH, so a BlockByteLength
                // of 1000 becomes 1056, written as 00000420.
                while(BlockIndex % NSR_Support.LINE_LENGTH !=0)
                {
                    BlockIndex++;
                }
                fd.EndAddress = BlockIndex.ToString("X8");
            }
            // StartAddress and EndAddress are inserted as they are and must be 8 characters each
            // for FillHeaderDetails to read them back.
            string recordData = string.Format("01{0}{1}{2}{3}{4}{5}",
                fileEndRecordID,
                BPH_ASCII_HEX.Substring(0, 20),
                App_ASCII_HEX.Substring(0, 20),
                Cfg_ASCII_HEX.Substring(0, 20),
                fd.StartAddress, fd.EndAddress);

            returnHeader.Add(SupportFunctions.MakeS0Record(recordData));

		    if(fd.AladdinPID != "0"){
			    recordData = string.Format("04{0}",fd.AladdinPID);
			    returnHeader.Add( SupportFunctions.MakeS0Record(recordData));
		    }

            

            return returnHeader.ToArray();
        }

        public void NSR_List_to_S37_File(FirmwareDetails fd, string filename) 
        {
            // Counts every line written, including the blank placeholder, for S37FileSizeInject.
            int lineCount = 0;
            using (StreamWriter file = new StreamWriter(
                                         new FileStream(filename, FileMode.Create,
                                                        FileAccess.Write, FileShare.None))) 
            {

                foreach (string s in GenerateHeader(fd)) 
                {
                    file.WriteLine(s);
                    lineCount++;
                }
                StringBuilder hex = new StringBuilder();

                int address = 0x01010102;
                if (fd.NewFormat) 
                {
                    // The header blob is 01010102, then the block count as 8 hex digits, then each
                    // block header. Readers recognise the new format by this prefix on the first
                    // data record.
                    hex.Append(address.ToString("X8") + fd.Blocks.Count.ToString("X8"));
                    foreach (NSR nsr in fd.Blocks) 
                    {
                        hex.Append(SupportFunctions.BlocktoAsciiHexArray(nsr.Header));
                    }

                    string nsrString = hex.ToString();
                    address = 0;
                    do 
                    {
                        string tempString = "";
                        // The blob is cut into LINE_LENGTH hex characters per record, and each
                        // record's address is the character offset halved. A 200-character blob
                        // gives records at 0, 48 and 96, the last holding 4 bytes.
                        if (address + _LineLength > nsrString.Length) 
                        {
                            tempString = nsrString.Substring(address);
                        } 
                        else 
                        {
                            tempString = nsrString.Substring(address, _LineLength);
                        }
                        file.WriteLine(SupportFunctions.MakeSrecord(tempString, address / 2));
                        lineCount++;
                        address += _LineLength;
                    } while (address < nsrString.Length);
                    foreach (NSR nsr in fd.Blocks) 
                    {
                        foreach (string s in nsr.Srecords) 
                        {
                            file.WriteLine(s);
                            lineCount++;
                        }
                    }
                } 
                else 
                {
                    foreach (NSR nsr in fd.Blocks) 
                    {
                        foreach (string s in nsr.Srecords) 
                        {
                            file.WriteLine(s);
                            lineCount++;
                        }
                        if (nsr.Header.BlockType != CONFIG_TYPE)
                        {
                            // The old format marks the end of each non-configuration block with a
                            // 031E S0 record.
                            file.WriteLine(SupportFunctions.MakeS0Record("031E"));
                            lineCount++;
                        }
                    }
                }

                // This closing record follows all data records.
                file.WriteLine("S70500000000FA");
                lineCount++;
                file.Flush();
			}

            // if we need the file size in the file, we need to reopen the file at this point and shift it.
            if(RecordFileSizes && fd.s37SizeIndex >= 0) 
            {
                // The size is injected after the writer has closed the file, by rewriting a copy
                // of it.
                S37FileSizeInject(filename, fd.s37SizeIndex, lineCount);
            }
        }
            
        /// <summary>
        /// Rewrites filename with the HDLFileSize record placed at injectionIndex, where numLines
        /// is the number of lines in the file. When the index is never reached, the file is left as
        /// it was.
        /// </summary>
        public void S37FileSizeInject(string filename, int injectionIndex, int numLines)
        {
            String tempFileName = Path.GetTempFileName();

            int injLine = 0;
            bool stillGood = true;
            FileStream wholeFile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);
            FileStream newFile = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None);


            using (StreamReader file = new StreamReader(wholeFile))
            {
                using (StreamWriter tempFile = new StreamWriter(newFile))
                {
                    int totalFileSize = 0;
                    string line = "";
                    while (file.Peek() >= 0)
                    {
                        line = file.ReadLine();
                        // Two bytes per line are added for the CR LF that WriteLine wrote.
                        totalFileSize += line.Length + 2;
                    }

                    // The reader buffers ahead, so both the stream seek and DiscardBufferedData
                    // are needed before the second pass.
                    wholeFile.Seek(0, SeekOrigin.Begin);
                    file.DiscardBufferedData();

                    for (; file.Peek() >= 0 && injLine != injectionIndex; injLine++)
                    {
                        line = file.ReadLine();
                        tempFile.WriteLine(line);
                    }
                    // advance to end of known header
                    if (injLine == injectionIndex)
                    {
                        // A blank line here is the placeholder, and it is consumed and replaced by
                        // the size record. Otherwise the header lines are copied up to the next
                        // blank line, which is replaced instead.
                        line = file.ReadLine();
                        if (line != "")
                        {
                            tempFile.WriteLine(line);
                            injectionIndex++;
                            injLine++;

                            // eat the rest of the empty spots
                            line = file.ReadLine();
                            while (injectionIndex < numLines && line != "")
                            {
                                tempFile.WriteLine(line);
                                injectionIndex++;
                                injLine++;
                                line = file.ReadLine();
                            }
                        }
                    }

                    // write the last file size
                    if (injLine < numLines)
                    {
                        // The size record counts itself. firstSizeRecord is built with the size
                        // before insertion, and adding its length gives fileSize. If the lines
                        // total 5000 bytes and that record is 40 characters, the stored size is
                        // 5040. This equals the rewritten file's length as long as both numbers
                        // have the same digit count, because the record then keeps the same
                        // length. The blank placeholder's CR LF is already in the total.
                        String firstSizeRecord = SupportFunctions.MakeCommentRecord(String.Format("HDLFileSize={0}", totalFileSize));
                        int fileSize = totalFileSize + firstSizeRecord.Length;
                        String sizeRecord = SupportFunctions.MakeCommentRecord(String.Format("HDLFileSize={0}", fileSize));
                        tempFile.WriteLine(sizeRecord);
                        while (file.Peek() >= 0)
                        {
                            line = file.ReadLine();
                            tempFile.WriteLine(line);
                        }
                    }
                    else
                    {
                        stillGood = false;
                    }

                    tempFile.Flush();
                }
            }

            // complete transaction
            if (stillGood == true)
            {
                // The original is replaced only after the complete copy has been written and
                // flushed.
                File.Delete(filename);
                File.Copy(tempFileName, filename);
                File.Delete(tempFileName);
            }
            else
            {
                File.Delete(tempFileName);
            }
        }
        /// <summary>
        /// Produces the same content as NSR_List_to_S37_File, collected in a FileData.
        /// </summary>
        public FileData NSR_List_to_S37(FirmwareDetails fd)
        {
            FileData returnValue = new FileData();
            returnValue.AddRange(GenerateHeader(fd));
            string hex = "";

            int address = 0x01010102;
            if(fd.NewFormat) 
            {
                hex += address.ToString("X8") + fd.Blocks.Count.ToString("X8");
                foreach (NSR nsr in fd.Blocks) 
                {
                    hex += SupportFunctions.BlocktoAsciiHexArray(nsr.Header);
                }

                address = 0;
                do 
                {
                    string tempString = "";
                    if (address + _LineLength > hex.Length) 
                    {
                        tempString = hex.Substring(address);
                    } 
                    else 
                    {
                        tempString = hex.Substring(address, _LineLength);
                    }
                    returnValue.Add(SupportFunctions.MakeSrecord(tempString, address / 2));
                    address += _LineLength;
                } while (address < hex.Length);
                foreach (NSR nsr in fd.Blocks) 
                {
                    returnValue.AddRange(nsr.Srecords);
                }
            } 
            else 
            {
                foreach (NSR nsr in fd.Blocks) 
                {
                    returnValue.AddRange(nsr.Srecords);
                    if (nsr.Header.BlockType != CONFIG_TYPE)
                    {
                        returnValue.Add(SupportFunctions.MakeS0Record("031E"));
                    }
                }
            }
		    returnValue.Add( "S70500000000FA");

            if(RecordFileSizes && fd.s37SizeIndex >= 0) 
            {
                // The injection rewrites the file named by returnValue.fileName, so returnValue is
                // closed around it and reopened afterwards.
                returnValue.Close();
                S37FileSizeInject(returnValue.fileName, fd.s37SizeIndex, returnValue.Count);
                returnValue.Open();
            }
            return returnValue;
        }


        private void S37FileSizeInject(StringList file, int injectionIndex) 
        {
            //previously allowed for multiple filesize entries, now expecting only one entre dedicated within the header

            // advance to end of known header
            if (file[injectionIndex] != "")
            {
                for (; injectionIndex < file.Count && file[injectionIndex] != ""; injectionIndex++) 
                {
                }
            }

            if (injectionIndex < file.Count)
            {
                int totalFileSize = 0;

                for (int k = 0; k < file.Count; k++)
                {
                    totalFileSize += file[k].Length + 2;
                }

                string firstSizeRecord = SupportFunctions.MakeCommentRecord(String.Format("HDLFileSize={0}", totalFileSize));
                int fileSize = totalFileSize + firstSizeRecord.Length;

                String sizeRecord = SupportFunctions.MakeCommentRecord(String.Format("HDLFileSize={0}", fileSize));

                file[injectionIndex] = sizeRecord;
            }
        }


        /// <summary>
        /// Converts the s37 text file into a data structure containing the dat file for Alladin Programming
        /// </summary>
        /// <param name="s37"></param>
        /// <param name="pid"></param>
        /// <param name="ec"></param>
        /// <returns></returns>
        public FileData S37_to_DAT(ref FileData s37, string pid, string ec) 
        {
            FileData returnValue = new FileData();

            // two fields of four bytes - both as hex representation of HEX integer.

            byte[] pidBytes = SupportFunctions.StringToByteArray(pid);	// first four characters in datfile
            byte[] ecBytes = SupportFunctions.StringToByteArray(ec);	// second four characters 

            foreach (string srecLine in s37)
            {
                byte[] srecBytes = SupportFunctions.StringToByteArray(srecLine);
                byte[] datRecord = DatRecordCreate(pidBytes, ecBytes, srecBytes);
                returnValue.Add(datRecord);
                pidBytes = null; // first Srec contains the PID/EC data
                ecBytes = null; // following records are only the padding, payload, and CRLF
            }
            // The three zero bytes close the DAT data.
            returnValue.Add(terminalBytes);
            return returnValue;
        }


        /// <summary>
        /// outputs the Dat file contents to a .dat file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="outFileName"></param>
        public void S37_File_to_DAT_File(string fileName, string outFileName, string pid, string ec) {

            FileStream s37 = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            using (FileStream fs = new FileStream(outFileName, FileMode.Create, FileAccess.Write)) 
            {
                using( StreamReader file = new StreamReader(s37))
                {
                    // two fields of four bytes - both as hex representation of HEX integer.

                    byte[] pidBytes = SupportFunctions.StringToByteArray(pid);	// first four characters in datfile
                    byte[] ecBytes = SupportFunctions.StringToByteArray(ec);	// second four characters 

                    while (file.Peek() >= 0) 
                    {
                        byte[] srecBytes = SupportFunctions.StringToByteArray(file.ReadLine());
                        byte[] datRecord = DatRecordCreate(pidBytes, ecBytes, srecBytes);
                        fs.Write(datRecord, 0, datRecord.Length);
                        pidBytes = null; // first Srec contains the PID/EC data
                        ecBytes = null; // following records are only the padding, payload, and CRLF
                    }
                    fs.Write(terminalBytes, 0, terminalBytes.Length);	// three zero bytes closing file..
                }
            }
        }

		/// <summary>
		/// This generate a single DAT record, which may or may not use the 2-word PID/EC.
		/// records are
		/// &lt;PIDbytes&gt;&lt;ECbytes&gt;SrecLength+&lt;paddingbytes(0x30,0x30,0x30)&gt;+&lt;sRecBytes&gt;&lt;eolBytes&gt; OR
		///          SrecLength+&lt;paddingbytes(0x30,0x30,0x30)&gt;+&lt;sRecBytes&gt;&lt;eolBytes&gt;  
		/// where &lt;PIDbytes&gt;&lt;ECbytes&gt; is the two-word record only found on the first record in the .dat file.  
		/// 
		/// used to generate each record in the .dat file
		/// </summary>
		/// <param name="pidBytes"></param>
		/// <param name="ecBytes"></param>
		/// <param name="srecBytes"></param>
		/// <returns></returns>
        private byte[] DatRecordCreate(byte[] pidBytes, byte[] ecBytes, byte[] srecBytes)
        {
            byte[] returnValue = null;

            // Returns null for a null or empty S-record line.
            int sLen = (srecBytes == null) ? 0 : srecBytes.Length;
            if (sLen > 0)
            {
                int pidLen = (pidBytes == null) ? 0 : pidBytes.Length;
                int ecLen = (ecBytes == null) ? 0 : ecBytes.Length;
                returnValue = new byte[pidLen + ecLen + (1 + 3 + sLen + eolBytes.Length)];

                // The length byte counts the S-record bytes plus CR LF, and the array adds the
                // length byte and the three padding bytes. A 20-byte line gives 22 in the length
                // byte and a 26-byte record, or 34 bytes with the eight PID/EC bytes in front. A
                // byte holds lengths only up to 255, so lines longer than 253 bytes do not fit.
                byte[] recLenBytes = { (byte)(sLen + 2) };

                var retIndex = BytesCopy(ref returnValue, 0, pidBytes);
                retIndex = BytesCopy(ref returnValue, retIndex, ecBytes);
                retIndex = BytesCopy(ref returnValue, retIndex, recLenBytes);
                retIndex = BytesCopy(ref returnValue, retIndex, paddingBytes);
                retIndex = BytesCopy(ref returnValue, retIndex, srecBytes);
                retIndex = BytesCopy(ref returnValue, retIndex, eolBytes);
            }
            return returnValue;
        }

        private int BytesCopy(ref byte[] lhs, int lhsOffset, byte[] rhs) 
        {
            int ret = lhsOffset;
            // A null source copies nothing and returns the offset unchanged, which is how every
            // record after the first leaves out PID and EC.
            int rhsLen = (rhs == null) ? 0 : rhs.Length;
            for (int i = 0; i < rhsLen; i++) 
            {
                lhs[ret] = rhs[i];
                ret++;
            }
            return ret;
            }

        /// <summary>
        /// Saves FileData payload `datContents` to the output file `fileName`.
        /// This uses .Net Stremwriter on default system encoding.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="datContents"></param>
        public bool DatFileSave(string fileName, FileData datContents) {
            // Writes each entry as a text line in the system's default encoding, and returns true
            // whether or not anything was written.
            if (datContents != null) {
                FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                using (StreamWriter file = new StreamWriter(fs, Encoding.Default)) {
                    // Each record ends in CR LF, as its length byte counts.
                    file.NewLine = "\r\n";
                    if (fs != null) {
                        foreach (string s in datContents) {
                            file.WriteLine(s);
                        }
                        file.Flush();
                    }
                }
            }
            return true;
        }

    }
}
