/*
 * Plain data classes, one per request body, with auto-properties and no logic. A caller fills the
 * properties and Newtonsoft.Json writes each object as one JSON object. The class-level camelCase
 * naming strategy derives every key from the property name, so MatterNo goes out as "matterNo",
 * and renaming a property changes the key the receiving side gets. Properties of type int, long or
 * bool cannot be null, so when left unset they are still written as 0 or false. Header is the one
 * class without that attribute: its single key is fixed by JsonProperty, and it only appears
 * nested under SubRequest.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cyvanor.Pritenia.Shared.Data.Model
{
    // Bodies of the Business Central codeunit calls and page writes, serialised with camelCase names.

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class AddToMyMatters
    {
        /// <summary>
        /// Serialised as {"matterNo": ..., "userId": ...}. RemoveFromMyMatters and IsOnMyMatterList
        /// declare the same two properties in their own classes, so changing one class does not
        /// change the others.
        /// </summary>
        public string MatterNo { get; set; }
        public string UserId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class BuildContactPersons
    {
        public string ContactNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CloseToDo
    {
        public string TodoNumber { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ContactPersonsCreate
    {
        /// <summary>
        /// The country goes out as "countryRegionCode" here but as "countryCode" in
        /// ContactSearchCreate. The two classes share many fields but no base type.
        /// </summary>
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
    public class ContactSearchCreate
    {
        /// <summary>
        /// Carries the contact's own number and names next to a separate company number and name,
        /// plus the user id. All of them are strings except Emphasize and DataWatch.
        /// </summary>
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
        /// Emphasize is an int and DataWatch a bool, so a search line built without them still
        /// sends 0 and false.
        /// </summary>
        public int Emphasize { get; set; }
        public bool DataWatch { get; set; }
        public string PhoneNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateContEntryInDMS
    {
        /// <summary>
        /// The e-mail metadata are all strings, the dates included, so their format is whatever the
        /// caller writes. The content itself goes inline as the single ContentB64 string.
        /// </summary>
        public string MatterId { get; set; }
        public string EmailFrom { get; set; }
        public string EmailSubject { get; set; }
        public string EmailFileName { get; set; }
        public string EmailCreatedDate { get; set; }
        public string FolderName { get; set; }
        public string EmailSentOn { get; set; }
        public string EmailTo { get; set; }
        /// <summary>
        /// These serialise as "emailBCC" and "emailCC". The strategy lowers only the leading
        /// capitals up to the next lowercase letter, so the capitals after "email" are kept.
        /// </summary>
        public string EmailBCC { get; set; }
        public string EmailCC { get; set; }
        public int EmailAttachmentCount { get; set; }
        public string EmailConversationTopic { get; set; }
        public string ContentB64 { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateContEntryInDMSwithID
    {
        /// <summary>
        /// The same fields as CreateContEntryInDMS, with InternetMessageId added at the end. The
        /// shared fields are declared separately, so an edit to one class does not reach the other.
        /// </summary>
        public string MatterId { get; set; }
        public string EmailFrom { get; set; }
        public string EmailSubject { get; set; }
        public string EmailFileName { get; set; }
        public string EmailCreatedDate { get; set; }
        public string FolderName { get; set; }
        public string EmailSentOn { get; set; }
        public string EmailTo { get; set; }
        public string EmailBCC { get; set; }
        public string EmailCC { get; set; }
        public int EmailAttachmentCount { get; set; }
        public string EmailConversationTopic { get; set; }
        public string ContentB64 { get; set; }
        public string InternetMessageId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateLargeContEntryInDMS
    {
        /// <summary>
        /// Matches CreateContEntryInDMS except that ContentB64 is replaced by the long UploadId.
        /// UploadChunk carries the same type, and this body sends no content string of its own.
        /// </summary>
        public string MatterId { get; set; }
        public string EmailFrom { get; set; }
        public string EmailSubject { get; set; }
        public string EmailFileName { get; set; }
        public string EmailCreatedDate { get; set; }
        public string FolderName { get; set; }
        public string EmailSentOn { get; set; }
        public string EmailTo { get; set; }
        public string EmailBCC { get; set; }
        public string EmailCC { get; set; }
        public int EmailAttachmentCount { get; set; }
        public string EmailConversationTopic { get; set; }
        public long UploadId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateDocument
    {
        /// <summary>
        /// CreateDocument and CreateNewEmail share TemplateCode, ToContactList, Desc and Signer.
        /// The contact is ContactNo here but AboutContactNo there, and only this class has
        /// FolderName.
        /// </summary>
        public string ContactNo { get; set; }
        public string TemplateCode { get; set; }
        public string ToContactList { get; set; }
        public string Desc { get; set; }
        public string FolderName { get; set; }
        public string Signer { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateNewEmail
    {
        public string AboutContactNo { get; set; }
        public string TemplateCode { get; set; }
        /// <summary>
        /// ToContactList is one string, so it goes out as a JSON string, not an array.
        /// </summary>
        public string ToContactList { get; set; }
        public string Desc { get; set; }
        public string Signer { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateShortTodo
    {
        public string ContactNo { get; set; }
        /// <summary>
        /// This body names the user User ("user") rather than UserId. DueDate is a string whose
        /// format the caller decides.
        /// </summary>
        public string User { get; set; }
        public string Description { get; set; }
        public string DueDate { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateTimeEntry
    {
        public string EmployeeNo { get; set; }
        public string PostingDate { get; set; }
        public string JobNo { get; set; }
        public string WorkTypeCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both quantities are ints, so no fraction can be sent. The minutes key goes out as
        /// "qtyInMinuttes", spelled exactly as the property is.
        /// </summary>
        public int QtyInHours { get; set; }
        public int QtyInMinuttes { get; set; }
        public string DimensionValue { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateTodo
    {
        public string ContactNo { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Status and Importance are plain ints whose codes the caller supplies. DueDate,
        /// DateCompleted and EntryId are strings.
        /// </summary>
        public int Status { get; set; }
        public int Importance { get; set; }
        public bool Closed { get; set; }
        public string DueDate { get; set; }
        public string DateCompleted { get; set; }
        public string EntryId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DeleteContactPerson
    {
        /// <summary>
        /// A contact person is deleted by the string ContactPersonNo, while DeleteRelation and
        /// UpdateRelation identify a relation by the int RelationNo.
        /// </summary>
        public string ContactPersonNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DeleteRelation
    {
        public int RelationNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DoContactsSearch
    {
        public string SearchWord { get; set; }
        /// <summary>
        /// SearchType is an int code set by the caller. DoSearchFunction and SearchDMS send only
        /// the search word.
        /// </summary>
        public int SearchType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DoSearchFunction
    {
        public string SearchWord { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetAvailableCompanyList
    {
        /// <summary>
        /// This class, SetCompany, SetLanguage and the task-pane setters send the user as "userId".
        /// GetMinutes sends "userID" and TouchMatter sends "extUserID", because the strategy keeps
        /// capitals that follow a lowercase letter.
        /// </summary>
        public string UserId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetCaseNoFromDocumentFileName
    {
        public string FileName { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetClientLanguageWarning
    {
        public string MatterNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetMatterListFromEmail_996172203
    {
        /// <summary>
        /// Only the property names reach the JSON, as "email" and "emailSubject". The class name
        /// never appears in the body.
        /// </summary>
        public string Email { get; set; }
        public string EmailSubject { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetMinutes
    {
        public string UserID { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetSharePoint
    {
        public string MatterId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class IsOnMyMatterList
    {
        /// <summary>
        /// The same keys as AddToMyMatters, declared in a class of its own.
        /// </summary>
        public string MatterNo { get; set; }
        public string UserId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ReadClientText
    {
        /// <summary>
        /// ReadClientText sends only ClientNo. SetClientText adds the string DescBigText.
        /// </summary>
        public string ClientNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RefreshDMS
    {
        public string ContactNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RemoveFromMyMatters
    {
        public string MatterNo { get; set; }
        public string UserId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SearchDMS
    {
        public string SearchWord { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetClientText
    {
        public string ClientNo { get; set; }
        public string DescBigText { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetCompany
    {
        public string UserId { get; set; }
        public string Company { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetLanguage
    {
        public string UserId { get; set; }
        public string Language { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetLogEnabled
    {
        public string UserId { get; set; }
        /// <summary>
        /// The "is" prefix stays in the key: "isEnabled" here and "isTaskPaneVisible" in
        /// SetTaskPaneVisible.
        /// </summary>
        public bool IsEnabled { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetTaskPaneDockPosition
    {
        public string UserId { get; set; }
        /// <summary>
        /// TaskPaneDockPosition, TaskPaneWidth and TimeRegistrationSearchType are ints, sent as
        /// numbers, not strings.
        /// </summary>
        public int TaskPaneDockPosition { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetTaskPaneVisible
    {
        public string UserId { get; set; }
        public bool IsTaskPaneVisible { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetTaskPaneWidth
    {
        public string UserId { get; set; }
        public int TaskPaneWidth { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SetTimeRegistrationSearchType
    {
        public string UserId { get; set; }
        public int TimeRegistrationSearchType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TouchMatter
    {
        /// <summary>
        /// Among these bodies, TouchMatter alone names the user ExtUserID.
        /// </summary>
        public string ExtUserID { get; set; }
        public string MatterNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateContPerson
    {
        public string ContactNo { get; set; }
        public string CompanyNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateContact
    {
        /// <summary>
        /// Identifies the line only by the int SearchLineNo. No contact number is sent.
        /// </summary>
        public int SearchLineNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateToDoDescription
    {
        public string TodoNo { get; set; }
        public string NewDescription { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateToDoSalesPerson
    {
        public string TodoNo { get; set; }
        public string SalesPersonCode { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateToDoStartDate
    {
        public string TodoNo { get; set; }
        public string StartDate { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UploadChunk
    {
        /// <summary>
        /// UploadId is a long, the same type as in CreateLargeContEntryInDMS. NewChunk is a single
        /// string per body.
        /// </summary>
        public long UploadId { get; set; }
        public string NewChunk { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetSharePointFile
    {
        public string FileUrl { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DeleteDocument
    {
        public string ExternalDocumentId { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateFolderInDMS
    {
        public string ContactNo { get; set; }
        public string FolderPath { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetReport
    {
        /// <summary>
        /// ReportId is an int like ReportList.ReportId. FromDate, ToDate and ResourceNo are
        /// strings.
        /// </summary>
        public int ReportId { get; set; }
        public string MatterNo { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string ResourceNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class GetContactSearch
    {
        public string ContactNo { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CreateRelation
    {
        /// <summary>
        /// CreateRelation and UpdateRelation carry the same four strings. UpdateRelation adds the
        /// int RelationNo that DeleteRelation also sends.
        /// </summary>
        public string MatterNo { get; set; }
        public string ContactNo { get; set; }
        public string ContactPersonNo { get; set; }
        public string RelationType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UpdateRelation
    {
        public int RelationNo { get; set; }
        public string MatterNo { get; set; }
        public string ContactNo { get; set; }
        public string ContactPersonNo { get; set; }
        public string RelationType { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TimerLineCreate
    {
        /// <summary>
        /// Only JobNo and Description are sent. The other TimerLine fields are not part of this
        /// body.
        /// </summary>
        public string JobNo { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The fields of a timer line the Timer window changes; Minutes is left out when null.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TimerLineUpdate
    {
        /// <summary>
        /// These strings have no null handling of their own, so unlike Minutes they are written
        /// even when null, unless the serializer settings say otherwise.
        /// </summary>
        public string EmployeeNo { get; set; }
        public string WorkTypeCode { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// With Minutes null the key is left out entirely, while 0 is still written as 0. This lets
        /// an update send no minutes value at all.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Minutes { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SubRequest
    {
        /// <summary>
        /// Serialises as {"method", "id", "url", "headers": {"Content-Type": ...}}. Headers is the
        /// only nested object in this file.
        /// </summary>
        public string Method { get; set; }
        public string Id { get; set; }
        public string Url { get; set; }
        public Header Headers { get; set; }
    }

    public class Header
    {
        /// <summary>
        /// A C# property name cannot hold a hyphen, so the key is named explicitly. Without the
        /// attribute, and with no naming strategy on Header, it would go out as "ContentType".
        /// </summary>
        [JsonProperty("Content-Type")]
        public string ContentType { get; set; }
    }
}
