namespace Model.Entities
{
    /// <summary>
    /// An electronic credit note: the same header as an invoice.
    /// </summary>
    public class NotaCreditoElectronica : FacturaElectronica
    {
    }
}
