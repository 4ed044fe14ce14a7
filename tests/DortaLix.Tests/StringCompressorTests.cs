/*
 * Checks that compressing then decompressing a JSON-like string containing Cyrillic, accented
 * Latin, CJK characters and an em dash returns it unchanged.
 */
using DortaLix.Utils;
using Xunit;

namespace DortaLix.Tests
{
    public class StringCompressorTests
    {
        [Fact]
        public void NonAsciiTextComesBackWhole()
        {
            const string layout = "{\"title\":\"Заявка — héllo 日本\"}";
            Assert.Equal(layout, StringCompressor.DecompressString(StringCompressor.CompressString(layout)));
        }
    }
}
