using System;

namespace Serializacion
{
    /// <summary>
    /// Memory stream used for the serialized files; created empty or over a copy of some bytes,
    /// and it grows as it is written.
    /// </summary>
    public class MemoryTributary : System.IO.MemoryStream
    {
        public MemoryTributary()
        {
        }

        public MemoryTributary(byte[] source)
        {
            Write(source, 0, source.Length);
            Position = 0;
        }
    }
}
