namespace Model.Entities
{
    /// <summary>
    /// Header of an electronic invoice or debit note, as it goes into the XML.
    /// </summary>
    public class FacturaElectronica
    {
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
        public Persona Emisor { get; set; }
        public Persona Receptor { get; set; }
        public string CondicionVenta { get; set; }
        public string PlazoCredito { get; set; }
        public string MedioPago { get; set; }
        public string Memo { get; set; }
        /// <summary>Free text for the Otros node.</summary>
        public string Otros { get; set; }
    }
}
