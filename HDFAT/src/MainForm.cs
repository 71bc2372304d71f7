#region using directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Reflection;
using System.Linq;

using FirmwareGenerator;

using Microsoft.Win32;

#endregion

namespace HDFAT
{
    /// <summary>
    /// Host Download File Appending Tool (HDFAT) Application.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used for QUICKLOAD Functions. We don't want compression. Accepted value: "0"
        /// </summary>
        const string NO_COMPRESSION = "0";
        /// <summary>
        /// Used for QUICKLOAD Functions. We need compression. Accepted value: "1"
        /// </summary>
        const string DO_COMPRESSION = "1";
        /// <summary>
        /// Flag for generic HID table. Accepted value: "0"
        /// </summary>
        const string HARDWARE_ID_OF_ZERO = "0";
        /// <summary>
        /// NSR File Type: Configuration (original type.) Accepted value: "06"
        /// </summary>
        const string BLOCK_TYPE_CONFIG = "06";
        /// <summary>
        /// NSR File Type: Binary.  Accepted value: "0F"
        /// </summary>
        const string BLOCK_TYPE_BINARY = "0F";
        /// <summary>
        /// Block type identifier for Configuration blocks.  Accepted value: 6
        /// </summary>
        const int CONFIG_TYPE = 6;
        /// <summary>
        /// Block type identifier for ?FPGA? blocks.  Accepted value: 12
        /// </summary>
        const int FPGA_TYPE = 12;
        /// <summary>
        /// Block type identifier for Binary file blocks.  Accepted value: 15
        /// </summary>
        const int BINARY_TYPE = 15;
        /// <summary>
        /// The value is two double-quote characters, not an empty string.
        /// </summary>
        const string NO_APPLICATION = "\"\"";
        const string EC_COMPARISON_NOT_REQUIRED = "9999";

        private FirmwareGenerator.ModelSwidMap modelSwidMap;
        private FirmwareGenerator.StringList supportedModels;
        private LicenseManager m_licenseMgr;
        /// <summary>
        /// Null until a file loads, and null again after a successful save.
        /// </summary>
        private FirmwareGenerator.NSR_Support.FirmwareDetails m_globalFirmware;
        private string m_globalFirmwareDir;
        private string m_globalFirmwareFileName;
        private FirmwareGenerator.NSR_Support m_fileGenerator;
        private bool m_fileDirty;
        /// <summary>
        /// Created anew on each open and each command-line run, it holds the exact paths attached
        /// since then.
        /// </summary>
        private FirmwareGenerator.StringList m_attachments;

        /// <summary>
        /// Empty means the default save filter is used. CreatePassThrough sets it, and opening a
        /// file clears it.
        /// </summary>
        private string m_externalFilter = "";

        private ToolTip m_toolTip = new ToolTip();
        /// <summary>
        /// Starts true, so Select Target Model stays disabled before any file is opened.
        /// </summary>
        private bool m_haveSoftwareID = true;

        /// <summary>
        /// Primary constructor.
        /// </summary>
        public MainForm()
        {
            // The controls are built in console mode too, and SetGlobalFirmware and UpdateBlocks
            // touch them there.
            this.InitializeComponent();
            this.m_licenseMgr = new LicenseManager();
            this.m_fileGenerator = new FirmwareGenerator.NSR_Support();
        }

        /// <summary>
        /// Set only in MainForm_Load, so in console mode it stays empty.
        /// </summary>
        string FormTextDisplay = "";

        /// <summary>
        /// Initializes the application for interactive use.  Called when the application is opened.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Only Major.Minor.Build are shown; the revision number is left out.
            FormTextDisplay = string.Format("Host Download File Appending Tool     {0}.{1}.{2}", version.Major, version.Minor, version.Build);
            // Cleared before the model load so that, if the load fails, the Close below passes
            // FormClosing without a save prompt.
            this.m_fileDirty = false;
            if (this.SupportedModelsLoad())
            {
                this.m_toolTip.SetToolTip(this.CreatePassThrough, "Use this operation only when making a download file for attached aux port device on Magellan");
                this.Text = FormTextDisplay;
                this.UpdateBlocks();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Prompts the user to save before allowing close.
        /// </summary>
        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Closing is cancelled when the user picks Cancel or when the save dialog produces no
            // file.
            e.Cancel = !this.ConditionalDirtyFileSave();
        }

