namespace Model.Services
{
    /// <summary>
    /// Uploads a signed credit note; it sends the same body as an invoice.
    /// </summary>
    public class UploaderNotaCreditoElectronica : UploaderFacturaElectronica
    {
        public UploaderNotaCreditoElectronica(bool produccion) : base(produccion)
        {
        }
    }
}
