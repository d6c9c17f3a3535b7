/*
 * Tests the CSV export (choice 2) on the sample file that Sample.Write produces and Sample.Read
 * loads. They check that the first line holds the column names and each contact gives one
 * comma-joined line of its values, that progress ends at 100, and that commas, double quotes and
 * line breaks inside a value are replaced. They also check that an empty path or an unknown choice
 * makes export return false.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace PrinoVex.Recovery.Email.Tests
{
    public class CsvExportTests
    {
        [Fact]
        public void Export2_WritesTheColumnNamesThenOneLinePerContact()
        {
            PSTReader reader = Sample.Read(Sample.Write());
            List<int> progress = new List<int>();
            reader.ExportOperation += (percent, count) => progress.Add(percent);
            string csv = Path.Combine(Sample.NewFolder(), "contacts.csv");

            Assert.True(reader.export(2, csv));

            string[] lines = File.ReadAllLines(csv);
            DataTable contacts = reader.Contacts;
            Assert.Equal(string.Join(",", contacts.Columns.Cast<DataColumn>().Select(c => c.ColumnName)), lines[0]);
            Assert.Equal(contacts.Rows.Count + 1, lines.Length);
            for (int i = 0; i < contacts.Rows.Count; i++)
            {
                // Splitting each line at commas can match the row's values only because the export
                // keeps commas out of values, as the next test shows.
                Assert.Equal(contacts.Rows[i].ItemArray.Select(v => v.ToString()), lines[i + 1].Split(','));
            }
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void Export2_ReplacesCommasQuotesAndLineBreaksInValues()
        {
            PSTReader reader = Sample.Read(Sample.Write());
            reader.Contacts.Rows[0]["Company Name"] = "Babbage, \"Difference\"\nEngines";
            string csv = Path.Combine(Sample.NewFolder(), "contacts.csv");

            Assert.True(reader.export(2, csv));

            string[] fields = File.ReadAllLines(csv)[1].Split(',');
            // A worked case: "Babbage," turns into "Babbage;", each double quote turns into a
            // backtick, and the line break before Engines turns into a semicolon. The whole value
            // therefore stays one field on one line.
            Assert.Equal("Babbage; `Difference`;Engines", fields[reader.Contacts.Columns["Company Name"].Ordinal]);
        }

        [Fact]
        public void Export_ReturnsFalse_ForAnEmptyPathOrAnUnknownChoice()
        {
            PSTReader reader = Sample.Read(Sample.Write());

            // Choice 4 is none of the three exports, which are 1 (PST store), 2 (CSV) and 3
            // (vCards).
            Assert.False(reader.export(2, ""));
            Assert.False(reader.export(4, Path.Combine(Sample.NewFolder(), "contacts.csv")));
        }
    }
}
