/*
 * Loads a JSON object's "Mappings" properties into two sorted dictionaries, model name to software
 * ID and software ID to model name, and answers lookups in both directions. Load must run first,
 * because every other method reads the dictionaries it creates. Software IDs given to lookups are
 * normalized to uppercase hex of at least four digits before matching, except in
 * IsValidRawSoftwareID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirmwareGenerator {
    public class ModelSwidMap {
        SortedDictionary<string, string> modelSwidMapping;
        SortedDictionary<string, string> swidModelMapping;

        public ModelSwidMap() { }

        public bool Load(string path) {
            string errorMsg = null;
            // The maps are recreated on every call, so a failed load can leave them partly filled.
            modelSwidMapping = new SortedDictionary<string, string>();
            swidModelMapping = new SortedDictionary<string, string>();
            try {
                var dict = JToken.Parse(File.ReadAllText(path));

                foreach(JProperty j in dict["Mappings"].Children<JProperty>()) {
                    string modelName = j.Name;
                    string swid = j.Value.ToString();
                    modelSwidMapping[modelName] = swid;
                    // If two models share a software ID, the later model overwrites the earlier
                    // one here.
                    swidModelMapping[swid] = modelName;
                }
            } catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            // Any parse or read error is swallowed, and false is returned.
            return errorMsg == null;
        }

        public void ModelNames(StringList names) {
            names.Clear();
            foreach(var kvp in modelSwidMapping) {
                names.Add(kvp.Key);
            }
        }

        public bool IsValidSoftwareID(string softwareID) {
            string formattedId = SoftwareIdFormat(softwareID);
            return swidModelMapping.ContainsKey(formattedId);
        }

        public string SoftwareID(string modelName) {
            if(!modelSwidMapping.ContainsKey(modelName)) {
                // An unknown model yields an empty string rather than null.
                return string.Empty;
            }
            return modelSwidMapping[modelName];
        }

        public string ModelName(string softwareID) {
            string formattedId = SoftwareIdFormat(softwareID);
            if(!swidModelMapping.ContainsKey(formattedId)) {
                return string.Empty;
            }
            return swidModelMapping[formattedId];
        }

        public string SoftwareIdFormat(string softwareID) {
            string id = string.Empty;
            try 
            {
                // For example, "1a" parses to 26 and becomes "001A"; longer values keep all their
                // digits.
                id = int.Parse(softwareID, System.Globalization.NumberStyles.HexNumber).ToString("X4");
            }
            catch {/*don't know how to format*/}
            // Unparsable input, such as non-hex text or null, returns an empty string.
            return id;
        }

        public bool IsValidRawSoftwareID(string softwareID) {
            return swidModelMapping.ContainsKey(softwareID);
        }

        public void SwidHelp(StringList help) {
            // Groups models by software ID, joining names with commas, e.g. "/s=001A
            // (ModelA,ModelB)".
            SortedDictionary<string, string> swidModelMap = new SortedDictionary<string, string>();
            foreach(var kvp in modelSwidMapping) {
                string modelName = kvp.Key;
                string swid = kvp.Value;
                if(swidModelMap.ContainsKey(swid)) {
                    swidModelMap[swid] = swidModelMap[swid] + "," + modelName;
                } else {
                    swidModelMap[swid] = modelName;
                }
            }

            foreach(var swidKvp in swidModelMap) {
                help.Add("/s=" + swidKvp.Key + "  (" + swidKvp.Value + ")");
            }
        }
    }
}
