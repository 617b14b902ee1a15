/*
 * A WCF service contract with one SOAP operation, Consulta, that takes an expresionImpresa string
 * and returns an Acuse.
 */
namespace Model.ServiceCFDI {
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceCFDI.IConsultaCFDIService")]
    public interface IConsultaCFDIService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConsultaCFDIService/Consulta", ReplyAction="http://tempuri.org/IConsultaCFDIService/ConsultaResponse")]
        Acuse Consulta(string expresionImpresa);
        
        /// <summary>
        /// Same Action and ReplyAction as the blocking form, so both call the same operation on the
        /// wire.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConsultaCFDIService/Consulta", ReplyAction="http://tempuri.org/IConsultaCFDIService/ConsultaResponse")]
        System.Threading.Tasks.Task<Acuse> ConsultaAsync(string expresionImpresa);
    }
}
