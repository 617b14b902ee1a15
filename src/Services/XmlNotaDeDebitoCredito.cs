namespace Model.Services
{
    /// <summary>
    /// Builds the root of an electronic debit note.
    /// </summary>
    public class XmlNotaDeDebitoCredito : XmlFacturaElectronica
    {
        public XmlNotaDeDebitoCredito() : base("NotaDebitoElectronica", "notaDebitoElectronica")
        {
        }
    }
}
