namespace Model.Entities
{
    /// <summary>
    /// A QuickBooks credit memo: an invoice's fields plus its payment method and memo.
    /// </summary>
    public class CreditMemo : Invoice
    {
        public string MedioPago { get; set; }
        public string Memo { get; set; }
    }
}
