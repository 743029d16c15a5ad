/*
 * Checks that the database reports the version recorded in the schema and that each compression
 * type gives back its input after compress and decompress.
 */
using System;
using System.Text;
using Compression;
using Encore.BL.Facades;
using Xunit;

namespace Encore.Tests
{
    [Collection("Database")]
    public class SystemFacadeTests
    {
        [Fact]
        public void DatabaseVersionIsTheOneTheSchemaRecords()
        {
            Assert.Equal("1.0.0", SystemFacade.GetCurrectDatabaseVersion());
        }

        [Fact]
        public void CompressionRoundTripsForEveryType()
        {
            // 500 repeated characters make the input easy to compress, so every type except None
            // must shrink it.
            byte[] input = Encoding.UTF8.GetBytes(new string('z', 500) + "therapy data");
            foreach (CompressionTypes type in Enum.GetValues(typeof(CompressionTypes)))
            {
                byte[] compressed = CompressionFacade.Compress(input, type);
                if (type != CompressionTypes.None)
                {
                    // The type name is the failure message, which shows which type failed to
                    // shrink the input.
                    Assert.True(compressed.Length < input.Length, type.ToString());
                }
                Assert.Equal(input, CompressionFacade.Decompress(compressed, type));
            }
        }
    }
}
