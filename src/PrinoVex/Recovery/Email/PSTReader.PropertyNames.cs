/*
 * Turns a numeric property tag from a PST store into a readable label. A single static lookup,
 * GetPropertyName, masks the tag down to its low 16 bits and matches that value against a fixed
 * switch table. It writes the label through a ref parameter. It keeps no state, so other members
 * of the partial PSTReader class can call it at any point and in any order. A value not in the
 * table still gets a string, a hexadecimal form of the whole tag, and the boolean result tells the
 * caller whether the label came from the table or from that fallback.
 */
using System;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader
    {
        /// <summary>
        /// Every path assigns name, so whatever the caller passed in is always replaced; the ref
        /// works only as an output. The method returns true when the masked tag is one of the
        /// listed cases and false when it wrote the hexadecimal fallback. That lets a caller tell a
        /// known property from an unknown one without parsing the string. Labels are not unique:
        /// the entry-id cases 0x0FFF, 0x3A12 and 0x65E3 give "PrEntry ID", "Entry Id" and "Entry
        /// ID", which differ only in spelling and letter case, so a label cannot be mapped back to
        /// one tag.
        /// </summary>
        static bool GetPropertyName(Int32 tag, ref string name)
        {
            // Only the low 16 bits take part in the match; the upper half is dropped. For example
            // 0x7FFF0037 & 0xffff is 0x0037, which selects "Email Subject", exactly as 0x0037
            // alone would. A negative tag also works, since the mask clears the sign bit:
            // unchecked((int)0x80001000) masks to 0x1000, the plain-text body label. C# rejects
            // duplicate case constants at compile time, so a new entry must use a value not
            // already listed. The order of the cases has no effect on which one matches.
            switch (tag & 0xffff)
            {
                // Cases from 0x0002 to 0x007D label message envelope fields: importance, priority
                // and sensitivity, subject, and submit and report times. They also cover sender,
                // recipient and reply-to structures with their names, access methods and
                // addresses, conversation data and the raw header.
                case 0x0002: name = "PrAlternate Recipient Allowed"; break;
                case 0x0003: name = "Extended Attribute Table"; break;
                case 0x0017: name = "Importance Level"; break;
                case 0x001A: name = "IPM Class"; break;
                case 0x0023: name = "Global Delivery Report"; break;
                case 0x0026: name = "Priority"; break;
                case 0x0029: name = "Read Receipt"; break;
                case 0x002B: name = "Reassignment Prohibited"; break;
                case 0x002E: name = "Original Sensitivity"; break;
                case 0x0032: name = "Report Time"; break;
                case 0x0036: name = "Sensitivity"; break;
                case 0x0037: name = "Email Subject"; break;
                case 0x0039: name = "Submit date"; break;
                case 0x003B: name = "Sender Outlook Address"; break;//sender
                case 0x003F: name = "Outlook Recipient Structure"; break;
                case 0x0040: name = "Outlook Recipient Structure Name"; break;
                case 0x0041: name = "Sender Structure"; break;
                case 0x0042: name = "Sender Structure Name"; break;
                case 0x0043: name = "Second Outlook Recipient Structure"; break;
                case 0x0044: name = "Second Outlook Recipient Structure Name"; break;
                case 0x004F: name = "Reply-To Structure"; break;
                case 0x0050: name = "Reply-To Structure Name"; break;
                case 0x0051: name = "Outlook Name of Recipient"; break;//Name
                case 0x0052: name = "Second Outlook Name of Recipient"; break;//Name
                case 0x0057: name = "My Address In TO Field"; break;//to
                case 0x0058: name = "My Address In CC Field"; break;
                case 0x0059: name = "Message Addressed To Me"; break;
                case 0x0063: name = "Response Requested"; break;
                case 0x0064: name = "Sender Access Method"; break;//sender
                case 0x0065: name = "Sender Address"; break;
                case 0x0070: name = "Conversation Topic"; break;
                case 0x0071: name = "Conversation Index"; break;
                case 0x0072: name = "Original Display BCC"; break;
                case 0x0073: name = "Original Display CC "; break;//CC
                case 0x0074: name = "Original Display TO"; break;//to
                case 0x0075: name = "Recipient Access Method"; break;//to
                case 0x0076: name = "Recipient Address"; break;
                case 0x0077: name = "Second Recipient Access Method"; break;//cc to
                case 0x0078: name = "Second Recipient Address"; break;
                case 0x007D: name = "Email Header"; break;
                // 0x0C04 to 0x0C20 cover non-delivery report codes, reply and receipt requests,
                // and a second set of sender fields alongside the 0x0041 to 0x0065 sender group
                // above.
                case 0x0C04: name = "NDR Reason Code"; break;
                case 0x0C05: name = "NDR Diag Code"; break;
                case 0x0C06: name = "NonReceipt Notification Requested"; break;
                case 0x0C17: name = "Reply Requested"; break;
                case 0x0C19: name = "Second Sender Structure"; break;
                case 0x0C1A: name = "Second Sender Structure Name"; break;
                case 0x0C1D: name = "Second Sender Name"; break;
                case 0x0C1E: name = "Second Sender Access Method"; break;
                case 0x0C1F: name = "Second Sender Address"; break;
                case 0x0C20: name = "NDR Status Code"; break;
                // The 0x0E range labels per-message state: the delete-after-submit flag, the BCC,
                // CC and To address lists, the date, flags, message size, the sent-mail entry id,
                // the normalized subject, RTF sync state and attachment size.
                case 0x0E01: name = "Delete After Submit"; break;
                case 0x0E02: name = "BCC Addresses"; break;//bcc
                case 0x0E03: name = "CC Addresses"; break;//cc
                case 0x0E04: name = "Sent To Address"; break;//to
                case 0x0E06: name = "Date"; break;//date
                case 0x0E07: name = "Flags"; break;//flag
                case 0x0E08: name = "Message Size"; break;//message size
                case 0x0E0A: name = "Sent Mail EntryID"; break;
                case 0x0E1D: name = "PrNormalized Subject"; break;
                case 0x0E1F: name = "Compressed RTF In Sync"; break;
                case 0x0E20: name = "Attachment Size"; break;
                // 0x0FF9 here and 0x300B further down share this label, so a caller that sees only
                // the string cannot tell which of the two tags produced it.
                case 0x0FF9: name = "Binary Record Header"; break;
                case 0x0FFE: name = "Pr Object Type"; break;
                case 0x0FFF: name = "PrEntry ID"; break;
                // The 0x10xx block separates the body forms: plain text at 0x1000, the compressed
                // RTF body with its CRC, character count, tag and whitespace counts, and HTML at
                // 0x1013. Message-id, in-reply-to and return-path headers follow.
                case 0x1000: name = "Plain Text Email Body"; break;//body
                case 0x1001: name = "Report Text"; break;
                case 0x1006: name = "RTF Sync Body CRC"; break;
                case 0x1007: name = "RTF Sync Body Character Count"; break;
                case 0x1008: name = "RTF Sync Body Tag"; break;
                case 0x1009: name = "RTF Compressed Body"; break;
                case 0x1010: name = "RTF Whitespace Prefix Count"; break;
                case 0x1011: name = "RTF Whitespace Tailing Count"; break;
                case 0x1013: name = "HTML Email Body"; break;//marked as html
                case 0x1035: name = "Message ID"; break;
                case 0x1042: name = "In-Reply-To / Parent Message ID"; break;
                case 0x1046: name = "Return Path"; break;
                // 0x3001 to 0x300B label general fields such as a name, address type and address,
                // comment, and creation and modification dates.
                case 0x3001: name = "Folder Name"; break;
                case 0x3002: name = "Address Type"; break;
                case 0x3003: name = "Contact Address / Email Address"; break;
                case 0x3004: name = "Comment"; break;
                case 0x3007: name = "Creation Date"; break;
                case 0x3008: name = "Modification Date"; break;
                case 0x300B: name = "Binary Record Header"; break;
                // 0x35DF to 0x35E7 label references to special folders. The 0x36xx entries after
                // them are folder counters and flags, such as total and unread email counts and
                // whether subfolders exist.
                case 0x35DF: name = "Valid Folder Mask"; break;
                case 0x35E0: name = "Reference To \"Top Of Personal\" Folder"; break;
                case 0x35E2: name = "Reference To \"Default Outbox\""; break;
                case 0x35E3: name = "Reference To \"Deleted Items\""; break;
                case 0x35E4: name = "Reference To \"Sent Items\""; break;
                case 0x35E5: name = "Reference To \"User Views\""; break;
                case 0x35E6: name = "Reference To \"Common Views\""; break;
                case 0x35E7: name = "Reference To \"Search Root\""; break;
                case 0x3602: name = "No Of Emails In Folder"; break;
                case 0x3603: name = "No Of Unread Emails In Folder"; break;
                case 0x360A: name = "Has Subfolders"; break;
                case 0x3613: name = "Folder Content Description"; break;
                case 0x3617: name = "Associate Content Count"; break;
                // The 0x37xx block describes attachments: the binary data, short and long
                // filenames, method, position, and MIME encoding and sequence. 0x3900 after it
                // labels the display type.
                case 0x3701: name = "Binary Data Attachment"; break;//attachment
                case 0x3704: name = "Attachment Filename"; break;//attachment name
                case 0x3705: name = "Attachement Method"; break;
                case 0x3707: name = "Attachment Filename Long"; break;//attach name
                case 0x370B: name = "Attachment Position"; break;
                case 0x370E: name = "Attachment MIME Encoding"; break;
                case 0x3710: name = "Attachment MIME Sequence"; break;
                case 0x3900: name = "PrDisplay Type"; break;
                // 0x3A00 to 0x3A71 hold contact card fields: names, telephone and fax numbers,
                // business, home and other postal addresses, personal details and mail encoding.
                // Gaps in this run, such as 0x3A04, 0x3A31 to 0x3A3F or 0x3A52 to 0x3A56, have no
                // case and fall through to the hexadecimal default.
                case 0x3A00: name = "Contact Account Name"; break;
                case 0x3A01: name = "Contact Alternate Recipient"; break;
                case 0x3A02: name = "Callback Telephone"; break;
                case 0x3A03: name = "Message Conversion Prohibited"; break;
                case 0x3A05: name = "Suffix"; break;
                case 0x3A06: name = "First Name"; break;
                case 0x3A07: name = "Government ID Number"; break;
                case 0x3A08: name = "Business Telephone"; break;
                case 0x3A09: name = "Home Telephone"; break;
                case 0x3A0A: name = "Initials"; break;
                case 0x3A0B: name = "Keywords"; break;
                case 0x3A0C: name = "Language"; break;
                case 0x3A0D: name = "Location"; break;
                case 0x3A0E: name = "Permission"; break;
                case 0x3A0F: name = "MHS Common Name"; break;
                case 0x3A10: name = "Organizational ID"; break;
                case 0x3A11: name = "Surname"; break;
                case 0x3A12: name = "Entry Id"; break;
                case 0x3A13: name = "Display Name"; break;
                case 0x3A14: name = "Search Key"; break;
                case 0x3A15: name = "Postal Address"; break;
                case 0x3A16: name = "Company Name"; break;
                case 0x3A17: name = "Job Title"; break;
                case 0x3A18: name = "Department"; break;
                case 0x3A19: name = "Office Location"; break;
                case 0x3A1A: name = "Primary Telephone"; break;
                case 0x3A1B: name = "Business Phone2"; break;
                case 0x3A1C: name = "Mobile Phone"; break;
                case 0x3A1D: name = "Radio Phone"; break;
                case 0x3A1E: name = "Car Phone"; break;
                case 0x3A1F: name = "Other Phone"; break;
                case 0x3A20: name = "Transmittable Display Name"; break;
                case 0x3A21: name = "Pager Phone"; break;
                case 0x3A22: name = "User Certificate"; break;
                case 0x3A23: name = "Primary Fax"; break;
                case 0x3A24: name = "Business Fax"; break;
                case 0x3A25: name = "Home Fax"; break;
                case 0x3A26: name = "Business Country"; break;
                case 0x3A27: name = "Business City"; break;
                case 0x3A28: name = "Business State"; break;
                case 0x3A29: name = "Business Street"; break;
                case 0x3A2A: name = "Business Postal Code"; break;
                case 0x3A2B: name = "Business PO Box"; break;
                case 0x3A2C: name = "Telex Number"; break;
                case 0x3A2D: name = "ISDN Number"; break;
                case 0x3A2E: name = "Assistant Phone"; break;
                case 0x3A2F: name = "Home Phone2"; break;
                case 0x3A30: name = "Assistant Name"; break;
                case 0x3A40: name = "Can Receive Rich Text"; break;
                case 0x3A41: name = "Anniversary"; break;
                case 0x3A42: name = "Birthday"; break;
                case 0x3A43: name = "Hobbies"; break;
                case 0x3A44: name = "Middle Name"; break;
                case 0x3A45: name = "Title"; break;
                case 0x3A46: name = "Profession"; break;
                case 0x3A47: name = "Preferred By Name"; break;
                case 0x3A48: name = "Spouse Name"; break;
                case 0x3A49: name = "Computer Network Name"; break;
                case 0x3A4A: name = "Customer ID"; break;
                case 0x3A4B: name = "TTY/TDD Phone"; break;
                case 0x3A4C: name = "Ftp Site"; break;
                case 0x3A4D: name = "Gender"; break;
                case 0x3A4E: name = "Manager Name"; break;
                case 0x3A4F: name = "Nickname"; break;
                case 0x3A50: name = "Personal Home Page"; break;
                case 0x3A51: name = "Business Home Page"; break;
                case 0x3A57: name = "Company Main Phone"; break;
                case 0x3A58: name = "childrens Names"; break;
                case 0x3A59: name = "Home City"; break;
                case 0x3A5A: name = "Home Country"; break;
                case 0x3A5B: name = "Home Postal Code"; break;
                case 0x3A5C: name = "Home State"; break;
                case 0x3A5D: name = "Home Street"; break;
                case 0x3A5E: name = "Home Post Office Box"; break;
                case 0x3A5F: name = "Other City"; break;
                case 0x3A60: name = "Other Country"; break;
                case 0x3A61: name = "Other Postal Code"; break;
                case 0x3A62: name = "Other State"; break;
                case 0x3A63: name = "Other Street"; break;
                case 0x3A64: name = "Other Post Office Box"; break;
                case 0x3A71: name = "PrSend Internet Encoding"; break;
                // 0x3FDE and 0x3FFD label two code page values. 0x65E3 to 0x7C07 cover an entry
                // id, an attachment id, a password checksum, secure HTML and text bodies, and the
                // top-of-folders record.
                case 0x3FDE: name = "Internet Code Page"; break;
                case 0x3FFD: name = "Message Code Page"; break;
                case 0x65E3: name = "Entry ID";break;
                case 0x67F2: name = "Attachment ID2 Value"; break;
                case 0x67FF: name = "Password Checksum"; break;
                case 0x6F02: name = "Secure HTML Body"; break;
                case 0x6F04: name = "Secure Text Body"; break;
                case 0x7C07: name = "Top Of Folders RecID"; break;
                // From 0x8001 on, the table labels reminder and side-effect flags and contact
                // extras. These include the full name, home, business and other addresses, web
                // page, phonetic name parts, name-ordering variants and work address parts. Four
                // user fields, an IM address and three email address slots follow.
                case 0x8001: name = "Remider Set";break;
                case 0x8003: name = "Side Effects";break;
                case 0x8005: name = "Full Name";break;
                case 0x801A: name = "Home Address";break;
                case 0x801B: name = "Business Address";break;
                case 0x801C: name = "Other Address";break;
                case 0x802B: name = "Webpage"; break;
                case 0x802C: name = "Yomi First Name"; break;
                case 0x802D: name = "Yomi Last Name"; break;
                case 0x802E: name = "Yomi Company Name"; break;
                case 0x8030: name = "Last First No Space"; break;
                case 0x8031: name = "Last First Space Only"; break;
                case 0x8032: name = "Company Last First No Space"; break;
                case 0x8033: name = "Company Last First Space Only"; break;
                case 0x8034: name = "Last First No Space Company"; break;
                case 0x8035: name = "Last First Space Only Company"; break;
                case 0x8036: name = "Last First And Suffix"; break;
                case 0x8045: name = "Work Street"; break;
                case 0x8046: name = "Work City"; break;
                case 0x8047: name = "Work State"; break;
                case 0x8048: name = "Work Postal Code"; break;
                case 0x8049: name = "Work Country"; break;
                case 0x804A: name = "Work Post Office Box"; break;
                case 0x804F: name = "User Field 1"; break;
                case 0x8050: name = "User Field 2"; break;
                case 0x8051: name = "User Field 3"; break;
                case 0x8052: name = "User Field 4"; break;
                case 0x8062: name = "IM Address"; break;
                // The three email slots sit 0x10 apart: 0x8082, 0x8092 and 0x80A2 are the
                // transports of slots 1, 2 and 3. Each slot's address, description and record
                // follow at +1, +2 and +3, so 0x80A4 is the description of slot 3.
                case 0x8082: name = "Email Address 1 Transport"; break;
                case 0x8083: name = "Email Address 1 Address"; break;
                case 0x8084: name = "Email Address 1 Description"; break;
                case 0x8085: name = "Email Address 1 Record"; break;
                case 0x8092: name = "Email Address 2 Transport"; break;
                case 0x8093: name = "Email Address 2 Address"; break;
                case 0x8094: name = "Email Address 2 Description"; break;
                case 0x8095: name = "Email Address 2 Record"; break;
                case 0x80A2: name = "Email Address 3 Transport"; break;
                case 0x80A3: name = "Email Address 3 Address"; break;
                case 0x80A4: name = "Email Address 3 Description"; break;
                case 0x80A5: name = "Email Address 3 Record"; break;
                case 0x80D8: name = "Internet Free"; break;
                // 0x8205 to 0x8560 cover calendar items: busy status, location, start and end,
                // label, and all-day and recurrence settings. They also cover time zone, reminder
                // timing, sound and alarm, follow-up, mileage, billing and a version value.
                case 0x8205: name = "Appointment Shows As"; break;
                case 0x8208: name = "Appointment Location"; break;
                case 0x820D: name = "Appointment Start"; break;
                case 0x820E: name = "Appointment End"; break;
                case 0x8214: name = "Label For Appointment"; break;
                case 0x8215: name = "All Day Appointment"; break;
                case 0x8216: name = "Appointment Recurrence"; break;
                case 0x8223: name = "Appointment Is Recurring"; break;
                case 0x8231: name = "Appointment Recurrence type"; break;
                case 0x8232: name = "Appointment Recurrence Description"; break;
                case 0x8234: name = "Time Zone"; break;
                case 0x8235: name = "Recurrence Start Time"; break;
                case 0x8236: name = "Recurrence End Time"; break;
                case 0x8501: name = "Reminder Minutes Before Appointment Start"; break;
                case 0x8503: name = "Reminder Alarm"; break;
                case 0x8516: name = "Common Time Start"; break;
                case 0x8517: name = "Common Time End"; break;
                case 0x851F: name = "Play Reminder Sound Filename"; break;
                case 0x8530: name = "FollowUp"; break;
                case 0x8534: name = "Mileage"; break;
                case 0x8535: name = "Billing Information"; break;
                case 0x8554: name = "Outlook Version"; break;
                case 0x8560: name = "Appointment Reminder Time"; break;
                // The journal block ends the table. 0x8700 and 0x8712 both stand for a journal
                // entry type, and the "(Duplicate)" suffix keeps the two labels distinct strings.
                case 0x8700: name = "Journal Entry Type"; break;
                case 0x8706: name = "Start Time stamp"; break;
                case 0x8708: name = "End Time stamp"; break;
                case 0x8712: name = "Journal Entry Type(Duplicate)"; break;

                // Any masked value not listed lands here. The fallback formats the whole tag, not
                // the masked value, in lowercase hexadecimal without leading zeros. So 0x00AB1234
                // masks to the unlisted 0x1234 and yields "0xab1234", while 0x1234 alone yields
                // "0x1234". A negative tag prints in two's-complement form, so -1 becomes
                // "0xffffffff". The upper bits affect this string but not the table match. Two
                // tags with the same low half therefore get the same label when listed, but
                // different strings when not.
                default:
                    {
                        name = "0x"+tag.ToString("x"); return false;
                    }

            }
            // Reached only through a case's break, after name holds a table label; the default
            // path has already returned false.
            return true;
        }
    }
}
