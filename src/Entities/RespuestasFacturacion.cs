using System.Xml;

namespace Model.Entities
{
    /// <summary>
    /// What was sent to the tax authority and its answer.
    /// </summary>
    public class RespuestasFacturacion
    {
        public string JsonEnvio { get; set; }
        public string JsonRespuesta { get; set; }
        public XmlDocument XmlRespuesta { get; set; }
        public string EstadoFactura { get; set; }
        public string EstatusFactura { get; set; }
    }
}
