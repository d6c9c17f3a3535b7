/*
 * Turns rows of a recovered-contacts DataTable into Outlook contact items through the Redemption
 * library, writes the same table to CSV, and drives the open, read and export cycle of the PST
 * reader. Read is the entry point. It calls Open, which first calls Close, and then runs the
 * parsing and recovery steps in a fixed order, stopping at the first step that returns false. The
 * file stream, binary reader, stored path and file length are instance state that Open sets and
 * Close clears. export picks the PST, CSV or vCard writer from a numeric choice. Open, Close,
 * Read, export, the CSV export and the two block readers catch exceptions, log them through
 * m_objLogFile and return false.
 */
using PrinoVex.Recovery.Email;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using log4net;
using System.Runtime.CompilerServices;
using PrinoVex.Email;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Represents a PST Reader which read the PST file.
    /// </summary>
    public partial class PSTReader
    {
        /// <summary>
        /// Fills objCItem from one DataRow. It walks every column of _tblContacts and, for each
        /// non-empty cell, assigns the Redemption contact property that the column name selects;
        /// columns with no case of their own become text user properties. Each column runs in its
        /// own try block, so a bad value is logged and the loop goes on to the next column. It
        /// returns false only when an argument is null or the table has no columns; once those
        /// checks pass it returns true, even if some columns failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool createContactItem(DataRow objCList, Redemption.RDOContactItem objCItem)
        {
            // Numbers the columns whose names carry the recovered-field prefix. It starts at 1 on
            // each call, so every contact gets its own Recovered Field 1, 2 and so on.
            int iCustomFieldCounter = 1;
            string strTempColName = string.Empty;
            string strValue = string.Empty;

            // With zero columns there is nothing to copy, so the method returns false and leaves
            // objCItem untouched.
            if (objCList == null || objCItem == null || _tblContacts.Columns.Count <= 0)
                return false;

            // Column names come from _tblContacts and are then used to index objCList. If the
            // row's own table lacks a column of that name, the indexer throws, and the catch at
            // the bottom of the loop logs it and moves to the next column.
            foreach (DataColumn dc in _tblContacts.Columns)
            {
                try
                {
                    strTempColName = dc.ColumnName;
                    // ToString on a DBNull cell gives an empty string, so null cells and blank
                    // text are both skipped here. The matching property keeps whatever value
                    // objCItem already holds.
                    if (objCList[strTempColName].ToString() == null || objCList[strTempColName].ToString() == string.Empty)
                        continue;

                    // Matching is ordinal and case-sensitive. A column called "first name" falls
                    // through to the default branch and is stored as a user property instead of
                    // setting FirstName.
                    switch (strTempColName)
                    {
                        case "Anniversary":
                            {
                                strValue = objCList["Anniversary"].ToString();
                                if (strValue != null && strValue != string.Empty)
                                {
                                    // DateTime.Parse reads the text using the current culture.
                                    // Text it cannot read throws FormatException, which the
                                    // per-column catch logs, and Anniversary stays unset.
                                    objCItem.Anniversary = DateTime.Parse(strValue);
                                }
                            }
                            break;
                        case "Assistant Name":
                            objCItem.AssistantName = objCList["Assistant Name"].ToString();
                            break;
                        case "Assistant Phone":
                            objCItem.AssistantTelephoneNumber = objCList["Assistant Phone"].ToString();
                            break;
                        case "Billing Information":
                            objCItem.BillingInformation = objCList["Billing Information"].ToString();
                            break;
                        case "Birthday":
                            {
                                strValue = objCList["Birthday"].ToString();
                                if (strValue != null && strValue != string.Empty)
                                {
                                    // Parsed the same way as Anniversary, so an unreadable date
                                    // only skips this column.
                                    objCItem.Birthday = DateTime.Parse(strValue);
                                }
                            }
                            break;
                        // The column name and the property differ here: the plain text body column
                        // fills Body.
                        case "Plain Text Email Body":
                            objCItem.Body = objCList["Plain Text Email Body"].ToString();
                            break;
                        case "Business Phone2":
                            objCItem.Business2TelephoneNumber = objCList["Business Phone2"].ToString();
                            break;
                        case "Business Address":
                            objCItem.BusinessAddress = objCList["Business Address"].ToString();
                            break;
                        case "Business City":
                            objCItem.BusinessAddressCity = objCList["Business City"].ToString();
                            break;
                        case "Business Country":
                            objCItem.BusinessAddressCountry = objCList["Business Country"].ToString();
                            break;
                        case "Business Postal Code":
                            objCItem.BusinessAddressPostalCode = objCList["Business Postal Code"].ToString();
                            break;
                        case "Business PO Box":
                            objCItem.BusinessAddressPostOfficeBox = objCList["Business PO Box"].ToString();
                            break;
                        case "Business State":
                            objCItem.BusinessAddressState = objCList["Business State"].ToString();
                            break;
                        case "Business Street":
                            objCItem.BusinessAddressStreet = objCList["Business Street"].ToString();
                            break;
                        case "Business Fax":
                            objCItem.BusinessFaxNumber = objCList["Business Fax"].ToString();
                            break;
                        case "Business Home Page":
                            objCItem.BusinessHomePage = objCList["Business Home Page"].ToString();
                            break;
                        case "Business Telephone":
                            objCItem.BusinessTelephoneNumber = objCList["Business Telephone"].ToString();
                            break;
                        case "Callback Telephone":
                            objCItem.CallbackTelephoneNumber = objCList["Callback Telephone"].ToString();
                            break;
                        case "Car Phone":
                            objCItem.CarTelephoneNumber = objCList["Car Phone"].ToString();
                            break;
                        // The lower-case "childrens" must match the column name exactly for the
                        // value to reach Children.
                        case "childrens Names":
                            objCItem.Children = objCList["childrens Names"].ToString();
                            break;
                        case "Company Main Phone":
                            objCItem.CompanyMainTelephoneNumber = objCList["Company Main Phone"].ToString();
                            break;
                        case "Company Name":
                            objCItem.CompanyName = objCList["Company Name"].ToString();
                            break;
                        case "Computer Network Name":
                            objCItem.ComputerNetworkName = objCList["Computer Network Name"].ToString();
                            break;
                        case "Contact Account Name":
                            // "Contact Account Name" fills the ContactAccount property.
                            objCItem.ContactAccount = objCList["Contact Account Name"].ToString();
                            break;
                        case "Conversation Index":
                            objCItem.ConversationIndex = objCList["Conversation Index"].ToString();
                            break;
                        case "Conversation Topic":
                            objCItem.ConversationTopic = objCList["Conversation Topic"].ToString();
                            break;
                        case "Customer ID":
                            objCItem.CustomerID = objCList["Customer ID"].ToString();
                            break;
                        case "Department":
                            objCItem.Department = objCList["Department"].ToString();
                            break;
                        case "Email Address 1 Address":
                            objCItem.Email1Address = objCList["Email Address 1 Address"].ToString();
                            break;
                        case "Email Address 1 Transport":
                            objCItem.Email1AddressType = objCList["Email Address 1 Transport"].ToString();
                            break;
                        case "Email Address 1 Description":
                            objCItem.Email1DisplayName = objCList["Email Address 1 Description"].ToString();
                            break;
                        case "Email Address 2 Address":
                            objCItem.Email2Address = objCList["Email Address 2 Address"].ToString();
                            break;
                        case "Email Address 2 Transport":
                            objCItem.Email2AddressType = objCList["Email Address 2 Transport"].ToString();
                            break;
                        case "Email Address 2 Description":
                            objCItem.Email2DisplayName = objCList["Email Address 2 Description"].ToString();
                            break;
                        case "Email Address 3 Address":
                            objCItem.Email3Address = objCList["Email Address 3 Address"].ToString();
                            break;
                        case "Email Address 3 Transport":
                            objCItem.Email3AddressType = objCList["Email Address 3 Transport"].ToString();
                            break;
                        case "Email Address 3 Description":
                            objCItem.Email3DisplayName = objCList["Email Address 3 Description"].ToString();
                            break;
                        case "First Name":
                            objCItem.FirstName = objCList["First Name"].ToString();
                            break;
                        case "FollowUp":
                            // The FollowUp column text is copied into FlagRequest unchanged.
                            objCItem.FlagRequest = objCList["FollowUp"].ToString();
                            break;
                        case "Ftp Site":
                            objCItem.FTPSite = objCList["Ftp Site"].ToString();
                            break;
                        case "Full Name":
                            objCItem.FullName = objCList["Full Name"].ToString();
                            // FileAs gets the same text as FullName. No other case in this switch
                            // sets FileAs, so the contact is filed under its full name or not
                            // given a FileAs at all.
                            objCItem.FileAs = objCList["Full Name"].ToString();
                            break;
                        case "Gender":
                            // The text is parsed as an integer. 1 gives olFemale, 2 gives olMale,
                            // and any other number, for example "0" or "7", gives olUnspecified.
                            // Non-numeric text such as "F" throws FormatException and is logged,
                            // leaving Gender unchanged. The text is parsed a second time only when
                            // the first result is not 1.
                            objCItem.Gender = int.Parse(objCList["Gender"].ToString()) == 1 ? Redemption.rdoGender.olFemale : (int.Parse(objCList["Gender"].ToString()) == 2 ? Redemption.rdoGender.olMale : Redemption.rdoGender.olUnspecified);
                            break;
                        case "Government ID Number":
                            objCItem.GovernmentIDNumber = objCList["Government ID Number"].ToString();
                            break;
                        case "Hobbies":
                            objCItem.Hobby = objCList["Hobbies"].ToString();
                            break;
                        case "Home Phone2":
                            objCItem.Home2TelephoneNumber = objCList["Home Phone2"].ToString();
                            break;
                        case "Home Address":
                            objCItem.HomeAddress = objCList["Home Address"].ToString();
                            break;
                        case "Home City":
                            objCItem.HomeAddressCity = objCList["Home City"].ToString();
                            break;
                        case "Home Country":
                            objCItem.HomeAddressCountry = objCList["Home Country"].ToString();
                            break;
                        case "Home Postal Code":
                            objCItem.HomeAddressPostalCode = objCList["Home Postal Code"].ToString();
                            break;
                        case "Home Post Office Box":
                            objCItem.HomeAddressPostOfficeBox = objCList["Home Post Office Box"].ToString();
                            break;
                        case "Home State":
                            objCItem.HomeAddressState = objCList["Home State"].ToString();
                            break;
                        case "Home Street":
                            objCItem.HomeAddressStreet = objCList["Home Street"].ToString();
                            break;
                        case "Home Fax":
                            objCItem.HomeFaxNumber = objCList["Home Fax"].ToString();
                            break;
                        case "Home Telephone":
                            objCItem.HomeTelephoneNumber = objCList["Home Telephone"].ToString();
                            break;
                        case "IM Address":
                            objCItem.IMAddress = objCList["IM Address"].ToString();
                            break;
                        case "Importance Level":
                            {
                                // Only 0, 1 and 2 are copied. Any other number, for example 5, is
                                // dropped without logging, while non-numeric text throws and is
                                // logged by the per-column catch.
                                int iLevel = int.Parse(objCList["Importance Level"].ToString());
                                if (iLevel == 2 || iLevel == 1 || iLevel == 0)
                                    objCItem.Importance = iLevel;
                            }
                            break;
                        case "Initials":
                            objCItem.Initials = objCList["Initials"].ToString();
                            break;
                        case "Internet Free":
                            objCItem.InternetFreeBusyAddress = objCList["Internet Free"].ToString();
                            break;
                        case "ISDN Number":
                            objCItem.ISDNNumber = objCList["ISDN Number"].ToString();
                            break;
                        case "Job Title":
                            objCItem.JobTitle = objCList["Job Title"].ToString();
                            break;
                        case "Language":
                            objCItem.Language = objCList["Language"].ToString();
                            break;
                        // The Surname column fills LastName.
                        case "Surname":
                            objCItem.LastName = objCList["Surname"].ToString();
                            break;
                        case "Manager Name":
                            objCItem.ManagerName = objCList["Manager Name"].ToString();
                            break;
                        case "Middle Name":
                            objCItem.MiddleName = objCList["Middle Name"].ToString();
                            break;
                        case "Mileage":
                            objCItem.Mileage = objCList["Mileage"].ToString();
                            break;
                        case "Mobile Phone":
                            objCItem.MobileTelephoneNumber = objCList["Mobile Phone"].ToString();
                            break;
                        case "Nickname":
                            objCItem.NickName = objCList["Nickname"].ToString();
                            break;
                        case "Office Location":
                            objCItem.OfficeLocation = objCList["Office Location"].ToString();
                            break;
                        case "Organizational ID":
                            objCItem.OrganizationalIDNumber = objCList["Organizational ID"].ToString();
                            break;
                        case "Other Address":
                            objCItem.OtherAddress = objCList["Other Address"].ToString();
                            break;
                        case "Other City":
                            objCItem.OtherAddressCity = objCList["Other City"].ToString();
                            break;
                        case "Other Country":
                            objCItem.OtherAddressCountry = objCList["Other Country"].ToString();
                            break;
                        case "Other Postal Code":
                            objCItem.OtherAddressPostalCode = objCList["Other Postal Code"].ToString();
                            break;
                        case "Other Post Office Box":
                            objCItem.OtherAddressPostOfficeBox = objCList["Other Post Office Box"].ToString();
                            break;
                        case "Other State":
                            objCItem.OtherAddressState = objCList["Other State"].ToString();
                            break;
                        case "Other Street":
                            objCItem.OtherAddressStreet = objCList["Other Street"].ToString();
                            break;
                        case "Primary Fax":
                            // The column name and the property differ here: "Primary Fax" fills
                            // OtherFaxNumber.
                            objCItem.OtherFaxNumber = objCList["Primary Fax"].ToString();
                            break;
                        case "Other Phone":
                            objCItem.OtherTelephoneNumber = objCList["Other Phone"].ToString();
                            break;
                        case "Pager Phone":
                            objCItem.PagerNumber = objCList["Pager Phone"].ToString();
                            break;
                        case "Personal Home Page":
                            objCItem.PersonalHomePage = objCList["Personal Home Page"].ToString();
                            break;
                        case "Primary Telephone":
                            objCItem.PrimaryTelephoneNumber = objCList["Primary Telephone"].ToString();
                            break;
                        case "Profession":
                            objCItem.Profession = objCList["Profession"].ToString();
                            break;
                        case "Radio Phone":
                            objCItem.RadioTelephoneNumber = objCList["Radio Phone"].ToString();
                            break;
                        case "Reassignment Prohibited":
                            // Only the exact text "1" sets true. "0", "True" or any other
                            // non-empty text sets false.
                            objCItem.RecipientReassignmentProhibited = objCList["Reassignment Prohibited"].ToString() == "1" ? true : false;
                            break;
                        case "Preferred By Name":
                            // "Preferred By Name" fills ReferredBy.
                            objCItem.ReferredBy = objCList["Preferred By Name"].ToString();
                            break;
                        case "Sensitivity":
                            {
                                // Values 0 through 3 are copied. Other numbers are ignored
                                // silently, and non-numeric text is logged as an exception.
                                int iSensitivity = int.Parse(objCList["Sensitivity"].ToString());
                                if (iSensitivity == 3 || iSensitivity == 0 || iSensitivity == 1 || iSensitivity == 2)
                                    objCItem.Sensitivity = iSensitivity;
                            }
                            break;
                        case "Spouse Name":
                            objCItem.Spouse = objCList["Spouse Name"].ToString();
                            break;
                        case "Email Subject":
                            objCItem.Subject = objCList["Email Subject"].ToString();
                            break;
                        case "Suffix":
                            objCItem.Suffix = objCList["Suffix"].ToString();
                            break;
                        case "Telex Number":
                            objCItem.TelexNumber = objCList["Telex Number"].ToString();
                            break;
                        case "Title":
                            objCItem.Title = objCList["Title"].ToString();
                            break;
                        case "TTY/TDD Phone":
                            objCItem.TTYTDDTelephoneNumber = objCList["TTY/TDD Phone"].ToString();
                            break;
                        case "User Field 1":
                            objCItem.User1 = objCList["User Field 1"].ToString();
                            break;
                        case "User Field 2":
                            objCItem.User2 = objCList["User Field 2"].ToString();
                            break;
                        case "User Field 3":
                            objCItem.User3 = objCList["User Field 3"].ToString();
                            break;
                        case "User Field 4":
                            objCItem.User4 = objCList["User Field 4"].ToString();
                            break;
                        case "User Certificate":
                            objCItem.UserCertificate = objCList["User Certificate"].ToString();
                            break;
                        case "Webpage":
                            objCItem.WebPage = objCList["Webpage"].ToString();
                            break;
                        case "Yomi Company Name":
                            objCItem.YomiCompanyName = objCList["Yomi Company Name"].ToString();
                            break;
                        case "Yomi First Name":
                            objCItem.YomiFirstName = objCList["Yomi First Name"].ToString();
                            break;
                        case "Yomi Last Name":
                            objCItem.YomiLastName = objCList["Yomi Last Name"].ToString();
                            break;
                        default:
                            // Any column name without its own case lands here and, after the
                            // filters below, is written to the contact as a text user property.
                            // Exceptions inside this branch are caught and logged by its own
                            // catch, so they do not reach the outer per-column catch.
                            try
                            {
                                try
                                {
                                    // A column whose name is a whole number, such as "3", is
                                    // skipped: when int.Parse succeeds, the break runs. A
                                    // non-numeric name throws, and control falls through to the
                                    // checks below.
                                    int.Parse(strTempColName);
                                    break;
                                }
                                catch (System.Exception)
                                {
                                }//Doing so because temporarily "0 - 9" column name were coming.

                                if (objCList[strTempColName].ToString() == null || objCList[strTempColName].ToString() == string.Empty)
                                    break;
                                try
                                {
                                    // A value that parses as an integer, for example "42" or "-1",
                                    // is skipped, so numeric values in unnamed columns are not
                                    // stored. Text such as "42a" or "3.5" makes int.Parse throw,
                                    // and the value goes on to be stored.
                                    int.Parse(objCList[strTempColName].ToString());
                                    break;
                                }
                                catch (System.Exception)
                                { }/*Doing so because temporarily "0" value for column was coming.*/

                                // Columns with this prefix are not stored under their own name.
                                // They are renamed to "Recovered Field " plus the counter, so two
                                // such columns in one row become "Recovered Field 1" and
                                // "Recovered Field 2".
                                if (strTempColName.StartsWith("#PrinoVex_Recovered_Field_#"))
                                {
                                    string strKey = "";
                                    strKey = "Recovered Field " + iCustomFieldCounter.ToString();
                                    // The counter is raised before Add runs, so a failed Add still
                                    // uses up its number and the next prefixed column gets the
                                    // following one.
                                    ++iCustomFieldCounter;
                                    Redemption.IRDOUserProperties uP = objCItem.UserProperties;
                                    // The property is created as olText, and the next line sets
                                    // its Value to the cell's text. If the returned object is not
                                    // an RDOUserProperty, the cast gives null and the Value
                                    // assignment throws into the catch below.
                                    Redemption.RDOUserProperty rUSerProperty = uP.Add(strKey, Redemption.rdoUserPropertyType.olText, null, Redemption.rdoUserPropertyType.olText) as Redemption.RDOUserProperty;
                                    rUSerProperty.Value = objCList[strTempColName].ToString();
                                }
                                else
                                {
                                    Redemption.IRDOUserProperties uP = objCItem.UserProperties;
                                    // Other names are kept as the property name, so the column
                                    // header appears on the contact as a custom field with that
                                    // exact name.
                                    Redemption.RDOUserProperty rUSerProperty = uP.Add(strTempColName, Redemption.rdoUserPropertyType.olText, null, Redemption.rdoUserPropertyType.olText) as Redemption.RDOUserProperty;
                                    rUSerProperty.Value = objCList[strTempColName].ToString();
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Logged at Fatal level, yet only this column is lost and the loop
                                // continues.
                                m_objLogFile.Fatal("createContactItem1: Exception writing custom fields; Exception: " + ex.Message);
                                break;
                            }
                        // These names have cases that do nothing. Their columns are neither mapped
                        // to a contact property nor turned into user properties by the default
                        // branch.
                        case "Flags":
                        case "Folder Name":
                        case "Sender Structure Name":
                        case "Sender Access Method":
                        case "Sender Address":
                        case "Second Sender Structure Name":
                        case "Second Sender Access Method":
                        case "Second Sender Address":
                        case "Creation Date":
                        case "Modification Date":
                        case "IPM Class":
                        case "Submit date":
                        case "Date":
                        case "Message Size":
                        case "Global Delivery Report":
                        case "Priority":
                        case "Read Receipt":
                        case "Response Requested":
                        case "Reply Requested":
                        case "Delete After Submit":
                        case "Reminder Alarm":
                        case "Outlook Version":
                        case "Reminder Minutes Before Appointment Start":
                        case "Work City":
                        case "Work State":
                        case "Work Postal Code":
                        case "Work Country":
                        case "Work Post Office Box":
                        case "Postal Address":
                        case "Internet Code Page":
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    // This catch sits inside the foreach, so a failing column costs only that
                    // column and the remaining columns are still copied.
                    m_objLogFile.Fatal("createContactItem1: Exception creating contact item; Exception: " + ex.Message);
                }
            }
            // Reached after every column has been tried, however many failed; the contact item is
            // not saved in this method.
            return true;
        }

        /// <summary>
        /// Writes the whole _tblContacts table to strDestPath through exportDataTableToCSV, passing
        /// null as its third argument, and returns that call's result. An exception is logged with
        /// the destination path and turned into false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool exportAsCSV(string strDestPath)
        {
            try
            {
                if (exportDataTableToCSV(_tblContacts, strDestPath, null))
                    return true;
                else
                    return false;
            }
            catch (System.Exception e)
            {
                m_objLogFile.Fatal("exportAsCSV: Exception exporting file : " + strDestPath + "; Exception 3: "
                    + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes the block that objBPref refers to into objCompBlock and extracts its property
        /// data. Three steps run in order: decryptNodePage, readPageMetaData, then
        /// extractDataFromPropertyRecord. The first one that returns false ends the method with
        /// false, and the later steps do not run. itemClass and objCompBlock are passed by
        /// reference, so the caller sees whatever the helpers write into them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressibleBCBlock(ref int itemClass, ref FileOffsetEntry objBPref,
            ref DescriptorEntry.Properties objCompBlock)
        {
            try
            {
                // A new empty list replaces any pages left in objCompBlock from a block handled
                // earlier, before decryptNodePage runs.
                objCompBlock.heapPages = new System.Collections.ArrayList();
                if (!decryptNodePage(1, objBPref, ref objCompBlock))
                {
                    return false;
                }
                // recordCount is 0 while readPageMetaData runs. It is raised by one after that
                // step returns true, so extractDataFromPropertyRecord sees one more than
                // readPageMetaData left.
                objCompBlock.recordCount = 0;
                // heapPageMaps is likewise replaced with an empty list before readPageMetaData
                // runs.
                objCompBlock.heapPageMaps = new System.Collections.ArrayList();
                if (!readPageMetaData(0, ref objCompBlock))
                {
                    return false;
                }
                objCompBlock.recordCount = objCompBlock.recordCount + 1;
                if (!extractDataFromPropertyRecord(ref itemClass, ref objCompBlock))
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                // The log line identifies the failing block by objBPref.DataBlockOffset.
                PSTReader.m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)="
                        + objBPref.DataBlockOffset.ToString() + "; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the same three steps as readCompressibleBCBlock, in the same order and with the
        /// same arguments, and differs only in its log text. A change to the step sequence in one
        /// of the two methods does not carry over to the other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readStrongBCBlock(ref int itemClass, ref FileOffsetEntry objBPref, ref DescriptorEntry.Properties objCompBlock)
        {
            try
            {
                objCompBlock.heapPages = new System.Collections.ArrayList();
                if (decryptNodePage(1, objBPref, ref objCompBlock) == false)
                    return false;
                // As in readCompressibleBCBlock, recordCount is reset before readPageMetaData and
                // raised by one before extractDataFromPropertyRecord.
                objCompBlock.recordCount = 0;
                objCompBlock.heapPageMaps = new System.Collections.ArrayList();
                if (readPageMetaData(0, ref objCompBlock) == false)
                    return false;
                objCompBlock.recordCount = objCompBlock.recordCount + 1;
                if (extractDataFromPropertyRecord(ref itemClass, ref objCompBlock) == false)
                    return false;
                return true;
            }
            catch (System.Exception e)
            {
                PSTReader.m_objLogFile.Fatal("readStrongBCBlock : Exception recovering Strong BC Block(offset)="
                        + objBPref.DataBlockOffset.ToString() + "; Exception : " + e.Message);
                return false;
            }
        }

        #region Member Functions

        /// <summary>
        /// The Main Constructor of the PSTReader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader()
        {
            // Each constructor creates these three lookup dictionaries empty before anything else
            // runs on the instance.
            _dicNodeBBT = new Dictionary<long, FileOffsetEntry>();
            _dicNodeNBT = new Dictionary<long, DescriptorNode>();
            _dicPidToPropID = new Dictionary<int, MapInfo>();
            // XmlConfigurator.Configure with no arguments reads the log4net settings from the
            // application's configuration file.
            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// The Constructor of the PSTReader.
        /// </summary>
        /// <param name="strFileName">Input File(.pst)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader(string strFileName)
        {
            _dicNodeBBT = new Dictionary<long, FileOffsetEntry>();
            _dicNodeNBT = new Dictionary<long, DescriptorNode>();
            _dicPidToPropID = new Dictionary<int, MapInfo>();
            log4net.Config.XmlConfigurator.Configure();
            // Read opens and processes the file at once. A constructor cannot return Read's true
            // or false result, so a failure here shows only in the log.
            Read(strFileName);
        }

        /// <summary>
        /// This function closes the External File stream.
        /// </summary>
        /// <example>This function is called as
        /// <code>
        /// 	PSTReader myPSTReader = new PSTReader();
        /// 	if(myPSTReader.Close())
        /// 		Console.WriteLine("External File stream closed.");
        /// </code>
        /// </example>
        /// <returns>True if closed successfully or false if there is some problem in closing.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Close()
        {
            // Works when nothing is open: each object is closed only if present, and the fields
            // and stored path are reset either way.
            try
            {
                // The reader is closed before the stream it wraps.
                if (brBuff != null)
                    brBuff.Close();

                if (fsBuff != null)
                    fsBuff.Close();

                // Nulling both fields lets a later Close or Open see that nothing is open.
                brBuff = null;
                fsBuff = null;
                PSTReader.m_objLogFile.Info("Close: File " + sStorepoath + " closed successfully");
                sStorepoath = string.Empty;
            }
            catch (System.Exception e)
            {
                // If a Close call throws, the method returns false before the fields are nulled
                // and the path is cleared. Open then stops, because it needs Close to succeed.
                PSTReader.m_objLogFile.Fatal("Close: Exception Closing file; Exception : "
                    + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This function opens the External File(.pst) to be read.
        /// </summary>
        /// <example>This function is called as
        /// <code>
        /// 	PSTReader myPSTReader = new PSTReader();
        /// 	if(myPSTReader.Open( strInputPST ))
        /// 		Console.WriteLine("File Opened.");
        /// </code>
        /// </example>
        /// <param name="strFileName">The Input File(.pst)</param>
        /// <returns>True if opened successfully or false if there is some problem.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Open(string strFileName)
        {
            try
            {
                // A null or empty name is rejected before Close runs, so a file that is already
                // open stays open.
                if (strFileName == null || strFileName.Length <= 0)
                {
                    PSTReader.m_objLogFile.Fatal("Error Open file : " + strFileName);
                    return false;
                }
                // Any previously opened file is released first, so its stream and reader are not
                // left open when the fields are replaced.
                if (Close() == false)
                {
                    PSTReader.m_objLogFile.Fatal("Error Closing file : " + strFileName);
                    return false;
                }
                // The path is stored before the stream is created. If FileStream throws, for
                // example on a missing file or denied access, sStorepoath keeps the new name while
                // fsBuff and brBuff stay null.
                sStorepoath = strFileName;
                // FileMode.Open requires the file to exist, and FileAccess.Read means nothing is
                // written to the PST through this stream.
                fsBuff = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
                brBuff = new BinaryReader(fsBuff);
                // lFileLength holds the file size measured at the moment the file was opened.
                lFileLength = fsBuff.Length;
                PSTReader.m_objLogFile.Info("Open: File " + strFileName + " opened successfully");
            }
            catch (System.Exception e)
            {
                PSTReader.m_objLogFile.Fatal("Open: Exception Opening file : " + strFileName + "Exception : "
                    + e.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// This Function reads the complete PST File in memory helping for read lateron.
        /// </summary>
        /// <param name="strFileName">Complete File Path of the PST File</param>
        /// <returns>True if read successfully or False if there is some problem.</returns>
        /// <description>This Function reads the complete PST File in memory helping for read lateron.
        /// <!--It helps FILL the varibles with the corresponding elements of specific offsets.-->
        /// </description>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Read(string strFileName)
        {
            // bRead records whether every step so far has succeeded. Each later guarded step runs
            // only while it is true, so the first failure skips the rest and sets the result.
            bool bRead = true;

            try
            {
                if (Open(strFileName) == false)
                {
                    bRead = false;
                }
                // readPST runs only after Open succeeded, and findMissingMessages only after
                // readPST.
                if (bRead == true && readPST() == false)
                {
                    bRead = false;
                }
                if (bRead == true && findMissingMessages() == false)
                {
                    bRead = false;
                }
                // processRecoveredNodes has no bRead guard, so it runs even after Open, readPST or
                // findMissingMessages has failed, and the code here does not test any result from
                // it.
                processRecoveredNodes();
                if (bRead == true && readMessages() == false)
                {
                    bRead = false;
                }
                // ContactsFound is raised only when it has a handler and all earlier steps
                // succeeded, just before Recover_Contacts runs; 32 and 0 are passed as they stand.
                if (bRead == true && ContactsFound != null)
                    ContactsFound(32, 0);

                if (bRead == true && Recover_Contacts() == false)
                {
                    bRead = false;
                }

                // This line runs whatever bRead holds; the return value, not the log, tells
                // whether the read succeeded.
                PSTReader.m_objLogFile.Info("Read : file " + strFileName + "read successfully");
                return bRead;
            }
            catch (System.Exception e)
            {
                // Any exception from any step ends the whole read with false, however far the
                // guarded steps had got.
                PSTReader.m_objLogFile.Fatal("Read : Exception reading file : " + strFileName + "; Exception : "
                    + e.Message);
                return false;
            }
        }

        /// <summary>
        /// This function exports the previously read file.
        /// </summary>
        /// <param name="iChoice">Type of Export:- 1 (PST), 2 (CSV) or 3.</param>
        /// <param name="strDestPath">Destination Path of the Export.</param>
        /// <returns>True if export successfully and false if there is some problem.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool export(int iChoice, string strDestPath)
        {
            // bExported is assigned in cases 1 to 3, and the default case returns before it is
            // ever read.
            bool bExported;
            try
            {
                // 1 exports as PST, 2 as CSV and 3 through exportAsVCard. Any other value
                // returns false without logging.
                switch (iChoice)
                {
                    case 1:
                        // The destination path reaches each writer as given; the code here does
                        // not check it.
                        bExported = exportAsPST(strDestPath);
                        break;
                    case 2:
                        // CSV export writes only _tblContacts, through exportAsCSV.
                        bExported = exportAsCSV(strDestPath);
                        break;
                    case 3:
                        bExported = exportAsVCard(strDestPath);
                        break;
                    default:
                        return false;
                }
                // The label is "PST" for choice 1 and "CSV" for any other choice, so a vCard
                // export is logged as "CSV". The line is written whether bExported is true or
                // false.
                PSTReader.m_objLogFile.Info("export : file " + strDestPath + "export successfully as " + (1 == iChoice ? "PST" : "CSV"));
                return bExported;
            }
            catch (System.Exception e)
            {
                // The failure message uses the same two-way label, so a vCard failure is also
                // reported as "CSV".
                PSTReader.m_objLogFile.Fatal("export : Exception exporting file : " + strDestPath + " as "
                    + (1 == iChoice ? "PST" : "CSV") + "; Exception : "
                    + e.Message);
                return false;
            }
        }

        #endregion
    }
}
