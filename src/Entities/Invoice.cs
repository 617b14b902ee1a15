using System.Collections.Generic;

namespace Model.Entities
{
    /// <summary>
    /// A QuickBooks invoice as the caller hands it in.
    /// </summary>
    public class Invoice
    {
        public string TxnID { get; set; }
        public string RefNumber { get; set; }
        public string CustomerRef { get; set; }
        public List<object> Items { get; set; } = new List<object>();
        public decimal Total { get; set; }
        public string Moneda { get; set; }
        public string Terminos { get; set; }
    }
}
