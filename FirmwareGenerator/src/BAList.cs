/*
 * A list of byte arrays, adding only an empty constructor.
 */
using System.Collections.Generic;

namespace FirmwareGenerator
{
    public class BAList : List<byte[]>
    {
        public BAList() { }
    }
}
