/*
 * Converts a string to base64 text and back: CompressString gzips its UTF-8 bytes behind a 4-byte
 * length prefix, and DecompressString reads that prefix to size its buffer before unzipping. Text
 * passed to DecompressString must come from CompressString, as the prefix makes it differ from
 * plain gzip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DortaLix.Utils
{
    /// <summary>
    /// This class consists from two read/write methods.
    /// 	The first write compress provide string and return a compressed base 64 encoded result.
    /// The second read decompress base 64 encoded string and returns the restored source string
    /// </summary>
    public static class StringCompressor
    {
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so ms stays usable after zip is disposed, which flushes the gzip
            // trailer into it.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }

            ms.Position = 0;
            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            byte[] gzBuffer = new byte[compressed.Length + 4];
            Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            // The prefix is the UTF-8 byte count, not the char count, in machine byte order; e.g.
            // "héllo" gives 6.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        public static string DecompressString(string compressedText)
        {
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                // The first four bytes are the original byte count; the rest is the gzip stream.
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int offset = 0;
                    // Read can return fewer bytes than asked, so loop until the buffer is full; if
                    // data ends early the rest stays zero.
                    while (offset < buffer.Length)
                    {
                        int read = zip.Read(buffer, offset, buffer.Length - offset);
                        if (read <= 0)
                        {
                            break;
                        }
                        offset += read;
                    }
                }
                return Encoding.UTF8.GetString(buffer);
            }
        }
    }

}
