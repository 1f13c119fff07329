using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using plugins;
using servico;
using Xunit;

namespace tests
{
    // Calls the plug-in as the host does (see example/), against the web service stand-in, with the example's envelopes.
    public class PluginTests
    {
        /// <summary>
        /// Static initializers run in textual order, so Inicia runs here first and assigns servico;
        /// servico has no initializer of its own, so it is not reset afterwards, and giving it one
        /// would wipe the instance Enviado reads.
        /// </summary>
        private static readonly string url = Inicia();
        private static Servico servico;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets a fresh
        /// plug-in object while the service stays shared.
        /// </summary>
        private readonly IPluginSolucao plugin = new plugin_ralnerex_rtc();

        public PluginTests()
        {
            // Runs before every test, so it restores lotes/ after the refusal test deletes it;
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory("lotes");
        }

        private static string Inicia()
        {
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            string endereco = "http://127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port + "/";
            livre.Stop();
            servico = new Servico();
            servico.Inicia(endereco);
            return endereco;
        }

        private static T Le<T>(string arquivo)
        {
            // The path is relative to the working directory, and the file's root element must be
            // the one XmlSerializer expects for T.
            using (StreamReader sr = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
        }

        private static BeltaroEnviarLoteRpsEnvio Lote(string cnpj)
        {
            BeltaroEnviarLoteRpsEnvio envio = Le<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps.xml");
            envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item = cnpj;
            return envio;
        }

        private string Envia(BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
            return resposta;
        }

        private string ConsultaLote(string cnpj, string protocolo)
        {
            BeltaroConsultarLoteRpsEnvio envio = Le<BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps.xml");
            envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = cnpj;
            envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(envio, url, null, ref resposta);
            return resposta;
        }

        private static string Tag(string xml, string tag)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            // The namespace "*" matches the local name in any namespace, and only the first match
            // counts; a missing element gives null. For an element with children InnerText joins
            // their texts, which is why IdentificacaoRps is compared with one string such as
            // 101A1.
            XmlNodeList achados = d.GetElementsByTagName(tag, "*");
            return achados.Count > 0 ? achados[0].InnerText : null;
        }

        // the values of that element in the last batch that the plug-in sent, one per RPS
        private static List<string> Enviado(string tag)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(servico.Recebidos[servico.Recebidos.Count - 1]);
            List<string> valores = new List<string>();
            foreach (XmlNode n in d.GetElementsByTagName(tag, "*"))
                valores.Add(n.InnerText);
            return valores;
        }

        [Fact]
        public void Versao_e_RetornaURLs()
        {
            string versao = "", producao = "", homologacao = "";
            plugin.Versao(ref versao);
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("4", versao);
            Assert.Equal("http://speedgov.com.br/wsSIGLA_MUNICIPIO/Nfes?wsdl", producao);
            Assert.Equal("http://speedgov.com.br/wsmod/Nfes?wsdl", homologacao);
        }

        [Fact]
        public void EnviarLoteRps_aceito_e_ConsultarLoteRps_pelo_protocolo()
        {
            string resposta = Envia(Lote("10000000000101"));
            Assert.Equal("1", Tag(resposta, "NumeroLote"));
            Assert.NotNull(Tag(resposta, "DataRecebimento"));

            string consulta = ConsultaLote("10000000000101", Tag(resposta, "Protocolo"));
            Assert.Equal("4", Tag(consulta, "Situacao"));
            Assert.Equal("101A1", Tag(consulta, "IdentificacaoRps"));
            Assert.NotNull(Tag(consulta, "CodigoVerificacao"));

            // a customer without identification, at an address in the service's municipality
            BeltaroEnviarLoteRpsEnvio semIdentificacao = Lote("10000000000102");
            semIdentificacao.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador = null;
            Assert.Equal("1", Tag(Envia(semIdentificacao), "NumeroLote"));
        }

