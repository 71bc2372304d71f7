/*
 * Keeps settings as string values under a per-user registry key that the constructor opens or
 * creates. Booleans are written as "1" or "0" and integers as decimal text, and Dispose closes the
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using FirmwareGenerator;

namespace HDFAT
{
    #region Write Configuration Data to the Windows System Registry

    public class DataSaver : IDisposable
    {
        private RegistryKey rk;

        public DataSaver()
        {
            rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\VELRARA\HDFAT");
        }

        /// <summary>
        /// The getters cast and parse the stored value with no fallback, so call this first when a
        /// value may be absent.
        /// </summary>
        public bool TestName(string name)
        {
            List<string> names = new StringList();

            names.AddRange(rk.GetValueNames());

            return (names.Contains(name));
        }

        public bool GetBool(string name)
        {
            // Only the first character counts: "1" and "10" read as true, and "0" reads as false.
            return (((string)rk.GetValue(name)).StartsWith("1"));
        }

        public void SetBool(string name, bool b)
        {
            rk.SetValue(name, b ? "1" : "0");
        }

        public string GetString(string name)
        {
            return ((string)rk.GetValue(name));
        }

        public void SetString(string name, string value)
        {
            rk.SetValue(name, value);
        }

        public int GetInt(string name)
        {
            // Expects the decimal text that SetInt writes.
            return (int.Parse((string)rk.GetValue(name)));
        }

        public void SetInt(string name, int value)
        {
            rk.SetValue(name, value.ToString());
        }
        #endregion


        #region IDispose Support
        public void Dispose()
        {
            if (rk != null)
                rk.Close();
        }
        #endregion IDispose Support
    }
}
