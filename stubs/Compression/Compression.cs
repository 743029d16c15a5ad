// Stand-in for the maker's Compression library, which no package registry serves:
// written from Encore's callers, handing the work on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Compression
{
    /// <summary>
    /// The compression formats the therapy-data and import payloads travel in.
    /// </summary>
    public enum CompressionTypes
    {
        None = 0,
        GZip = 1,
        Deflate = 2
    }

    /// <summary>
    /// Compresses and restores byte payloads.
    /// </summary>
    public static class Compression
    {
        public static byte[] Compress(byte[] inputBytes, CompressionTypes compressionType)
        {
            if (compressionType == CompressionTypes.None)
            {
                return inputBytes;
            }
            using (MemoryStream output = new MemoryStream())
            {
                using (Stream compressor = Open(output, compressionType, CompressionMode.Compress))
                {
                    compressor.Write(inputBytes, 0, inputBytes.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] inputBytes, CompressionTypes compressionType)
        {
            if (compressionType == CompressionTypes.None)
            {
                return inputBytes;
            }
            using (MemoryStream output = new MemoryStream())
            {
                using (Stream decompressor = Open(new MemoryStream(inputBytes), compressionType, CompressionMode.Decompress))
                {
                    decompressor.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        private static Stream Open(Stream stream, CompressionTypes compressionType, CompressionMode mode)
        {
            switch (compressionType)
            {
                case CompressionTypes.GZip:
                    return new GZipStream(stream, mode);
                case CompressionTypes.Deflate:
                    return new DeflateStream(stream, mode);
                default:
                    throw new ArgumentOutOfRangeException("compressionType", compressionType, "Unknown compression type.");
            }
        }
    }
}
