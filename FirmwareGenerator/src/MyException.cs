/*
 * Parameterless application exception type with no extra data or message.
 */
using System;
using System.Windows.Forms;

namespace FirmwareGenerator {
    internal class MyException : ApplicationException {
        public MyException() : base() { }
    }
}