        [Fact]
        public void ConsultarNfseRps_e_ConsultarNfse_acham_a_nota_emitida()
        {
            Envia(Lote("10000000000202"));
            BeltaroConsultarNfseRpsEnvio porRps = Le<BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps.xml");
            porRps.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item = "10000000000202";
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(porRps, url, null, ref resposta);
            string numero = Tag(resposta, "Numero");
            Assert.Equal("101A1", Tag(resposta, "IdentificacaoRps"));

            // the number as the host may give it, with the year ahead of it
            BeltaroConsultarNfseEnvio porNumero = Le<BeltaroConsultarNfseEnvio>("ConsultarNfse.xml");
            porNumero.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item = "10000000000202";
            porNumero.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "2026" + numero.PadLeft(11, '0');
            plugin.BeltaroConsultarNfse(porNumero, url, null, ref resposta);
            Assert.Equal(numero, Tag(resposta, "Numero"));
            Assert.Equal("101A1", Tag(resposta, "IdentificacaoRps"));

            porRps.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "999";
            plugin.BeltaroConsultarNfseRps(porRps, url, null, ref resposta);
            Assert.Equal("E4", Tag(resposta, "Codigo"));
            porNumero.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = "99999";
            plugin.BeltaroConsultarNfse(porNumero, url, null, ref resposta);
            Assert.Equal("E4", Tag(resposta, "Codigo"));
        }

        [Fact]
        public void EnviarLoteRps_recusado_guarda_a_resposta_e_ConsultarLoteRps_pela_chave_local()
        {
            Envia(Lote("10000000000303"));
            string resposta = Envia(Lote("10000000000303"));
            Assert.Equal("A.101", Tag(resposta, "Protocolo"));
            Assert.True(File.Exists(Path.Combine("lotes", "10000000000303.A.101")));

            // Querying by the local key reads the kept refusal back, while the unknown key A.999
            // has no file and gives code 99.
            string consulta = ConsultaLote("10000000000303", "A.101");
            Assert.Equal("3", Tag(consulta, "Situacao"));
            Assert.Equal("E3", Tag(consulta, "Codigo"));

            Assert.Equal("99", Tag(ConsultaLote("10000000000303", "A.999"), "Codigo"));

            // a refusal that can't be kept under lotes/ is an error, not a local key
            Directory.Delete("lotes", true);
            // DirectoryNotFoundException derives from IOException, and ThrowsAny accepts derived
            // types.
            Assert.ThrowsAny<IOException>(() => Envia(Lote("10000000000303")));
        }

