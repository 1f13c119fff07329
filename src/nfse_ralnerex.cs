// The service's NFS-e (InfNfse), with the parts that ConverteNfse reads.
using System;

namespace nfse_ralnerex
{
    /// <summary>
    /// The enums named ItemChoiceType here and in nfse_ralnerex_rtc are separate types. Both list
    /// Cnpj and then Cpf, so a cast by underlying value maps Cnpj to Cnpj (0) and Cpf to Cpf (1).
    /// </summary>
    public enum ItemChoiceType { Cnpj, Cpf }

    /// <summary>
    /// No class in this namespace carries XML attributes, so if serialized, each field would become
    /// an element named exactly as the field, with no namespace. In particular, id would be an
    /// element, not an attribute.
    /// </summary>
    public class tcInfNfse
    {
        public string id;
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// DateTime fields are value types: one that is never filled stays at DateTime.MinValue
        /// rather than being null.
        /// </summary>
        public DateTime DataEmissao;
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissaoRps;
        public sbyte NaturezaOperacao;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivadorCultural;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcDadosPrestador PrestadorServico;
        public tcDadosTomador TomadorServico;
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValores Valores;
        public string ItemListaServico;
        public int CodigoCnae;
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    public class tcValores
    {
        public decimal ValorServicos;
        public decimal ValorPis;
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        public bool ValorInssSpecified;
        public decimal ValorIr;
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        public bool ValorCsllSpecified;
        /// <summary>
        /// IssRetido has no companion flag, unlike the optional tax values above it, so a 0 here
        /// looks the same as a value never set.
        /// </summary>
        public sbyte IssRetido;
    }

    public class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        public tcEndereco Endereco;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public bool CodigoMunicipioSpecified;
        public string Uf;
        /// <summary>
        /// Cep is an int here but a string in the rtc tcEndereco, so a postal code with a leading
        /// zero, such as 01001000, is held as 1001000 and gives a seven-digit string when printed
        /// without padding.
        /// </summary>
        public int Cep;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// Item holds the document number and ItemElementName says whether it is a CNPJ or a CPF;
        /// an ItemElementName never set is Cnpj, because that member is 0.
        /// </summary>
        public string Item;
        public ItemChoiceType ItemElementName;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoIntermediarioServico
    {
        public string RazaoSocial;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        /// <summary>
        /// CodigoMunicipio is 0 when the source gave none, since an int cannot be null.
        /// </summary>
        public int CodigoMunicipio;
        public string Uf;
    }
}
