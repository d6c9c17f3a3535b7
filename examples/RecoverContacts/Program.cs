using System;
using System.Data;
using System.IO;
using PrinoVex.Recovery.Email;

namespace RecoverContacts
{
    /// <summary>
    /// Recovers the contacts of a PST file and exports them as CSV, as vCards and into a PST store.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: RecoverContacts file.pst outdir");
                return 2;
            }
            string folder = args[1];
            Directory.CreateDirectory(folder);

            // App.config names the log file by this folder; log4net would resolve a bare file name
            // against the program's own folder.
            log4net.GlobalContext.Properties["WorkingFolder"] = Environment.CurrentDirectory;
            PSTReader reader = new PSTReader();
            reader.ContactsFound += (percent, contacts) => Console.WriteLine("read " + percent + "% (" + contacts + " contacts)");
            reader.ExportOperation += (percent, contacts) => Console.WriteLine("export " + percent + "%");

            bool read = reader.Read(args[0]);
            Console.WriteLine("Read: " + read);
            if (!read)
            {
                return 1;
            }
            Console.WriteLine("Contacts: " + reader.Contacts.Rows.Count);
            foreach (DataRow row in reader.Contacts.Rows)
            {
                Console.WriteLine(Field(row, "Full Name") + " | " + Field(row, "First Name") + " | " + Field(row, "Surname") + " | " + Field(row, "Email Address 1 Address"));
            }

            Console.WriteLine("CSV: " + reader.export(2, Path.Combine(folder, "contacts.csv")));
            Console.WriteLine("vCards: " + reader.export(3, folder));
            Console.WriteLine("PST: " + reader.export(1, Path.Combine(folder, "contacts.pst")));
            return 0;
        }

        /// <summary>
        /// A column is there only when some recovered item had that property.
        /// </summary>
        private static string Field(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : string.Empty;
        }
    }
}
