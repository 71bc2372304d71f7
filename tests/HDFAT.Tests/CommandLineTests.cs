/*
 * Runs the command line on seeds that JobFixture writes, then reads each output back through the
 * library to check its blocks, header fields and payload bytes. Each test works in its own
 * temporary folder, so the plain file names in the arguments resolve there.
 */
using System;
using System.IO;
using System.Linq;
using FirmwareGenerator;
using Xunit;

namespace HDFAT.Tests
{
    /// <summary>
    /// The command line, run behind the license through MainForm.RunAsConsoleApp.
    /// </summary>
    public class CommandLineTests : JobFixture
    {
        private static void Run(params string[] arguments)
        {
            using (MainForm form = new MainForm())
            {
                form.RunAsConsoleApp(arguments);
            }
        }

        [Fact]
        public void CommandLine_AppendsTheConfigFileWithItsInterface()
        {
            SeedWrite("seed.s37", true);
            ConfigWrite("cli.tex");
            Run("/f=seed.s37", "/s=0001", "/c=cli.tex", "/i=004D", "/o=out.s37");
            NSR_Support.FirmwareDetails fd = ReadBack("out.s37");
            // The config block comes after the seed's two blocks, and its name is cli.tex
            // upper-cased.
            Assert.Equal(new[] { "prog.bin", "seed.tex", "CLI.TEX" }, fd.Blocks.Select(b => b.FileName));
            // Configuration is space-padded to ten characters: CLICFG has six, so four spaces
            // follow.
            Assert.Equal("CLICFG    ", fd.Configuration);
            // The interface line replaces the file's own, and the 7FFD01 line becomes copy-to-user.
            Assert.Equal("0060" + Hex("CLICFG") + "0001004D" + "7FFD01", Data(fd.Blocks[2]));
        }

        [Fact]
        public void CommandLine_TxtConfigGetsTheInterfaceCommandAndItsName()
        {
            SeedWrite("seed.s37", true);
            // The .txt config carries its name hex-encoded after YF.
            File.WriteAllLines("cfg.txt", new[] { "$YF" + Hex("TXTCFG") + ";", "$CX01;" });
            Run("/f=seed.s37", "/s=0001", "/c=cfg.txt", "/i=004D", "/o=out.s37");
            NSR_Support.FirmwareDetails fd = ReadBack("out.s37");
            Assert.Equal("TXTCFG    ", fd.Configuration);
            // The block data is the commands with their $ and ; removed and HA4D, from /i=004D,
            // appended, all hex-encoded; the config is the last block, after the seed's.
            Assert.Equal(Hex("YF" + Hex("TXTCFG") + "CX01HA4D"), Data(fd.Blocks.Last()));
        }

        [Fact]
        public void CommandLine_WritesAPassThroughDatWithACompressedAttachment()
        {
            SeedWrite("seed.s37", true);
            ConfigWrite("cli.tex");
            File.WriteAllBytes("tone.wav", Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray());
            // The .dat extension of /o selects the DAT output, which CreateFDFromFile reads back
            // like the S37.
            Run("/f=seed.s37", "/s=0001", "/c=cli.tex", "/i=004D", "/w=tone.wav", "/mp=1517", "/rp", "/o=out.dat");
            NSR_Support.FirmwareDetails fd = ReadBack("out.dat");
            // Unlike the plain run, the pass-through output drops the prog.bin program block and
            // puts the attachment between the seed config and the new config.
            Assert.Equal(new[] { "seed.tex", "TONE.WAV", "CLI.TEX" }, fd.Blocks.Select(b => b.FileName));
            Assert.Equal(new[] { "1517", "9999" }, new[] { fd.PID, fd.EC_Level });
            Block tone = fd.Blocks[1].Header;
            Assert.Equal(1, tone.DataFormat);
            // The header keeps the original 1000-byte length, while the payload holds the
            // compressed form.
            Assert.Equal(1000, tone.UnCompressedDataLength);
            // The payload is the .gz file, which starts with gzip's magic and ends with its size.
            string payload = Data(fd.Blocks[1]);
            Assert.StartsWith("1F8B", payload);
            // Each byte is two hex digits, so the last four bytes start 8 digits before 2 ×
            // CompressedDataLength; gzip stores the size little-endian, so 1000 = 0x3E8 reads
            // E8030000.
            Assert.Equal("E8030000", payload.Substring(2 * tone.CompressedDataLength - 8, 8));

            // An old-format seed takes the attachment from address -1, its two length words first.
            SeedWrite("old.s37", true, false);
            Run("/f=old.s37", "/s=0001", "/w=tone.wav", "/o=old-out.s37");
            // S365 is an S3 record of 0x65 = 101 bytes (4 address, 96 data, 1 checksum) at
            // FFFFFFFF, and its data opens with 000003E8, the 1000-byte length.
            Assert.Contains(File.ReadAllLines("old-out.s37"), line => line.StartsWith("S365FFFFFFFF000003E8"));
        }

        [Fact]
        public void CommandLine_SoftwareIdReachesASeedWithoutOne()
        {
            // With false, SeedWrite strips the SWID= line, so the 000A read back can only come
            // from /s.
            SeedWrite("seed.s37", false);
            Run("/f=seed.s37", "/s=000A", "/o=out.s37");
            Assert.Equal("000A", ReadBack("out.s37").SWID);
        }

        [Fact]
        public void CommandLine_RunTwiceLeavesOneCopy()
        {
            SeedWrite("seed.s37", true);
            Run("/f=seed.s37", "/s=0001", "/o=out.s37");
            Run("/f=seed.s37", "/s=0001", "/o=out.s37");
            // A single S7 record shows that the second run replaced out.s37 and did not append to
            // it.
            Assert.Single(File.ReadAllLines("out.s37"), line => line.StartsWith("S7"));
        }
    }
}
