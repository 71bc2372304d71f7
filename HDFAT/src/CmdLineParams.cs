/*
 * Turns the tool's command-line arguments into the public fields below, after first loading a
 * model-to-software-ID map from a JSON file in the program's folder. CmdLineParse loads that map,
 * checks that /f, /o and /s are present, splits each argument on '/' and '=' into a name and a
 * value, and rejects any unrecognized shape before it sets any field. It then assigns fields with
 * basic duplicate checks. Errors go to the console and end the process with exit code 1, so a
 * false return comes only from a failed map load. The map is used both to validate /s and to build
 * the help text.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FirmwareGenerator;

namespace HDFAT
{
    internal class CmdLineParams
    {
        public string inputFilename = null;
        public string configFile = null;
        /// <summary>
        /// Stays null until CmdLineParse reaches its assignment loop, then collects every /w value
        /// in command-line order.
        /// </summary>
        public StringList additionalFiles;
        public string softwareId = null;
        public string interfaceType = null;
        public bool removeProgramSegments = false;
        public string passThroughPID = null;
        public string outputFilename = null;
        /// <summary>
        /// Set by SoftwareIdsLoad and cleared to null if loading fails; CmdLineParse returns before
        /// handling any /s when that happens, because the /s case dereferences it.
        /// </summary>
        ModelSwidMap modelSwidMap = null;


        public CmdLineParams()
        {
        }

        /// <summary>
        /// Returns true once every argument has been accepted; returns false only when the
        /// software-ID map cannot be read, since every other error exits the process directly.
        /// </summary>
        public bool CmdLineParse(string[] arguments)
        {
            // With RemoveEmptyEntries, "/s=1234" splits to ["s","1234"] and "/rp" to ["rp"]; a
            // value that itself contains '/' or '=' splits into more than two parts and is
            // rejected by IsRecognizedOption.
            char[] splitChars = new[] { '/', '=' };
            ArrayList cmdLineOptions = new ArrayList();

            // Parse the Model Software(ID) Mapping file
            if (SoftwareIdsLoad() == false)
                return (false);

            // Case of missing required arguments
            if (HaveRequiredArgs(arguments) == false)
            {
                Console.WriteLine();
                Console.WriteLine("The command line is missing required arguments!");
                Console.WriteLine();
                PrintHelp();
                Environment.Exit(1);
            }

            // This first pass only validates shape, so a single bad argument prints help and exits
            // before any field has been assigned.
            foreach (string argument in arguments)
            {
                string[] opt = argument.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);

                if (IsRecognizedOption(opt) == true)
                    cmdLineOptions.Add(opt);
                else
                {
                    PrintHelp();
                    Environment.Exit(1);
                }
            }

            additionalFiles = new StringList();
            string errorMsg = null;
            // Second pass assigns the values; errorMsg is checked after each option, so the first
            // error found is the one reported.
            foreach (string[] commandLineOption in cmdLineOptions)
            {
                // Very basic validation for duplicate options!
                switch (commandLineOption[0].ToUpper())
                {
                    // /f, /c and /o accept one occurrence each; a repeat sets an error that names
                    // the value already stored.
                    case "F":
                        if (inputFilename == null)
                            inputFilename = commandLineOption[1];
                        else
                            errorMsg = string.Format("ERROR: /f is already defined as <{0}>", inputFilename);
                        break;

                    case "C":
                        if (configFile == null)
                            configFile = commandLineOption[1];
                        else
                            errorMsg = string.Format("ERROR: /c is already defined as <{0}>", configFile);
                        break;

                    // /i has no duplicate check, so a later valid /i overwrites an earlier one.
                    case "I":
                        if (IsRecognizedInterface(commandLineOption[1]))
                            interfaceType = commandLineOption[1];
                        else
                            errorMsg = string.Format("ERROR: Unrecognized interface <{0}>", commandLineOption[1]);
                        break;

                    // A bare flag, so repeating /rp has no further effect.
                    case "RP":
                        removeProgramSegments = true;
                        break;

                    case "O":
                        if (outputFilename == null)
                            outputFilename = commandLineOption[1];
                        else
                            errorMsg = string.Format("ERROR: /o is already defined as <{0}>", outputFilename);
                        break;

                    case "S":
                        // Stored before validation; an invalid ID ends the process, and the
                        // message appends the valid choices from the loaded map.
                        softwareId = commandLineOption[1];
                        if (modelSwidMap.IsValidRawSoftwareID(softwareId) == false)
                        {
                            errorMsg = string.Format("ERROR: /s has an invalid software id <{0}>\n", softwareId);
                            errorMsg += "Valid options are:\n";
                            errorMsg += SoftwareIdOptions();
                        }
                        break;

                    // /w may repeat; each value is appended.
                    case "W":
                        additionalFiles.Add(commandLineOption[1]);
                        break;

                    // Not listed in the help text and not checked for duplicates, so the last /mp
                    // wins.
                    case "MP":
                        passThroughPID = commandLineOption[1];
                        break;

                    // Not reached in practice, because IsRecognizedOption has already filtered out
                    // every other name.
                    default:
                        break;
                }

                if (errorMsg != null)
                {
                    Console.WriteLine();
                    Console.WriteLine(errorMsg);
                    Environment.Exit(1);               
                }
            }

            return (true);
        }

        /// <summary>
        /// Option names are matched case-insensitively, and the part count must fit the option: F,
        /// C, I, O, S, W and MP need exactly a name and a value, while RP must stand alone. For
        /// example, "/rp=1" and a bare "/f" are both rejected. "/h" is rejected too, which still
        /// shows the help through CmdLineParse's unrecognized-option path.
        /// </summary>
        bool IsRecognizedOption(string[] option)
        {
            bool isRecognized = false;

            if (option.Length == 2)
            {
                switch (option[0].ToUpper())
                {
                    case "F":
                    case "C":
                    case "I":
                    case "O":
                    case "S":
                    case "W":
                    case "MP":
                        isRecognized = true;
                        break;
                    default:
                        break;
                }
            }
            else if (option.Length == 1)
            {
                switch (option[0].ToUpper())
                {
                    case "RP":
                        isRecognized = true;
                        break;
                    default:
                        break;
                }
            }

            return (isRecognized);
        }

        /// <summary>
        /// Unlike option names, interface IDs must match exactly and case-sensitively, so "004d"
        /// fails where "004D" passes.
        /// </summary>
        internal static bool IsRecognizedInterface(string interfaceId)
        {
            bool isRecognized = false;

            switch (interfaceId)
            {
                case "0005":
                case "0012":
                case "0013":
                case "0020":
                case "0035":
                case "0040":
                case "0043":
                case "0045":
                case "0047":
                case "001E":
                case "004D":
                    isRecognized = true;
                    break;

                default:
                    break;
            }

            return (isRecognized);
        }

        /// <summary>
        /// The /s section is built from the loaded map, so its list matches what validation will
        /// accept.
        /// </summary>
        void PrintHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Firmware Appending Tool:");
            Console.WriteLine("HDFAT.exe /f=<Firmware Filename> /c=<Configuration Filename> /s=<SoftwareId> /i=<Interface> /w=<ANY Filename> /rp /o=<Output Filename>");
            Console.WriteLine();
            Console.WriteLine("/f=<Firmware Filename>");
            Console.WriteLine("      /f=FirmwareFilename.s37");
            Console.WriteLine("      /f=\"C:\\full path name\\FirmwareFilename.dat\"");
            Console.WriteLine();
            Console.WriteLine("/c=<Configuration Filename>");
            Console.WriteLine("      /c=Config.tex");
            Console.WriteLine("      /c=\"C:\\full path name\\Config.tex\"");
            Console.WriteLine();
            Console.WriteLine("/s=<SoftwareId>");
            Console.WriteLine(SoftwareIdOptions());
            Console.WriteLine();
            Console.WriteLine("/i=<Interface Selection>");
            Console.WriteLine("      /i=004D");
            Console.WriteLine("      /i=0047");
            Console.WriteLine("      /i=0045");
            Console.WriteLine("      /i=0043");
            Console.WriteLine("      /i=0040");
            Console.WriteLine("      /i=0035");
            Console.WriteLine("      /i=0020");
            Console.WriteLine("      /i=0013");
            Console.WriteLine("      /i=0012");
            Console.WriteLine("      /i=0005");
            Console.WriteLine("      /i=001E");
            Console.WriteLine();
            Console.WriteLine("/w=<ANY Filename>");
            Console.WriteLine("      This option allows you to attach any miscellaneous file");
            Console.WriteLine("      to the Host Download file. Also, the command line supports");
            Console.WriteLine("      multiple instances of /w= so you can add multiple files.");
            Console.WriteLine("      /w=WaveFilename.wav");
            Console.WriteLine("      /w=\"C:\\full path name\\WaveFilename.wav\"");
            Console.WriteLine();
            Console.WriteLine("/rp");
            Console.WriteLine("      This option removes the program segments from the file.");
            Console.WriteLine();
            Console.WriteLine("/o=<Output Filename>");
            Console.WriteLine("      /o=Output.s37");
            Console.WriteLine("      /o=\"C:\\full path name\\Ouput.dat\"");
            Console.WriteLine();
            Console.WriteLine("/h  Print this help menu.");
        }

        /// <summary>
        /// Counts arguments named F, O or S and requires exactly three. For example, "/f=a /o=b
        /// /s=c" gives 3 and passes, dropping /s gives 2 and fails, and adding a second /f gives 4
        /// and fails. Because of this count, duplicates of these three are caught here, before
        /// CmdLineParse's own duplicate checks run.
        /// </summary>
        bool HaveRequiredArgs(string[] args)
        {
            char[] splitChars = new[] { '/', '=' };

            int count = 0;
            foreach (string argument in args)
            {
                string[] tmp = argument.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
                
                // An argument made only of '/' and '=' splits to an empty array, so it is mapped
                // to an empty name instead of being indexed.
                switch (tmp.Length > 0 ? tmp[0].ToUpper() : string.Empty)
                {
                    case "F":
                    case "O":
                    case "S":
                        count++;
                        break;
                    default:
                        break;
                }
            }

            return (count == 3);
        }

        bool SoftwareIdsLoad()
        {
            // Looks in the entry assembly's directory, not the current working directory.
            string modSwidFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "modswid.json");

            modelSwidMap = new ModelSwidMap();

            bool isSuccessful = modelSwidMap.Load(modSwidFilename);
            if (isSuccessful == false)
            {
                // Failure is reported with a message box rather than on the console, and the map
                // is cleared.
                MessageBox.Show("CRITICAL ERROR: Unable to read the file \"" + modSwidFilename + "\"");
                modelSwidMap = null;
            }

            return (isSuccessful);
        }


        /// <summary>
        /// Each line from the map is indented six spaces and ends with a newline; the result is an
        /// empty string when no map is loaded.
        /// </summary>
        string SoftwareIdOptions()
        {
            StringList help = new StringList();

            if (modelSwidMap != null)
                modelSwidMap.SwidHelp(help);

            string modelSwidHelp = string.Empty;
            foreach (string s in help)
                modelSwidHelp += "      " + s + "\n";

            return (modelSwidHelp);
        }
    }
}
