// XML classes of the service's query and cancel messages.
using System.Xml.Serialization;
using nfse_ralnerex_rtc;

namespace nfse_ralnerex_consultarloterps_v1_rtc
{
    /// <summary>
    /// XmlSerializer writes the fields as child elements in declaration order and leaves out any
    /// field that is null, so a null Prestador writes no Prestador element at all.
    /// </summary>
    [XmlRoot(Namespace = "http://ws.speedgov.com.br/consultar_lote_rps_envio_v1.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    /// <summary>
    /// Ns.Tipos, from the rtc file, puts Cnpj and InscricaoMunicipal in the shared types namespace
    /// rather than the message namespace; the same holds for every XmlType class in this file.
    /// </summary>
    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }
}

namespace nfse_ralnerex_nfserps_v1
{
    /// <summary>
    /// Each message namespace declares its own tcIdentificacaoPrestador, so the three classes of
    /// that name are distinct C# types even though they map to the same XML name; a value of one
    /// cannot be assigned to a field of another.
    /// </summary>
    [XmlRoot(Namespace = "http://ws.speedgov.com.br/consultar_nfse_rps_envio_v1.xsd")]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        /// <summary>
        /// Tipo has no Specified flag, so it is always written, as 0 when never set.
        /// </summary>
        public sbyte Tipo;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }
}

namespace nfse_ralnerex_nfs_v1
{
    [XmlRoot(Namespace = "http://ws.speedgov.com.br/consultar_nfse_envio_v1.xsd")]
    public class ConsultarNfseEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string NumeroNfse;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }
}

namespace nfse_ralnerex_cancelar_v1
{
    [XmlRoot(Namespace = "http://ws.speedgov.com.br/cancelar_nfse_envio_v1.xsd")]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcInfPedidoCancelamento
    {
        /// <summary>
        /// Id goes out as an attribute of InfPedidoCancelamento, not as a child element.
        /// </summary>
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public string CodigoCancelamento;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoNfse
    {
        public string Numero;
        public string Cnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// CodigoMunicipio is an int with no flag, so it is always written, as 0 when unset, while
        /// null strings above it are left out.
        /// </summary>
        public int CodigoMunicipio;
    }
}
