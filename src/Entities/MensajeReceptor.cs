namespace Model.Entities
{
    /// <summary>
    /// The receiver's answer to a document it received: accepted, partly accepted or rejected.
    /// </summary>
    public class MensajeReceptor
    {
        public string Clave { get; set; }
        public string NumeroConsecutivoReceptor { get; set; }
        /// <summary>05 accepted, 06 partly accepted, 07 rejected.</summary>
        public string TipoDocumento { get; set; }
        public string NombreEmisor { get; set; }
        public string TipoIdentificacionEmisor { get; set; }
        public string CedulaEmisor { get; set; }
        public string NombreReceptor { get; set; }
        public string NumeroCedulaReceptor { get; set; }
        public string CorreoElectronicoReceptor { get; set; }
        public decimal Total { get; set; }
    }
}
