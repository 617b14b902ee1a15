/*
 * One row of the HistorialFactura set, holding the JSON sent, the authority's JSON and XML answers
 * and the document's header data.
 */
using System;

namespace Model.Entities
{
    /// <summary>
    /// One document sent to the tax authority, with what was sent and its last known state.
    /// </summary>
    public class RegistroHistorial
    {
        /// <summary>
        /// These values match the root element names that the XML builders write, such as
        /// FacturaElectronica and MensajeReceptor.
        /// </summary>
        public const string TIPO_DOC_FACTURA = "FacturaElectronica";
        public const string TIPO_DOC_NOTADEBITO = "NotaDebitoElectronica";
        public const string TIPO_DOC_NOTACREDITO = "NotaCreditoElectronica";
        public const string TIPO_RECEPCION = "MensajeReceptor";

        /// <summary>
        /// Database key; the example reads the saved row back by it.
        /// </summary>
        public int Id { get; set; }
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
        /// <summary>
        /// Same names as the fields of RespuestasFacturacion, where JsonEnvio is the body posted to
        /// recepcion and JsonRespuesta is the raw state answer.
        /// </summary>
        public string JsonEnvio { get; set; }
        public string JsonRespuesta { get; set; }
        /// <summary>
        /// Held as text here, whereas RespuestasFacturacion keeps the answer as an XmlDocument.
        /// </summary>
        public string RespuestaXml { get; set; }
        /// <summary>
        /// In the state query, EstadoFactura is the ind-estado value, null when the answer lacks
        /// it, and EstatusFactura is the HTTP code as text.
        /// </summary>
        public string EstadoFactura { get; set; }
        public string EstatusFactura { get; set; }
        public string FacturaXml { get; set; }
        public string TxnID { get; set; }
        public DateTime FechaCreacion { get; set; }
        public string TipoDocumento { get; set; }
        public string TipoDocumentoRecepcion { get; set; }
        public DateTime FechaEmision { get; set; }
        public string NombreEmpresaEmisor { get; set; }
        public string TipoIdentificacion { get; set; }
        public string NombreEmpresaReceptor { get; set; }
        public string CedulaJuridica { get; set; }
        public string CorreoElectronico { get; set; }
        public string CorreoElectronicoCustomer { get; set; }
        public string InvoiceQbs { get; set; }
        public string CustomerRef { get; set; }
        /// <summary>
        /// A count only, whereas Invoice carries the item list itself.
        /// </summary>
        public int NumeroItems { get; set; }
        public decimal Total { get; set; }
        public string Moneda { get; set; }
        public string CondicionVenta { get; set; }
        public string MedioPago { get; set; }
        public string Terminos { get; set; }
        public string OtrasSenas { get; set; }
        public string Memo { get; set; }
        public string PlazoCredito { get; set; }
        public string ArchivosAdjuntos { get; set; }
    }
}
