/*
 * Drives MainForm's private click handlers by name, without a license, and answers every dialog
 * they open through callbacks. Each test writes seed firmware files into the fixture's folder,
 * then loads one or builds a form. It runs one or more handlers, then checks the form's fields,
 * the loaded firmware details, the stored registry values or the file the form wrote. Handlers
 * that open several dialogs receive one answer per dialog, in the order the dialogs appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FirmwareGenerator;
using Xunit;

namespace HDFAT.Tests
{
    /// <summary>
    /// The window's jobs, run behind the license by calling MainForm's handlers, with each dialog
    /// answered as a user would.
    /// </summary>
    public class MainFormTests : JobFixture
    {
        /// <summary>
        /// Calls the named handler as a click would, with a null sender and EventArgs.Empty, inside
        /// Answered, so each dialog the handler opens gets the next answer in the list.
        /// </summary>
        private static void Click(MainForm form, string handler, params Action<Form>[] answers)
        {
            Answered(() => Call(form, handler, null, EventArgs.Empty), answers);
        }

        [Fact]
        public void Start_ShowsTheWindowWithOpenBehindTheLicense()
        {
            using (MainForm form = new MainForm())
            {
                Answered(form.Show);
                Assert.StartsWith("Host Download File Appending Tool     ", form.Text);
                Assert.False(Field<Button>(form, "OpenFile").Enabled);
                Button licenseKey = Field<Button>(form, "LicenseKey");
                GroupBox group = Field<GroupBox>(form, "groupBox2");
                Assert.True(licenseKey.Visible);
                // Maps the license button's screen bounds into the group box's client coordinates;
                // a bottom between 0 and the client height means the button is not cut off below
                // the group's edge.
                Assert.InRange(group.RectangleToClient(licenseKey.RectangleToScreen(licenseKey.ClientRectangle)).Bottom, 0, group.ClientSize.Height);
                form.Close();
            }
        }

        [Fact]
        public void LicenseKey_RefusesTheKeyStoresItAndStaysOpen()
        {
            // The result is captured inside the answer, because the dialog can no longer be
            // inspected once Click returns.
            bool openAfterRefusal = false;
            using (MainForm form = new MainForm())
            {
                Click(form, "LicenseKey_Click",
                    dialog =>
                    {
                        // Find searches nested controls, and Single throws unless exactly one
                        // control has this name.
                        dialog.Controls.Find("KeyText", true).Single().Text = "KEY-1234";
                        Accept(dialog);
                        // A dialog that is still visible with DialogResult None after Accept has
                        // refused the key rather than closing on it.
                        openAfterRefusal = dialog.Visible && dialog.DialogResult == DialogResult.None;
                        // Cancelling closes the refused dialog so the handler, and Click, can
                        // return.
                        dialog.CancelButton.PerformClick();
                    },
                    message => message.DialogResult = DialogResult.OK);
                Assert.True(openAfterRefusal);
                // The refused key leaves the form unlicensed.
                Assert.False(form.IsLicensed());
            }
            using (DataSaver regKey = new DataSaver())
            {
                // The key was saved to storage even though it was refused.
                Assert.Equal("KEY-1234", regKey.GetString("SecurityKey"));
            }
        }

        [Fact]
        public void OpenFile_LoadsTheSeedAndRemembersItsFolder()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                // Blocks keep the order in which they appear in the seed file.
                Assert.Equal(new[] { "prog.bin", "seed.tex" }, Firmware(form).Blocks.Select(b => b.FileName));
                Assert.Equal("seed.s37", Field<string>(form, "m_globalFirmwareFileName"));
                using (DataSaver regKey = new DataSaver())
                {
                    // The remembered folder ends with a directory separator.
                    Assert.Equal(this.Folder + Path.DirectorySeparatorChar, regKey.GetString("OpenFileLocation"));
                }

                // A file that fails to load closes the one that was open; its names are not kept.
                File.WriteAllText("bad.s37", "S70500000000FA\r\n");
                // The load failure shows a message, answered with OK; afterwards no firmware is
                // loaded and no file name is kept.
                Click(form, "OpenFile_Click", FileChoose(Path.Combine(this.Folder, "bad.s37")), message => message.DialogResult = DialogResult.OK);
                Assert.Null(Firmware(form));
                Assert.Null(Field<string>(form, "m_globalFirmwareFileName"));
            }
        }

        [Fact]
        public void SelectTargetModel_GivesTheSeedTheModelsSoftwareId()
        {
            SeedWrite("seed.s37", false);
            // With false, loading this seed shows an extra message before the form is ready, and
            // it is answered with OK.
            using (MainForm form = Loaded("seed.s37", noSoftwareId => noSoftwareId.DialogResult = DialogResult.OK))
            {
                Assert.True(Field<Button>(form, "SelectTargetModel").Enabled);
                Click(form, "SelectTargetModel_Click", dialog =>
                {
                    // Single throws unless exactly one radio button carries this model name.
                    All(dialog).OfType<RadioButton>().Single(r => r.Text == "3600i").Checked = true;
                    Accept(dialog);
                });
                // Choosing the model writes that model's software id into the loaded firmware and
                // enables generation.
                Assert.Equal("0009", Firmware(form).SWID);
                Assert.True(Field<Button>(form, "GenerateFile").Enabled);
            }
        }

        [Fact]
        public void CreatePassThrough_SetsThePidAndTheModelsSoftwareId()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                Click(form, "CreatePassThrough_Click", dialog =>
                {
                    All(dialog).OfType<ComboBox>().Single().SelectedItem = "9550i";
                    Accept(dialog);
                });
                NSR_Support.FirmwareDetails fd = Firmware(form);
                // All four values are compared in one array; the pass-through model text must
                // match exactly, including its two trailing spaces.
                Assert.Equal(new[] { "1517", "9999", "APID=0  ", "000E" }, new[] { fd.PID, fd.EC_Level, fd.PassThroughModel, fd.SWID });
                // The file filter for pass-through files is named after the chosen model.
                Assert.Equal("9550i Pass Through Files|*.DAT;*.S37", Field<string>(form, "m_externalFilter"));
            }
        }

        [Fact]
        public void AttachConfig_ReplacesTheConfigWithTheChosenInterface()
        {
            SeedWrite("seed.s37", true);
            ConfigWrite("cli.tex");
            using (MainForm form = Loaded("seed.s37"))
            {
                // Three answers, in order: confirm replacing the current config, pick the config
                // file, then pick the interface from the list.
                Click(form, "AttachConfig_Click",
                    replace => replace.DialogResult = DialogResult.Yes,
                    FileChoose(Path.Combine(this.Folder, "cli.tex")),
                    dialog =>
                    {
                        All(dialog).OfType<ListBox>().Single().SelectedItem = "004D";
                        Accept(dialog);
                    });
                NSR_Support.FirmwareDetails fd = Firmware(form);
                // The attached config replaces the seed's config block, and its name is
                // upper-cased.
                Assert.Equal(new[] { "prog.bin", "CLI.TEX" }, fd.Blocks.Select(b => b.FileName));
                // The configuration name is padded with spaces to ten characters.
                Assert.Equal("CLICFG    ", fd.Configuration);
                // The new config block's data holds the chosen interface right after 0001.
                Assert.Contains("0001004D", Data(fd.Blocks[1]));
            }
        }

        [Fact]
        public void GetInterface_PassThroughOffersOnlyTheCommandLineInterfaces()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                // Two four-character interface ids; the pass-through call is expected to drop 00FF
                // and return 0005.
                Firmware(form).Interfaces = "00FF0005";
                object passThrough = null, plain = null;
                // Accept takes the dialog's default choice, so each result shows which ids that
                // call offered.
                Answered(() => passThrough = Call(form, "GetInterface", true), Accept);
                Answered(() => plain = Call(form, "GetInterface", false), Accept);
                // Both arrays hold object elements, so the returned values are compared as
                // objects.
                Assert.Equal(new object[] { "0005", "00FF" }, new[] { passThrough, plain });
            }
        }

        [Fact]
        public void AttachMiscFile_ThenCreateWritesTheBlockUnderItsFileName()
        {
            SeedWrite("seed.s37", true);
            Directory.CreateDirectory("misc");
            // A 300-byte file whose name has two dots.
            File.WriteAllBytes(Path.Combine("misc", "Sound.Low.bin"), Enumerable.Repeat((byte)0x55, 300).ToArray());
            using (MainForm form = Loaded("seed.s37"))
            {
                Click(form, "AttachMiscFile_Click", FileChoose(Path.Combine(this.Folder, "misc", "Sound.Low.bin")));
                Click(form, "GenerateFile_Click", FileChoose(Path.Combine(this.Folder, "out.s37")), created => created.DialogResult = DialogResult.OK);
            }
            // The attached file is expected to be the last block in the written file.
            NSR block = ReadBack("out.s37").Blocks.Last();
            Assert.Equal("SOUND.LOW.BIN", block.FileName);
            // The software version is the name up to its first dot, right-aligned to twelve
            // characters: seven spaces followed by SOUND.
            Assert.Equal("       SOUND", block.SoftwareVersionGet());
            Assert.Equal(1, block.Header.DataFormat);
            Assert.Equal(300, block.Header.UnCompressedDataLength);
            // The compressed payload is padded to whole words before its 2-byte checksum.
            Assert.Equal(0, (block.Header.BlockByteLength - 2) % 4);
        }

        [Fact]
        public void RemoveProgramFiles_ThenCreateWritesADatThatOpensAgain()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                Click(form, "RemoveProgramFiles_Click");
                // Another extension is refused, and a file of that name is left as it was.
                File.WriteAllText("keep.bin", "kept");
                // Answers, in order: choose keep.bin, confirm replacing it, then dismiss the
                // refusal message.
                Click(form, "GenerateFile_Click",
                    FileChoose(Path.Combine(this.Folder, "keep.bin")),
                    replace => replace.DialogResult = DialogResult.Yes,
                    refused => refused.DialogResult = DialogResult.OK);
                // The refused save leaves the existing file's text unchanged.
                Assert.Equal("kept", File.ReadAllText("keep.bin"));
                // A .dat target is accepted, and the creation message is answered with OK.
                Click(form, "GenerateFile_Click", FileChoose(Path.Combine(this.Folder, "out.dat")), created => created.DialogResult = DialogResult.OK);
            }
            NSR_Support.FirmwareDetails fd = ReadBack("out.dat");
            Assert.Equal(new[] { "seed.tex" }, fd.Blocks.Select(b => b.FileName));
            // With the program files removed, the written file carries these PID and EC level
            // values.
            Assert.Equal(new[] { "1605", "9999" }, new[] { fd.PID, fd.EC_Level });
        }

        [Fact]
        public void MakeConfigOnly_KeepsOnlyTheConfigBlocks()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                Click(form, "MakeConfigOnly_Click");
                Assert.Equal(new[] { "seed.tex" }, Firmware(form).Blocks.Select(b => b.FileName));
                // Keeping only the config blocks also sets the EC level to 9999.
                Assert.Equal("9999", Firmware(form).EC_Level);
            }
        }

        [Fact]
        public void AttachFirmwareFile_AppendsTheBlocksOfTheChosenFile()
        {
            SeedWrite("seed.s37", true);
            // The rename frees the name, so the second write produces a separate file with the
            // same blocks to attach.
            File.Move("seed.s37", "other.s37");
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                Click(form, "AttachFirmwareFile_Click", FileChoose(Path.Combine(this.Folder, "other.s37")));
                // The attached file's blocks follow the loaded ones, duplicate names included.
                Assert.Equal(new[] { "prog.bin", "seed.tex", "prog.bin", "seed.tex" }, Firmware(form).Blocks.Select(b => b.FileName));
                Assert.True(Field<Button>(form, "GenerateFile").Enabled);
            }
        }

        [Fact]
        public void BlockList_ShowsTheSelectedBlockAndDeleteBlockRemovesIt()
        {
            SeedWrite("seed.s37", true);
            using (MainForm form = Loaded("seed.s37"))
            {
                // Behind the license UpdateBlocks leaves the list empty; it is filled as it does.
                ListBox blockBox = Field<ListBox>(form, "BlockBox");
                // Items are added as their file names, the same way the list is filled when the
                // form is licensed.
                blockBox.Items.AddRange(Firmware(form).Blocks.Select(b => (object)b.FileName).ToArray());
                // Selecting an item triggers the form's selection handler, which writes the block
                // details into BlockInfo.
                blockBox.SelectedIndex = 1;
                Assert.StartsWith("Block: seed.tex", Field<RichTextBox>(form, "BlockInfo").Text);
                // This menu handler deletes the selected block and enables generation.
                Call(form, "toolStripMenuItem1_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "prog.bin" }, Firmware(form).Blocks.Select(b => b.FileName));
                Assert.True(Field<Button>(form, "GenerateFile").Enabled);
            }
        }

        [Fact]
        public void Closing_WithChangesAsksAndSavesThemBeforeTheWindowCloses()
        {
            SeedWrite("seed.s37", true);
            // Not wrapped in using, because closing the form disposes it, which is checked below.
            MainForm form = Loaded("seed.s37");
            Answered(form.Show);
            Click(form, "MakeConfigOnly_Click");
            // Closing with unsaved changes asks to save; the answers are: Yes, choose the target
            // file, then dismiss the creation message.
            Answered(form.Close,
                save => save.DialogResult = DialogResult.Yes,
                FileChoose(Path.Combine(this.Folder, "pt.dat")),
                created => created.DialogResult = DialogResult.OK);
            Assert.True(form.IsDisposed);
            // The saved file holds only the config block that was kept before closing.
            Assert.Equal(new[] { "seed.tex" }, ReadBack("pt.dat").Blocks.Select(b => b.FileName));
        }
    }
}
