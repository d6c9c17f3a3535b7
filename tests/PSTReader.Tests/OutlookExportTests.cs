/*
 * Tests the two exports that go through the Redemption classes on the sample file. Choice 3 writes
 * one vCard file per contact, numbered from Recovered Contact 1.vcf. Choice 1 saves every contact
 * into one store file, which these classes keep as vCards one after another. Birthdays are
 * expected as the local date of the sample's UTC time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PrinoVex.Recovery.Email.Tests
{
    public class OutlookExportTests
    {
        [Fact]
        public void Export3_WritesOneVCardPerContact()
        {
            PSTReader reader = Sample.Read(Sample.Write());
            string folder = Sample.NewFolder();

            Assert.True(reader.export(3, folder));

            Assert.Equal(3, Directory.GetFiles(folder, "Recovered Contact *.vcf").Length);
            string ada = File.ReadAllText(Path.Combine(folder, "Recovered Contact 1.vcf"));
            Assert.Contains("FN:Ada Lovelace\r\n", ada);
            // N has five escaped parts, last;first;middle;title;suffix, so a contact with no
            // middle name, title or suffix ends in three semicolons.
            Assert.Contains("N:Lovelace;Ada;;;\r\n", ada);
            Assert.Contains("TEL;TYPE=WORK,VOICE:+44 20 7946 0001\r\n", ada);
            Assert.Contains("EMAIL;TYPE=INTERNET:ada@example.org\r\n", ada);
            Assert.Contains("BDAY:" + Local(Sample.AdaBirthday) + "\r\n", ada);
            string charles = File.ReadAllText(Path.Combine(folder, "Recovered Contact 2.vcf"));
            Assert.Contains("N:Babbage;Charles;;;\r\n", charles);
            Assert.Contains("TEL;TYPE=WORK,VOICE:+44 20 7946 0002\r\n", charles);
            Assert.Contains("EMAIL;TYPE=INTERNET:charles@example.org\r\n", charles);
            Assert.Contains("BDAY:" + Local(Sample.CharlesBirthday) + "\r\n", charles);
            // A user property becomes an X- line with the spaces in its name turned into dashes,
            // so a name such as Recovered Field 1 gives X-Recovered-Field-1.
            Assert.Contains("X-Recovered-Field-1:Gold member\r\n", charles);
            Assert.Contains("FN:Project Team\r\n", File.ReadAllText(Path.Combine(folder, "Recovered Contact 3.vcf")));
        }

        [Fact]
        public void Export1_SavesEveryContactIntoTheStore()
        {
            PSTReader reader = Sample.Read(Sample.Write());
            string store = Path.Combine(Sample.NewFolder(), "recovered.pst");

            Assert.True(reader.export(1, store));

            string text = File.ReadAllText(store);
            // Each saved contact adds one BEGIN:VCARD, so the count of three shows every contact
            // was saved once.
            Assert.Equal(3, Regex.Matches(text, "BEGIN:VCARD").Count);
            Assert.Contains("FN:Ada Lovelace\r\n", text);
            Assert.Contains("FN:Charles Babbage\r\n", text);
            Assert.Contains("FN:Project Team\r\n", text);
        }

        private static string Local(DateTime utc)
        {
            return utc.ToLocalTime().ToString("yyyy-MM-dd");
        }
    }
}
