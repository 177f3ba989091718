/*
 * Unit tests for framework pieces, each building its own inputs with no game session: CSV rows
 * parsed from a text asset, language lookup by code with regional fallback, the byte buffer's
 * write-then-read round trip and its failed reads, and a zlib round trip.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.IO;
using pellaNo.Utilities;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CsvTests
    {
        [Fact]
        public void QuotedCommasStayInTheFieldAndEmptyCellsAreKept()
        {
            // Row one has a quoted field with a comma, an empty cell and a backslash-escaped
            // comma; row two has a plain empty cell and an empty quoted pair, both read as "".
            var rows = gtCSV.GetCSVDataFromTextAsset(new TextAsset("key,\"a, b\",,x\\,y\nsecond,,\"\",end"));

            Assert.Equal(new List<string> { "key", "a, b", "", "x,y" }, rows[0]);
            Assert.Equal(new List<string> { "second", "", "", "end" }, rows[1]);
        }

        [Fact]
        public void EmptyTextGivesNoRows()
        {
            // Empty text yields null rather than an empty list.
            Assert.Null(gtCSV.GetCSVDataFromTextAsset(new TextAsset("")));
        }
    }

    /// <summary>The supported languages' lookup by code, with which the game picks the device's language.</summary>
    public class LanguageLookupTests
    {
        [Fact]
        public void AnExactRegionalEntryIsFoundBeforeItsBaseLanguageAndOtherRegionsFallBackToTheBase()
        {
            var supported = new pellaNo.Localization.SupportedLanguages();
            supported.languages.Add(new pellaNo.Localization.LanguageInfo { LanguageCode = "en" });
            supported.languages.Add(new pellaNo.Localization.LanguageInfo { LanguageCode = "en-gb" });

            // "en-GB" finds "en-gb", so the match ignores case; "en-US" has no entry of its own
            // and falls back to "en".
            Assert.Equal("en-gb", supported.FindLanguageByCode("en-GB").LanguageCode);
            Assert.Equal("en", supported.FindLanguageByCode("en-US").LanguageCode);
        }
    }

    public class BufferTests
    {
        [Fact]
        public void ValuesWrittenAreReadBackInOrder()
        {
            var buffer = new gtBuffer(new byte[0]);
            buffer.AppendValue(42);
            // A string written with length 4 is padded with NUL characters, so "ab" reads back as
            // "ab\0\0".
            buffer.AppendValue("ab", 4);
            buffer.AppendValue(-7);

            buffer.BeginRead();
            Assert.Equal(42, buffer.ReadInt32());
            Assert.Equal("ab\0\0", buffer.ReadString(4));
            Assert.Equal(-7, buffer.ReadInt32());
            Assert.Equal(gtErrorCode.Success, buffer.EndRead());
        }

        [Fact]
        public void ReadingPastTheEndOrBeforeBeginReadFails()
        {
            var buffer = new gtBuffer(new byte[0]);
            buffer.AppendValue(1);
            // Without BeginRead the read gives 0, not the 1 written.
            Assert.Equal(0, buffer.ReadInt32());

            var other = new gtBuffer(new byte[0]);
            other.AppendValue(1);
            other.BeginRead();
            other.ReadInt32();
            // A second read passes the end of the one written int, so it gives 0 and EndRead then
            // reports an error.
            Assert.Equal(0, other.ReadInt32());
            Assert.NotEqual(gtErrorCode.Success, other.EndRead());
        }
    }

    public class CompressionTests
    {
        [Fact]
        public void ZlibDecompressesWhatZlibCompressed()
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(new string('x', 500) + "save");
            byte[] packed = gtCompression.Compress(data, CompressionType.ZLib);

            // 504 bytes, mostly repeated 'x', must pack smaller; Uncompress is given both the
            // packed and the original length.
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, gtCompression.Uncompress(packed, packed.Length, data.Length, CompressionType.ZLib));
        }
    }
}
