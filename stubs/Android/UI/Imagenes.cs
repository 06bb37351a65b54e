// Stands in for the pictures the device's own pieces produce: the signature pad's image of its
// strokes (a PNG, drawn here point by point) and the camera's and gallery's photo (a small plain
// grey JPEG, the blank placeholder picture). Both are valid files any image reader opens; the
// writers below are the plainest that make them (PNG: unfiltered rows, zlib; JPEG: baseline,
// one grey channel, every 8x8 block the same colour).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.StandIn
{
    public static class Imagenes
    {
        /// <summary>A PNG of an RGBA image (ancho x alto, 4 bytes a pixel, rows top down).</summary>
        public static byte[] Png(int ancho, int alto, byte[] rgba)
        {
            var crudo = new MemoryStream();
            for (int y = 0; y < alto; y++)
            {
                crudo.WriteByte(0);
                crudo.Write(rgba, y * ancho * 4, ancho * 4);
            }
            var z = new MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
                crudo.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var cabecera = new List<byte>();
            cabecera.AddRange(Grande(ancho));
            cabecera.AddRange(Grande(alto));
            cabecera.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            Trozo(png, "IHDR", cabecera.ToArray());
            Trozo(png, "IDAT", z.ToArray());
            Trozo(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Grande(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Trozo(Stream s, string tipo, byte[] datos)
        {
            s.Write(Grande(datos.Length));
            byte[] t = System.Text.Encoding.ASCII.GetBytes(tipo);
            s.Write(t);
            s.Write(datos);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] parte in new[] { t, datos })
                foreach (byte b in parte)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            s.Write(Grande((int)~crc));
        }

        /// <summary>A baseline JPEG, one grey channel, all of it the grey level gris (0-255); the
        /// size is rounded up to whole 8x8 blocks.</summary>
        public static byte[] JpegGris(int ancho, int alto, byte gris)
        {
            var s = new MemoryStream();
            void Marca(int m, params byte[] d)
            {
                s.WriteByte(0xFF); s.WriteByte((byte)m);
                s.WriteByte((byte)((d.Length + 2) >> 8)); s.WriteByte((byte)(d.Length + 2));
                s.Write(d);
            }
            s.WriteByte(0xFF); s.WriteByte(0xD8);
            Marca(0xE0, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0);
            var q = new byte[65];
            for (int i = 1; i < 65; i++) q[i] = 1;
            Marca(0xDB, q);
            Marca(0xC0, 8, (byte)(alto >> 8), (byte)alto, (byte)(ancho >> 8), (byte)ancho, 1, 1, 0x11, 0);
            // DC of a flat block: 8 * (level - 128). Its size class, and the codes: "00" a difference
            // of 0, "01" the first block's difference; the only AC symbol is the block's end, "0".
            int dc = 8 * (gris - 128), clase = 0;
            for (int a = Math.Abs(dc); a > 0; a >>= 1) clase++;
            var dht = new byte[] { 0x00, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, (byte)clase };
            Marca(0xC4, clase == 0 ? new byte[] { 0x00, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 } : dht);
            Marca(0xC4, 0x10, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x00);
            Marca(0xDA, 1, 1, 0x00, 0, 63, 0);

            var bits = new List<bool>();
            void Poner(int valor, int n) { for (int k = n - 1; k >= 0; k--) bits.Add(((valor >> k) & 1) != 0); }
            int bloques = ((ancho + 7) / 8) * ((alto + 7) / 8);
            for (int b = 0; b < bloques; b++)
            {
                if (b == 0 && clase > 0)
                {
                    Poner(1, 2);
                    Poner(dc > 0 ? dc : dc + (1 << clase) - 1, clase);
                }
                else Poner(0, clase == 0 ? 1 : 2);
                Poner(0, 1);
            }
            while (bits.Count % 8 != 0) bits.Add(true);
            for (int i = 0; i < bits.Count; i += 8)
            {
                int v = 0;
                for (int k = 0; k < 8; k++) v = (v << 1) | (bits[i + k] ? 1 : 0);
                s.WriteByte((byte)v);
                if (v == 0xFF) s.WriteByte(0);
            }
            s.WriteByte(0xFF); s.WriteByte(0xD9);
            return s.ToArray();
        }

        /// <summary>The camera's and gallery's placeholder photo: a light grey 64x48 JPEG.</summary>
        public static byte[] Foto() => JpegGris(64, 48, 224);
    }
}
