/*
 * Calls NSR_Support and ModelSwidMap directly instead of through the command line. It covers a
 * write and read-back in both output formats, image import from Intel HEX and DFW, refusal of a
 * malformed DAT, and the model map. Describe reduces each block to its name, type and data hex, so
 * two readings compare as string arrays.
 */
using System;
using System.IO;
using System.Linq;
using FirmwareGenerator;
using Xunit;

namespace HDFAT.Tests
{
    /// <summary>
    /// The library's own calls and the rules under the jobs.
    /// </summary>
    public class FirmwareGeneratorTests : JobFixture
    {
        private static string[] Describe(NSR_Support.FirmwareDetails fd)
        {
            return fd.Blocks.Select(b => b.FileName + " " + b.BlockType + " " + Data(b)).ToArray();
        }

        [Fact]
        public void GenerateFirmware_WritesAnS37AndDatPairWithTheSameBlocks()
        {
            SeedWrite("seed.s37", true);
            NSR_Support generator = new NSR_Support();
            NSR_Support.FirmwareDetails fd = generator.CreateFDFromFile("seed.s37", false);
            // The block type takes the header's whole top byte.
            fd.Blocks[0].Header.BlockType = 0x80;
            generator.GenerateFirmware(fd, Path.Combine(this.Folder, "pair.s37"));
            // One GenerateFirmware call yields both an S37 and a DAT, and each reads back to the
            // same blocks, the 0x80 type included.
            Assert.Equal(Describe(fd), Describe(ReadBack(Path.Combine(this.Folder, "PAIR.S37"))));
            Assert.Equal(Describe(fd), Describe(ReadBack(Path.Combine(this.Folder, "PAIR.DAT"))));
        }

        [Fact]
        public void CreateNSR_TakesIntelHexAndDfwImagesWithTheirGapsFilled()
        {
            // Two 4-byte records at 0x0000 and 0x0008 leave bytes 4 to 7 unwritten; the last
            // record ends the file.
            string[] hex = { ":0400000001020304F2", ":0400080005060708DE", ":00000001FF" };
            File.WriteAllLines("image.hex", hex);
            // The DFW form wraps the same records in the CDATA of an XML image element.
            File.WriteAllText("image.dfw", "<?xml version=\"1.0\"?>\r\n<dfw><image><![CDATA[\r\n" + string.Join("\r\n", hex) + "\r\n]]></image></dfw>\r\n");
            // The gap is expected filled with 0xFF, giving 12 bytes from address 0 in one
            // S-record.
            string image = SupportFunctions.MakeSrecord(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 5, 6, 7, 8 }, 0);
            NSR_Support generator = new NSR_Support();
            foreach (string file in new[] { "image.hex", "image.dfw" })
            {
                NSR block = generator.CreateNSR(file, "0", "0001", "0", "0F", "IMAGE", "", 0, true);
                Assert.Equal(new[] { image }, block.Srecords.Cast<string>());
            }
        }

        [Fact]
        public void CreateFDFromFile_RejectsADatWithoutItsPidAndEcPrefix()
        {
            // The file holds only an S7 record, with no PID and EC prefix before it.
            File.WriteAllText("bad.dat", "S70500000000FA\r\n");
            // The library shows a message box before it throws, and the answer presses OK on it;
            // Answered also fails unless that box appears, since its queue must be empty at the
            // end.
            Answered(
                () => Assert.ThrowsAny<ApplicationException>(() => new NSR_Support().CreateFDFromFile("bad.dat", false)),
                message => message.DialogResult = System.Windows.Forms.DialogResult.OK);
        }

        [Fact]
        public void ModelSwidMap_FailsOnAMissingFileAndJoinsModelsThatShareAnId()
        {
            File.WriteAllText("map.json", "{ \"Mappings\": { \"A\": \"01F3\", \"B\": \"01F3\", \"C\": \"0002\" } }");
            ModelSwidMap map = new ModelSwidMap();
            Assert.False(map.Load("missing.json"));
            Assert.True(map.Load("map.json"));
            StringList help = new StringList();
            map.SwidHelp(help);
            // The help gives one line per ID, sorted by ID: 0002 comes before 01F3, and A and B
            // share a line.
            Assert.Equal(new[] { "/s=0002  (C)", "/s=01F3  (A,B)" }, help);
            Assert.True(map.IsValidRawSoftwareID("01F3"));
            // The three-digit lower-case 1f3 is refused even though 01F3 is mapped.
            Assert.False(map.IsValidRawSoftwareID("1f3"));
        }
    }
}