        /// <summary>
        /// Displays a message to the user when running in command-line mode and we are not licensed.
        /// </summary>
        public void LicenseRequiredMessage()
        {
            Console.WriteLine("");
            Console.WriteLine("Your copy of HDFAT is not licensed.");
            Console.WriteLine("Run HDFAT interactively and then select the License Key button.");
            // Ends the process with exit code 1, so this method never returns.
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Returns true iff we are licensed to run HDFAT.
        /// </summary>
        /// <returns></returns>
        public bool IsLicensed()
        {
            return this.m_licenseMgr.IsLicensed();
        }

        /// <summary>
        /// Takes the command line arguments, and executes any file processing.
        /// </summary>
        /// <param name="arguments">The command line arguments.</param>
        public void RunAsConsoleApp(string[] arguments)
        {
            // This method does not check the license. It returns without processing if the model
            // map or the arguments fail to load.
            if (this.SupportedModelsLoad())
            {
                CmdLineParams parameters = new CmdLineParams();
                if (parameters.CmdLineParse(arguments))
                {
                    this.CommandLineExecute(parameters);
                }
            }
        }

        /// <summary>
        /// Loads the SOC_ID to Model Name dictionary from modswid.json file.
        /// </summary>
        /// <remarks>
        /// modswid.json is expected to reside in the same directory as the executable.
        /// </remarks>
        /// <returns>true iff at least one SOC_ID / Model Name was loaded from the modswid.json file.</returns>
        private bool SupportedModelsLoad()
        {
            // this.supportedModels will end up as a list of all the models we support
            this.supportedModels = new FirmwareGenerator.StringList();

            string executableLocation = System.Reflection.Assembly.GetEntryAssembly().Location;
            // modswid.json is looked up beside the entry assembly, not in the working directory.
            string modelSwidCollatedPath = Path.Combine(Path.GetDirectoryName(executableLocation), "modswid.json");
            this.modelSwidMap = new FirmwareGenerator.ModelSwidMap();
            if (this.modelSwidMap.Load(modelSwidCollatedPath))
            {
                this.modelSwidMap.ModelNames(this.supportedModels);
            }
            else
            {
                // This is a message box even in console mode.
                MessageBox.Show("CRITICAL ERROR: Unable to read the file \"" + modelSwidCollatedPath + "\"");
            }
            // A file that loads but lists no models also fails, and no message is shown for it.
            return this.supportedModels.Count > 0;
        }

        /// <summary>
        /// Completes the Command Line Mode cycle of input, processing and output.
        /// </summary>
        /// <param name="parameters">The HDFAT application parameters</param>
        private void CommandLineExecute(CmdLineParams parameters)
        {
            this.SetGlobalFirmware(parameters.inputFilename, true);
            // The reader ends the run itself on a file that it cannot read, so no download file
            // here means that the name is not a .S37 or .DAT file.
            if (this.m_globalFirmware == null)
            {
                Console.WriteLine("");
                Console.WriteLine("ERROR: <" + parameters.inputFilename + "> is not a .S37 or .DAT file");
                System.Environment.Exit(1);
            }

            // The Software ID read from the file, and the SWID that the header is written with, are
            // replaced by the one given on the command line.
            this.m_globalFirmware.SoftwareID = parameters.softwareId;
            this.m_globalFirmware.SWID = parameters.softwareId;

            {
                var configBlocks = new List<FirmwareGenerator.NSR>();
                if (parameters.configFile != null)
                {
                    // Blocks[0] supplies the Software ID, hardware ID, version and reserve data,
                    // so the seed file must hold at least one block.
                    FirmwareGenerator.NSR referenceBlock = this.m_globalFirmware.Blocks[0];
                    // Upper-cased because ConfigurationNameExtract compares against ".TXT".
                    string fileExtension = Path.GetExtension(parameters.configFile).ToUpper();
                    string tempFilePath = this.TransientConfigFileCreate(parameters.configFile, parameters.interfaceType);

                    // The block is uncompressed, and its hardware ID is copied from the reference
                    // block, whereas the interactive path passes "0".
                    FirmwareGenerator.NSR configBlock = this.m_fileGenerator.CreateNSR(
                        tempFilePath,
                        NO_COMPRESSION,
                        referenceBlock.SoftwareIdAsString(),
                        referenceBlock.HardwareIdAsString(),
                        BLOCK_TYPE_CONFIG,
                        referenceBlock.SoftwareVersionGet(),
                        referenceBlock.ReserveDataGet(),
                        this.m_globalFirmware.StartAddressGet(),
                        this.m_globalFirmware.NewFormat);

                    // If we are adding this block to DAT file, trim the file name, in case user want its extension ignored
                    // Trim off the path at the same time to keep consistent with windows version.
                    configBlock.FileName = Path.GetFileName(parameters.configFile.ToUpper());

                    // Excludes extracting config name from config file when GeneratePassThru while keeps original functionality when actual config files 
                    // are being attached
                    this.m_globalFirmware.Configuration = this.ConfigurationNameExtract(tempFilePath, fileExtension);

                    File.Delete(tempFilePath);

                    // the config blocks are added at the end.
                    configBlocks.Add(configBlock);
                }

                Console.WriteLine("");
                this.m_attachments = new FirmwareGenerator.StringList();
                foreach (string file in parameters.additionalFiles)
                {
                    // Duplicates are found by exact path text, so a file repeated in the arguments
                    // is attached once.
                    if (this.m_attachments.FindIndex((string x) => { return x == file; }) < 0)
                    {
                        // Look for matching file
                        if (File.Exists(file))
                        {
                            // we determine which blocks are attached wave files, and which are NOT based on the file extension.  
                            AttachAsBinaryFile_Core(file, null);
                            // record this for later
                            this.m_attachments.Add(file);
                        }
                        else  // stop everything in a hurry.
                        {
                            // A missing file ends the run with exit code 1 before anything is
                            // written.
                            Console.WriteLine("ERROR: Cannot find the file <" + file + ">");
                            System.Environment.Exit(1);
                        }
                    }
                    else
                    {
                        Console.WriteLine("The file <" + file + "> is already attached.");
                    }
                }

                // Config blocks are held aside and appended only after this step. The final order
                // is the remaining seed blocks, then the binary attachments, then the config
                // block.
                if (parameters.removeProgramSegments)
                {
                    // Clear program name
                    this.m_globalFirmware.Application = MainForm.NO_APPLICATION;

                    //  Sometimes we want to Generate a PassThrough Model file when we don't need to specify the Software ID, like
                    //   when we're sending config files to a device that doesn't really care that much, or we're building pass-thru
                    //   download files for devices with no EC levels.
                    //
                    if ((parameters.additionalFiles.Count == 0)
                    &&  (parameters.configFile != null))
                    {
                        this.m_globalFirmware.EC_Level = MainForm.EC_COMPARISON_NOT_REQUIRED;
                    }
                    this.ProgramSegmentsRemove();
                }

                // if we removed blocks, we have to re-add the config blocks now.
                this.m_globalFirmware.Blocks.AddRange(configBlocks);

                // Unlike the interactive path, the PID is taken as given rather than looked up
                // from a model name. PassThroughModel becomes "APID=" + AladdinPID with two
                // trailing spaces.
                if (parameters.passThroughPID != null)
                {
                    this.m_globalFirmware.SWID = parameters.softwareId;
                    this.m_globalFirmware.PID = parameters.passThroughPID;
                    this.m_globalFirmware.EC_Level = MainForm.EC_COMPARISON_NOT_REQUIRED;
                    this.m_globalFirmware.PassThroughModel = "APID=" + this.m_globalFirmware.AladdinPID + "  ";
                    this.m_fileDirty = true;

                    this.UpdateBlocks();
                }

                FirmwareGenerator.FileData S37Format = this.m_fileGenerator.NSR_List_to_S37(this.m_globalFirmware);

                // Only ".DAT", in any case, produces a DAT file. Every other extension, none
                // included, gets S37 content.
                string gen_file_ext = Path.GetExtension(parameters.outputFilename).ToUpper();

                if (gen_file_ext == ".DAT")
                { // Make it a DAT file
                    FirmwareGenerator.FileData tmpFile = this.m_fileGenerator.S37_to_DAT(ref S37Format, this.m_globalFirmware.PID, this.m_globalFirmware.EC_Level);
                    // If the conversion returns null, nothing is written and no message is
                    // printed.
                    if (tmpFile != null)
                        this.m_fileGenerator.DatFileSave(parameters.outputFilename, tmpFile);
                }
                else
                    S37Format.WriteToFile(parameters.outputFilename);
            }
        }

        /// <summary>
        /// Event handler for the Open File button
        /// </summary>
        private void OpenFile_Click(object sender, EventArgs e)
        {
            // First, check for dirty existing file
            if (this.ConditionalDirtyFileSave())
            {
                // Then get user's new file
                DataSaver regKey = new DataSaver(); // Used to remember the last used folder
                // On first use, the stored folder is seeded with the working directory.
                if (!regKey.TestName("OpenFileLocation"))
                    regKey.SetString("OpenFileLocation", System.IO.Directory.GetCurrentDirectory());

                // Clears any pass-through filter, so saving offers the default choices again.
                this.m_externalFilter = "";

                OpenFileDialog Reader = new OpenFileDialog();
                Reader.InitialDirectory = regKey.GetString("OpenFileLocation");
                Reader.Filter = "Download Files|*.DAT;*.S37";

                if (Reader.ShowDialog() == DialogResult.OK)
                {
                    string fileName = Reader.FileName;
                    string ext = System.IO.Path.GetExtension(fileName).ToUpper();

                    if ((ext == ".DAT") || (ext == ".S37"))
                    {
                        this.m_fileDirty = false;
                        this.m_attachments = new FirmwareGenerator.StringList();

                        // I need the filename for attaching and generating later
                        int slashIndex = fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                        // The folder keeps its trailing separator, because the title joins folder
                        // and name directly. For example, "C:\fw\seed.dat" gives "C:\fw\" and
                        // "seed.dat".
                        this.m_globalFirmwareDir = fileName.Substring(0, slashIndex);
                        this.m_globalFirmwareFileName = fileName.Substring(slashIndex);

                        // Save new location
                        regKey.SetString("OpenFileLocation", this.m_globalFirmwareDir);

                        // The file still loads when the Software ID is missing, and Select Target
                        // Model becomes available.
                        string err = this.SetGlobalFirmware(fileName, false);
                        // If there is no Software ID, tell the user.
                        if (err == MainForm.NO_SOFTWARE_ID)
                        {
                            MessageBox.Show(err, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        else if (err != null)
                        {
                            // The reader has shown why the file could not be loaded. The file that
                            // was open is closed, as the names above no longer belong to it.
                            this.m_globalFirmware = null;
                            this.m_globalFirmwareDir = null;
                            this.m_globalFirmwareFileName = null;
                            this.m_haveSoftwareID = true;
                            this.UpdateBlocks();
                        }
                    }
                    else
                        MessageBox.Show("Invalid Download File extension: " + ext, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        
        /// <summary>
        /// Event handler for the Select Target Model button.
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">Unused.</param>
        private void SelectTargetModel_Click(object sender, EventArgs e)
        {
            // dialog with radio button list of general series
            ModelSelectorDialog modelSelectorDialog = new ModelSelectorDialog();
            modelSelectorDialog.Options = this.supportedModels;
            if (modelSelectorDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting m_haveSoftwareID unlocks the other actions on the refresh below.
                this.m_globalFirmware.SWID = this.modelSwidMap.SoftwareID(modelSelectorDialog.SelectedModel);
                this.m_haveSoftwareID = true ;
                this.m_fileDirty = true; 
                this.UpdateBlocks();
            }
            return;
        }

        
        const string NO_SOFTWARE_ID = "The selected seed file doesn't contain a Software ID.\nAs such, you must use \"Select a Target Model.\"";

        /// <summary>
        /// Called from OpenFile_Click to read in the file chosen by the user and select it as the global download image.
        /// </summary>
        /// <param name="filename">The filename to attempt to read in.</param>
        /// <param name="consoleApp">If true, this is being run as a console application, and a local copy of 
        /// INTERACTIVE related methods are implicitly disabled.</param>
        /// <returns>If everything goes well, returns NULL. Otherwise, returns an error message.</returns>
         private string SetGlobalFirmware(string filename, bool consoleApp)
        {
            string nonSoftwareIdError = null;
            try
            {
                // If reading throws, m_globalFirmware keeps its previous value and the exception
                // text is returned.
                this.m_globalFirmware = this.m_fileGenerator.CreateFDFromFile(filename, consoleApp);
                // Only an empty SoftwareID counts as missing.
                if (m_globalFirmware.SoftwareID == string.Empty)
                {
                    nonSoftwareIdError = NO_SOFTWARE_ID;
                    this.m_haveSoftwareID = false;
                }
                else
                {
                    this.AttachConfig.Enabled = true;
                    this.AttachMiscFile.Enabled = true;
                    this.AttachFirmwareFile.Enabled = true ;
                    this.m_haveSoftwareID = true ;
                }
                this.m_fileDirty = false;
                this.UpdateBlocks();
            }
            catch (Exception exe)
            {
                nonSoftwareIdError = exe.Message;
            }

            return nonSoftwareIdError;
        }

        /// <summary>
        /// Called when the user wants to generate a new downloadable file after making all their changes.
        /// </summary>
        private void GenerateFile_Click(object sender, EventArgs e)
        {
            this.GenerateFileCore();
        }
        
        /// <summary>
        /// The core of the GenerateFile_Click method.
        /// </summary>
        /// <returns>True if success.</returns>
        private bool GenerateFileCore() 
        {
            // Returns true iff the file was successfully created

            // Create/Write the file
            bool fileCreated = false;

            // Get save path
            DataSaver regKey = new DataSaver(); // Used to remember the last used folder
            if (!regKey.TestName("SaveFileLocation"))
                regKey.SetString("SaveFileLocation", System.IO.Directory.GetCurrentDirectory());

            SaveFileDialog MyDialog = new SaveFileDialog();
            // Without a pass-through filter, the opened file's format is listed first, so the
            // dialog proposes it.
            if (this.m_externalFilter == "")
            {
                string tmp_ext = Path.GetExtension(this.m_globalFirmwareFileName).ToUpper();
                if (tmp_ext == ".DAT")
                    MyDialog.Filter = "Download Files|*.DAT;*.S37";
                else
                    MyDialog.Filter = "Download Files|*.S37;*.DAT";
            }
            else
                MyDialog.Filter = this.m_externalFilter;

            // allow file name to contain more than one period.
            MyDialog.SupportMultiDottedExtensions = true;

            MyDialog.InitialDirectory = regKey.GetString("SaveFileLocation");

            if (MyDialog.ShowDialog() == DialogResult.OK)
            {
                // Save path for later
                string filename = MyDialog.FileName;
                // Unlike the open path, the saved folder has no trailing separator.
                regKey.SetString("SaveFileLocation", filename.Substring(0, filename.LastIndexOf(Path.DirectorySeparatorChar)));

                // Get Save File Extension
                string Ext = "";
                // Ext keeps the dot and is upper-cased, so "out.v2.dat" gives ".DAT".
                if (filename.Contains("."))
                    Ext = filename.Substring(filename.LastIndexOf(".")).ToUpper();

                // If the file already exists and is one that is written below...
                if (System.IO.File.Exists(filename) && (Ext == ".DAT" || Ext == ".S37"))
                    System.IO.File.Delete(filename);

                // Write the file
                switch (Ext)
                {
                    case ".DAT":
                        FirmwareGenerator.FileData S37Format = this.m_fileGenerator.NSR_List_to_S37(this.m_globalFirmware);
                        // S37Format is passed by ref, so the DAT conversion may replace it.
                        FirmwareGenerator.FileData tmpFile = this.m_fileGenerator.S37_to_DAT(ref S37Format, this.m_globalFirmware.PID, this.m_globalFirmware.EC_Level);
                        if (tmpFile != null)
                        {
                            this.m_fileGenerator.DatFileSave(filename, tmpFile);
                            fileCreated = true;
                        }
                        else
                        {
                            // Conversion failed, it had to be the bug in the seed file.  Return false.
                        }
                        break;
                    case ".S37":
                        FirmwareGenerator.FileData finalFile = this.m_fileGenerator.NSR_List_to_S37(this.m_globalFirmware);
                        finalFile.WriteToFile(filename);

                        fileCreated = true;
                        break;
                    default:
                        // Any other extension creates nothing and returns false.
                        MessageBox.Show("Select an .S37 or .DAT File extension.", "Invalid File Extension!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }

            if (fileCreated)
            {
                MessageBox.Show("The file <" + MyDialog.FileName + "> was successfully created.", "File Created!");
                // The loaded file is dropped after a save, so the user must open a file again
                // before making further edits.
                this.m_globalFirmware = null;

                // Clear all fields, buttons
                this.AttachConfig.Enabled = false;   
                this.GenerateFile.Enabled = false;         
                this.AttachFirmwareFile.Enabled = false ; 
                this.m_globalFirmwareDir = null;
                this.m_globalFirmwareFileName = null;
                this.FileInfo.Text = "";
                this.BlockInfo.Text = "";
                
                this.m_fileDirty = false;                            
                this.UpdateBlocks();
            }
            // Returns false when the dialog is cancelled, the extension is rejected or the DAT
            // conversion returns null. ConditionalDirtyFileSave then keeps the form open.
            return fileCreated;
        }

        /// <summary>
        /// Dumps the fields of a class/structure to information Dictionary.
        /// </summary>
        /// <param name="c">The class or structure to dump</param>
        /// <returns>A Dictionary representing the fields/properties of the particular instance of the class/struct</returns>
        /// <remarks>
        /// This method instantiates a return Dictionary, specifically, a Dictionary<string,string>.  Each
        /// readable property and public field in the class/structure is called and
        /// the name and value is added to the Dictionary.  This method then recursively
        /// calls itself in order to create a hierarchical "dump" of all contents, including
        /// nested classes and structures, and containers.
        /// </remarks>
        Dictionary<string, string> EnumFieldsRec(object c)
        {
            var info = new Dictionary<string, string>();
            if (c == null)
                info.Add("", "<NULL>");
            else
            {
                var type = c.GetType();

                // Strings are tested before IEnumerable because string implements IEnumerable;
                // otherwise a string would show only its length.
                if (type.IsPrimitive || (c is string))
                    // starting from here out, there is no fields
                    info.Add("", c.ToString());
                else if (c is System.Collections.IEnumerable)
                {

                    // Collections report only their element count, enumerating them once. Their
                    // elements are not listed.
                    info.Add(".Count", ((System.Collections.IEnumerable)c).Cast<object>().ToArray().Length.ToString());

                }
                else
                {


                    // Keys are built as "." + member name + child key, so a nested value appears
                    // as ".A.B". The root value itself has the empty key.
                    var properties = type.GetProperties();
                    foreach (var p in properties)
                    {
                        if (p.CanRead)
                        {
                            try
                            {
                                // A getter that throws is caught, including an indexer read with
                                // no arguments. It is recorded under the bare name, without the
                                // leading dot.
                                foreach (var x in EnumFieldsRec(p.GetValue(c, null)))
                                    info.Add("." + p.Name + x.Key, x.Value);
                            }
                            catch (Exception)
                            {
                                info.Add(p.Name, "<NULL>");
                            }
                        }
                    }
                    // GetFields() also returns public static fields, so these are listed for every
                    // instance.
                    var fields = type.GetFields();
                    foreach (var f in fields)
                    {
                        if (f.IsPublic)
                        {
                            try
                            {
                                foreach (var x in EnumFieldsRec(f.GetValue(c)))
                                    info.Add("." + f.Name + x.Key, x.Value);
                            }
                            catch (Exception)
                            {
                                info.Add(f.Name, "<NULL>");
                            }
                        }
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Creates an array containing pretty-print formatted information from an object.
        /// </summary>
        /// <param name="o">The object from which to derive information.  The info can be hierarchical.</param>
        /// <param name="name"></param>
        /// <returns></returns>
        string[] GetObjectInfo(object o, string name)
        {
            StringList ret = new StringList();
            int l_max = 0;
            var info = EnumFieldsRec(o);
            foreach (var i in info)
            {
                l_max = l_max > i.Key.Length ? l_max : i.Key.Length;
            }
            // Keys are right-aligned to the longest key. With keys ".PID" and ".EC_Level" (9
            // characters), the first prints as "     .PID=>[...]", prefixed by name.
            var formatString = "{0," + l_max + "}=>[{1}]";
            foreach (var i in info)
                ret.Add(name + String.Format(formatString, i.Key, i.Value));
            return ret.ToArray();
        }

        /// <summary>
        /// Called when doing most operations to redisplay the UI.
        /// </summary>
        private void UpdateBlocks()
        {
            // restore the title
            this.Text = FormTextDisplay;

            // clear the displayed contents...
            this.FileInfo.Text = "";
            this.BlockInfo.Text = "";
            this.BlockBox.Items.Clear();

            // Every action button is switched off first, and the code below enables only what the
            // current state allows. A new button must be enabled here, or it stays off after every
            // refresh.
            this.SelectTargetModel.Enabled = false;
            this.AttachConfig.Enabled = false;
            this.AddWaveFile.Enabled = false;
            this.AttachFirmwareFile.Enabled = false;
            this.AttachMiscFile.Enabled = false;
            this.MakeConfigOnlyBlock.Enabled = false;
            this.CreatePassThrough.Enabled = false ;
            this.RemoveProgramFiles.Enabled = false;

            // Select Target Model is offered only while no Software ID is known.
            this.SelectTargetModel.Enabled = !this.m_haveSoftwareID;
            this.GenerateFile.Enabled = this.m_haveSoftwareID;

            // first. see if we're licensed.  We support this not literally in this function, but because the conditionals 
            // in here do all these flag updates.
            bool isLicensed = this.m_licenseMgr.IsLicensed();
            this.LicenseKey.Visible = !isLicensed;
            // Opening a file requires a license. Without one, the License Key button stays
            // visible.
            this.OpenFile.Enabled = isLicensed;
            if (isLicensed && this.m_globalFirmware != null)
            {
                this.CreatePassThrough.Enabled = this.m_haveSoftwareID;
                this.FileInfo.Lines = this.GetObjectInfo(this.m_globalFirmware, this.m_globalFirmwareFileName);
                this.AttachConfig.Enabled = this.m_haveSoftwareID;
                // Wave, misc and firmware attachments also need a new-format file.
                this.AddWaveFile.Enabled = this.m_globalFirmware.NewFormat && this.m_haveSoftwareID;
                this.AttachMiscFile.Enabled = this.AddWaveFile.Enabled;
                this.AttachFirmwareFile.Enabled = this.AddWaveFile.Enabled ;

                int configBlocks = 0;
                int programBlocks = 0;
                int otherBlocks = 0;
                // List items are added in Blocks order. SelectedNSR and the delete menu rely on
                // list index i matching Blocks[i].
                foreach (FirmwareGenerator.NSR refBlock in m_globalFirmware.Blocks)
                {
                    this.BlockBox.Items.Add(refBlock.FileName);
                    if (refBlock.BlockType == CONFIG_TYPE)
                    {
                        ++configBlocks;
                    }
                    else if (this.IsProgramBlockType(refBlock.BlockType))
                    {
                        ++programBlocks;
                    }
                    else
                    {
                        // IsProgramBlockType already excludes config and binary, so otherBlocks
                        // counts only BINARY_TYPE blocks.
                        ++otherBlocks;
                    }
                } //foreach
                this.MakeConfigOnlyBlock.Enabled = (configBlocks > 0 && m_haveSoftwareID);
                // Remove Program Files is offered only when at least one program block and at
                // least one binary block are present.
                this.RemoveProgramFiles.Enabled = (programBlocks > 0 && otherBlocks > 0 && m_haveSoftwareID);
                this.BlockBox.Invalidate();
                this.Text = FormTextDisplay + "     Loaded File:   " + this.m_globalFirmwareDir + this.m_globalFirmwareFileName;
            }

            // This is the final word on Generate and overrides the value set above. It is enabled
            // only with unsaved changes and a known Software ID.
            this.GenerateFile.Enabled = this.m_fileDirty && this.m_haveSoftwareID;
        }

        /// <summary>
        /// Extract the transient configuration file name for display purpose. The configuration name is 
        /// to appended to the configuration block.  
        /// </summary>
        /// <param name="transientFileName">    Filename of the transient file. </param>
        /// <param name="ext">  The extension. </param>
        /// <returns>  A string value of resultant configuration name. </returns>
        private string ConfigurationNameExtract(string transientFileName, string ext)
        {
            string configData = string.Empty;
            string[] lines = File.ReadAllLines(transientFileName);
            // The transient file is deleted right after reading. The callers' later File.Delete on
            // the same path finds nothing, which File.Delete ignores without throwing.
            File.Delete(transientFileName);
            Regex re;
            int startIndex , droppedLength ;
            // ext must be upper case with its dot. Anything other than ".TXT", .TEX included,
            // takes the second pattern.
            if (ext == ".TXT")
            {
                // The hex digits must be upper case to match. ^ anchors at the start of each line
                // because lines are matched one at a time.
                re = new Regex(@"(?<ConfigItem>^[$]YF[0123456789ABCDEF]+;)", RegexOptions.Compiled);
                // "$YF" is 3 characters and ";" is 1. For example, "$YF0A0B;" (8 characters) gives
                // Substring(3, 4) = "0A0B".
                startIndex = 3;
                droppedLength = 4;
            }
            else
            {
                re = new Regex(@"(?<ConfigItem>^0060[0123456789ABCDEF]+)", RegexOptions.Compiled);
                // Drops the "0060" prefix and the final two hex digits. For example, "00600A0BFF"
                // (10 characters) gives Substring(4, 4) = "0A0B".
                startIndex = 4;
                droppedLength = 6;
            }

            // Only the first matching line is used. With no match the result is the empty string.
            foreach (string l in lines)
            {
                string matched = re.Match(l).Groups["ConfigItem"].Value;
                int matchLength = matched.Length;
                if (matchLength > 0  )
                {
                    string configItem = matched.Substring(startIndex, matchLength-droppedLength);
                    configData = ConfigurationNameConstruct(configItem, ext);
                    break;
                }
            }
            return configData;
        }

        /// <summary>
        /// Construct a string representation of the configuration from transient file extracted configuration item  
        /// </summary>
        /// <param name="hexString">        The hex string. </param>
        /// <param name="fileExtension">    The file extension. </param>
        /// <returns>   A string representation of the transient configuration. </returns>
        private string ConfigurationNameConstruct(string hexString, string fileExtension)
        {
            string configData = SupportFunctions.AsciiHexToAscii(hexString);

            configData = configData.Trim();

            // had to introduce a string builder here because alot of 
            // Nonprintable unicode is embedded in the NSR
            StringBuilder Builder = new StringBuilder(configData.Length);

            // Removes control characters anywhere in the text, not only at the ends.
            foreach (char CInfo in configData)
            {
                if (!Char.IsControl(CInfo))
                    Builder.Append(CInfo);
            }

            // Pads to at least 10 characters; longer names are not cut.
            while (Builder.Length < 10)
            {
                Builder.Append(' ');
            }

            configData = Builder.ToString();

            // The strip comes after the padding, so ".\AB" is padded to 10 characters and then
            // ends as "AB" plus six spaces, 8 characters in all.
            if (configData.StartsWith(".\\"))
            {
                configData = configData.Substring(2);
            }
            
            return configData;
        }

        /// <summary>
        /// Event handler for the "Attach Config File" button.
        /// </summary>
        private void AttachConfig_Click(object sender, EventArgs e)
        {
            bool deleteExisting = true;
            // Existing config blocks are collected before any dialog but removed only after the
            // new block validates. Cancelling, or a failed check, leaves them in place.
            var configFilesHavePriorToReadin = new List<FirmwareGenerator.NSR>();
            foreach (FirmwareGenerator.NSR refBlock in m_globalFirmware.Blocks)
            {
                if (refBlock.BlockType == CONFIG_TYPE)
                {
                    configFilesHavePriorToReadin.Add(refBlock);
                }
            } //foreach
            if (configFilesHavePriorToReadin.Count > 0)
            {
                deleteExisting = MessageBox.Show("Replace the existing configuration?", "Warning",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                    == DialogResult.Yes;
            }
            if (!deleteExisting)
                return;

            // First, get user's new file
            DataSaver regKey = new DataSaver(); // Used to remember the last used folder
            if (!regKey.TestName("OpenConfigFileLocation"))
                regKey.SetString("OpenConfigFileLocation", Directory.GetCurrentDirectory());

            OpenFileDialog Reader = new OpenFileDialog();
            Reader.InitialDirectory = regKey.GetString("OpenConfigFileLocation");
            Reader.Filter = "Configuration Files|*.TEX;*.TXT";

            if (Reader.ShowDialog() == DialogResult.OK)
            {
                // Save path for next time
                string filename = Reader.FileName;
                filename = filename.Substring(0, filename.LastIndexOf(Path.DirectorySeparatorChar));
                regKey.SetString("OpenConfigFileLocation", filename);

                // Read in config file
                FirmwareGenerator.NSR oldNSR = this.ReferenceBlockGet(CONFIG_TYPE, false); // Get the last Config
                // ReferenceBlockGet returns the first config block, or one of its fallbacks. It
                // never asks the user here, so null ends the action without a message.
                if (oldNSR == null)
                {
                    // There is no reference block to use.  Return
                    return;
                }

                // Pass-through is recognised by a non-empty PassThroughModel, which
                // CreatePassThrough and the command-line pass-through option set.
                bool isPassThroughUseCase = (this.m_globalFirmware.PassThroughModel != string.Empty);
                
                string selectedInterface = this.GetInterface(isPassThroughUseCase);

                
                if (selectedInterface == null)
                {
                    //user cancelled providing a selected interface.
                    return; 
                }

                // The file name without its folder becomes the block's FileName.
                string blockFileName = System.IO.Path.GetFileName(Reader.FileName);

                // the actual extension
                string ext = Path.GetExtension(blockFileName).ToUpper();

                if ((ext == ".TEX") || (ext == ".TXT"))
                {
                    // this may change to include the selected interface.  Clone the configuration.
                    string TransientConfigurationPath = this.TransientConfigFileCreate(Reader.FileName, selectedInterface);

                    // Load new file
                    FirmwareGenerator.NSR configBlock = this.m_fileGenerator.CreateNSR(
                                                            TransientConfigurationPath,
                                                            MainForm.NO_COMPRESSION,
                                                            oldNSR.SoftwareIdAsString(),
                                                            MainForm.HARDWARE_ID_OF_ZERO,
                                                            MainForm.BLOCK_TYPE_CONFIG,
                                                            oldNSR.SoftwareVersionGet(),
                                                            oldNSR.ReserveDataGet(),
                                                            this.m_globalFirmware.StartAddressGet(),
                                                            this.m_globalFirmware.NewFormat);

                    // For checking for other configs, don't forget this.
                    configBlock.FileName = blockFileName;

                    if (this.ConfigBlockValidate(configBlock))
                    {
                        // The name is upper-cased only after validation, so error messages show it
                        // as the user picked it.
                        configBlock.FileName = blockFileName.ToUpper();

                        // Excludes extracting config name from config file when GeneratePassThru while keeps original functionality when actual config files 
                        // are being attached
                        this.m_globalFirmware.Configuration = this.ConfigurationNameExtract(TransientConfigurationPath, ext);

                        File.Delete(TransientConfigurationPath);

                        // Remove existing configuration block(s)
                        foreach (FirmwareGenerator.NSR tmpNSR in configFilesHavePriorToReadin)
                        {
                            // After this the new block is the only config block in the list.
                            this.m_globalFirmware.Blocks.Remove(tmpNSR);
                        }

                        // Then add new one
                        this.m_globalFirmware.Blocks.Add(configBlock);

                        // Mark Dirty
                        this.m_globalFirmware.FirmwareFooterRelocate() ;
                        this.m_fileDirty = true;
                        this.UpdateBlocks();
                    }
                }
                else
                    MessageBox.Show("Invalid Config file extension: " + ext, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks to see if the file extension is appropriate for the content.
        /// </summary>
        /// <param name="configBlock">The FirmwareGenerator.NSR to fromAttach and check extension vs. content.</param>
        /// <returns>False if the block file extension is inappropriate for it's content.  True otherwise.</returns>
        private bool ConfigBlockValidate(FirmwareGenerator.NSR configBlock)
        {
            string errorMessage = null;
            // A negative length from CreateNSR marks an extension that does not fit the content,
            // and zero marks an empty file. Only these two cases are rejected.
            if (configBlock.Header.BlockByteLength < 0)
            {
                errorMessage = "The file extension is not appropriate for the content in"
                    + "\n      <" + configBlock.FileName + ">"
                    + "\n      FRS config files require a .TEX extension."
                    + "\n      HHS config files require a .TXT extension.";
            }
            else if (configBlock.Header.BlockByteLength == 0)
            {
                errorMessage = "It seems the selected file <" + configBlock.FileName + "> has no content.";
            }
            if (errorMessage != null)
            {
                // warn the user
                MessageBox.Show(errorMessage, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return errorMessage == null;
        }

        /// <summary>
        /// Creates a Config file with the ommision of program-only attachments.
        /// </summary>
        /// <param name="filename">The file name to be attached as a config file.</param>
        /// <param name="selectedInterface">The interface type to configure the device to use.</param>
        private string TransientConfigFileCreate(string filename, string selectedInterface)
        {
            // we need the raw file for parsing
            StringList orgFile = new FirmwareGenerator.StringList();
            // Only this in-memory copy is edited; the source file is never modified.
            orgFile.AddRange(System.IO.File.ReadAllLines(filename));

            // this is for parsing the format
            int fileExtensionIndex = filename.LastIndexOf('.');
            // fext keeps the dot and is upper-cased, so "cfg.tex" gives ".TEX". The name must
            // contain a dot: with none, LastIndexOf returns -1 and Substring throws.
            string fext = filename.ToUpper().Substring(fileExtensionIndex);

            // we need configurations in TEX format
            if (fext == ".TXT")
            {
                // this is the quick and easy case.  Just append the necessary command to the end of the file and write it out.

                orgFile.Add("$HA" + selectedInterface.Substring(2) + "    ;  Set Active default interface");
            }
            else
            {
                // if it's not TXT, we are going to assume it's TEX.  

                bool thisSetAsUserToo = false;
                // Walks backwards from the last line and stops above index 0, so the first line is
                // never examined or removed. Each removal resets C to the last index, so the scan
                // restarts from the end, and the later checks in the same pass look at the new
                // last line. The C-- before each reset is overwritten at once. A "$" anywhere in a
                // line removes it, while the other four tests match only at the start of a line.
                // The loop ends at the first line starting with "0001", which is removed, or when
                // the scan reaches index 1.
                for (int C = orgFile.Count - 1; C > 0; --C)
                {
                    if (orgFile[C].Contains("$"))
                    {
                        // prune all of these
                        orgFile.RemoveAt(C--);
                        C = orgFile.Count - 1;
                    }

                    if (orgFile[C].StartsWith("7FFC01"))
                    {
                        // drop any existing copy of the active interface
                        orgFile.RemoveAt(C--);
                        C = orgFile.Count - 1;
                    }

                    // we need to check if the current block is getting written to user also.
                    if (orgFile[C].StartsWith("7FFD01"))
                    {
                        // save for later
                        orgFile.RemoveAt(C--);
                        C = orgFile.Count - 1;
                        thisSetAsUserToo = true;
                    }

                    if (orgFile[C].StartsWith("7FFF01"))
                    {
                        // drop any return to factory command
                        orgFile.RemoveAt(C--);
                        C = orgFile.Count - 1;
                    }

                    if (orgFile[C].StartsWith("0001"))
                    {
                        // set the new interface
                        orgFile.RemoveAt(C--);
                        break;
                    }

                }
                
                // This must... MUST... go after the for loop
                string tmpStr = "0001" + selectedInterface;
                // The checksum hex is computed over "0001" plus the interface. For an interface
                // "ABCD" the line is "0001ABCD" followed by that checksum.
                tmpStr += SupportFunctions.GetCheckSumHex(tmpStr);
                orgFile.Add(tmpStr + @"   # set interface to...");

                // only do this operation if want the config written to the user configuration. 
                if (thisSetAsUserToo)
                {
                    // Exactly one copy command is written. This one is used only when a 7FFD01
                    // line was removed above; otherwise the 7FFC0184 line is written instead.
                    orgFile.Add(@"7FFD0183 # Copy Current to User");
                }
                else
                {
                    orgFile.Add(@"7FFC0184 # Copy active interface config block to user and current areas");
                }

                // Every earlier "$" line past the first line was removed, so past that line this
                // terminator is the only one.
                orgFile.Add("$");
            }

            // Create configTransientDirectory if it doesn't exist
            string tempPath = "C:\\ProgramData\\Velrara\\FirmwareTools\\TempFileProcessingDirectory";
            System.IO.Directory.CreateDirectory(tempPath);
            // The file name is "temp" plus the extension, so each call overwrites the previous
            // transient file of the same type. CreateDirectory does nothing when the folder
            // already exists.
            string tempFile = tempPath + "\\temp" + fext;

            System.IO.File.WriteAllLines(tempFile, orgFile.ToArray());
            return tempFile;
        }

        /// <summary>
        /// Returns a reference block to be used by methods such as "AttachBinaryFile" & "AttachConfig"
        /// </summary>
        /// <param name="blockType">The desired block type to be used as reference.</param>
        /// <param name="showDialog">If true, the user may be asked to pick the reference block.</param>
        /// <returns>Null if no reference blocks available and user cancels selection.  Default userBlock if no FPGA block.</returns>
        private FirmwareGenerator.NSR ReferenceBlockGet(int blockType, bool showDialog)
        {
            FirmwareGenerator.NSR userBlock = null;
            // A single block is returned whatever its type.
            if (this.m_globalFirmware.Blocks.Count == 1)
            {
                userBlock = this.m_globalFirmware.Blocks[0];
            }
            else
            {
                // There is more than one block.  Now, find the block type...
                for (int C = 0; C < this.m_globalFirmware.Blocks.Count; ++C)
                {
                    // With several blocks, the first one of the requested type wins.
                    if (this.m_globalFirmware.Blocks[C].BlockType == blockType)
                    {
                        userBlock = this.m_globalFirmware.Blocks[C];
                        break;
                    }
                }

                // Now... if we didn't find a block of that type, then it should be a -1
                if (userBlock == null)
                {
                    // Otherwise the first block is used, but only when its SoftwareID is not -1.
                    // An empty list yields -1 here.
                    if ((this.m_globalFirmware.Blocks.Count > 0 ? this.m_globalFirmware.Blocks[0].SoftwareID : -1) != -1)
                    {
                        userBlock = this.m_globalFirmware.Blocks[0];
                    }
                    else if (showDialog)
                    {
                        // reference block to use for configuration block not found.  Need to prompt user.
                        SelectBlock selectBlockDialogBox = new SelectBlock();
                        // Only reached with showDialog true. Cancelling returns null.
                        selectBlockDialogBox.LoadBlocks(ref this.m_globalFirmware);
                        if (selectBlockDialogBox.ShowDialog() == DialogResult.OK)
                            userBlock = this.m_globalFirmware.Blocks[selectBlockDialogBox.GetBlockIndex()];
                    }
                }
            }
            return userBlock;
        }

        /// <summary>
        /// Show the dialog box that allows interface selection.
        /// </summary>
        /// <param name="isPassThroughUseCase">True if we need to constrain which interfaces we allow.</param>
        /// <returns>The four-char hex string of the resource unit configuration</returns>
        private string GetInterface(bool isPassThroughUseCase)
        {
            string selectedInterface = null;
            // Let user select new interface
            StringList intList = new StringList();

            // The Interfaces string is cut into 4-character codes, and a tail shorter than 4 is
            // dropped. For example, "0A1B0C2" gives only "0A1B". The method returns null when the
            // dialog is cancelled.
            for (int idx = 0; idx + 3 < this.m_globalFirmware.Interfaces.Length; idx += 4)
            {
                intList.Add(this.m_globalFirmware.Interfaces.Substring(idx, 4));
            }

            SelectInterface selectInterfaceDialog = new SelectInterface();
            selectInterfaceDialog.DialogInitialize(intList, isPassThroughUseCase);

            if (selectInterfaceDialog.ShowDialog() == DialogResult.OK)
            {
                selectedInterface = selectInterfaceDialog.SelectedInterface();
            }
            return selectedInterface;
        }

        /// <summary>
        /// Event handler for the "Attach Binary File" button, for WAV files
        /// </summary>
        private void AddWaveFile_Click(object sender, EventArgs e)
        {
            // Wave and misc attachments each remember their own folder under different names.
            this.AttachAsBinaryFile("OpenBinaryFileLocation", "WAV Files *.WAV|*.WAV");
        }

        /// <summary>
        /// Event handler for the attach misc file button
        /// </summary>
        private void AttachMiscFile_Click(object sender, EventArgs e)
        {
            this.AttachAsBinaryFile("OpenMiscFileLocation", "Any File *.*|*.*");
        }

        /// <summary>
        /// Attachs the selected binary file as a block to DAT or S37
        /// </summary>
        /// <param name="regKeyName">The name under which the last used folder is remembered.</param>
        /// <param name="openDialogFilter">The file filter to be used in the open file dialog.</param>
        private void AttachAsBinaryFile(string regKeyName, string openDialogFilter)
        {
            // Get the last used folder
            DataSaver regKey = new DataSaver(); 
            if (!regKey.TestName(regKeyName))
            {
                regKey.SetString(regKeyName, System.IO.Directory.GetCurrentDirectory());
            }

            OpenFileDialog myDialog = new OpenFileDialog();
            myDialog.InitialDirectory = regKey.GetString(regKeyName);
            myDialog.Filter = openDialogFilter;
            // Several files may be picked, and each becomes its own block.
            myDialog.Multiselect = true;

            // Get the file paths
            if (myDialog.ShowDialog() == DialogResult.OK)
            {
                // read the user selected file names
                string[] files = myDialog.FileNames;

                foreach (string fname in files)
                {
                    // Files already attached since the last open are refused by exact path text.
                    if (this.m_attachments.FindIndex((string x) => { return x == fname; } ) < 0)
                    {
                        this.AttachAsBinaryFile_Core(fname, regKeyName);
                        // record this.
                        this.m_attachments.Add(fname);
                    }
                    else
                    {
                        MessageBox.Show("The file <" + fname + "> is already attached.", "Error!", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The core functionality of binary file attachment, this is agnostic to user-interface.
        /// </summary>
        /// <param name="srcFileName">The candidate file id to be attached as binary file.</param>
        /// <param name="regKeyName">If the regKeyName is not null, then regKeyName and the path
        /// to lastFileName is registered via regKey.</param>
        private void AttachAsBinaryFile_Core(string srcFileName, string regKeyName)
        {
            // For example, "C:\snd\Beep.Low.wav" gives filepath "C:\SND" and filename "BEEP", cut
            // at the first dot, and the block FileName is "BEEP.LOW.WAV". Without a folder separator,
            // the whole upper-cased name serves as both filename and FileName.
            string lastFileName = srcFileName.ToUpper();

            int slashIndex = lastFileName.LastIndexOf(Path.DirectorySeparatorChar);
            string filepath = slashIndex < 0 ? null : lastFileName.Substring(0, slashIndex);
            string filename = filepath == null ? lastFileName : lastFileName.Remove(0, filepath.Length + 1);

            int dotIndex = filename.IndexOf("."); // standard indexOf 'cause string has 2nd . in it
            if (dotIndex >= 0)
                filename = filename.Substring(0, dotIndex);

            // Save path for later
            if ((regKeyName != null) && (filepath != null))
            {
                // Only interactive calls pass a key name. The command line passes null, so no
                // folder is stored for it.
                DataSaver regKey = new DataSaver(); 
                if (!regKey.TestName(regKeyName))
                {
                    regKey.SetString(regKeyName, System.IO.Directory.GetCurrentDirectory());
                }
                regKey.SetString(regKeyName, filepath);
            }

            // Prefers an FPGA_TYPE block as reference and may ask the user. Nothing is attached
            // when no block is chosen.
            FirmwareGenerator.NSR referenceBlock = this.ReferenceBlockGet(FPGA_TYPE, true);
            if (referenceBlock != null)
            {
                // Binary blocks are compressed and carry hardware ID "0". The extensionless name
                // goes where the config paths pass the reference block's software version.
                FirmwareGenerator.NSR resultantBinaryNSR = this.m_fileGenerator.CreateNSR(
                                                        srcFileName,
                                                        DO_COMPRESSION,
                                                        referenceBlock.SoftwareIdAsString(),
                                                        MainForm.HARDWARE_ID_OF_ZERO,
                                                        BLOCK_TYPE_BINARY,
                                                        filename,
                                                        referenceBlock.ReserveDataGet(),
                                                        this.m_globalFirmware.StartAddressGet(),
                                                        this.m_globalFirmware.NewFormat);

                // For checking for other configs, don't forget this.
                resultantBinaryNSR.FileName = filepath == null ? lastFileName :
                                                        lastFileName.Substring(filepath.Length + 1);

                this.m_globalFirmware.Blocks.Add(resultantBinaryNSR);

                // Mark Dirty
                this.m_globalFirmware.FirmwareFooterRelocate() ;
                this.m_fileDirty = true;
                this.UpdateBlocks();
            }
        }

        /// <summary>
        /// Called when the selected index for the BlockBox changes.
        /// </summary>
        private void BlockBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FirmwareGenerator.NSR bl = this.SelectedNSR();
            if (bl != null)
            {
                this.BlockInfo.Lines = this.GetObjectInfo(bl, "Block: " + bl.FileName);
            }
        }

        /// <summary>
        /// Helper function to get the currently selected NSR from the box - saves LOTS of rechecking
        /// </summary>
        private FirmwareGenerator.NSR SelectedNSR()
        {
            FirmwareGenerator.NSR tmp = null;
            if ((this.BlockBox != null) && (this.BlockBox.SelectedItem != null))
            {
                int index = this.BlockBox.SelectedIndex;

                if ((index >= 0) && (index < this.m_globalFirmware.Blocks.Count))
                {
                    string indexString = this.BlockBox.SelectedItem.ToString();
                    FirmwareGenerator.NSR bl = this.m_globalFirmware.Blocks[index];
                    // The list text must also equal the block's FileName, so a list out of step
                    // with Blocks yields null rather than the wrong block.
                    if (bl.FileName == indexString)
                        tmp = bl;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Event handler for the CreatePassThrough button
        /// </summary>
        private void CreatePassThrough_Click(object sender, EventArgs e)
        {
            // create the form for user input
            PassThrough PTS = new PassThrough();
            if (PTS.ShowDialog() == DialogResult.OK)
            {
                // This filter replaces the save-dialog filter until the next file is opened.
                this.m_externalFilter = PTS.GetFilterString;

                // PID is cleared first. A model string not listed below leaves it empty and skips
                // the updates, although the filter above is already set.
                this.m_globalFirmware.PID = string.Empty;

                // Several models share one PID, so a PID alone does not identify the model.
                switch (PTS.PassThroughModelString)
                {
                    case "900i":
                        this.m_globalFirmware.PID = "1605";
                        break;
                    case "9800i":
                        this.m_globalFirmware.PID = "1511";
                        break;
                    case "9400i":
                        this.m_globalFirmware.PID = "1512";
                        break;
                    case "9300i":
                        this.m_globalFirmware.PID = "1512";
                        break;
                    case "3410i":
                        this.m_globalFirmware.PID = "1513";   // old "155D";
                        break;
                    case "3450i":
                        this.m_globalFirmware.PID = "1514";   // old "156E";
                        break;
                    case "3510i":
                        this.m_globalFirmware.PID = "1513"; // old "156C";
                        break;
                    case "3550i":
                        this.m_globalFirmware.PID = "1514"; // old "156F"; // usb27, uart34
                        break;
                    case "3600i":
                        this.m_globalFirmware.PID = "1518"; // old "1584"; // usb27, uart34
                        break;
                    case "3700i":
                        this.m_globalFirmware.PID = "1518"; // old "17a9"; // usb27, uart34
                        break;
                    case "9600i":
                        this.m_globalFirmware.PID = "1515";
                        break;
                    case "9900i":
                        this.m_globalFirmware.PID = "1516";
                        break;
                    case "9500i":
                        this.m_globalFirmware.PID = "1517";
                        break;
                    case "9550i":
                        this.m_globalFirmware.PID = "1517"; // old "15d6"; // USB20, UART30
                        break;
                }

                if (this.m_globalFirmware.PID != string.Empty)
                {
                    this.m_globalFirmware.EC_Level = MainForm.EC_COMPARISON_NOT_REQUIRED;
                    this.m_globalFirmware.PassThroughModel = "APID=" + this.m_globalFirmware.AladdinPID + "  ";
                    // SWID comes from the model map using the same model string.
                    this.m_globalFirmware.SWID = this.modelSwidMap.SoftwareID(PTS.PassThroughModelString);

                    // Mark file as Dirty
                    this.m_fileDirty = true;

                    // Send Main Window an Update
                    this.UpdateBlocks();
                }
            }
        }

        /// <summary>
        /// Cover method to determine of block type is a program-type (non-configuration)
        /// </summary>
        /// <param name="blockType">Candidate block type to check.</param>
        /// <returns>True if the block type is NOT config and NOT binary type.</returns>
        private bool IsProgramBlockType(int blockType)
        {
            // FPGA_TYPE and every unknown type count as program blocks.
            return blockType != MainForm.CONFIG_TYPE && blockType != BINARY_TYPE;
        }

        /// <summary>
        /// Event handler for the Make Config Only button.
        /// </summary>
        private void MakeConfigOnly_Click(object sender, EventArgs e)
        {
            MakeConfigOnly();
        }

        /// <summary>
        /// Imposes "Config Only" on the current DAT or S37, via filter matching on the type.
        /// </summary>
        private void MakeConfigOnly()
        {
            // Every block that is not of CONFIG_TYPE is removed, binary blocks included, unlike in
            // ProgramSegmentsRemove.
            var blocksToRemove = new List<FirmwareGenerator.NSR>();
            foreach (FirmwareGenerator.NSR refBlock in this.m_globalFirmware.Blocks)
            {
                if (refBlock.BlockType != CONFIG_TYPE)
                {
                    blocksToRemove.Add(refBlock);
                }
            } //foreach
            // With nothing to remove, Application, EC_Level and the dirty flag stay as they were.
            if (blocksToRemove.Count > 0)
            {
                foreach (FirmwareGenerator.NSR b in blocksToRemove)
                {
                    this.m_globalFirmware.Blocks.Remove(b);
                }

                // Clear program name
                this.m_globalFirmware.Application = MainForm.NO_APPLICATION;
                this.m_globalFirmware.EC_Level = MainForm.EC_COMPARISON_NOT_REQUIRED;

                // Mark file as Dirty
                this.m_fileDirty = true;

                // Send Main Window an Update
                this.UpdateBlocks();
            }
        }

        /// <summary>
        /// Event handler for the RemoveProgramFiles button.
        /// </summary>
        private void RemoveProgramFiles_Click(object sender, EventArgs e)
        {
            this.ProgramSegmentsRemove();
        }

        /// <summary>
        /// Block Add method - just sticks a block into the download image.
        /// </summary>
        private void AttachFirmwareFile_Click(object sender, EventArgs e)
        {
            // Get the last used folder
            DataSaver regKey = new DataSaver(); // Used to remember the last used folder
            if (!regKey.TestName("OpenFileLocation"))
                regKey.SetString("OpenFileLocation", Directory.GetCurrentDirectory());

            this.m_externalFilter = "";

            OpenFileDialog myDialog = new OpenFileDialog();
            myDialog.InitialDirectory = regKey.GetString("OpenFileLocation");
            myDialog.Filter = "Download Files|*.DAT;*.S37";

            // Get the download file path
            if (myDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = myDialog.FileName;
                string file_ext = Path.GetExtension(fileName).ToUpper();

                if ((file_ext == ".DAT") || (file_ext == ".S37"))
                {
                    // Only the chosen file's blocks are taken, appended in their order after the
                    // existing ones; its other fields are not merged.
                    FirmwareGenerator.NSR_Support.FirmwareDetails firmwareFile = this.m_fileGenerator.CreateFDFromFile(fileName,false) ;
                    for (int I = 0; I < firmwareFile.Blocks.Count; ++I)
                    {
                        // The file is marked dirty only when it contributed at least one block.
                        this.m_fileDirty = true;
                        this.m_globalFirmware.Blocks.Add(firmwareFile.Blocks[I]);
                    }
                    this.UpdateBlocks();
                }
                else
                    MessageBox.Show("Invalid Download File extension: " + file_ext, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removes Program blocks in current file.  "Program" here means ANYTHING but
        /// config and binary blocks.
        /// </summary>
        private void ProgramSegmentsRemove()
        {
            // Blocks are collected first and removed afterwards, because removing from a List
            // inside foreach throws InvalidOperationException.
            var blocksToRemove = new List<FirmwareGenerator.NSR>();
            foreach (FirmwareGenerator.NSR refBlock in m_globalFirmware.Blocks)
            {
                if (this.IsProgramBlockType(refBlock.BlockType))
                {
                    blocksToRemove.Add(refBlock);
                }
            } //foreach

            foreach (FirmwareGenerator.NSR nsr in blocksToRemove)
            {
                this.m_globalFirmware.Blocks.Remove(nsr);
            }

            // Clear program name
            this.m_globalFirmware.Application = MainForm.NO_APPLICATION;
            // These run even when no block was removed, so the file is always marked changed.
            this.m_globalFirmware.EC_Level = MainForm.EC_COMPARISON_NOT_REQUIRED;

            // Mark file as Dirty
            this.m_fileDirty = true;

            // Send Main Window an Update
            this.UpdateBlocks();
        }

        /// <summary>
        /// This will prompt user for save save If its dirty, returns false if user plan changes after save prompt
        /// </summary>
        private bool ConditionalDirtyFileSave()
        {
            bool ConditionalSave = true;  // Set it to true so if no GenerateFile, then no problem
            if (this.m_fileDirty)
            {
                // Yes continues only if a file was written, No continues without saving, and
                // Cancel stops.
                DialogResult dr = MessageBox.Show("Do you want to save your changes?", "Warning", MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                if (dr == DialogResult.Yes)
                {
                    // Mimic GenerateFile click.
                    ConditionalSave = this.GenerateFileCore();
                }
                else if (dr == DialogResult.Cancel)
                    ConditionalSave = false;
            }
            return ConditionalSave;
        }

        /// <summary>
        /// Event handler for the license button.
        /// </summary>
        private void LicenseKey_Click(object sender, EventArgs e)
        {
            // this will raise a flag but won't automatically update the UI, so we have to call UpdateBlocks when the dialog finishes.
            LicenseDialog licenseDialog = new LicenseDialog(ref this.m_licenseMgr);
            // The manager is passed by ref, so the dialog can replace the instance this form
            // queries.
            if (licenseDialog.ShowDialog() == DialogResult.OK)
            {
                this.UpdateBlocks();
            }
        }

        /// <summary>
        /// Event handler for mouse-down events in the list box - to support right mouse button menus.
        /// </summary>
        private void BlockBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            // The menu appears only when the pointer is over the selected item. Over empty space
            // IndexFromPoint gives -1, which also matches when nothing is selected; the delete
            // handler therefore checks the index.
            if (this.BlockBox.IndexFromPoint(e.Location) == this.BlockBox.SelectedIndex)
            {
                this.BlockBoxMenuStrip.Show(System.Windows.Forms.Cursor.Position);
                this.BlockBoxMenuStrip.Visible = true;
                return;
            }

            this.BlockBoxMenuStrip.Visible = false;
        }

        /// <summary>
        /// Event handler for deletion of a block.  Which block is deleted is set when the right-mouse-button is pressed on the block.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (this.BlockBox.SelectedIndex < 0)
                return;

            // The list is rebuilt right after, keeping its indexes aligned with Blocks.
            this.m_globalFirmware.Blocks.RemoveAt(this.BlockBox.SelectedIndex);
            this.m_fileDirty = true;
            this.UpdateBlocks();
        }

        /// <summary>
        /// Disposes of the members of components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox BlockBox;
        private System.Windows.Forms.ContextMenuStrip BlockBoxMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.RichTextBox FileInfo;
        private System.Windows.Forms.RichTextBox BlockInfo;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button AddWaveFile;
        private System.Windows.Forms.Button AttachConfig;
        private System.Windows.Forms.Button OpenFile;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button MakeConfigOnlyBlock;
        private System.Windows.Forms.Button CreatePassThrough;
        private System.Windows.Forms.Button AttachMiscFile;
        private System.Windows.Forms.Button RemoveProgramFiles;
        private System.Windows.Forms.Button LicenseKey;
        private System.Windows.Forms.Button SelectTargetModel;
        private System.Windows.Forms.Button GenerateFile;
        private System.Windows.Forms.Button AttachFirmwareFile;

        /// <summary>
        /// Initializes members of the MainForm class.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.FileInfo = new System.Windows.Forms.RichTextBox();
            this.BlockInfo = new System.Windows.Forms.RichTextBox();
            this.BlockBox = new System.Windows.Forms.ListBox();
            this.BlockBoxMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1.Text = "Delete Block";
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.GenerateFile = new System.Windows.Forms.Button();
            this.LicenseKey = new System.Windows.Forms.Button();
            this.OpenFile = new System.Windows.Forms.Button();
            this.SelectTargetModel = new System.Windows.Forms.Button();
            this.CreatePassThrough = new System.Windows.Forms.Button();
            this.AttachConfig = new System.Windows.Forms.Button();
            this.AddWaveFile = new System.Windows.Forms.Button();
            this.AttachMiscFile = new System.Windows.Forms.Button();
            this.MakeConfigOnlyBlock = new System.Windows.Forms.Button();
            this.RemoveProgramFiles = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.AttachFirmwareFile = new System.Windows.Forms.Button();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // FileInfo
            // 
            this.FileInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileInfo.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FileInfo.Location = new System.Drawing.Point(4, 24);
            this.FileInfo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.FileInfo.Name = "FileInfo";
            this.FileInfo.ReadOnly = true;
            this.FileInfo.Size = new System.Drawing.Size(721, 634);
            this.FileInfo.TabIndex = 5;
            this.FileInfo.Text = "";
            this.FileInfo.WordWrap = false;
            // 
            // BlockInfo
            // 
            this.BlockInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BlockInfo.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BlockInfo.Location = new System.Drawing.Point(4, 24);
            this.BlockInfo.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.BlockInfo.Name = "BlockInfo";
            this.BlockInfo.ReadOnly = true;
            this.BlockInfo.Size = new System.Drawing.Size(721, 410);
            this.BlockInfo.TabIndex = 10;
            this.BlockInfo.Text = "";
            this.BlockInfo.WordWrap = false;
            // 
            // BlockBox
            // 
            this.BlockBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BlockBox.FormattingEnabled = true;
            this.BlockBox.ItemHeight = 20;
            this.BlockBox.Location = new System.Drawing.Point(4, 24);
            this.BlockBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.BlockBox.Name = "BlockBox";
            this.BlockBox.Size = new System.Drawing.Size(347, 410);
            this.BlockBox.TabIndex = 6;
            this.BlockBox.SelectedIndexChanged += new System.EventHandler(this.BlockBox_SelectedIndexChanged);
            this.BlockBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BlockBox_MouseDown);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 67F));
            this.tableLayoutPanel3.Controls.Add(this.groupBox2, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.groupBox4, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.groupBox6, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.groupBox5, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(1100, 1122);
            this.tableLayoutPanel3.TabIndex = 16;
            // 
            // groupBox2
            // 
            this.groupBox2.AutoSize = true;
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(4, 5);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox2.Size = new System.Drawing.Size(355, 663);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "File Appending Options";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.GenerateFile, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.LicenseKey, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.OpenFile, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.SelectTargetModel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.CreatePassThrough, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.AttachConfig, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.AddWaveFile, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.AttachMiscFile, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.MakeConfigOnlyBlock, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.RemoveProgramFiles, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.AttachFirmwareFile, 0, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(4, 25);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tableLayoutPanel1.MaximumSize = new System.Drawing.Size(344, 529);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(344, 462);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 12;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(344, 529);
            this.tableLayoutPanel1.TabIndex = 21;
            // 
            // GenerateFile
            // 
            this.GenerateFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GenerateFile.Enabled = false;
            this.GenerateFile.Location = new System.Drawing.Point(4, 437);
            this.GenerateFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.GenerateFile.MinimumSize = new System.Drawing.Size(150, 38);
            this.GenerateFile.Name = "GenerateFile";
            this.GenerateFile.Size = new System.Drawing.Size(336, 38);
            this.GenerateFile.TabIndex = 23;
            this.GenerateFile.Text = "Create New Host Download File";
            this.GenerateFile.UseVisualStyleBackColor = true;
            this.GenerateFile.Click += new System.EventHandler(this.GenerateFile_Click);
            // 
            // LicenseKey
            // 
            this.LicenseKey.Dock = System.Windows.Forms.DockStyle.Top;
            this.LicenseKey.Location = new System.Drawing.Point(4, 485);
            this.LicenseKey.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.LicenseKey.Name = "LicenseKey";
            this.LicenseKey.Size = new System.Drawing.Size(336, 38);
            this.LicenseKey.TabIndex = 27;
            this.LicenseKey.Text = "License Key";
            this.LicenseKey.UseVisualStyleBackColor = true;
            this.LicenseKey.Click += new System.EventHandler(this.LicenseKey_Click);
            // 
            // OpenFile
            // 
            this.OpenFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OpenFile.Location = new System.Drawing.Point(4, 5);
            this.OpenFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.OpenFile.MinimumSize = new System.Drawing.Size(150, 38);
            this.OpenFile.Name = "OpenFile";
            this.OpenFile.Size = new System.Drawing.Size(336, 38);
            this.OpenFile.TabIndex = 1;
            this.OpenFile.Text = "Open Host Download File";
            this.OpenFile.UseVisualStyleBackColor = true;
            this.OpenFile.Click += new System.EventHandler(this.OpenFile_Click);
            // 
            // SelectTargetModel
            // 
            this.SelectTargetModel.Enabled = false;
            this.SelectTargetModel.Location = new System.Drawing.Point(4, 53);
            this.SelectTargetModel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SelectTargetModel.MinimumSize = new System.Drawing.Size(150, 38);
            this.SelectTargetModel.Name = "SelectTargetModel";
            this.SelectTargetModel.Size = new System.Drawing.Size(334, 38);
            this.SelectTargetModel.TabIndex = 28;
            this.SelectTargetModel.Text = "Select Target Model";
            this.SelectTargetModel.UseVisualStyleBackColor = true;
            this.SelectTargetModel.Click += new System.EventHandler(this.SelectTargetModel_Click);
            // 
            // CreatePassThrough
            // 
            this.CreatePassThrough.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CreatePassThrough.Enabled = false;
            this.CreatePassThrough.Location = new System.Drawing.Point(4, 101);
            this.CreatePassThrough.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.CreatePassThrough.MinimumSize = new System.Drawing.Size(150, 38);
            this.CreatePassThrough.Name = "CreatePassThrough";
            this.CreatePassThrough.Size = new System.Drawing.Size(336, 38);
            this.CreatePassThrough.TabIndex = 24;
            this.CreatePassThrough.Text = "Make Handheld Pass Through";
            this.CreatePassThrough.UseVisualStyleBackColor = true;
            this.CreatePassThrough.Click += new System.EventHandler(this.CreatePassThrough_Click);
            // 
            // AttachConfig
            // 
            this.AttachConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AttachConfig.Enabled = false;
            this.AttachConfig.Location = new System.Drawing.Point(4, 149);
            this.AttachConfig.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AttachConfig.MinimumSize = new System.Drawing.Size(150, 38);
            this.AttachConfig.Name = "AttachConfig";
            this.AttachConfig.Size = new System.Drawing.Size(336, 38);
            this.AttachConfig.TabIndex = 9;
            this.AttachConfig.Text = "Attach Config File";
            this.AttachConfig.UseVisualStyleBackColor = true;
            this.AttachConfig.Click += new System.EventHandler(this.AttachConfig_Click);
            // 
            // AddWaveFile
            // 
            this.AddWaveFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AddWaveFile.Enabled = false;
            this.AddWaveFile.Location = new System.Drawing.Point(4, 197);
            this.AddWaveFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AddWaveFile.MinimumSize = new System.Drawing.Size(150, 38);
            this.AddWaveFile.Name = "AddWaveFile";
            this.AddWaveFile.Size = new System.Drawing.Size(336, 38);
            this.AddWaveFile.TabIndex = 10;
            this.AddWaveFile.Text = "Attach Wave File";
            this.AddWaveFile.UseVisualStyleBackColor = true;
            this.AddWaveFile.Click += new System.EventHandler(this.AddWaveFile_Click);
            // 
            // AttachMiscFile
            // 
            this.AttachMiscFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AttachMiscFile.Enabled = false;
            this.AttachMiscFile.Location = new System.Drawing.Point(4, 293);
            this.AttachMiscFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AttachMiscFile.MinimumSize = new System.Drawing.Size(150, 38);
            this.AttachMiscFile.Name = "AttachMiscFile";
            this.AttachMiscFile.Size = new System.Drawing.Size(336, 38);
            this.AttachMiscFile.TabIndex = 25;
            this.AttachMiscFile.Text = "Attach Misc. File";
            this.AttachMiscFile.UseVisualStyleBackColor = true;
            this.AttachMiscFile.Click += new System.EventHandler(this.AttachMiscFile_Click);
            // 
            // MakeConfigOnlyBlock
            // 
            this.MakeConfigOnlyBlock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MakeConfigOnlyBlock.Location = new System.Drawing.Point(4, 341);
            this.MakeConfigOnlyBlock.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MakeConfigOnlyBlock.MinimumSize = new System.Drawing.Size(150, 38);
            this.MakeConfigOnlyBlock.Name = "MakeConfigOnlyBlock";
            this.MakeConfigOnlyBlock.Size = new System.Drawing.Size(336, 38);
            this.MakeConfigOnlyBlock.TabIndex = 22;
            this.MakeConfigOnlyBlock.Text = "Make Config Only";
            this.MakeConfigOnlyBlock.UseVisualStyleBackColor = true;
            this.MakeConfigOnlyBlock.Click += new System.EventHandler(this.MakeConfigOnly_Click);
            // 
            // RemoveProgramFiles
            // 
            this.RemoveProgramFiles.Enabled = false;
            this.RemoveProgramFiles.Location = new System.Drawing.Point(4, 389);
            this.RemoveProgramFiles.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.RemoveProgramFiles.MinimumSize = new System.Drawing.Size(150, 38);
            this.RemoveProgramFiles.Name = "RemoveProgramFiles";
            this.RemoveProgramFiles.Size = new System.Drawing.Size(334, 38);
            this.RemoveProgramFiles.TabIndex = 26;
            this.RemoveProgramFiles.Text = "Remove Program Files";
            this.RemoveProgramFiles.UseVisualStyleBackColor = true;
            this.RemoveProgramFiles.Click += new System.EventHandler(this.RemoveProgramFiles_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.FileInfo);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox4.Location = new System.Drawing.Point(367, 5);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox4.Size = new System.Drawing.Size(729, 663);
            this.groupBox4.TabIndex = 0;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Host Download File Information";
            // 
            // groupBox6
            // 
            this.groupBox6.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox6.Controls.Add(this.BlockInfo);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox6.Location = new System.Drawing.Point(367, 678);
            this.groupBox6.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox6.Size = new System.Drawing.Size(729, 439);
            this.groupBox6.TabIndex = 18;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Selected Block Information";
            // 
            // groupBox5
            // 
            this.groupBox5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox5.Controls.Add(this.BlockBox);
            this.groupBox5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox5.Location = new System.Drawing.Point(4, 678);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox5.Size = new System.Drawing.Size(355, 439);
            this.groupBox5.TabIndex = 17;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Host Download Blocks";
            // 
            // AttachFirmwareFile
            // 
            this.AttachFirmwareFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AttachFirmwareFile.Enabled = false ;
            this.AttachFirmwareFile.Location = new System.Drawing.Point(3, 243);
            this.AttachFirmwareFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AttachFirmwareFile.MinimumSize = new System.Drawing.Size(150, 38);
            this.AttachFirmwareFile.Name = "AttachFirmwareFile";
            this.AttachFirmwareFile.Size = new System.Drawing.Size(338, 42);
            this.AttachFirmwareFile.TabIndex = 29;
            this.AttachFirmwareFile.Text = "Attach Firmware File (HHS Only)";
            this.AttachFirmwareFile.UseVisualStyleBackColor = true;
            this.AttachFirmwareFile.Click += new System.EventHandler(this.AttachFirmwareFile_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1100, 1122);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "MainForm";
            this.Text = "Host Download File Appending Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.ResumeLayout(false);

            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            this.BlockBoxMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
        }
    }
}
