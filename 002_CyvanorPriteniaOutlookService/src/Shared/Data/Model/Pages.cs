/*
 * Plain data classes that Newtonsoft.Json fills from Business Central rows, one class per page or
 * setup record, with no logic of their own. A list page's body fits OdataResponse<T> with one of
 * these as T, whose value array becomes the list; GetPageApiResponse returns that raw body. The
 * camel-case attribute sets the names used when writing, such as MatterId as matterId and
 * DMSSearchVisible as dmsSearchVisible, since a leading run of capitals is lowered together. When
 * reading, Newtonsoft also binds a field whose name differs only in case. A field that is absent
 * leaves the property at its default: null, zero, false or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    // Rows of the Business Central API pages, with the camelCase field names the pages send.

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class BCCompany
    {
        /// <summary>
        /// Id, Name and DisplayName match the id, name and displayName fields of the standard v2.0
        /// companies rows that GetBCCompanyUrl addresses.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// JsonIgnore keeps this out of both directions, so it is null after deserialization until
        /// code assigns it, and it is never sent back.
        /// </summary>
        [JsonIgnore]
        public string CompanySelectorName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SearchResult
    {
        public string MatterId { get; set; }
        public string MatterName { get; set; }
        public string ClientNo { get; set; }
        public string ClientName { get; set; }
        public string ContactType { get; set; }
        /// <summary>
        /// Blocked is a plain bool, so a missing field reads as false, while an explicit JSON null
        /// makes Newtonsoft throw for the whole response, not just this row.
        /// </summary>
        public bool Blocked { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Contacts
    {
        public string No { get; set; }
        public string CompanyNo { get; set; }
        public string Name { get; set; }
        public string ContactType { get; set; }
        public string ContactTypeDesc { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string PhoneNo { get; set; }
        public string MobilePhoneNo { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Amounts are decimal, so a JSON number such as 1234.56 keeps its exact digits; written
        /// out, this property is named clientNetChargeLCY, because only the leading capital is
        /// lowered.
        /// </summary>
        public decimal ClientNetChargeLCY { get; set; }
        public bool ClientInfoExist { get; set; }
        public bool HasRoleOnClient { get; set; }
        /// <summary>
        /// Notes arrive as raw text and are not parsed here; turning them into a list of
        /// NotesObject takes a second deserialization of this string.
        /// </summary>
        public string Notes { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Job
    {
        public string No { get; set; }
        public string BillToCustomerNo { get; set; }
        public string Description { get; set; }
        public string ClientName { get; set; }
        public string ContactTypeDesc { get; set; }
        public string ClientAddress { get; set; }
        public string ClientZipCode { get; set; }
        public string ClientCity { get; set; }
        public string PhoneNo { get; set; }
        public string MobilePhoneNo { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// These decimals are not nullable, so a null in either amount fails the deserialization of
        /// the whole page, not just this job.
        /// </summary>
        public decimal NetChangeLCY { get; set; }
        public decimal ClientNetChangeLCY { get; set; }
        public decimal InvoicedQty { get; set; }
        public decimal InvoiceableQty { get; set; }
        public bool ClientInfoExist { get; set; }
        public bool HasRoleOnClient { get; set; }
        public string MergeGroupFilter { get; set; }
        public string Notes { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactRelations
    {
        public string Contact1 { get; set; }
        public string Contact2 { get; set; }
        /// <summary>
        /// Contact2name becomes contact2name when written, since only the first letter changes;
        /// reading would bind contact2Name as well, as the match falls back to ignoring case.
        /// </summary>
        public string Contact2name { get; set; }
        public string Contact2companyName { get; set; }
        public string ContactType { get; set; }
        public string RelationDescription { get; set; }
        public string AttentionNo { get; set; }
        public string Attention { get; set; }
        public string DmDescription { get; set; }
        /// <summary>
        /// RelationNo is an int, so a missing value reads as 0 and cannot be told apart from a real
        /// relation number of 0.
        /// </summary>
        public int RelationNo { get; set; }
        public string Relation { get; set; }
        public string ContactEmail { get; set; }
        public string Reference { get; set; }
        public string VmCaseId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactEntry
    {
        public int EntryNo { get; set; }
        public string ContactNo { get; set; }
        public string FolderName { get; set; }
        /// <summary>
        /// Indentation is kept as the page's integer; any visual indenting of folder names is done
        /// elsewhere from this number.
        /// </summary>
        public int Indentation { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }
        public string Url { get; set; }
        public string DataSourceFile { get; set; }
        public string ExternalDocumentId { get; set; }
        public string ToolTip { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactFolder
    {
        public string ContactNo { get; set; }
        public string Name { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactPersons
    {
        public string Id { get; set; }
        public string ContactNo { get; set; }
        public string CompanyNo { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PhoneNo { get; set; }
        public string PostCode { get; set; }
        public string CountryRegionCode { get; set; }
        public string Email { get; set; }
        public string MobilePhoneNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactSearch
    {
        public string Id { get; set; }
        public int LineNo { get; set; }
        public string UserId { get; set; }
        public string ContactNo { get; set; }
        public string ContactName { get; set; }
        public string ContactName2 { get; set; }
        public string ContactType { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string CompanyNo { get; set; }
        public string CompanyName { get; set; }
        public string VatNo { get; set; }
        public string CivilRegistrationNo { get; set; }
        public string CountryCode { get; set; }
        public string KobNo { get; set; }
        public string Email { get; set; }
        public string MobilePhoneNo { get; set; }
        /// <summary>
        /// Emphasize is an int, so it is not limited to two states, and a missing field reads as 0.
        /// </summary>
        public int Emphasize { get; set; }
        public bool DataWatch { get; set; }
        public string PhoneNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CountriesRegions
    {
        /// <summary>
        /// Rows come from the v2.0 countriesRegions URL, which GetPageApiResponse picks when
        /// apiName is countriesRegions in any casing, instead of the custom page path.
        /// </summary>
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CustomerLedgerEntries
    {
        public string Id { get; set; }
        /// <summary>
        /// PostingDate stays a string, so the page's date text is shown unparsed, and no date
        /// comparison or sorting happens on it here.
        /// </summary>
        public string PostingDate { get; set; }
        public string DocumentNo { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal RemainingAmount { get; set; }
        public string JobNo { get; set; }
        public string CustomerNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DimensionValues
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UsageCategories
    {
        public string VmUsageCategoryCode { get; set; }
        public string DmDescription { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class WorkTypes
    {
        public string VmPhaseCode { get; set; }
        public string DmDescription { get; set; }
        public string UsageCategoryCode { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SalesPersons
    {
        public string VmCode { get; set; }
        public string DmDescription { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Employee
    {
        public string No { get; set; }
        public string Initials { get; set; }
        public string EmpFullName { get; set; }
        public string EmpInitialsAndFullName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ToDo
    {
        public string No { get; set; }
        public string ContactNo { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Date is kept as text, like PostingDate, so any formatting or date arithmetic needs an
        /// explicit parse first.
        /// </summary>
        public string Date { get; set; }
        public string SalespersonCode { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class InteractionTemplates
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string DmDescription { get; set; }
        public string MergeGroupCode { get; set; }
        public string FileType { get; set; }
        public string DefaultFolder { get; set; }
        /// <summary>
        /// DefaultTime is one decimal, whereas DocumentTemplate carries the default time as
        /// separate hour and minute strings.
        /// </summary>
        public decimal DefaultTime { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class MyMatter
    {
        public string MatterNo { get; set; }
        public string Description { get; set; }
        public string ClientName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class LastMatters
    {
        public string MatterNo { get; set; }
        public string Description { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// TimeStamp is a DateTime parsed from the page's text; a missing value gives
        /// DateTime.MinValue.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class OutlookUserSetup
    {
        public string SharePointUserName { get; set; }
        public string Language { get; set; }
        public string Company { get; set; }
        public bool LogEnabled { get; set; }
        public bool TimestampBeforeFilename { get; set; }
        /// <summary>
        /// The lower-case start is harmless: the camel-case name is startOnOpenCard either way, and
        /// reading ignores case when there is no exact match.
        /// </summary>
        public bool startOnOpenCard { get; set; }
        public bool MultipleTimers { get; set; }
        /// <summary>
        /// DMSSearchVisible is written as dmsSearchVisible, because the run of capitals before
        /// Search is lowered as a whole.
        /// </summary>
        public bool DMSSearchVisible { get; set; }
        public bool DisableMatterSuggestion { get; set; }
        public bool FormRegionVisible { get; set; }
        public bool CreateMailToPdfDefault { get; set; }
        public bool TaskPaneVisible { get; set; }
        /// <summary>
        /// Width, dock position and search type are ints, so a missing field reads as 0 rather than
        /// as a separate "not set" value.
        /// </summary>
        public int TaskPaneWidth { get; set; }
        public int TaskPaneDockPosition { get; set; }
        public int TimeRegistrationSearchType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class OutlookAvailableLanguages
    {
        public string IsoLanguageCode { get; set; }
        public string Description { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CyvanorLegalSetup
    {
        public string ClientContactType { get; set; }
        public string JobContactType { get; set; }
        public string ArchiveJobContactType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class OutlookSetup
    {
        public string TimeregistrationJobJnlTmplt { get; set; }
        public string TimeRegistrationDimension { get; set; }
        public bool ShowSubFolders { get; set; }
        public string DefaultDocCreationFolder { get; set; }
        public string DefaultEmailFolder { get; set; }
        public string DefaultFolderForAttachments { get; set; }
        public string DefaultWorkTypeCode { get; set; }
        public string DefaultUsageCategory { get; set; }
        public string DefaultWorkTypeMail { get; set; }
        public string EmailSubjectString { get; set; }
        public bool JournalizeOnArchivedMatters { get; set; }
        public bool HideTimeRecording { get; set; }
        public bool HidePriteniaVisibilityToggle { get; set; }
        public string TimeWebClientUrl { get; set; }
        public string CmiWebClientUrl { get; set; }
        public string IcWebClientUrl { get; set; }
        public string SharePointDefaultUser { get; set; }
        public string SharePointDefaultPassword { get; set; }
        public bool OpenPDFsInBrowser { get; set; }
        public string OutlookHelpUrl { get; set; }
        public bool UseFullTextSearch { get; set; }
        public string MatterPrefixText { get; set; }
        public int AppFocusDelay { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DMSSearchLine
    {
        /// <summary>
        /// SearchEntryNo together with LineNo tells apart the lines of one search; either one alone
        /// can repeat.
        /// </summary>
        public int SearchEntryNo { get; set; }
        public int LineNo { get; set; }
        public string ContactNo { get; set; }
        public string Description { get; set; }
        public string FolderName { get; set; }
        public string Url { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GraphMail
    {
        /// <summary>
        /// Categories has no initializer, unlike OdataResponse.Payload, so it is null when the
        /// field is absent and callers must check before enumerating it.
        /// </summary>
        public List<string> Categories { get; set; }
    }
}
