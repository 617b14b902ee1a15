namespace Model.Entities
{
    public class Configuracion
    {
        public int Id { get; set; }
        public bool Produccion { get; set; }
        /// <summary>Base of the reception API, ending in a slash, e.g. .../recepcion/v1/.</summary>
        public string UrlFacturacion { get; set; }
    }
}
