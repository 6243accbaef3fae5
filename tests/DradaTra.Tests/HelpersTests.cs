/*
 * Exercises helpers that need no running service: string encryption with a secret, exception
 * flattening and JSON escaping in the logger, NLog level reconfiguration, and an XML round trip of
 * a plain object. Each test calls the helper directly and checks its output.
 */
using System;
using System.Security.Cryptography;
using DradaTra.Helpers;
using Miscellaneous;
using Xunit;

namespace DradaTra.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void Crypto_RoundTripsAndRefusesAnotherSecret()
        {
            var cipher = Crypto.EncryptStringAES("line password", "secret");
            // Encrypting the same text twice gives different cipher text, so two ciphers can't be
            // compared to tell whether they hold the same password.
            Assert.NotEqual(cipher, Crypto.EncryptStringAES("line password", "secret"));
            Assert.Equal("line password", Crypto.DecryptStringAES(cipher, "secret"));
            // A wrong secret raises CryptographicException rather than returning altered text.
            Assert.Throws<CryptographicException>(() => Crypto.DecryptStringAES(cipher, "other"));
            // Even an empty plain text is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES("", "secret"));
        }

        [Fact]
        public void Logger_FlattensTwoLevelsAndEscapesForJson()
        {
            var flat = MilelixLogger.FlattenException(new InvalidOperationException("outer/part", new Exception("inner")));
            Assert.Contains("outer\\/part", flat);
            Assert.DoesNotContain("\n", flat); // a JSON string holds its line breaks escaped
            // Carriage-return escapes are dropped first so the check holds for both CRLF and LF;
            // the inner message sits between escaped line feeds.
            Assert.Contains("\\u000ainner\\u000a", flat.Replace("\\u000d", ""));
            // Worked example: a/b\c"d becomes a\/b\\c\"d, because the slash, the backslash and the
            // quote each gain a backslash.
            Assert.Equal("a\\/b\\\\c\\\"d", MilelixLogger.EscapeStringValue("a/b\\c\"d"));
        }

        [Fact]
        public void Logger_TraceLevelEnablesEveryLevelAboveIt()
        {
            // Reconfigure changes NLog's global configuration, so the logger fetched next sees the
            // new level.
            MilelixLogger.Reconfigure(NLog.LogLevel.Trace); // what the "Full" setting chooses
            var logger = NLog.LogManager.GetLogger("test");
            Assert.True(logger.IsTraceEnabled && logger.IsInfoEnabled && logger.IsWarnEnabled && logger.IsErrorEnabled);
        }

        public class Item
        {
            public string Name { get; set; }
            public int Key { get; set; }
        }

        [Fact]
        public void Serializator_RoundTripsAnObject()
        {
            var xml = SerializatorHelper.SerializeObject(new Item { Name = "Support", Key = 7 });
            // Only the root element's OuterXml is passed back, without the XML declaration.
            var back = SerializatorHelper.DeserializeObject<Item>(xml.DocumentElement.OuterXml);
            Assert.Equal("Support", back.Name);
            Assert.Equal(7, back.Key);
        }
    }
}
