// XML classes of the service's batch message EnviarLoteRpsEnvio, in the order of elements that the service reads.
using System;
using System.Xml.Serialization;

namespace nfse_ralnerex_rtc
{
    /// <summary>
    /// Namespace of the shared types. Every class marked XmlType(Namespace = Ns.Tipos), here and in
    /// consultas.cs, has its fields written as elements in this namespace, while each root class
    /// carries its own message namespace.
    /// </summary>
    public static class Ns
    {
        public const string Tipos = "http://ws.speedgov.com.br/tipos_v1.xsd";
    }

    /// <summary>
    /// Root of the batch message. Throughout this file, XmlSerializer writes fields as elements in
    /// declaration order, so moving a field changes the element order that the service receives.
    /// </summary>
    [XmlRoot(Namespace = "http://ws.speedgov.com.br/enviar_lote_rps_envio_v1.xsd")]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    /// <summary>
    /// XmlChoiceIdentifier on tcCpfCnpj.Item matches these member names against the element names
    /// Cnpj and Cpf, so renaming a member breaks the serialization of tcCpfCnpj.
    /// </summary>
    public enum ItemChoiceType { Cnpj, Cpf }

    /// <summary>
    /// XmlEnum sets the written text: Item05 becomes "05", and reading a code outside 00 to 09
    /// throws because no member matches it.
    /// </summary>
    public enum TSTipoCST
    {
        [XmlEnum("00")] Item00,
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05,
        [XmlEnum("06")] Item06,
        [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08,
        [XmlEnum("09")] Item09
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcLoteRps
    {
        /// <summary>
        /// Id is written as an attribute of LoteRps; a null Id is left out.
        /// </summary>
        [XmlAttribute]
        public string Id;
        public string NumeroLote;
        public string Cnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// QuantidadeRps is written as given; nothing in this class ties it to the length of
        /// ListaRps.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// XmlArrayItem gives ListaRps with one Rps child per entry; a null array leaves out
        /// ListaRps, while an empty array writes an empty ListaRps element.
        /// </summary>
        [XmlArrayItem("Rps")]
        public tcRps[] ListaRps;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcRps
    {
        public tcInfRps InfRps;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcInfRps
    {
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// DateTime values are written as xs:dateTime, with the offset following DateTimeKind: Utc
        /// adds Z, Local adds the machine's offset and Unspecified adds none.
        /// </summary>
        public DateTime DataEmissao;
        public sbyte NaturezaOperacao;
        public sbyte RegimeEspecialTributacao;
        /// <summary>
        /// Each XmlIgnore bool named after a field plus Specified controls that field. When it is
        /// false, the field is left out on write even if it holds a value. After a read, it is true
        /// only if the element was present. A value set without its flag is dropped without any
        /// error.
        /// </summary>
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivadorCultural;
        /// <summary>
        /// Status has no flag and is always written, as 0 when unset.
        /// </summary>
        public sbyte Status;
        /// <summary>
        /// A null RpsSubstituido, like any null class field here, writes no element.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// tcIdentificacaoIntermediarioServico has no fields, so a non-null value writes only an
        /// empty IntermediarioServico element.
        /// </summary>
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        public tcDadosDPS DadosDPS;
        public tcDestinatario Destinatario;
        public tcControleIBSCBS ControleIBSCBS;
        public tcIBSCBS IBSCBS;
        /// <summary>
        /// DataCompetencia comes last in InfRps, after the IBS/CBS groups, and is written only when
        /// DataCompetenciaSpecified is true.
        /// </summary>
        public DateTime DataCompetencia;
        [XmlIgnore]
        public bool DataCompetenciaSpecified;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoIntermediarioServico
    {
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcDadosServico
    {
        public tcValores Valores;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcValores
    {
        /// <summary>
        /// Decimals are written in invariant form with the scale they carry: 1500.5m gives 1500.5,
        /// and 1500.50m gives 1500.50.
        /// </summary>
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        /// <summary>
        /// IssRetido sits between ValorCsll and ValorIss and, having no flag, is always written.
        /// </summary>
        public sbyte IssRetido;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorIssRetido;
        [XmlIgnore]
        public bool ValorIssRetidoSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorLiquidoNfse;
        [XmlIgnore]
        public bool ValorLiquidoNfseSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        /// <summary>
        /// CSTPisCofins is written through TSTipoCST, so Item01 goes out as 01, and only when its
        /// flag is true.
        /// </summary>
        public TSTipoCST CSTPisCofins;
        [XmlIgnore]
        public bool CSTPisCofinsSpecified;
        public decimal BaseCalculoPisCofins;
        [XmlIgnore]
        public bool BaseCalculoPisCofinsSpecified;
        public sbyte TipoRetencaoPisCofins;
        [XmlIgnore]
        public bool TipoRetencaoPisCofinsSpecified;
        /// <summary>
        /// AliqPis and AliqCofins are strings yet still carry flags: each is written only when it
        /// is non-null and its flag is true.
        /// </summary>
        public string AliqPis;
        [XmlIgnore]
        public bool AliqPisSpecified;
        public string AliqCofins;
        [XmlIgnore]
        public bool AliqCofinsSpecified;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcCpfCnpj
    {
        /// <summary>
        /// The element name comes from ItemElementName: Cpf writes a Cpf element and Cnpj writes a
        /// Cnpj element. Since Cnpj is the enum's 0, an ItemElementName that is never set writes
        /// the number as Cnpj.
        /// </summary>
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        /// <summary>
        /// Cep is a string here, so leading zeros survive, and it is written only when CepSpecified
        /// is true.
        /// </summary>
        public string Cep;
        [XmlIgnore]
        public bool CepSpecified;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcDadosDPS
    {
        /// <summary>
        /// TpEmit, VerAplic, CTribNac, RegEspTrib and RegApTribSN are strings without flags,
        /// written whenever they are non-null. The int and DateTime fields between them need their
        /// flags. OpSimpNac has no flag and is always written.
        /// </summary>
        public string TpEmit;
        public int TpAmb;
        [XmlIgnore]
        public bool TpAmbSpecified;
        public DateTime DhEmi;
        [XmlIgnore]
        public bool DhEmiSpecified;
        public string VerAplic;
        public int CLocEmi;
        [XmlIgnore]
        public bool CLocEmiSpecified;
        public int CLocPrestacao;
        [XmlIgnore]
        public bool CLocPrestacaoSpecified;
        public string CTribNac;
        public int TribIssqn;
        [XmlIgnore]
        public bool TribIssqnSpecified;
        public int TpRetIssqn;
        [XmlIgnore]
        public bool TpRetIssqnSpecified;
        public sbyte OpSimpNac;
        public string RegEspTrib;
        public string RegApTribSN;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcDestinatario
    {
        /// <summary>
        /// CnpjCpf is a single element holding either number, unlike the Cnpj/Cpf choice in
        /// tcCpfCnpj.
        /// </summary>
        public string CnpjCpf;
        public string Nome;
        public string Logradouro;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public string Cidade;
        public string UF;
        public string CEP;
        public int CodMunicipio;
        [XmlIgnore]
        public bool CodMunicipioSpecified;
        public string CodPais;
        public string CodPostalExt;
        public string Email;
        public string Telefone;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcControleIBSCBS
    {
        /// <summary>
        /// Each short code here goes out only when its flag is true; CIndOp, a string, goes out
        /// whenever it is non-null.
        /// </summary>
        public short FinNFSe;
        [XmlIgnore]
        public bool FinNFSeSpecified;
        public short IndFinal;
        [XmlIgnore]
        public bool IndFinalSpecified;
        public short TpOper;
        [XmlIgnore]
        public bool TpOperSpecified;
        public short TpEnteGov;
        [XmlIgnore]
        public bool TpEnteGovSpecified;
        public short IndDest;
        [XmlIgnore]
        public bool IndDestSpecified;
        public string CIndOp;
    }

    [XmlType(Namespace = Ns.Tipos)]
    public class tcIBSCBS
    {
        /// <summary>
        /// Flat list of IBS and CBS amounts and rates in which each decimal or int needs its flag
        /// set, so an instance whose flags are all false writes an empty IBSCBS element.
        /// </summary>
        public decimal IBSCBSBaseCalculo;
        [XmlIgnore]
        public bool IBSCBSBaseCalculoSpecified;
        public decimal IBSUFAliquota;
        [XmlIgnore]
        public bool IBSUFAliquotaSpecified;
        public decimal IBSUFValor;
        [XmlIgnore]
        public bool IBSUFValorSpecified;
        public decimal IBSUFPercReducao;
        [XmlIgnore]
        public bool IBSUFPercReducaoSpecified;
        public decimal IBSUFAliquotaEfetiva;
        [XmlIgnore]
        public bool IBSUFAliquotaEfetivaSpecified;
        public decimal IBSUFPercDiferimento;
        [XmlIgnore]
        public bool IBSUFPercDiferimentoSpecified;
        public decimal IBSUFValorDiferido;
        [XmlIgnore]
        public bool IBSUFValorDiferidoSpecified;
        public decimal IBSMunAliquota;
        [XmlIgnore]
        public bool IBSMunAliquotaSpecified;
        public decimal IBSMunValor;
        [XmlIgnore]
        public bool IBSMunValorSpecified;
        public decimal IBSMunPercReducao;
        [XmlIgnore]
        public bool IBSMunPercReducaoSpecified;
        public decimal IBSMunAliquotaEfetiva;
        [XmlIgnore]
        public bool IBSMunAliquotaEfetivaSpecified;
        public decimal IBSMunPercDiferimento;
        [XmlIgnore]
        public bool IBSMunPercDiferimentoSpecified;
        public decimal IBSMunValorDiferido;
        [XmlIgnore]
        public bool IBSMunValorDiferidoSpecified;
        public decimal CBSAliquota;
        [XmlIgnore]
        public bool CBSAliquotaSpecified;
        public decimal CBSValor;
        [XmlIgnore]
        public bool CBSValorSpecified;
        public decimal CBSPercReducao;
        [XmlIgnore]
        public bool CBSPercReducaoSpecified;
        public decimal CBSAliquotaEfetiva;
        [XmlIgnore]
        public bool CBSAliquotaEfetivaSpecified;
        public decimal CBSPercDiferimento;
        [XmlIgnore]
        public bool CBSPercDiferimentoSpecified;
        public decimal CBSValorDiferido;
        [XmlIgnore]
        public bool CBSValorDiferidoSpecified;
        public decimal IBSCreditoPresumidoValor;
        [XmlIgnore]
        public bool IBSCreditoPresumidoValorSpecified;
        public decimal CBSCreditoPresumidoValor;
        [XmlIgnore]
        public bool CBSCreditoPresumidoValorSpecified;
        public decimal IBSValorTotal;
        [XmlIgnore]
        public bool IBSValorTotalSpecified;
        public decimal ValorTotalComTributos;
        [XmlIgnore]
        public bool ValorTotalComTributosSpecified;
        public decimal IBSValorReembolso;
        [XmlIgnore]
        public bool IBSValorReembolsoSpecified;
        public int LocalidadeIncidenciaCod;
        [XmlIgnore]
        public bool LocalidadeIncidenciaCodSpecified;
        /// <summary>
        /// LocalidadeIncidenciaNome, between the code and PercRedutorCompraGov, has no flag and is
        /// written whenever it is non-null.
        /// </summary>
        public string LocalidadeIncidenciaNome;
        public decimal PercRedutorCompraGov;
        [XmlIgnore]
        public bool PercRedutorCompraGovSpecified;
    }
}
