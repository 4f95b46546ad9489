/*
 * Compresses a string into Base64 text and restores it. Zip gzips the UTF-8 bytes and puts a
 * 4-byte count of the uncompressed bytes, in the machine's byte order, in front. UnZip reads that
 * count to size its output, so only strings made by Zip can be restored.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace CommonUtils
{
    public class CompressionUtils
    {
        public static string Zip(string value)
        {
            //Transform string into byte[]  
            var bytes = Encoding.UTF8.GetBytes(value);

            using (var sourceStream = new MemoryStream())
            {
                // Passing true leaves sourceStream open; disposing the gzip stream first flushes
                // its last block, so the read below must come after this block.
                using (var zipStream = new GZipStream(sourceStream, CompressionMode.Compress, true))
                {
                    zipStream.Write(bytes, 0, bytes.Length);
                }

                sourceStream.Position = 0;
                var compressed = new byte[sourceStream.Length];
                sourceStream.Read(compressed, 0, compressed.Length);

                // Layout is the 4-byte original length, then the gzip data; "hi" stores 2.
                var data = new byte[compressed.Length + 4];
                Buffer.BlockCopy(compressed, 0, data, 4, compressed.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, data, 0, 4);

                return Convert.ToBase64String(data);
            }
        }

        public static string UnZip(string value)
        {
            //Transform string into byte[]

            var bytes = Convert.FromBase64String(value);

            using (var sourceStream = new MemoryStream())
            {
                var length = BitConverter.ToInt32(bytes, 0);

                sourceStream.Write(bytes, 4, bytes.Length - 4);

                // The stored length sets the exact output size.
                var buffer = new byte[length];
                sourceStream.Position = 0;
                using (var zipStream = new GZipStream(sourceStream, CompressionMode.Decompress))
                {
                    var offset = 0;
                    int read;
                    // Read may return fewer bytes than asked, so this loops until the buffer is
                    // full or the stream ends.
                    while (offset < buffer.Length && (read = zipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }
    }
}
