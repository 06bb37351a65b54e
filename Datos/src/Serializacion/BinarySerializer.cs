/*
 * Turns objects into BinaryFormatter bytes on a stream and back, with optional gzip compression,
 * using MemoryTributary instances as in-memory buffers. Serializar writes the object and, if
 * asked, swaps the caller's stream for a compressed copy. Deserializar rewinds, optionally
 * decompresses into a new stream, rewinds again and reads the object. The StreamingContext state
 * chosen in the constructor is used in both directions. The byte helpers convert between streams
 * and arrays, and the Comprimir and Descomprimir overloads do the gzip work for either form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Serializacion
{
	/// <summary>
	/// Clase para serializar objectos a bytes
	/// </summary>
	public class BinarySerializer
	{

      /// <summary>
      /// Context state passed to every BinaryFormatter this instance creates; it is CrossMachine
      /// unless the full constructor sets it.
      /// </summary>
      private System.Runtime.Serialization.StreamingContextStates vTipoSerializacion;
      /// <summary>
        /// Constructor por defecto
        /// </summary>
        public BinarySerializer()
        {
            vTipoSerializacion = System.Runtime.Serialization.StreamingContextStates.CrossMachine;
        }

        /// <summary>
        /// Constructor completo
        /// </summary>
        /// <param name="pTipoSerializacion"></param>
        public BinarySerializer(System.Runtime.Serialization.StreamingContextStates pTipoSerializacion)
        {
            vTipoSerializacion = pTipoSerializacion;
        }

        /// <summary>
        /// Serializar un objeto en un stream que puede ser un memorystream Ó un filestream
        /// </summary>
        /// <param name="pObjeto">Objeto a serializar</param>
        /// <param name="pStream">Stream por referencia en el que se inscribira el objeto y mantendrá la posición luego de la elaboración del proceso</param>
        /// <param name="pComprimir">Determina si el objeto se comprimirá</param>
        public void Serializar(object pObjeto, ref System.IO.Stream pStream,bool pComprimir = false)
        {
            try
            {

                SerializarBinary(pObjeto, ref pStream);
                if (pComprimir)
                {
                    // Replaces the caller's reference with a new compressed stream. The
                    // uncompressed stream is left open and is not disposed here, and the new
                    // stream sits at its end until the Seek below.
                    pStream = Comprimir(pStream);
                    pStream.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
            catch (Exception objEx)
            {
                
                throw objEx;
            }

        }
   
        /// <summary>
        ///  Deserializar a partir de stream y devuelve objeto serializado.
        ///  el stream pasado como parámetro se desplaza al inicio antes de iniciar el proceso.
        /// </summary>
        /// <param name="pStream">Stream serializado</param>
        /// <param name="pDescomprimir">Determina si el objeto se descomprimirá</param>
        /// <returns>Objeto serializado</returns>
        public object Deserializar(System.IO.Stream  pStream,  bool pDescomprimir=false)
        {
            try
            {
                // The stream must support seeking, because reading always starts from byte 0
                // whatever the caller's position.
                pStream.Seek(0, System.IO.SeekOrigin.Begin);
                if (pDescomprimir)
                {
                    // The decompressed copy replaces only the local reference; the caller's stream
                    // is neither changed nor closed.
                    pStream = Descomprimir( pStream);
                }

                // This second rewind is needed because Descomprimir returns its output positioned
                // at the end.
                pStream.Seek(0, System.IO.SeekOrigin.Begin);
                return DeserializarBinary(pStream);
            }
            catch (Exception objEx)
            {
                throw objEx;
            }



        }


        /// <summary>
        ///  Deserializar a partir de stream y devuelve objeto serializado.
        ///  el stream pasado como parámetro se desplaza al inicio antes de iniciar el proceso.
        /// </summary>
        /// <param name="pStream">Stream serializado</param>
        /// <param name="pDescomprimir">Determina si el objeto se descomprimirá</param>
        /// <returns>Objeto serializado</returns>
        public async Task<object> DeserializarAsync(System.IO.Stream pStream, bool pDescomprimir = false)
        {
            try
            {
                pStream.Seek(0, System.IO.SeekOrigin.Begin);
                if (pDescomprimir)
                {
                    // DescomprimirAsync awaits nothing, so this step runs synchronously before
                    // deserialization begins.
                    pStream =await DescomprimirAsync(pStream);
                }
                pStream.Seek(0, System.IO.SeekOrigin.Begin);
                return DeserializarBinary(pStream);
            }
            catch (Exception ex)
            {
                throw ex;
            }



        }


        #region Metodos privados

        private void SerializarBinary(object pObjeto, ref System.IO.Stream pStream)
        {
            if (pStream == null)
            {
                // A null stream is rejected here, before any formatter is created.
                throw new NullReferenceException("El stream pasado por parametro no puede ser nulo");
            }
            // A null surrogate selector means no custom surrogates, so only the StreamingContext
            // state varies between instances.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter objbin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(null, 
                new System.Runtime.Serialization.StreamingContext(vTipoSerializacion));
            objbin.Serialize(pStream, pObjeto);
            // Rewinds so the same stream can be read or compressed straight away.
            pStream.Seek(0, System.IO.SeekOrigin.Begin);
        }


        private object DeserializarBinary(System.IO.Stream pStream)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter objbin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(null,
             new System.Runtime.Serialization.StreamingContext(vTipoSerializacion));
            return objbin.Deserialize(pStream);
        }
        #endregion

        #region Manejo de byte


        /// <summary>
        /// Transforma un stream en un arreglo de bytes          
        /// </summary>
        /// <param name="pStr"></param>
        /// <returns></returns>
        public byte[] ConvertirStreamABinario(System.IO.Stream pStr, bool pComprimir = false)
        {
            try
            {
                // The array is sized from the full stream length and the stream is rewound, so the
                // result covers the stream from byte 0 whatever its current position.
                byte[] arrbytes = new byte[pStr.Length];

                pStr.Seek(0, System.IO.SeekOrigin.Begin);
                pStr.Read(arrbytes, 0, (int)pStr.Length);


                if (pComprimir)
                {
                    // Compresses the copied bytes with the gzip array overload.
                    arrbytes = this.Comprimir(arrbytes);
                }

                return arrbytes;

            }
            catch (Exception objEx)
            {    
                throw objEx;
            }
        }

        /// <summary>
        /// Convierte binario a stream en memorytributary
        /// </summary>
        /// <param name="pBytes"></param>
        /// <param name="pDescomprimir"></param>
        /// <returns></returns>
        public System.IO.Stream ConvertirBinarioAStream(byte[] pBytes, bool pDescomprimir = true)
        {
            try
            {
                // Decompression is on by default here, while ConvertirStreamABinario leaves
                // compression off by default, so plain bytes need pDescomprimir set to false.
                if (pDescomprimir)
                {
                    pBytes = this.Descomprimir(pBytes);

                }

                MemoryTributary objms = new MemoryTributary();

                objms.Write(pBytes, 0, pBytes.Length);
                // Returned rewound to 0, ready to read or to pass to Deserializar.
                objms.Seek(0, System.IO.SeekOrigin.Begin);

                return objms;
            }
            catch (Exception objEx)
            {
                throw objEx;
            }
        }
        #endregion

        #region Compresion
        public byte[] Comprimir(byte[] data)
        {
            MemoryTributary objms = new MemoryTributary();
            // leaveOpen is true so objms stays usable after the gzip stream is closed.
            System.IO.Compression.GZipStream objgzip = new System.IO.Compression.GZipStream(objms, System.IO.Compression.CompressionMode.Compress, true);

            objgzip.Write(data, 0, data.Length);
            // Closing writes the remaining compressed data and the gzip footer before ToArray
            // copies the buffer.
            objgzip.Close();

            return objms.ToArray();
        }
        public System.IO.Stream Comprimir(System.IO.Stream pStream)
        {
            byte[] data = ConvertirStreamABinario(pStream, false);
            MemoryTributary objms = new MemoryTributary();
            System.IO.Compression.GZipStream objgzip = new System.IO.Compression.GZipStream(objms, System.IO.Compression.CompressionMode.Compress, true);

            objgzip.Write(data, 0, data.Length);
            objgzip.Close();

            // Returned positioned at its end, so callers must seek before reading, as Serializar
            // does.
            return objms;
        }
        public byte[] Descomprimir(byte[] data)
        {
            MemoryTributary objms = new MemoryTributary();
            objms.Write(data, 0, data.Length);
            objms.Position = 0;
            System.IO.Compression.GZipStream objgzip = new System.IO.Compression.GZipStream(objms, System.IO.Compression.CompressionMode.Decompress, true);
            MemoryTributary outputstream = new MemoryTributary();
            // Reads in chunks of up to 4096 bytes until Read returns 0. For example, 10000
            // decompressed bytes can arrive as 4096, 4096 and 1808, after which a read of 0 ends
            // the loop.
            byte[] buff = new byte[4096];

            int read = -1;

            read = objgzip.Read(buff, 0, buff.Length);
            while (read > 0)
            {
                outputstream.Write(buff, 0, read);
                read = objgzip.Read(buff, 0, buff.Length);
            }

            objgzip.Close();
            return outputstream.ToArray();

        }
        public MemoryTributary Descomprimir(System.IO.Stream pStream)
        {
            MemoryTributary input = new MemoryTributary();
            // Copies the whole source, starting from byte 0, into its own buffer before
            // decompressing it.
            byte[] data = ConvertirStreamABinario(pStream, false);
            input.Write(data, 0, data.Length);
            input.Position = 0;
            System.IO.Compression.GZipStream objgzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress, true);
            MemoryTributary outputstream = new MemoryTributary();
            byte[] buff = new byte[4096];

            int read = -1;

            read = objgzip.Read(buff, 0, buff.Length);
            while (read > 0)
            {
                outputstream.Write(buff, 0, read);
                read = objgzip.Read(buff, 0, buff.Length);
            }

            objgzip.Close();

            // Returned positioned at the end of the decompressed data; Deserializar seeks back to
            // 0 before reading it.
            return outputstream;

        }

        public async Task<MemoryTributary> DescomprimirAsync(System.IO.Stream pStream)
        {
            MemoryTributary input = new MemoryTributary();
            // Same steps as Descomprimir(Stream) with synchronous reads, so the returned Task is
            // already complete.
            byte[] data = ConvertirStreamABinario(pStream, false);
            input.Write(data, 0, data.Length);
            input.Position = 0;
            System.IO.Compression.GZipStream objgzip = new System.IO.Compression.GZipStream(input, System.IO.Compression.CompressionMode.Decompress, true);
            MemoryTributary outputstream = new MemoryTributary();
            byte[] buff = new byte[4096];

            int read = -1;

            read = objgzip.Read(buff, 0, buff.Length);
            while (read > 0)
            {
                outputstream.Write(buff, 0, read);
                read = objgzip.Read(buff, 0, buff.Length);
            }

            objgzip.Close();

            return outputstream;

        }
        #endregion
    }
}
