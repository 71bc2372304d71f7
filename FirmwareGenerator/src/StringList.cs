/*
 * A list of strings, adding only an empty constructor.
 */
using System;
using System.Collections.Generic;

namespace FirmwareGenerator
{
    public class StringList : List<String> 
    {
        public StringList()
        {
           
        }
    }
}
