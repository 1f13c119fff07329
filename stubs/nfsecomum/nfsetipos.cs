// Stand-in for the host program's ABRASF message types with the IBS/CBS groups (the host cannot be had):
// only the members that the plug-in uses; they read from and write to XML with XmlSerializer.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace nfsetipos
{
    public enum ItemChoiceType { Cnpj, Cpf }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        public tcDadosConstrucaoCivil ConstrucaoCivil;
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        public tcIBSCBS IBSCBS;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
        public string CST;
        public tcIBSCBSServico IBSCBS;
    }

    public class tcValoresDeclaracaoServico
    {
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
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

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
        public string CodigoPais;
        [XmlIgnore]
        public bool CodigoPaisSpecified;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcDadosIntermediario
    {
        public tcIdentificacaoIntermediario IdentificacaoIntermediario;
        public string RazaoSocial;
    }

    public class tcIdentificacaoIntermediario
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosConstrucaoCivil
    {
    }

    public class tcIBSCBS
    {
        public string finNFSe;
        public string indFinal;
        public string cIndOp;
        public string tpOper;
        public string tpEnteGov;
        public string indDest;
        public tcDest dest;
        public tcValoresIBSCBS valores;
    }

    public class tcDest
    {
        [XmlElement("CNPJ")]
        public string Item;
        public string xNome;
        public tcEnd end;
        public string fone;
        public string email;
    }

    public enum tcEndChoice
    {
        [XmlEnum("endNac")]
        xLgr,
        [XmlEnum("endExt")]
        xLgr1
    }

    public class tcEnd
    {
        [XmlElement("endNac", typeof(tcEndNac)), XmlElement("endExt", typeof(tcEndExt)), XmlChoiceIdentifier("ItemElementName")]
        public object Item;
        [XmlIgnore]
        public tcEndChoice ItemElementName;
        public string xLgr;
        public string nro;
        public string xCpl;
        public string xBairro;
    }

    public class tcEndNac
    {
        public string cMun;
        public string CEP;
    }

    public class tcEndExt
    {
        public string cPais;
        public string cEndPost;
        public string xCidade;
        public string xEstProvReg;
    }

    public class tcValoresIBSCBS
    {
        public tcReeRepRes gReeRepRes;
        public tcTribIBSCBS trib;
    }

    public class tcReeRepRes
    {
        [XmlElement]
        public List<tcDocReeRepRes> documentos;
    }

    public class tcDocReeRepRes
    {
        public decimal vlrReeRepRes;
    }

    public class tcTribIBSCBS
    {
        public tcTotalIBSCBS total;
        public tcCompraGov gCompraGov;
    }

    public class tcTotalIBSCBS
    {
        public tcIBSCBSTot IBSCBSTot;
    }

    public class tcIBSCBSTot
    {
        public decimal? vBCIBSCBS;
        public tcGIBSTot gIBS;
        public tcGCBSTot gCBS;
    }

    public class tcGIBSTot
    {
        public decimal? vIBS;
        public decimal? vCredPres;
    }

    public class tcGCBSTot
    {
        public decimal? vCredPres;
    }

    public class tcCompraGov
    {
        public decimal? pRedutor;
    }

    public class tcComplementoServico
    {
        public tcDadosServico Servico;
    }

    public class tcIBSCBSServico
    {
        public tcGIBSCBSServico gIBSCBS;
    }

    public class tcGIBSCBSServico
    {
        public tcGIBSUF gIBSUF;
        public tcGIBSMun gIBSMun;
        public tcGCBS gCBS;
    }

    public class tcGIBSUF
    {
        public decimal? pIBSUF;
        public decimal? vIBSUF;
        public tcRed gRed;
        public tcDif gDif;
    }

    public class tcGIBSMun
    {
        public decimal? pIBSMun;
        public decimal? vIBSMun;
        public tcRed gRed;
        public tcDif gDif;
    }

    public class tcGCBS
    {
        public decimal? pCBS;
        public decimal? vCBS;
        public tcRed gRed;
        public tcDif gDif;
    }

    public class tcRed
    {
        public decimal? pRedAliq;
        public decimal? pAliqEfet;
    }

    public class tcDif
    {
        public decimal? pDif;
        public decimal? vDif;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public tcFaixa Faixa;
    }

    public class tcFaixa
    {
        public string NumeroNfseInicial;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    public class tcInfNfse
    {
        public string Id;
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public string NfseSubstituida;
        public string OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        [XmlIgnore]
        public bool ValorCreditoSpecified;
        public tcEndereco EnderecoPrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }
}
