/*
 * Writes each kind of value the program keeps on disk to a temporary file through Xml with the
 * program's mappers, then reads it back and compares. The cases cover markup characters,
 * surrounding spaces, CR LF, non-ASCII text, null fields, and empty strings and collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hydrurga.Tests {
    public class XmlTests {
        // The mapper set that Program.Main hands to every read and write.
        private static readonly Xml.IMapper[] Mappers = new Xml.IMapper[] {
            new KeyValuePairMapper<string, Buddy>(),
            new KeyValuePairMapper<string, string>(),
            new KeyValuePairMapper<int, ReceivedMailMessage>()
        };

        private static T RoundTrip<T>(T Value) {
            // GetTempFileName creates the file, and the finally deletes it even when writing or
            // reading fails.
            string path = Path.GetTempFileName();
            try {
                Xml.WriteFile(path, TextEncoding.WritingDefault, Value, Mappers);
                return Xml.ReadFile<T>(path, Mappers);
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheFourFilesReadBackEqual() {
            Profile profile = RoundTrip(new Profile() {
                EmailAccounts = new List<EmailAccount>() {
                    new EmailAccount() { Address = "alice@example.test", Password = " <p&ss> " }
                }
            });
            Assert.Equal("alice@example.test", profile.EmailAccounts.Single().Address);
            // The spaces around the password survive because ReadFile keeps whitespace, and the
            // markup characters are escaped on write.
            Assert.Equal(" <p&ss> ", profile.EmailAccounts.Single().Password);

            Config config = RoundTrip(new Config() {
                SmtpDict = new Dictionary<string, string>() { { "example.test", "localhost:25" }, { "other.test", "smtp.other.test:25" } },
                Pop3Dict = new Dictionary<string, string>()
            });
            Assert.Equal(new Dictionary<string, string>() { { "example.test", "localhost:25" }, { "other.test", "smtp.other.test:25" } }, config.SmtpDict);
            // An empty dictionary is written as an element with no children and reads back as a
            // new, empty dictionary.
            Assert.Empty(config.Pop3Dict);

            List<Buddy> buddies = RoundTrip(new List<Buddy>() {
                new Buddy() { EmailAddress = "bob@example.test" }, new Buddy() { EmailAddress = "carol@example.test" }
            });
            Assert.Equal(new[] { "bob@example.test", "carol@example.test" }, buddies.Select(b => b.EmailAddress));

            Dictionary<int, ReceivedMailMessage> cache = RoundTrip(new Dictionary<int, ReceivedMailMessage>() {
                { 1, new ReceivedMailMessage() { Id = 1, EmailAddress = "bob@example.test", Text = "line one\r\nzwei: ü 日本\r\n" } },
                { 2, new ReceivedMailMessage() { Id = 2, EmailAddress = null, Text = null } },
                { 3, new ReceivedMailMessage() { Id = 3, EmailAddress = "bob@example.test", Text = "" } }
            });
            Assert.Equal(new[] { 1, 2, 3 }, cache.Keys);
            Assert.Equal("line one\r\nzwei: ü 日本\r\n", cache[1].Text);
            // A null field gets no element and stays null after reading, while an empty string
            // gets an empty element and reads back as an empty string.
            Assert.Null(cache[2].EmailAddress);
            Assert.Null(cache[2].Text);
            Assert.Equal("", cache[3].Text);
            Assert.Equal(3, cache[3].Id);
        }
    }
}
