/*
 * Adapts the program's generic NFS-e requests (nfsetipos types wrapped in Beltaro* envelopes) to a
 * municipal web service's own schema classes, calls the service through the Nfes SOAP proxy, and
 * rewrites its replies as strings in the ABRASF namespace. Each implemented operation converts its
 * request with a Converte* method, serializes it with XmlSerializer, sends it with the fixed
 * header, then parses the reply into either a note summary (MontaCompNfse) or a message list
 * (retornaMesagemRetorno). A rejected lot send is saved under "lotes" and returned by a later lot
 * query whose protocol contains a dot. MontaCompNfse sets the static gsNumeroNota, which the
 * queries then read to archive the raw reply.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using nfse_ralnerex_rtc;
using proxy_ralnerex;
using nfse_ralnerex_consultarloterps_v1_rtc;
using nfse_ralnerex_nfserps_v1;
using nfse_ralnerex_nfs_v1;
using nfse_ralnerex_cancelar_v1;
using nfsecomum;
using nfsetipos;
using Funcoes;

namespace plugins
{
    /// <summary>
    /// Implements IPluginSolucao. Each instance keeps its own gsXmlPrefeitura, but gsNumeroNota is
    /// static and shared by every instance in the process.
    /// </summary>
    public class plugin_ralnerex_rtc : IPluginSolucao
    {

        /// <summary>
        /// Written only by MontaCompNfse, from the first "Numero" element of a successful reply.
        /// The query methods read it right after that call to name the archived reply. It starts
        /// empty, and archiving is skipped while it is empty. Because it is static, it keeps the
        /// last note number between calls.
        /// </summary>
        private static string gsNumeroNota = "";

        /// <summary>
        /// Returned by Versao as the plugin version. VERSAO below is used only in log lines.
        /// </summary>
        private const string VERSAONOVA = "4";
        private const string VERSAO = "v4 19/02/2026";
        private const string NAMESPACE = "http://ws.speedgov.com.br/enviar_lote_rps_envio_v1.xsd";
        /// <summary>
        /// Fixed header document, passed as the first argument of every Nfes call in this class,
        /// next to the serialized body.
        /// </summary>
        private const string CABECALHO = @"<?xml version=""1.0"" encoding=""UTF-8""?><p:cabecalho versao=""1"" xmlns:ds=""http://www.w3.org/2000/09/xmldsig#"" xmlns:p=""http://ws.speedgov.com.br/cabecalho_v1.xsd"" xmlns:p1=""http://ws.speedgov.com.br/tipos_v1.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://ws.speedgov.com.br/cabecalho_v1.xsd cabecalho_v1.xsd ""><versaoDados>1</versaoDados></p:cabecalho>";

        /// <summary>
        /// Reports the plugin version to the host through the ref parameter. No other work is done.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Returns the production and homologation WSDL addresses through the two ref parameters.
        /// Nothing here checks which environment is in use.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://speedgov.com.br/wsSIGLA_MUNICIPIO/Nfes?wsdl";
            homologacao = "http://speedgov.com.br/wsmod/Nfes?wsdl";
        }

        /// <summary>
        /// Server-certificate callback that each request method installs through
        /// ServicePointManager. A certificate is accepted only when SslPolicyErrors is None. The
        /// certificate subject is logged first. ServicePointManager is process-wide, so after the
        /// first call this check also applies to other HTTPS requests made by the same process.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;        
        }        

        /// <summary>
        /// Raw reply text from the most recent query call. It is handed to GravaXmlPrefeitura
        /// together with gsNumeroNota when a note was found.
        /// </summary>
        string gsXmlPrefeitura = "";

        /// <summary>
        /// Sends a lot. If the reply has a NumeroLote element, the result is built from the reply's
        /// NumeroLote, DataRecebimento and Protocolo. Otherwise, if the reply has MensagemRetorno
        /// elements, the method makes up a receipt (lot number, first RPS date, a "serie.numero"
        /// protocol) and saves the errors as a lot-query reply file. If neither element is present,
        /// resposta keeps whatever value the caller passed in.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_ralnerex_rtc BeltaroEnviarLoteRps " + VERSAO);

            // The whole envelope is passed as well, because the converter reads Ambiente,
            // ComplementoLote and ComplementoServicos from it and not only from the inner lot.
            nfse_ralnerex_rtc.EnviarLoteRpsEnvio xenvio = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);            
            // The initial capacity of 512000 bytes is only a starting size; the MemoryStream grows
            // if the serialized lot is larger.
            Stream stream = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_ralnerex_rtc.EnviarLoteRpsEnvio));
            ser.Serialize(stream, xenvio);
            // Serialize leaves the position at the end of the stream. Without rewinding, the Read
            // below would copy nothing and senvio would be empty.
            stream.Seek(0, SeekOrigin.Begin);
            Byte[] retorno = new Byte[stream.Length];
            // A single Read fills the buffer because a MemoryStream returns all remaining bytes at
            // once. The cast to int limits the body to int range.
            stream.Read(retorno, 0, (int) stream.Length);
            string senvio = Encoding.UTF8.GetString(retorno);
            // Deletes every empty default-namespace declaration the serializer writes on elements
            // that have no namespace. After this, those elements fall into the default namespace
            // of their ancestor instead of no namespace. Only this method does it; the query
            // methods send the serializer output unchanged.
            senvio = senvio.Replace(" xmlns=\"\"", "");
            Log.WriteLine("ENVIO convertido\r\n" + senvio);

            // A new proxy is created per call, and its Url is replaced with the address the caller
            // passed, so the WSDL address built into the proxy is not used.
            Nfes f = new Nfes();
            f.Url = url;            
            // Installed before the request so the TLS handshake of this call already uses
            // ValidaCertificado.
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            // The client certificate is attached only when the address starts with "https"; plain
            // http requests go out without it.
            if (url.StartsWith("https"))
                f.ClientCertificates.Add(certificado);

            Log.WriteLine("testando envio");
            // Both header and body travel as strings, and the reply comes back as a string that is
            // parsed below.
            string resp = f.RecepcionarLoteRps(CABECALHO, senvio);

            Log.WriteLine("RESPOSTA\r\n" + resp);

            XmlDocument xd = new XmlDocument();
            // With no resolver, LoadXml does not fetch DTDs or external entities referenced by the
            // server reply.
            xd.XmlResolver = null;
            xd.LoadXml(resp);
            // The one-argument GetElementsByTagName matches the qualified name, so a prefixed
            // element such as "ns:Protocolo" would not be found by these three lookups.
            XmlNodeList xnlProtocolo = xd.GetElementsByTagName("Protocolo");
            XmlNodeList xnlNumeroLote = xd.GetElementsByTagName("NumeroLote");
            XmlNodeList xnlDataRecebimento = xd.GetElementsByTagName("DataRecebimento");
            // The presence of NumeroLote alone decides success. DataRecebimento and Protocolo are
            // then read at index 0 on the assumption that they came in the same reply.
            if (xnlNumeroLote != null && xnlNumeroLote.Count > 0)
            {
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + xnlNumeroLote[0].InnerText + "</NumeroLote><DataRecebimento>" + xnlDataRecebimento[0].InnerText + "</DataRecebimento><Protocolo>" + xnlProtocolo[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";
            }
            else
            {
                // Defaults to "3". retornaMesagemRetorno changes it to "2" when any returned
                // message has code E221, and the value goes into the saved Situacao.
                string situacao = "3";
                string msg = retornaMesagemRetorno(resp, ref situacao);
                // The "*" overload matches by local name in any namespace, so prefixed
                // MensagemRetorno elements are counted here. Without any, nothing is saved, even
                // though msg already holds the fixed 9999 message.
                XmlNodeList xnlMensagens = xd.GetElementsByTagName("MensagemRetorno", "*");
                if (xnlMensagens != null && xnlMensagens.Count > 0)
                {
                    // Made-up protocol built from the first complement RPS: serie "A" and numero
                    // "15" give "A.15". The dot is what BeltaroConsultarLoteRps uses to tell this
                    // local protocol from one issued by the server.
                    string chave = envio.ComplementoRps[0].IdentificacaoRps.Serie + "." + envio.ComplementoRps[0].IdentificacaoRps.Numero;
                    // DataRecebimento is taken from the first RPS emission date in
                    // yyyy-MM-ddTHH:mm:ss form, because the rejected reply carries no receipt
                    // date.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote><DataRecebimento>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + chave + "</Protocolo></EnviarLoteRpsResposta>";
                    // Stored without an XML declaration. LeArquivoConsultarloteRpsResposta returns
                    // this text as the lot-query answer.
                    string registro = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + situacao + "</Situacao><ListaMensagemRetorno>" + msg + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    // File name is the lot's CpfCnpj item, a dot, then chave. For example,
                    // "12345678000199" and "A.15" give "12345678000199.A.15", which is the same
                    // name the lot query rebuilds from its provider item and protocol.
                    string nomeArquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + chave;
                    GravaRetornoConsultarLote(registro, nomeArquivo);
                }
            }
        }

        /// <summary>
        /// Synchronous sending is not supported by this plugin. The response is whatever
        /// Rotinas.OperacaoNaoImplementada returns for "EnviarLoteRpsSincrono", and no request is
        /// sent.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_ralnerex_rtc BeltaroEnviarLoteRpsSincrono " + VERSAO);

            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");        
        }

        /// <summary>
        /// Queries a lot. A protocol without a dot goes to the server. A protocol with a dot is one
        /// made up by BeltaroEnviarLoteRps after a rejection, so the saved file is returned
        /// instead. For server replies, any CompNfse gives Situacao 4 with a ListaNfse; otherwise
        /// the result holds Situacao 3 (or 2 for code E221) and the message list.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_ralnerex_rtc BeltaroConsultarLoteRps " + VERSAO);

            if (!envio.ConsultarLoteRpsEnvio.Protocolo.Contains("."))
            {              
                // Only the provider and protocol are copied into the service's request type.
                nfse_ralnerex_consultarloterps_v1_rtc.ConsultarLoteRpsEnvio xenvio = ConverteConsultarLoteRpsEnvio(envio.ConsultarLoteRpsEnvio);
                Stream stream = new MemoryStream(512000);
                XmlSerializer ser = new XmlSerializer(typeof(nfse_ralnerex_consultarloterps_v1_rtc.ConsultarLoteRpsEnvio));
                ser.Serialize(stream, xenvio);
                stream.Seek(0, SeekOrigin.Begin);
                Byte[] retorno = new Byte[stream.Length];
                stream.Read(retorno, 0, (int)stream.Length);
                string senvio = Encoding.UTF8.GetString(retorno);
                Log.WriteLine("ENVIO convertido\r\n" + senvio);

                XmlDocument xsenvio = new XmlDocument();
                // The parsed document is not read afterwards, but LoadXml throws on malformed
                // serializer output, so such a request fails before anything is sent.
                xsenvio.LoadXml(senvio);

                Nfes f = new Nfes();
                f.Url = url;                
                ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
                // These process-wide settings are made only in this method, but they stay in force
                // for the later calls of the other methods. Turning off Expect100Continue sends
                // the body without waiting for an interim 100 response.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                if (url.StartsWith("https"))
                    f.ClientCertificates.Add(certificado);

                string resp = f.ConsultarLoteRps(CABECALHO, senvio);
            Log.WriteLine("RESPOSTA\r\n" + resp);

            // The raw reply is kept so the exact server text can be archived once MontaCompNfse
            // has found the note number.
            gsXmlPrefeitura = resp;

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(resp);
            // Lote ok
            XmlNodeList xnlLista = xd.GetElementsByTagName("CompNfse");            
            // Success is decided only by the presence of at least one CompNfse element.
            if (xnlLista != null && xnlLista.Count > 0)
            {
                // MontaCompNfse runs inside this expression and sets gsNumeroNota, so the check on
                // the next line sees the number from this reply. Only the first note in the reply
                // is converted.
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" + MontaCompNfse(resp) + "</ListaNfse></ConsultarLoteRpsResposta>";
                if (gsNumeroNota != "")
                {
                   // Archives the raw reply under the provider document and note number.
                   GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                }
            }
            else    // Lote com erro
            {
                string situacao = "3";
                // Same error path as the send method. The situation defaults to "3" and becomes
                // "2" for code E221.
                string msg = retornaMesagemRetorno(resp, ref situacao);
                resposta = "<?xml version=\"1.0\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + situacao + "</Situacao><ListaMensagemRetorno>" + msg + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            } else
            {
                // The dot branch needs no network access: the protocol and provider item rebuild
                // the file name written by GravaRetornoConsultarLote.
                resposta = LeArquivoConsultarloteRpsResposta(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarLoteRpsEnvio.Protocolo);
            }

        }

        /// <summary>
        /// Queries a note by RPS identification. Same send-and-parse path as the lot query, but a
        /// found note is wrapped directly in ConsultarNfseRpsResposta without ListaNfse. The error
        /// answer carries only the message list, with no Situacao.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            Log.WriteLine("plugin_ralnerex_rtc BeltaroConsultarNfseRps " + VERSAO);

            // Copies the provider and the RPS number, serie and type.
            nfse_ralnerex_nfserps_v1.ConsultarNfseRpsEnvio xenvio = ConverteConsultarNfseRpsEnvio(envio.ConsultarNfseRpsEnvio);
            Stream stream = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_ralnerex_nfserps_v1.ConsultarNfseRpsEnvio));
            ser.Serialize(stream, xenvio);
            stream.Seek(0, SeekOrigin.Begin);
            Byte[] retorno = new Byte[stream.Length];
            stream.Read(retorno, 0, (int)stream.Length);
            string senvio = Encoding.UTF8.GetString(retorno);
            Log.WriteLine("ENVIO convertido\r\n" + senvio);

            Nfes f = new Nfes();
            f.Url = url;            
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            if (url.StartsWith("https"))
                f.ClientCertificates.Add(certificado);

            // ConsultarNfsePorRps returns the reply as a string, the same way as the other proxy
            // calls.
            string resp = f.ConsultarNfsePorRps(CABECALHO, senvio);
            Log.WriteLine("RESPOSTA\r\n" + resp);

            gsXmlPrefeitura = resp;

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(resp);
            // Resposta ok
            XmlNodeList xnlLista = xd.GetElementsByTagName("CompNfse");
            if (xnlLista != null && xnlLista.Count > 0)
            {
                // MontaCompNfse updates gsNumeroNota before the archiving check below.
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><ConsultarNfseRpsResposta  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + MontaCompNfse(resp) + "</ConsultarNfseRpsResposta>";

                if (gsNumeroNota != "")
                {
                   GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                }
            }
            else    // Resposta com erro
            {
                // The one-argument overload discards the situation code, because this response has
                // no Situacao element.
                string msg = retornaMesagemRetorno(resp);
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msg + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

        }

        /// <summary>
        /// Answers a range query by asking the service for one note: only NumeroNfseInicial of the
        /// range is sent, after normalization by retornaNumeroNfse. A found note is wrapped in
        /// ConsultarNfseFaixaResposta with ListaNfse.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            Log.WriteLine("plugin_ralnerex_rtc BeltaroConsultarNfse " + VERSAO);

            // The range request is read from envio.ConsultarNfseFaixaEnvio. Its final number plays
            // no part in the conversion.
            nfse_ralnerex_nfs_v1.ConsultarNfseEnvio xenvio = ConverteConsultarNfseEnvio(envio.ConsultarNfseFaixaEnvio);
            Stream stream = new MemoryStream(512000);
            XmlSerializer ser = new XmlSerializer(typeof(nfse_ralnerex_nfs_v1.ConsultarNfseEnvio));
            ser.Serialize(stream, xenvio);
            stream.Seek(0, SeekOrigin.Begin);
            Byte[] retorno = new Byte[stream.Length];
            stream.Read(retorno, 0, (int) stream.Length);
            string senvio = Encoding.UTF8.GetString(retorno);
            Log.WriteLine("ENVIO convertido\r\n" + senvio);

            Nfes f = new Nfes();
            f.Url = url;            
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            if (url.StartsWith("https"))
                f.ClientCertificates.Add(certificado);

                string resp = f.ConsultarNfse(CABECALHO, senvio);
                Log.WriteLine("RESPOSTA\r\n" + resp);

                gsXmlPrefeitura = resp;

                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(resp);
                // Resposta ok
                XmlNodeList xnlLista = xd.GetElementsByTagName("CompNfse");                
                if (xnlLista != null && xnlLista.Count > 0)
                {
                    // As in the other queries, the note number is set by MontaCompNfse before the
                    // archiving check.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse>" + MontaCompNfse(resp) + "</ListaNfse></ConsultarNfseFaixaResposta>";

                    if (gsNumeroNota != "")
                    {
                      GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, gsNumeroNota, gsXmlPrefeitura);
                    }
                }
                else    // Resposta com erro
                {
                    // The situation code is not needed here, so the one-argument overload is used.
                    string msg = retornaMesagemRetorno(resp);
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + msg + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                }
        }

        /// <summary>
        /// Cancellation is not carried out by this plugin. resposta receives
        /// Rotinas.OperacaoNaoImplementada("CancelarNfse") and no request is sent.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_ralnerex_rtc BeltaroCancelarNfse " + VERSAO);

            resposta = Rotinas.OperacaoNaoImplementada("CancelarNfse");
        }

        #region metodos handler 
        /// <summary>
        /// Builds the service's lot from the generic lot, one RPS per index. The method reads
        /// per-provider settings through FunGenericas. It also sets the
        /// DescontoIncondicionadoSpecified and DescontoCondicionadoSpecified flags on the caller's
        /// original values object, and those flags then drive the base, net value and discount
        /// output. Provider municipality data comes from envio.ComplementoLote, and IBS/CBS rates
        /// come from envio.ComplementoServicos.
        /// </summary>
        private nfse_ralnerex_rtc.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.EnviarLoteRpsEnvio orig,BeltaroEnviarLoteRpsEnvio envio)
        {
            // When this setting is non-empty, it overrides every RPS's own special regime, and it
            // must parse as a signed byte.
            string sRegimeEspecialTributacao = FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item,"RegimeEspecialTributacao");

            string sNumDoc = "";
            // Only in the homologation environment ("h") does a value from
            // FunGenericas.BuscaChaveConfigurador replace the lot's InscricaoMunicipal. In other
            // environments, or when that value is empty, the original InscricaoMunicipal is sent.
            if (envio.Ambiente.Equals("h"))
            {
                sNumDoc = FunGenericas.BuscaChaveConfigurador(envio);
            }

            nfse_ralnerex_rtc.EnviarLoteRpsEnvio dest = new nfse_ralnerex_rtc.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_ralnerex_rtc.tcLoteRps();
            // For example, lot number 27 gives Id "lote_27".
            dest.LoteRps.Id = "lote_" + orig.LoteRps.NumeroLote;            
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.Cnpj = orig.LoteRps.CpfCnpj.Item;

            if (!sNumDoc.Equals(""))
                dest.LoteRps.InscricaoMunicipal = sNumDoc;
            else
                dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;

            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;

            // The array is sized by the declared QuantidadeRps, not by the length of ListaRps.
            // Index i of the original list is read for each slot, so the original list needs at
            // least that many entries.
            dest.LoteRps.ListaRps = new nfse_ralnerex_rtc.tcRps[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_ralnerex_rtc.tcRps();
                dest.LoteRps.ListaRps[i].InfRps = new nfse_ralnerex_rtc.tcInfRps();

                nfse_ralnerex_rtc.tcInfRps destRps = dest.LoteRps.ListaRps[i].InfRps;
                nfsetipos.tcInfRps origRps = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDeclaracaoPrestacaoServico = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcIBSCBS origDclIBSCBS = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS;

                // For example, RPS number 15 gives Id "rps_15".
                destRps.Id = "rps_" + origRps.IdentificacaoRps.Numero;
                destRps.IdentificacaoRps = new nfse_ralnerex_rtc.tcIdentificacaoRps();
                destRps.IdentificacaoRps.Numero = origRps.IdentificacaoRps.Numero;
                destRps.IdentificacaoRps.Serie = origRps.IdentificacaoRps.Serie;
                destRps.IdentificacaoRps.Tipo = origRps.IdentificacaoRps.Tipo;
                destRps.DataEmissao = origRps.DataEmissao;
                // Maps ExigibilidadeISS to NaturezaOperacao. Values 1 and 4 give 1 when the
                // service municipality equals the provider's municipality and 2 otherwise. Values
                // 2 and 3 give 3, 5 gives 4, 6 gives 5, and 7 gives 6. Any other value leaves
                // NaturezaOperacao unset. For example, 4 with both municipalities equal gives 1.
                switch (origInfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS)
                {
                    case 1:
                    case 4:
                        if (envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == origInfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio)
                            destRps.NaturezaOperacao = 1;
                        else
                            destRps.NaturezaOperacao = 2;
                        break;
                    case 2:
                    case 3:
                        destRps.NaturezaOperacao = 3;
                        break;
                    case 5:                    
                        destRps.NaturezaOperacao = 4;
                        break;
                    case 6:
                        destRps.NaturezaOperacao = 5;
                        break;
                    case 7:
                        destRps.NaturezaOperacao = 6;
                        break;
                }
                if (!String.IsNullOrEmpty(sRegimeEspecialTributacao))
                {
                    destRps.RegimeEspecialTributacaoSpecified = true;
                    // Convert.ToSByte throws FormatException if the configured text is not a
                    // number.
                    destRps.RegimeEspecialTributacao = Convert.ToSByte(sRegimeEspecialTributacao);
                }
                else
                {
                    destRps.RegimeEspecialTributacaoSpecified = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
                    destRps.RegimeEspecialTributacao = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
                }
                // IncentivoFiscal of the generic type is written into the field named
                // IncentivadorCultural.
                destRps.OptanteSimplesNacional = origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
                destRps.IncentivadorCultural = origInfDeclaracaoPrestacaoServico.IncentivoFiscal;
                destRps.Status = origRps.Status;

                if (origRps.RpsSubstituido != null)
                {
                    destRps.RpsSubstituido = new nfse_ralnerex_rtc.tcIdentificacaoRps();
                    destRps.RpsSubstituido.Numero = origRps.RpsSubstituido.Numero;
                    destRps.RpsSubstituido.Serie = origRps.RpsSubstituido.Serie;
                    destRps.RpsSubstituido.Tipo = origRps.RpsSubstituido.Tipo;
                }

                destRps.Servico = new nfse_ralnerex_rtc.tcDadosServico();
                nfse_ralnerex_rtc.tcDadosServico destServico = destRps.Servico;
                nfsetipos.tcDadosServico origServico = origInfDeclaracaoPrestacaoServico.Servico;

                destServico.Valores = new nfse_ralnerex_rtc.tcValores();

                destServico.Valores.ValorServicos = origServico.Valores.ValorServicos;
                destServico.Valores.ValorDeducoes = origServico.Valores.ValorDeducoes;
                // Setting each XxxSpecified flag to true makes XmlSerializer write the field even
                // when it is zero. The net-value steps below still use the original flags, not
                // these.
                destServico.Valores.ValorDeducoesSpecified = true;
                destServico.Valores.ValorPis = origServico.Valores.ValorPis;
                destServico.Valores.ValorPisSpecified = true;
                destServico.Valores.ValorCofins = origServico.Valores.ValorCofins;
                destServico.Valores.ValorCofinsSpecified = true;
                destServico.Valores.ValorInss = origServico.Valores.ValorInss;
                destServico.Valores.ValorInssSpecified = true;
                destServico.Valores.ValorIr = origServico.Valores.ValorIr;
                destServico.Valores.ValorIrSpecified = true;
                destServico.Valores.ValorCsll = origServico.Valores.ValorCsll;
                destServico.Valores.ValorCsllSpecified = true;
                // IssRetido lives on the original Servico but goes into the destination Valores.
                destServico.Valores.IssRetido = origServico.IssRetido;
                destServico.Valores.ValorIss = origServico.Valores.ValorIss;
                destServico.Valores.ValorLiquidoNfseSpecified = true;

                // A setting of exactly "nao" turns the unconditional discount off on the original
                // object. Any other value, including empty, turns it on. This flag then controls
                // the base, the net value and the copy on the next lines.
                if (FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "GerarTagDescontoIncondicionado").Equals("nao"))
                {
                    origServico.Valores.DescontoIncondicionadoSpecified = false;
                }
                else
                {
                    origServico.Valores.DescontoIncondicionadoSpecified = true;
                }
                // The conditional discount is always marked as present, so it is always subtracted
                // from the net value and always written.
                origServico.Valores.DescontoCondicionadoSpecified = true;

                destServico.Valores.ValorIssSpecified = true;
                destServico.Valores.OutrasRetencoes = origServico.Valores.OutrasRetencoes;
                destServico.Valores.OutrasRetencoesSpecified = true;

                // Base = ValorServicos minus the deductions (when present) minus the unconditional
                // discount (when enabled). For example, 1000 with deductions of 100 and a discount
                // of 50 gives 850.
                destServico.Valores.BaseCalculoSpecified = true;
                destServico.Valores.BaseCalculo = origServico.Valores.ValorServicos;
                if (origServico.Valores.ValorDeducoesSpecified)
                {
                    destServico.Valores.BaseCalculo = destServico.Valores.BaseCalculo - origServico.Valores.ValorDeducoes;
                }
                if (origServico.Valores.DescontoIncondicionadoSpecified)
                {
                    destServico.Valores.BaseCalculo = destServico.Valores.BaseCalculo - origServico.Valores.DescontoIncondicionado;
                }

                destServico.Valores.Aliquota = origServico.Valores.Aliquota;
                destServico.Valores.AliquotaSpecified = origServico.Valores.AliquotaSpecified;
                // When ISS is retained (IssRetido == 1), the retained value equals the whole
                // ValorIss. Otherwise it is 0 and is not written. The flag also picks TpRetIssqn
                // further down.
                if (origServico.IssRetido == 1)
                {
                    destServico.Valores.ValorIssRetidoSpecified = true;
                    destServico.Valores.ValorIssRetido = destServico.Valores.ValorIss;
                }
                else
                {
                    destServico.Valores.ValorIssRetidoSpecified = false;
                    destServico.Valores.ValorIssRetido = 0;
                }
                destServico.Valores.ValorLiquidoNfseSpecified = true;
                // Net = ValorServicos - retained ISS - each present PIS, COFINS, INSS, IR, CSLL
                // and other retention - the enabled discounts. For example, 1000 with 50 retained
                // ISS, PIS 6.50 and COFINS 30 gives 913.50.
                destServico.Valores.ValorLiquidoNfse = origServico.Valores.ValorServicos - destServico.Valores.ValorIssRetido;
                if (origServico.Valores.ValorPisSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.ValorPis;
                }
                if (origServico.Valores.ValorCofinsSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.ValorCofins;
                }
                if (origServico.Valores.ValorInssSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.ValorInss;
                }
                if (origServico.Valores.ValorIrSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.ValorIr;
                }
                if (origServico.Valores.ValorCsllSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.ValorCsll;
                }
                if (origServico.Valores.OutrasRetencoesSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.OutrasRetencoes;
                }
                if (origServico.Valores.DescontoIncondicionadoSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.DescontoIncondicionado;
                }
                if (origServico.Valores.DescontoCondicionadoSpecified)
                {
                    destServico.Valores.ValorLiquidoNfse = destServico.Valores.ValorLiquidoNfse - origServico.Valores.DescontoCondicionado;
                }
                
                destServico.Valores.DescontoCondicionado = origServico.Valores.DescontoCondicionado;
                // This flag was forced to true on the original above, so the conditional discount
                // is always serialized.
                destServico.Valores.DescontoCondicionadoSpecified = origServico.Valores.DescontoCondicionadoSpecified;

                // preenche o valor do desconto somente se "GerarTagDescontoIncondicionado" nao estiver definido como "nao"

                if (!FunGenericas.BuscaComplementosConfigurador(orig.LoteRps.CpfCnpj.Item, "GerarTagDescontoIncondicionado").Equals("nao"))
                {
                    // When the setting is "nao", the destination discount keeps its default value,
                    // and the flag copied next is false, so the discount is not written.
                    destServico.Valores.DescontoIncondicionado = origServico.Valores.DescontoIncondicionado;                   
                }
                destServico.Valores.DescontoIncondicionadoSpecified = origServico.Valores.DescontoIncondicionadoSpecified;

                // PIS/COFINS details are written only when either tax is positive. A CST from "00"
                // to "09" maps to the matching enum value, and any other code, including null,
                // becomes Item01. The base is the full ValorServicos, the retention type is always
                // 1, and the rates are the fixed strings "0.65" and "3.00", not derived from the
                // amounts.
                if (origServico.Valores.ValorPis > 0 || origServico.Valores.ValorCofins > 0)
                {
                    switch (origServico.CST)
                    {
                        case "00":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item00;
                            break;
                        case "01":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item01;
                            break;
                        case "02":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item02;
                            break;
                        case "03":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item03;
                            break;
                        case "04":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item04;
                            break;
                        case "05":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item05;
                            break;
                        case "06":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item06;
                            break;
                        case "07":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item07;
                            break;
                        case "08":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item08;
                            break;
                        case "09":
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item09;
                            break;
                        default:
                            destServico.Valores.CSTPisCofins = nfse_ralnerex_rtc.TSTipoCST.Item01;
                            break;
                    }
                    destServico.Valores.CSTPisCofinsSpecified = true;
                    destServico.Valores.BaseCalculoPisCofinsSpecified = true;
                    destServico.Valores.BaseCalculoPisCofins = origServico.Valores.ValorServicos;
                    destServico.Valores.TipoRetencaoPisCofinsSpecified = true;
                    destServico.Valores.TipoRetencaoPisCofins = 1;
                    if (origServico.Valores.ValorPis > 0)
                    {
                        destServico.Valores.AliqPisSpecified = true;
                        destServico.Valores.AliqPis = "0.65";
                    }
                    if (origServico.Valores.ValorCofins > 0)
                    {
                        destServico.Valores.AliqCofinsSpecified = true;
                        destServico.Valores.AliqCofins = "3.00";
                    }
                }

                // Builds the DPS data. TpAmb is 1 only for Ambiente "p" and 2 for any other value.
                // CTribNac gets the full ItemListaServico, while the service item further down
                // keeps only four characters. Both the emission and service locations use the
                // provider's municipality, not the service municipality.
                destRps.DadosDPS = new nfse_ralnerex_rtc.tcDadosDPS();
                destRps.DadosDPS.TpEmit = "1";
                destRps.DadosDPS.TpAmbSpecified = true;
                destRps.DadosDPS.TpAmb = envio.Ambiente.Equals("p") ? 1 : 2;
                destRps.DadosDPS.DhEmiSpecified = true;
                destRps.DadosDPS.DhEmi = origRps.DataEmissao;
                destRps.DadosDPS.VerAplic = "1.0.0";
                destRps.DadosDPS.CTribNac = origServico.ItemListaServico;
                destRps.DadosDPS.CLocEmiSpecified = true;
                destRps.DadosDPS.CLocEmi = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
                destRps.DadosDPS.CLocPrestacaoSpecified = true;
                destRps.DadosDPS.CLocPrestacao = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
                destRps.DadosDPS.TribIssqnSpecified = true;
                // OptanteSimplesNacional 1 gives OpSimpNac 3, and any other value gives 1. Only
                // for 3 are RegEspTrib "0" and RegApTribSN "1" written.
                destRps.DadosDPS.OpSimpNac = (sbyte)(origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional == 1 ? 3 : 1);
                if (destRps.DadosDPS.OpSimpNac == 3)
                {
                    destRps.DadosDPS.RegEspTrib = "0";
                    destRps.DadosDPS.RegApTribSN = "1";
                }
                // Maps ExigibilidadeISS to TribIssqn: 1 gives 1, 2 and 3 give 4, 4 gives 3, 5
                // gives 2. Values 6, 7 and others leave it unset, although TribIssqnSpecified is
                // already true.
                switch (origInfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS)
                {
                    case 1:
                        destRps.DadosDPS.TribIssqn = 1;
                        break;
                    case 2:
                        destRps.DadosDPS.TribIssqn = 4;
                        break;
                    case 3:
                        destRps.DadosDPS.TribIssqn = 4;
                        break;
                    case 4:
                        destRps.DadosDPS.TribIssqn = 3;
                        break;
                    case 5:
                        destRps.DadosDPS.TribIssqn = 2;
                        break;
                }
                destRps.DadosDPS.TpRetIssqnSpecified = true;
                // 2 when ISS is retained (the flag set above), otherwise 1.
                destRps.DadosDPS.TpRetIssqn = (destServico.Valores.ValorIssRetidoSpecified ? 2 : 1);

                if (origInfDeclaracaoPrestacaoServico.IBSCBS != null)
                {
                    // The recipient is sent only when the IBS/CBS group has a dest element and
                    // indDest is the string "1".
                    if (origInfDeclaracaoPrestacaoServico.IBSCBS.dest != null && origInfDeclaracaoPrestacaoServico.IBSCBS.indDest == "1")
                    {
                        destRps.Destinatario = new nfse_ralnerex_rtc.tcDestinatario();

                        nfsetipos.tcDest origDest = origInfDeclaracaoPrestacaoServico.IBSCBS.dest;
                        destRps.Destinatario.CnpjCpf = origDest.Item;             // obrigatório
                        destRps.Destinatario.Nome = origDest.xNome;               // obrigatório
                        destRps.Destinatario.Telefone = origDest.fone;            // opcional
                        destRps.Destinatario.Email = origDest.email;              // opcional

                        if (origDest.end != null)
                        {
                            // The choice element decides the address kind. xLgr1 means a foreign
                            // address (tcEndExt): country, foreign postal code, city and region.
                            // xLgr means a national address (tcEndNac): CEP and municipality,
                            // where Convert.ToInt32 throws on non-numeric text. The street fields
                            // are copied in both cases.
                            if (origDest.end.ItemElementName == nfsetipos.tcEndChoice.xLgr1)
                            {
                                nfsetipos.tcEndExt origEndExt = (nfsetipos.tcEndExt)origDest.end.Item;
                                destRps.Destinatario.CodPais = origEndExt.cPais;           // obrigatório
                                destRps.Destinatario.CodPostalExt = origEndExt.cEndPost;   // obrigatório
                                destRps.Destinatario.Cidade = origEndExt.xCidade;          // obrigatório
                                destRps.Destinatario.UF = origEndExt.xEstProvReg;          // obrigatório
                            }
                            else if (origDest.end.ItemElementName == nfsetipos.tcEndChoice.xLgr)
                            {
                                nfsetipos.tcEndNac origEndNac = (nfsetipos.tcEndNac)origDest.end.Item;
                                destRps.Destinatario.CEP = origEndNac.CEP;                 // obrigatório
                                destRps.Destinatario.CodMunicipioSpecified = true;
                                destRps.Destinatario.CodMunicipio = Convert.ToInt32(origEndNac.cMun);  // obrigatório
                            }
                            destRps.Destinatario.Logradouro = origDest.end.xLgr;           // opcional
                            destRps.Destinatario.Numero = origDest.end.nro;                // opcional
                            destRps.Destinatario.Complemento = origDest.end.xCpl;          // opcional
                            destRps.Destinatario.Bairro = origDest.end.xBairro;            // opcional
                        }
                    }
                }

                if (origDclIBSCBS != null)
                {
                    // Control data is sent whenever the declaration has an IBS/CBS group, even
                    // when the value and recipient parts below are absent.
                    destRps.ControleIBSCBS = new nfse_ralnerex_rtc.tcControleIBSCBS();
                    destRps.ControleIBSCBS.FinNFSeSpecified = true;
                    destRps.ControleIBSCBS.FinNFSe = Convert.ToInt16(origDclIBSCBS.finNFSe);
                    destRps.ControleIBSCBS.IndFinalSpecified = true;
                    destRps.ControleIBSCBS.IndFinal = Convert.ToInt16(origDclIBSCBS.indFinal);
                    destRps.ControleIBSCBS.TpOperSpecified = true;
                    destRps.ControleIBSCBS.TpOper = Convert.ToInt16(origDclIBSCBS.tpOper);
                    destRps.ControleIBSCBS.TpEnteGovSpecified = true;
                    destRps.ControleIBSCBS.TpEnteGov = Convert.ToInt16(origDclIBSCBS.tpEnteGov);

                    // campo de preenchimento obrigatório
                    destRps.ControleIBSCBS.IndDestSpecified = true;
                    // The indicator is copied into IndDest even when no recipient element was
                    // built above.
                    destRps.ControleIBSCBS.IndDest = Convert.ToInt16(origDclIBSCBS.indDest);
                    destRps.ControleIBSCBS.CIndOp = origDclIBSCBS.cIndOp;
                    
                    // The IBS/CBS value block is built only when valores, trib, total and
                    // IBSCBSTot are all present. If any one of them is missing, destRps.IBSCBS
                    // stays null.
                    if (origDclIBSCBS.valores != null)
                    {
                        if (origDclIBSCBS.valores.trib != null)
                        {
                            if (origDclIBSCBS.valores.trib.total != null)
                            {
                                if (origDclIBSCBS.valores.trib.total.IBSCBSTot != null)
                                {
                                    destRps.IBSCBS = new nfse_ralnerex_rtc.tcIBSCBS();

                                    // Running sum that starts at the IBS/CBS base and grows by
                                    // each state, municipal and CBS amount found in the service
                                    // loop.
                                    decimal valorTotalIBSCBS = 0;

                                    nfsetipos.tcIBSCBSTot origTotal = origDclIBSCBS.valores.trib.total.IBSCBSTot;
                                   
                                    destRps.IBSCBS.IBSCBSBaseCalculoSpecified = true;
                                    destRps.IBSCBS.IBSCBSBaseCalculo = origTotal.vBCIBSCBS.Value;

                                    valorTotalIBSCBS = origTotal.vBCIBSCBS.Value;

                                    // Walks every ComplementoServicos entry of the envelope, not
                                    // only the one for this RPS. Each pass overwrites the same
                                    // rate and value fields, so the last service with a group
                                    // wins, while every pass adds to the sum. For example, two
                                    // services each with vIBSUF 10 give IBSUFValor 10 but add 20
                                    // to the sum.
                                    for (int j = 0; j < envio.ComplementoServicos.Length; j++)
                                    {
                                        nfsetipos.tcComplementoServico origCompServico = envio.ComplementoServicos[j];
                                        nfsetipos.tcDadosServico origServ = origCompServico.Servico;
                                        nfsetipos.tcIBSCBSServico origIbsCbs = origServ.IBSCBS;
                                        nfsetipos.tcGIBSCBSServico origGibsCbs = origIbsCbs.gIBSCBS;

                                        if (origGibsCbs != null)
                                        {
                                            if (origGibsCbs.gIBSUF != null)
                                            {
                                                destRps.IBSCBS.IBSUFAliquotaSpecified = true;
                                                destRps.IBSCBS.IBSUFAliquota = origGibsCbs.gIBSUF.pIBSUF.Value;
                                                destRps.IBSCBS.IBSUFValorSpecified = true;
                                                destRps.IBSCBS.IBSUFValor = origGibsCbs.gIBSUF.vIBSUF.Value;
                                                // Each .Value read on these nullable amounts throws
                                                // InvalidOperationException when the source left it
                                                // empty.
                                                valorTotalIBSCBS += origGibsCbs.gIBSUF.vIBSUF.Value;
                                                if (origGibsCbs.gIBSUF.gRed != null)
                                                {
                                                    destRps.IBSCBS.IBSUFPercReducaoSpecified = true;
                                                    destRps.IBSCBS.IBSUFPercReducao = origGibsCbs.gIBSUF.gRed.pRedAliq.Value;
                                                    destRps.IBSCBS.IBSUFAliquotaEfetivaSpecified = true;
                                                    destRps.IBSCBS.IBSUFAliquotaEfetiva = origGibsCbs.gIBSUF.gRed.pAliqEfet.Value;
                                                }
                                                if (origGibsCbs.gIBSUF.gDif != null)
                                                {
                                                    destRps.IBSCBS.IBSUFPercDiferimentoSpecified = true;
                                                    destRps.IBSCBS.IBSUFPercDiferimento = origGibsCbs.gIBSUF.gDif.pDif.Value;
                                                    destRps.IBSCBS.IBSUFValorDiferidoSpecified = true;
                                                    destRps.IBSCBS.IBSUFValorDiferido = origGibsCbs.gIBSUF.gDif.vDif.Value;
                                                }                                                
                                            }
                                            if (origGibsCbs.gIBSMun != null)
                                            {
                                                destRps.IBSCBS.IBSMunAliquotaSpecified = true;
                                                destRps.IBSCBS.IBSMunAliquota = origGibsCbs.gIBSMun.pIBSMun.Value;
                                                destRps.IBSCBS.IBSMunValorSpecified = true;
                                                destRps.IBSCBS.IBSMunValor = origGibsCbs.gIBSMun.vIBSMun.Value;
                                                valorTotalIBSCBS += origGibsCbs.gIBSMun.vIBSMun.Value;
                                                if (origGibsCbs.gIBSMun.gRed != null)
                                                {
                                                    destRps.IBSCBS.IBSMunPercReducaoSpecified = true;
                                                    destRps.IBSCBS.IBSMunPercReducao = origGibsCbs.gIBSMun.gRed.pRedAliq.Value;
                                                    destRps.IBSCBS.IBSMunAliquotaEfetivaSpecified = true;
                                                    destRps.IBSCBS.IBSMunAliquotaEfetiva = origGibsCbs.gIBSMun.gRed.pAliqEfet.Value;
                                                }
                                                if (origGibsCbs.gIBSMun.gDif != null)
                                                {
                                                    destRps.IBSCBS.IBSMunPercDiferimentoSpecified = true;
                                                    destRps.IBSCBS.IBSMunPercDiferimento = origGibsCbs.gIBSMun.gDif.pDif.Value;
                                                    destRps.IBSCBS.IBSMunValorDiferidoSpecified = true;
                                                    destRps.IBSCBS.IBSMunValorDiferido = origGibsCbs.gIBSMun.gDif.vDif.Value;
                                                }
                                            }       
                                            if (origGibsCbs.gCBS != null)
                                            {
                                                destRps.IBSCBS.CBSAliquotaSpecified = true;
                                                destRps.IBSCBS.CBSAliquota = origGibsCbs.gCBS.pCBS.Value;
                                                destRps.IBSCBS.CBSValorSpecified = true;
                                                destRps.IBSCBS.CBSValor = origGibsCbs.gCBS.vCBS.Value;
                                                valorTotalIBSCBS += origGibsCbs.gCBS.vCBS.Value;
                                                if (origGibsCbs.gCBS.gRed != null)
                                                {
                                                    destRps.IBSCBS.CBSPercReducaoSpecified = true;
                                                    destRps.IBSCBS.CBSPercReducao = origGibsCbs.gCBS.gRed.pRedAliq.Value;
                                                    destRps.IBSCBS.CBSAliquotaEfetivaSpecified = true;
                                                    destRps.IBSCBS.CBSAliquotaEfetiva = origGibsCbs.gCBS.gRed.pAliqEfet.Value;
                                                }
                                                if (origGibsCbs.gCBS.gDif != null)
                                                {
                                                    destRps.IBSCBS.CBSPercDiferimentoSpecified = true;
                                                    destRps.IBSCBS.CBSPercDiferimento = origGibsCbs.gCBS.gDif.pDif.Value;
                                                    destRps.IBSCBS.CBSValorDiferidoSpecified = true;
                                                    destRps.IBSCBS.CBSValorDiferido = origGibsCbs.gCBS.gDif.vDif.Value;
                                                }
                                            }
                                        }
                                    }
                                    // From the totals: gIBS supplies the presumed credit and the
                                    // total IBS, while gCBS supplies only its presumed credit.
                                    if (origTotal.gIBS != null)
                                    {
                                        destRps.IBSCBS.IBSCreditoPresumidoValorSpecified = true;
                                        destRps.IBSCBS.IBSCreditoPresumidoValor = origTotal.gIBS.vCredPres.Value;

                                        destRps.IBSCBS.IBSValorTotalSpecified = true;
                                        destRps.IBSCBS.IBSValorTotal = origTotal.gIBS.vIBS.Value;
                                    }
                                    if (origTotal.gCBS != null)
                                    {                                        
                                        destRps.IBSCBS.CBSCreditoPresumidoValorSpecified = true;
                                        destRps.IBSCBS.CBSCreditoPresumidoValor = origTotal.gCBS.vCredPres.Value;
                                    }

                                    // Verifica se a NFSe possui ResíduoReembolso ou Repasse de Receita
                                    if (origDclIBSCBS.valores.gReeRepRes != null && origDclIBSCBS.valores.gReeRepRes.documentos != null && origDclIBSCBS.valores.gReeRepRes.documentos.Count > 0)
                                    {
                                        // Only the first refund/repass document counts. Without
                                        // documents, the reimbursement is 0 but is still written.
                                        destRps.IBSCBS.IBSValorReembolso = origDclIBSCBS.valores.gReeRepRes.documentos[0].vlrReeRepRes;
                                    }
                                    else
                                    {
                                        destRps.IBSCBS.IBSValorReembolso = 0;
                                    }
                                    destRps.IBSCBS.IBSValorReembolsoSpecified = true;
                                    // For example, base 1000 plus state 1, municipal 0 and CBS 9
                                    // gives a sum of 1010. With a reimbursement of 10,
                                    // ValorTotalComTributos is 1000.
                                    destRps.IBSCBS.ValorTotalComTributosSpecified = true;
                                    // Deve ser o total do IBSCBS menos o residuo de reembolso, para não duplicar valor 
                                    //  ja que o residuo esta somado dentro do totalIBSCBS.
                                    destRps.IBSCBS.ValorTotalComTributos = valorTotalIBSCBS - destRps.IBSCBS.IBSValorReembolso;

                                    if (envio.ComplementoLote != null)
                                    {
                                        if (envio.ComplementoLote.DadosPrestador != null)
                                        {
                                            if (envio.ComplementoLote.DadosPrestador.Endereco != null)
                                            {
                                                // The incidence locality is always the provider's
                                                // municipality code, and its name field receives the
                                                // provider's Uf value.
                                                destRps.IBSCBS.LocalidadeIncidenciaCodSpecified = true;
                                                destRps.IBSCBS.LocalidadeIncidenciaCod = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;

                                                destRps.IBSCBS.LocalidadeIncidenciaNome = envio.ComplementoLote.DadosPrestador.Endereco.Uf;

                                            }


                                        }

                                    }



                                    // O pRedutor do IBSCBS é exclusivo de Compra Governamental, então só é
                                    //  preenchido quando informado.
                                    if (origDclIBSCBS.valores.trib.gCompraGov != null)
                                    {
                                        destRps.IBSCBS.PercRedutorCompraGovSpecified = true;
                                        destRps.IBSCBS.PercRedutorCompraGov = origDclIBSCBS.valores.trib.gCompraGov.pRedutor.Value;
                                    }

                                }
                            }
                        }
                    }
                }

                // Competence is always written, taken from the declaration.
                destRps.DataCompetenciaSpecified = true;
                destRps.DataCompetencia = origInfDeclaracaoPrestacaoServico.Competencia;

                // Keeps the first four characters, so "010101" becomes "0101". Substring throws
                // ArgumentOutOfRangeException when the code is shorter than four characters.
                destServico.ItemListaServico = origServico.ItemListaServico.Substring(0, 4);
                destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
                destServico.CodigoCnae = origServico.CodigoCnae;
                destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
                destServico.Discriminacao = origServico.Discriminacao;
                destServico.CodigoMunicipio = origServico.CodigoMunicipio;

                destRps.Prestador = new nfse_ralnerex_rtc.tcIdentificacaoPrestador();
                // Whatever the CpfCnpj item holds is written into the Cnpj field, whether it is a
                // CNPJ or a CPF.
                destRps.Prestador.Cnpj = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                destRps.Prestador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;

                // The taker element is always created, so an empty taker is sent when the
                // declaration has none.
                destRps.Tomador = new nfse_ralnerex_rtc.tcDadosTomador();
                if (origInfDeclaracaoPrestacaoServico.Tomador != null)
                {
                    nfse_ralnerex_rtc.tcDadosTomador destTomador = destRps.Tomador;
                    nfsetipos.tcDadosTomador origTomador = origInfDeclaracaoPrestacaoServico.Tomador;
                    if (origTomador.IdentificacaoTomador != null)
                    {
                        destTomador.IdentificacaoTomador = new nfse_ralnerex_rtc.tcIdentificacaoTomador();
                        if (origTomador.IdentificacaoTomador.CpfCnpj != null)
                        {
                            destTomador.IdentificacaoTomador.CpfCnpj = new nfse_ralnerex_rtc.tcCpfCnpj();
                            // Only the Cnpj choice maps to Cnpj; any other choice becomes Cpf.
                            destTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (origTomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_ralnerex_rtc.ItemChoiceType.Cnpj : nfse_ralnerex_rtc.ItemChoiceType.Cpf;
                            destTomador.IdentificacaoTomador.CpfCnpj.Item = origTomador.IdentificacaoTomador.CpfCnpj.Item;
                        }
                    }
                    destTomador.RazaoSocial = origTomador.RazaoSocial;
                    if (origTomador.Endereco != null)
                    {
                        destTomador.Endereco = new nfse_ralnerex_rtc.tcEndereco();
                        destTomador.Endereco.Endereco = origTomador.Endereco.Endereco;
                        destTomador.Endereco.Numero = origTomador.Endereco.Numero;
                        destTomador.Endereco.Complemento = origTomador.Endereco.Complemento;
                        destTomador.Endereco.Bairro = origTomador.Endereco.Bairro;
                        destTomador.Endereco.CodigoMunicipioSpecified = origTomador.Endereco.CodigoMunicipioSpecified;
                        destTomador.Endereco.CodigoMunicipio = origTomador.Endereco.CodigoMunicipio;
                        destTomador.Endereco.Uf = origTomador.Endereco.Uf;
                        // The CEP is always marked present, even if the source address has no CEP.
                        destTomador.Endereco.CepSpecified = true;
                        destTomador.Endereco.Cep = origTomador.Endereco.Cep;
                        // The taker's municipal registration is sent only when the taker's
                        // municipality equals the service municipality and the taker's
                        // identification was built.
                        if(destTomador.Endereco.CodigoMunicipio == origServico.CodigoMunicipio && destTomador.IdentificacaoTomador != null)
                            destTomador.IdentificacaoTomador.InscricaoMunicipal = origTomador.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    if (origTomador.Contato != null)
                    {
                        destTomador.Contato = new nfse_ralnerex_rtc.tcContato();
                        destTomador.Contato.Telefone = origTomador.Contato.Telefone;
                        destTomador.Contato.Email = origTomador.Contato.Email;
                    }
                }
                // No intermediary is ever sent, whatever the declaration contains.
                destRps.IntermediarioServico = null;                           
            }
            return dest;
        }

        /// <summary>
        /// Copies only the provider document, the municipal registration and the protocol.
        /// </summary>
        public nfse_ralnerex_consultarloterps_v1_rtc.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.ConsultarLoteRpsEnvio orig)
        {
            nfse_ralnerex_consultarloterps_v1_rtc.ConsultarLoteRpsEnvio dest = new nfse_ralnerex_consultarloterps_v1_rtc.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_ralnerex_consultarloterps_v1_rtc.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.Protocolo;

            return dest;
        }

        /// <summary>
        /// Copies the provider plus the RPS number, serie and type, unchanged.
        /// </summary>
        public nfse_ralnerex_nfserps_v1.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.ConsultarNfseRpsEnvio orig)
        {
            nfse_ralnerex_nfserps_v1.ConsultarNfseRpsEnvio dest = new nfse_ralnerex_nfserps_v1.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_ralnerex_nfserps_v1.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;

            dest.IdentificacaoRps = new nfse_ralnerex_nfserps_v1.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// The service request holds one note number, so only the start of the range is used,
        /// normalized by retornaNumeroNfse.
        /// </summary>
        public nfse_ralnerex_nfs_v1.ConsultarNfseEnvio ConverteConsultarNfseEnvio(nfsetipos.ConsultarNfseFaixaEnvio orig)
        {
            nfse_ralnerex_nfs_v1.ConsultarNfseEnvio dest = new nfse_ralnerex_nfs_v1.ConsultarNfseEnvio();
            dest.Prestador = new nfse_ralnerex_nfs_v1.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.Prestador.InscricaoMunicipal;

            dest.NumeroNfse = retornaNumeroNfse(orig.Faixa.NumeroNfseInicial);
            
            return dest;
        }

        /// <summary>
        /// Builds a cancellation request. The note number is normalized by retornaNumeroNfse, and
        /// the numeric cancellation code is sent as text.
        /// </summary>
        public nfse_ralnerex_cancelar_v1.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig)
        {
            nfse_ralnerex_cancelar_v1.CancelarNfseEnvio dest = new nfse_ralnerex_cancelar_v1.CancelarNfseEnvio();
            dest.Pedido = new nfse_ralnerex_cancelar_v1.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_ralnerex_cancelar_v1.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_ralnerex_cancelar_v1.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = retornaNumeroNfse(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();

            return dest;
        }

        /// <summary>
        /// Maps a note in the nfse_ralnerex schema onto the generic tcInfNfse. Most Specified flags
        /// are cleared, so only the main values come across. The RPS status is fixed at 1, and the
        /// country code is fixed at "1058". NaturezaOperacao is mapped back to ExigibilidadeISS as
        /// 1 and 2 to 1, 3 to 3, 4 to 5, 5 to 6, 6 to 7; other values leave it unset.
        /// </summary>
        private void ConverteNfse(nfse_ralnerex.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            
            if (nfseOrig.Servico != null && nfseOrig.Servico.Valores != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculoSpecified = false;
                nfseDest.ValoresNfse.AliquotaSpecified = false;
                nfseDest.ValoresNfse.ValorIssSpecified = false;
                // Net = services minus each present PIS, COFINS, INSS, IR and CSLL. For example,
                // 1000 with PIS 6.50 and CSLL 10 gives 983.50. Discounts and other retentions are
                // not subtracted here, unlike the send conversion.
                nfseDest.ValoresNfse.ValorLiquidoNfse = 
                    nfseOrig.Servico.Valores.ValorServicos 
                    - (nfseOrig.Servico.Valores.ValorPisSpecified ? nfseOrig.Servico.Valores.ValorPis : 0)
                    - (nfseOrig.Servico.Valores.ValorCofinsSpecified ? nfseOrig.Servico.Valores.ValorCofins : 0)
                    - (nfseOrig.Servico.Valores.ValorInssSpecified ? nfseOrig.Servico.Valores.ValorInss : 0)
                    - (nfseOrig.Servico.Valores.ValorIrSpecified ? nfseOrig.Servico.Valores.ValorIr : 0)
                    - (nfseOrig.Servico.Valores.ValorCsllSpecified ? nfseOrig.Servico.Valores.ValorCsll : 0);
            }           

            nfseDest.ValorCreditoSpecified = false;            
            if (nfseOrig.PrestadorServico != null && nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                // The CEP is converted to text with ToString, because the generic address stores
                // it as a string.
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep.ToString();
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico destDeclaracao = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            destDeclaracao.Rps = new nfsetipos.tcInfRps();
            if (nfseOrig.IdentificacaoRps != null)
            {
                destDeclaracao.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                destDeclaracao.Rps.IdentificacaoRps.Numero = nfseOrig.IdentificacaoRps.Numero;
                destDeclaracao.Rps.IdentificacaoRps.Serie = nfseOrig.IdentificacaoRps.Serie;
                destDeclaracao.Rps.IdentificacaoRps.Tipo = nfseOrig.IdentificacaoRps.Tipo;
            }                
            destDeclaracao.Rps.DataEmissao = nfseOrig.DataEmissaoRps;
            // The RPS status is written as 1 whatever the source note says.
            destDeclaracao.Rps.Status = 1;            

            destDeclaracao.Rps.RpsSubstituido = null;

            destDeclaracao.Competencia = nfseOrig.Competencia;
            destDeclaracao.Servico = new nfsetipos.tcDadosServico();

            // Read outside the null check above, so a note without Servico would fail here.
            nfse_ralnerex.tcDadosServico origServico = nfseOrig.Servico;
            nfsetipos.tcDadosServico destServico = destDeclaracao.Servico;

            if (origServico.Valores != null)
            {
                destDeclaracao.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();

                nfse_ralnerex.tcValores origValores = origServico.Valores;
                nfsetipos.tcValoresDeclaracaoServico destValores = destServico.Valores;

                destValores.ValorServicos = origValores.ValorServicos;
                destValores.ValorDeducoesSpecified = false;
                destValores.ValorPisSpecified = false;
                destValores.ValorCofinsSpecified = false;
                destValores.ValorInssSpecified = false;
                destValores.ValorIrSpecified = false;
                destValores.ValorCsllSpecified = false;
                destValores.OutrasRetencoesSpecified = false;
                destValores.ValorIssSpecified = false;
                destValores.AliquotaSpecified = false;
                destValores.DescontoIncondicionadoSpecified = false;
                destValores.DescontoCondicionadoSpecified = false;
                destServico.IssRetido = origServico.Valores.IssRetido;
                
            }

            destServico.ResponsavelRetencaoSpecified = false;
            destServico.ItemListaServico = origServico.ItemListaServico;
            destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
            destServico.CodigoCnae = origServico.CodigoCnae;
            destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
            destServico.Discriminacao = origServico.Discriminacao;
            destServico.CodigoMunicipio = origServico.CodigoMunicipio;
            destServico.CodigoPais = "1058";
            switch (nfseOrig.NaturezaOperacao)
            {
                case 1:
                case 2:
                    destServico.ExigibilidadeISS = 1;
                    break;
                case 3:
                    destServico.ExigibilidadeISS = 3;
                    break;
                case 4:
                    destServico.ExigibilidadeISS = 5;
                    break;
                case 5:
                    destServico.ExigibilidadeISS = 6;
                    break;
                case 6:
                    destServico.ExigibilidadeISS = 7;
                    break;
            }
            destServico.MunicipioIncidenciaSpecified = false;
            destServico.NumeroProcesso = null;

            if (nfseOrig.PrestadorServico != null)
            {
                destDeclaracao.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                destDeclaracao.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The provider is always tagged as Cnpj, since the source identification has only
                // a Cnpj field.
                destDeclaracao.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                destDeclaracao.Prestador.CpfCnpj.Item = nfseOrig.PrestadorServico.IdentificacaoPrestador.Cnpj;
                destDeclaracao.Prestador.InscricaoMunicipal = nfseOrig.PrestadorServico.IdentificacaoPrestador.InscricaoMunicipal;
            }

            if (nfseOrig.TomadorServico != null)
            {
                destDeclaracao.Tomador = new nfsetipos.tcDadosTomador();
                destDeclaracao.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                destDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The Cnpj choice maps to Cnpj; any other choice becomes Cpf.
                destDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_ralnerex.ItemChoiceType.Cnpj) ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                destDeclaracao.Tomador.IdentificacaoTomador.CpfCnpj.Item = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;

                destDeclaracao.Tomador.IdentificacaoTomador.InscricaoMunicipal = nfseOrig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                destDeclaracao.Tomador.RazaoSocial = nfseOrig.TomadorServico.RazaoSocial;
                if (nfseOrig.TomadorServico.Endereco != null)
                {
                    destDeclaracao.Tomador.Endereco = new nfsetipos.tcEndereco();
                    destDeclaracao.Tomador.Endereco.Endereco = nfseOrig.TomadorServico.Endereco.Endereco;
                    destDeclaracao.Tomador.Endereco.Numero = nfseOrig.TomadorServico.Endereco.Numero;
                    destDeclaracao.Tomador.Endereco.Complemento = nfseOrig.TomadorServico.Endereco.Complemento;
                    destDeclaracao.Tomador.Endereco.Bairro = nfseOrig.TomadorServico.Endereco.Bairro;
                    destDeclaracao.Tomador.Endereco.CodigoMunicipioSpecified = nfseOrig.TomadorServico.Endereco.CodigoMunicipioSpecified;
                    destDeclaracao.Tomador.Endereco.CodigoMunicipio = nfseOrig.TomadorServico.Endereco.CodigoMunicipio;
                    destDeclaracao.Tomador.Endereco.Uf = nfseOrig.TomadorServico.Endereco.Uf;
                    destDeclaracao.Tomador.Endereco.CodigoPaisSpecified = false;
                    destDeclaracao.Tomador.Endereco.Cep = nfseOrig.TomadorServico.Endereco.Cep.ToString();
                }
                if (nfseOrig.TomadorServico.Contato != null)
                {
                    destDeclaracao.Tomador.Contato = new nfsetipos.tcContato();
                    destDeclaracao.Tomador.Contato.Email = nfseOrig.TomadorServico.Contato.Email;
                    destDeclaracao.Tomador.Contato.Telefone = nfseOrig.TomadorServico.Contato.Telefone;
                }
            }

            if (nfseOrig.IntermediarioServico != null)
            {
                destDeclaracao.Intermediario = new nfsetipos.tcDadosIntermediario();
                destDeclaracao.Intermediario.IdentificacaoIntermediario = new nfsetipos.tcIdentificacaoIntermediario();
                destDeclaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj = new nfsetipos.tcCpfCnpj();
                destDeclaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName = (nfseOrig.IntermediarioServico.CpfCnpj.ItemElementName == nfse_ralnerex.ItemChoiceType.Cnpj) ? nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                destDeclaracao.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item = nfseOrig.IntermediarioServico.CpfCnpj.Item;
                destDeclaracao.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal = nfseOrig.IntermediarioServico.InscricaoMunicipal;
                destDeclaracao.Intermediario.RazaoSocial = nfseOrig.IntermediarioServico.RazaoSocial;
            }

            // No construction, special regime or substituted note is carried over. Simples
            // Nacional and the incentive are copied as they are.
            destDeclaracao.ConstrucaoCivil = null;
            destDeclaracao.RegimeEspecialTributacaoSpecified = false;
            destDeclaracao.OptanteSimplesNacional = nfseOrig.OptanteSimplesNacional;
            destDeclaracao.IncentivoFiscal = nfseOrig.IncentivadorCultural;
        }
        #endregion metodos handler

        #region funcoes Sispref

        /// <summary>
        /// Returns the note number as plain digits. A trimmed value longer than 11 characters loses
        /// its first four characters and goes through long.Parse to drop leading zeros. For
        /// example, "000100000123" becomes "00000123" and then 123. The result then goes through
        /// int.Parse, so "0045" gives "45" and an empty string gives "0". Non-digits, or values
        /// beyond int range, throw.
        /// </summary>
        public string retornaNumeroNfse(string numeroNfse)
        {
            int nret = 0;
            if (numeroNfse.Trim().Length > 11) numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();
            if (numeroNfse != null && !numeroNfse.Equals("")) nret = int.Parse(numeroNfse);

            return nret.ToString();
        }

        /// <summary>
        /// Writes to the relative folder "lotes" under the current working directory and replaces
        /// any earlier file of the same name. StreamWriter throws when that folder does not exist.
        /// </summary>
        private void GravaRetornoConsultarLote(string resposta, string nomeArquivo)
        {
            StreamWriter wr = new StreamWriter("lotes\\" + nomeArquivo);
            wr.WriteLine(resposta);
            wr.Close();
        }

        /// <summary>
        /// Concatenates all lines of the saved file without line breaks. Any exception (missing
        /// file, missing folder, access denied) gives a fixed Situacao 3 answer with code 99 that
        /// names the file looked for.
        /// </summary>
        private string LeArquivoConsultarloteRpsResposta(string cnpj, string protocolo)
        {
            string nomeArquivo = cnpj + "." + protocolo;
            string dados = "";

            try
            {
                StreamReader sr = new StreamReader("lotes\\" + nomeArquivo);
                string line = "";
                while ((line = sr.ReadLine()) != null)
                {
                    dados += line;
                }

                sr.Close();

                return dados;
            }
            catch (Exception)
            {
                return "<ConsultarLoteRpsResposta><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + nomeArquivo + " não encontrado na pasta lotes!</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Convenience overload for callers that need only the message list; the situation value is
        /// dropped.
        /// </summary>
        private string retornaMesagemRetorno(string resp)
        {
            string situacao = "";
            return retornaMesagemRetorno(resp, ref situacao);
        }

        /// <summary>
        /// Rebuilds each MensagemRetorno found in any namespace as Codigo, Mensagem and Correcao,
        /// keeping their order. When any code is "E221", situacao becomes "2"; otherwise the
        /// caller's value is left as it was. With no messages, a fixed 9999 entry pointing to the
        /// response log is returned.
        /// </summary>
        private string retornaMesagemRetorno(string resp, ref string situacao)
        {
            string msgreturn = "";

            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(resp);
            XmlNodeList xnlMensagens = xd.GetElementsByTagName("MensagemRetorno", "*"); 
            if(xnlMensagens != null && xnlMensagens.Count > 0)
            {
                string msg = xnlMensagens[0].FirstChild.Value;
                for (int i = 0; i < xnlMensagens.Count; i++)
                {
                    XmlNode xnMensagem = xnlMensagens[i];
                    string cod = "";
                    string mensagem = "";
                    string correcao = "";
                    foreach (XmlNode xnCampo in xnMensagem.ChildNodes)
                    {
                        // Matching by LocalName accepts prefixed children. Unknown children are
                        // ignored, and a missing field stays empty in the output.
                        if (xnCampo.LocalName.Equals("Codigo")) cod = xnCampo.InnerText;
                        else if (xnCampo.LocalName.Equals("Mensagem")) mensagem = xnCampo.InnerText;
                        else if (xnCampo.LocalName.Equals("Correcao")) correcao = xnCampo.InnerText;
                    }
                    msgreturn = msgreturn + "<MensagemRetorno><Codigo>" + cod + "</Codigo><Mensagem>" + mensagem + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno>";
                    // Because the check runs for each message, a single E221 anywhere in the list
                    // sets "2", and no later message sets it back.
                    if (cod.Equals("E221")) situacao = "2";
                }

                return msgreturn;
            }
            return "<MensagemRetorno><Codigo>9999</Codigo><Mensagem>Erro XML retorno. Não foi encontrada lista de erros!</Mensagem><Correcao>Verificar Log de resposta da prefeitura</Correcao></MensagemRetorno>";
      
        }

        /// <summary>
        /// Builds a minimal CompNfse from the first match of each element in the reply, so only one
        /// note is returned even when the reply holds several. The RPS children are read by
        /// position: 0 is Numero, 1 is Serie, 2 is Tipo. Both dates get "T00:00:00" appended, and
        /// the note's emission date also fills Competencia. The RPS status is fixed at 1 and
        /// IncentivoFiscal at 2.
        /// </summary>
        private string MontaCompNfse(string respPrefeitura)
        {
            XmlDocument xdResp = new XmlDocument();
            xdResp.XmlResolver = null;
            xdResp.LoadXml(respPrefeitura);
            // The first "Numero" in document order, in any namespace, is taken as the note number.
            // It must come before any RPS Numero in the reply.
            XmlNodeList xnNumero = xdResp.GetElementsByTagName("Numero", "*");
            // Qualified-name lookup, unlike the lookups that use "*", so a prefixed
            // IdentificacaoRps would not be found.
            XmlNodeList xnRps = xdResp.GetElementsByTagName("IdentificacaoRps");

            string rpsNumero = xnRps[0].ChildNodes[0].InnerText;
            string rpsSerie = xnRps[0].ChildNodes[1].InnerText;
            string rpsTipo = xnRps[0].ChildNodes[2].InnerText;

            XmlNodeList xnlData = xdResp.GetElementsByTagName("DataEmissaoRps");
            string data = xnlData[0].InnerText;
            
            // The RPS date from the reply is used as a date only: a value D becomes D followed by
            // "T00:00:00".
            string dataHora = data + "T00:00:00";

            XmlNodeList xnlEmissao = xdResp.GetElementsByTagName("DataEmissao", "*");
            string dataEmissao = xnlEmissao[0].InnerText + "T00:00:00";

            XmlNodeList xnlTagCodigoVerificacao = xdResp.GetElementsByTagName("CodigoVerificacao", "*");

            XmlNodeList xnlSimplesNacional = xdResp.GetElementsByTagName("OptanteSimplesNacional", "*");
            // Defaults to "2" when the reply has no OptanteSimplesNacional element.
            string simplesNacional = "2";
            if (xnlSimplesNacional != null && xnlSimplesNacional.Count > 0)
            {
                simplesNacional = xnlSimplesNacional[0].InnerText;
            }

            // Shared state read by the query methods right after this call. The stored number is
            // trimmed, while the XML below keeps the untrimmed text.
            gsNumeroNota = xnNumero[0].InnerText.Trim();
            string resposta = "<CompNfse><Nfse><InfNfse><Numero>" + xnNumero[0].InnerText + "</Numero><CodigoVerificacao>" + xnlTagCodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + dataEmissao +
                                "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + rpsNumero + "</Numero><Serie>" + rpsSerie + "</Serie><Tipo>" + rpsTipo + "</Tipo></IdentificacaoRps><DataEmissao>" + dataHora + "</DataEmissao> <Status>1</Status></Rps><Competencia>" + dataEmissao + "</Competencia><OptanteSimplesNacional>" + simplesNacional + "</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

            return resposta;
        }
        #endregion funcoes Capital
    }
}