        [Fact]
        public void EnviarLoteRpsSincrono_e_CancelarNfse_respondem_nao_implementado()
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRpsSincrono(Lote("10000000000404"), url, null, 3, 1, ref resposta);
            Assert.Contains("EnviarLoteRpsSincrono não implementada", Tag(resposta, "Mensagem"));
            plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>("CancelarNfse.xml"), url, null, ref resposta);
            Assert.Contains("CancelarNfse não implementada", Tag(resposta, "Mensagem"));
        }

        [Fact]
        public void ConverteCancelarNfseEnvio_leva_o_numero_sem_o_ano()
        {
            CancelarNfseEnvio pedido = Le<BeltaroCancelarNfseEnvio>("CancelarNfse.xml").CancelarNfseEnvio;
            // The first four digits and the zero padding must be dropped, leaving 123; the CNPJ
            // and the cancellation code are not set here, so they come from the template through
            // the conversion.
            pedido.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = "202600000000123";
            nfse_ralnerex_cancelar_v1.CancelarNfseEnvio convertido = new plugin_ralnerex_rtc().ConverteCancelarNfseEnvio(pedido);
            Assert.Equal("123", convertido.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal("11222333000181", convertido.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj);
            Assert.Equal("1", convertido.Pedido.InfPedidoCancelamento.CodigoCancelamento);
        }

        [Fact]
        public void NaturezaOperacao_segue_ExigibilidadeISS_e_o_municipio_do_prestador()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote("10000000000505");
            // Only the second RPS's municipality changes, so the difference between
            // NaturezaOperacao 1 and 2 comes from that code alone.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio = 3550308;
            Envia(envio);
            Assert.Equal(new[] { "1", "2" }, Enviado("NaturezaOperacao"));

            envio = Lote("10000000000505");
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = 3;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = 5;
            Envia(envio);
            Assert.Equal(new[] { "3", "4" }, Enviado("NaturezaOperacao"));
            Assert.Equal(new[] { "4", "2" }, Enviado("TribIssqn"));
        }

        [Fact]
        public void Valores_base_de_calculo_liquido_e_PisCofins()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote("10000000000606");
            tcValoresDeclaracaoServico valores = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores;
            // Under the XmlSerializer Specified convention these flags mark ValorIss as absent and
            // ValorInss as present, and that is how the INSS of 20 enters the net value below.
            valores.ValorIssSpecified = false;
            valores.ValorInss = 20;
            valores.ValorInssSpecified = true;
            Envia(envio);
            // 1000 less deductions 100 and unconditional discount 50
            Assert.Equal(new[] { "850.00", "200.00" }, Enviado("BaseCalculo"));
            // 1000 less PIS 6.50, COFINS 30, INSS 20 and discount 50; 200 less the ISS withheld 10
            Assert.Equal(new[] { "893.50", "190.00" }, Enviado("ValorLiquidoNfse"));
            // A single value means only one RPS carries PIS and COFINS; the rates are the amounts
            // over the 1000 service value: 6.50 / 1000 = 0.65% and 30 / 1000 = 3.00%.
            Assert.Equal(new[] { "01" }, Enviado("CSTPisCofins"));
            Assert.Equal(new[] { "0.65" }, Enviado("AliqPis"));
            Assert.Equal(new[] { "3.00" }, Enviado("AliqCofins"));
        }

        [Fact]
        public void Configurador_da_regime_desconto_e_chave_de_homologacao()
        {
            // Each line is CNPJ;setting;value, and all three are keyed to this test's CNPJ, which
            // no other test uses.
            File.WriteAllLines("configurador.txt", new[] { "10000000000707;RegimeEspecialTributacao;6", "10000000000707;GerarTagDescontoIncondicionado;nao", "10000000000707;ChaveHomologacao;CHAVE707" });
            BeltaroEnviarLoteRpsEnvio envio = Lote("10000000000707");
            envio.Ambiente = "h";
            Envia(envio);
            Assert.Equal(new[] { "6", "6" }, Enviado("RegimeEspecialTributacao"));
            Assert.Empty(Enviado("DescontoIncondicionado"));
            // Without the unconditional discount the base is 1000 less the deductions of 100,
            // against 850 when the discount of 50 is also taken off.
            Assert.Equal("900.00", Enviado("BaseCalculo")[0]);
            Assert.Equal("CHAVE707", Enviado("InscricaoMunicipal")[0]);
            Assert.Equal(new[] { "2", "2" }, Enviado("TpAmb"));
        }

        [Fact]
        public void IBSCBS_total_com_tributos_desconta_o_reembolso_de_cada_RPS()
        {
            BeltaroEnviarLoteRpsEnvio envio = Lote("10000000000808");
            tcIBSCBS ibscbs = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.IBSCBS;
            ibscbs.valores.gReeRepRes = new tcReeRepRes { documentos = new List<tcDocReeRepRes> { new tcDocReeRepRes { vlrReeRepRes = 5 } } };
            // Both RPS now hold the same tcIBSCBS object, refund included, so each total loses the
            // 5; IBSValorTotal is the IBS UF of 0.85 plus the IBS Mun of 0.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.IBSCBS = ibscbs;
            Envia(envio);
            // base 850 + IBS UF 0.85 + IBS Mun 0 + CBS 7.65, less the refund 5
            Assert.Equal(new[] { "853.50", "853.50" }, Enviado("ValorTotalComTributos"));
            Assert.Equal(new[] { "0.85", "0.85" }, Enviado("IBSValorTotal"));
        }
    }
}
