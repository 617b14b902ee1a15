namespace Model.Entities
{
    /// <summary>
    /// The issuing company: its signing certificate, its credentials at the tax authority's API and
    /// the last consecutive number used for each kind of document.
    /// </summary>
    public class Empresa
    {
        public int Id { get; set; }
        public string RutaCertificado { get; set; }
        public string PasswordCertificado { get; set; }
        public string ApiUsuario { get; set; }
        public string ApiClave { get; set; }
        public int NumeroComprobanteActual { get; set; }
        public int NumeroComprobanteActualCreditMemo { get; set; }
        public int NumeroComprobanteActualRecepcionDocumento { get; set; }
    }
}
