// Stand-in for Outlook Redemption: a contact item with the properties that PSTReader sets. SaveAs
// writes it as a vCard 3.0 file; Save appends the same vCard to its store's file.
using System;
using System.IO;
using System.Text;

namespace Redemption
{
    public class RDOContactItem
    {
        private readonly RDOFolder folder;
        private readonly RDOUserProperties userProperties = new RDOUserProperties();

        internal RDOContactItem(RDOFolder folder)
        {
            this.folder = folder;
        }

        public string AssistantName { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string BillingInformation { get; set; }
        public string Body { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostOfficeBox { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessHomePage { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string Children { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string ComputerNetworkName { get; set; }
        public string ContactAccount { get; set; }
        public string ConversationIndex { get; set; }
        public string ConversationTopic { get; set; }
        public string CustomerID { get; set; }
        public string Department { get; set; }
        public string Email1Address { get; set; }
        public string Email1AddressType { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email2Address { get; set; }
        public string Email2AddressType { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email3Address { get; set; }
        public string Email3AddressType { get; set; }
        public string Email3DisplayName { get; set; }
        public string FTPSite { get; set; }
        public string FileAs { get; set; }
        public string FirstName { get; set; }
        public string FlagRequest { get; set; }
        public string FullName { get; set; }
        public string GovernmentIDNumber { get; set; }
        public string Hobby { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeAddressPostOfficeBox { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string IMAddress { get; set; }
        public string ISDNNumber { get; set; }
        public string Initials { get; set; }
        public string InternetFreeBusyAddress { get; set; }
        public string JobTitle { get; set; }
        public string Language { get; set; }
        public string LastName { get; set; }
        public string ManagerName { get; set; }
        public string MiddleName { get; set; }
        public string Mileage { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string NickName { get; set; }
        public string OfficeLocation { get; set; }
        public string OrganizationalIDNumber { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressCountry { get; set; }
        public string OtherAddressPostOfficeBox { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherFaxNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PersonalHomePage { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string Profession { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string ReferredBy { get; set; }
        public string Spouse { get; set; }
        public string Subject { get; set; }
        public string Suffix { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string Title { get; set; }
        public string User1 { get; set; }
        public string User2 { get; set; }
        public string User3 { get; set; }
        public string User4 { get; set; }
        public string UserCertificate { get; set; }
        public string WebPage { get; set; }
        public string YomiCompanyName { get; set; }
        public string YomiFirstName { get; set; }
        public string YomiLastName { get; set; }
        public DateTime Anniversary { get; set; }
        public DateTime Birthday { get; set; }
        public rdoGender Gender { get; set; }
        public int Importance { get; set; }
        public int Sensitivity { get; set; }
        public bool RecipientReassignmentProhibited { get; set; }

        public IRDOUserProperties UserProperties
        {
            get { return userProperties; }
        }

        /// <summary>
        /// Appends the item, as a vCard, to the file of the store that holds its folder.
        /// </summary>
        public void Save()
        {
            // Redemption's Save writes the item as a message in the store and updates it on a
            // later call. Here each call appends another vCard, so saving the same item twice
            // leaves two copies.
            File.AppendAllText(folder.Store.FilePath, ToVCard());
        }

        /// <summary>
        /// Type is ignored here, so any type gives a vCard. Redemption instead saves in the format
        /// that Type names, such as a message or a text file.
        /// </summary>
        public void SaveAs(string Path, rdoSaveAsType Type)
        {
            File.WriteAllText(Path, ToVCard());
        }

        private string ToVCard()
        {
            StringBuilder card = new StringBuilder();
            card.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            Line(card, "N", Join(";", LastName, FirstName, MiddleName, Title, Suffix));
            string fullName = string.IsNullOrEmpty(FullName) ? string.Join(" ", Array.FindAll(new[] { FirstName, MiddleName, LastName }, s => !string.IsNullOrEmpty(s))) : FullName;
            Line(card, "FN", Escape(fullName));
            Line(card, "NICKNAME", Escape(NickName));
            Line(card, "ORG", string.IsNullOrEmpty(Department) ? Escape(CompanyName) : Join(";", CompanyName, Department));
            Line(card, "TITLE", Escape(JobTitle));
            string[] telephones =
            {
                "WORK,VOICE", BusinessTelephoneNumber, "WORK,VOICE", Business2TelephoneNumber, "WORK", CompanyMainTelephoneNumber,
                "HOME,VOICE", HomeTelephoneNumber, "HOME,VOICE", Home2TelephoneNumber, "CELL", MobileTelephoneNumber,
                "WORK,FAX", BusinessFaxNumber, "HOME,FAX", HomeFaxNumber, "FAX", OtherFaxNumber, "PAGER", PagerNumber,
                "CAR", CarTelephoneNumber, "ISDN", ISDNNumber, "PREF", PrimaryTelephoneNumber, "VOICE", OtherTelephoneNumber,
                "VOICE", AssistantTelephoneNumber, "VOICE", CallbackTelephoneNumber, "VOICE", RadioTelephoneNumber,
                "VOICE", TTYTDDTelephoneNumber, "VOICE", TelexNumber
            };
            for (int i = 0; i < telephones.Length; i += 2)
            {
                Line(card, "TEL;TYPE=" + telephones[i], Escape(telephones[i + 1]));
            }
            foreach (string address in new[] { Email1Address, Email2Address, Email3Address })
            {
                Line(card, "EMAIL;TYPE=INTERNET", Escape(address));
            }
            Address(card, "WORK", BusinessAddressPostOfficeBox, BusinessAddressStreet, BusinessAddressCity, BusinessAddressState, BusinessAddressPostalCode, BusinessAddressCountry);
            Address(card, "HOME", HomeAddressPostOfficeBox, HomeAddressStreet, HomeAddressCity, HomeAddressState, HomeAddressPostalCode, HomeAddressCountry);
            Address(card, "OTHER", OtherAddressPostOfficeBox, OtherAddressStreet, OtherAddressCity, OtherAddressState, OtherAddressPostalCode, OtherAddressCountry);
            Line(card, "BDAY", Birthday == default(DateTime) ? null : Birthday.ToString("yyyy-MM-dd"));
            Line(card, "ANNIVERSARY", Anniversary == default(DateTime) ? null : Anniversary.ToString("yyyy-MM-dd"));
            foreach (string url in new[] { WebPage, BusinessHomePage, PersonalHomePage })
            {
                Line(card, "URL", Escape(url));
            }
            Line(card, "NOTE", Escape(Body));
            foreach (RDOUserProperty property in userProperties)
            {
                Line(card, "X-" + property.Name.Replace(' ', '-'), Escape(Convert.ToString(property.Value)));
            }
            card.Append("END:VCARD\r\n");
            return card.ToString();
        }

        private static void Address(StringBuilder card, string type, params string[] parts)
        {
            if (Array.Exists(parts, p => !string.IsNullOrEmpty(p)))
            {
                // The second part of an address, the extended address, is not kept.
                Line(card, "ADR;TYPE=" + type, Escape(parts[0]) + ";;" + Join(";", parts[1], parts[2], parts[3], parts[4], parts[5]));
            }
        }

        private static void Line(StringBuilder card, string name, string value)
        {
            if (!string.IsNullOrEmpty(value) && value.Trim(';', ' ').Length > 0)
            {
                card.Append(name).Append(':').Append(value).Append("\r\n");
            }
        }

        private static string Join(string separator, params string[] values)
        {
            return string.Join(separator, Array.ConvertAll(values, Escape));
        }

        private static string Escape(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
