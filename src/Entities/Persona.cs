namespace Model.Entities
{
    /// <summary>
    /// The issuer or the receiver of a document.
    /// </summary>
    public class Persona
    {
        public string Nombre { get; set; }
        public Identificacion Identificacion { get; set; }
        public string CorreoElectronico { get; set; }
        public string OtrasSenas { get; set; }
    }

    public class Identificacion
    {
        /// <summary>01 fisica, 02 juridica, 03 DIMEX, 04 NITE.</summary>
        public string Tipo { get; set; }
        public string Numero { get; set; }
    }
}
