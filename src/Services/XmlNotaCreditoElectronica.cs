namespace Model.Services
{
    /// <summary>
    /// Builds the root of an electronic credit note.
    /// </summary>
    public class XmlNotaCreditoElectronica : XmlFacturaElectronica
    {
        public XmlNotaCreditoElectronica() : base("NotaCreditoElectronica", "notaCreditoElectronica")
        {
        }
    }
}
