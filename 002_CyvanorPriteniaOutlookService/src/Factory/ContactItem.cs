/*
 * Holds one matter's or contact's details as plain settable properties with no logic of its own.
 * Amounts and quantities are kept as text, and two flags are kept as booleans.
 */
namespace Cyvanor.Pritenia.Outlook.Service.Factory
{
    /// <summary>
    /// A matter or a contact as the add-in shows it, filled by NAVService.GetContactItem from the
    /// jobs or the contacts page.
    /// </summary>
    public class ContactItem
    {
        public string No { get; set; }
        public string CompanyNo { get; set; }
        public string Name { get; set; }
        public string ClientName { get; set; }
        public string Type { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Kept as text, as are the three values below it, so any caller that needs a number must
        /// parse it; nothing here checks the format.
        /// </summary>
        public string NetChangeLCY { get; set; }
        public string ClientNetChangeLCY { get; set; }
        public string InvoiceQty { get; set; }
        public string InvoiceableQty { get; set; }
        /// <summary>
        /// Defaults to false when it is never set, as HasRoleOnClient does.
        /// </summary>
        public bool ClientInfoExist { get; set; }
        public bool HasRoleOnClient { get; set; }
        public string MergeGroupFilter { get; set; }
        public string Notes { get; set; }
        public string TrademarkJobNo { get; set; }
        public string ClientCardUrl { get; set; }
    }
}
