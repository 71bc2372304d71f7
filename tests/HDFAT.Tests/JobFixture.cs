using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using FirmwareGenerator;

namespace HDFAT.Tests
{
    /// <summary>
    /// Runs each test in a new working folder: the command line takes plain file names, and the
    /// library keeps its temporary files under the working directory.
    /// </summary>
    public abstract class JobFixture : IDisposable
    {
        private readonly string startDirectory = Directory.GetCurrentDirectory();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "hdfat-" + Guid.NewGuid().ToString("N"));

        protected JobFixture()
        {
            // Each test starts as a new user, with no remembered folders and no key.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\VELRARA\HDFAT", false);
            Directory.CreateDirectory(this.Folder);
            Directory.SetCurrentDirectory(this.Folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(this.startDirectory);
            Directory.Delete(this.Folder, true);
        }

        /// <summary>
        /// The hex digits of the text's bytes.
        /// </summary>
        protected static string Hex(string text)
        {
            return SupportFunctions.AsciiToAsciiHex(text);
        }

        /// <summary>
        /// Writes a seed with the library, new-format unless asked: a program block from prog.bin
        /// and a config block from seed.tex. Without a Software ID its SWID= record is left out.
        /// </summary>
        protected static void SeedWrite(string name, bool withSoftwareId, bool newFormat = true)
        {
            File.WriteAllBytes("prog.bin", Enumerable.Range(1, 200).Select(i => (byte)i).ToArray());
            File.WriteAllLines("seed.tex", new[] { "&", "0060" + Hex("SEEDCFG") + "00", "0001000500", "$" });
            NSR_Support generator = new NSR_Support();
            NSR_Support.FirmwareDetails fd = new NSR_Support.FirmwareDetails();
            fd.NewFormat = newFormat;
            fd.SWID = "0001";
            fd.Interfaces = "0005004D";
            fd.Application = "APP";
            fd.Configuration = "SEEDCFG";
            fd.PID = "1605";
            fd.EC_Level = "0001";
            fd.StartAddress = "00000000";
            fd.EndAddress = "000000C8";
            fd.Blocks.Add(generator.CreateNSR("prog.bin", "0", "0001", "0", "02", "APP", "", fd.StartAddressGet(), newFormat));
            fd.Blocks.Add(generator.CreateNSR("seed.tex", "0", "0001", "0", "06", "SEEDCFG", "", fd.StartAddressGet(), newFormat));
            generator.NSR_List_to_S37_File(fd, name);
            if (!withSoftwareId)
                File.WriteAllLines(name, File.ReadAllLines(name).Where(line => !line.Contains("SWID=")));
        }

        /// <summary>
        /// A .TEX config named CLICFG whose user copy is asked for (7FFD01).
        /// </summary>
        protected static void ConfigWrite(string name)
        {
            File.WriteAllLines(name, new[] { "&", "0060" + Hex("CLICFG") + "00", "0001000512", "7FFD0100", "$" });
        }

        protected static NSR_Support.FirmwareDetails ReadBack(string fileName)
        {
            NSR_Support.FirmwareDetails fd = null;
            Answered(() => fd = new NSR_Support().CreateFDFromFile(fileName, false));
            return fd;
        }

        /// <summary>
        /// The data bytes of a block's S-records, as hex.
        /// </summary>
        protected static string Data(NSR block)
        {
            return string.Concat(block.Srecords.Cast<string>().Select(SupportFunctions.StripSRecord));
        }

        /// <summary>
        /// A started main form with the seed in the working folder opened through Open Host
        /// Download File; the answers go to the dialogs after the file dialog.
        /// </summary>
        protected static MainForm Loaded(string seed, params Action<Form>[] answers)
        {
            MainForm form = new MainForm();
            Call(form, "MainForm_Load", null, EventArgs.Empty);
            Answered(() => Call(form, "OpenFile_Click", null, EventArgs.Empty), new[] { FileChoose(Path.GetFullPath(seed)) }.Concat(answers).ToArray());
            return form;
        }

        protected static NSR_Support.FirmwareDetails Firmware(MainForm form)
        {
            return Field<NSR_Support.FirmwareDetails>(form, "m_globalFirmware");
        }

        protected static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        protected static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// Presses the dialog's OK button, as Enter does.
        /// </summary>
        protected static void Accept(Form dialog)
        {
            ((Button)dialog.AcceptButton).PerformClick();
        }

        /// <summary>
        /// Types the path into a file dialog's File name box and presses Open or Save.
        /// </summary>
        protected static Action<Form> FileChoose(string path)
        {
            return dialog =>
            {
                All(dialog).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Accept(dialog);
            };
        }

        /// <summary>
        /// Runs a job and answers the modal forms that it opens, in order: each answer gets the
        /// next new modal form when its loop is idle. A failing answer, a form with no answer left,
        /// or a form still open long after its answer is cancelled and fails the test, so that no
        /// test waits on a dialog.
        /// </summary>
        protected static void Answered(Action job, params Action<Form>[] answers)
        {
            Queue<Action<Form>> pending = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            Exception failure = null;
            int idleAfterAnswer = 0;
            EventHandler onIdle = (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                try
                {
                    if (answered.Contains(form))
                    {
                        if (++idleAfterAnswer > 200)
                            throw new InvalidOperationException("The dialog stayed open after its answer: " + form.Text);
                        return;
                    }
                    answered.Add(form);
                    idleAfterAnswer = 0;
                    if (pending.Count == 0)
                        throw new InvalidOperationException("Unexpected dialog: " + form.Text);
                    pending.Dequeue()(form);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            Application.Idle += onIdle;
            try
            {
                job();
            }
            finally
            {
                Application.Idle -= onIdle;
            }
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            Xunit.Assert.Empty(pending);
        }
    }
}
