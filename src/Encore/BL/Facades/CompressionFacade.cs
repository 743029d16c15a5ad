/*
 * Forwards byte-array compression and decompression to Compression.Compression, passing the input
 * and the chosen compression type through unchanged and returning its result.
 */
namespace Encore.BL.Facades
{
    public static class CompressionFacade
    {
        public static byte[] Compress(byte[] inputBytes, Compression.CompressionTypes compressionType)
        {
            return Compression.Compression.Compress(inputBytes, compressionType);
        }

        public static byte[] Decompress(byte[] inputBytes, Compression.CompressionTypes compressionType)
        {
            return Compression.Compression.Decompress(inputBytes, compressionType);
        }
    }
}
