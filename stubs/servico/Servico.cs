// Stand-in for the municipal NFS-e web service (the service cannot be had): a SOAP 1.1 server on the loopback URL
// given at its start. It keeps in memory what it receives, issues the NFS-e of the batches it accepts and answers
// the queries from them, in the service's wire format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace servico
{
    public class Servico
    {
        private const string NS = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd";

        private class Nota
        {
            public string Cnpj, Protocolo, Serie, NumeroRps, Numero, Xml;
        }

        private readonly List<Nota> notas = new List<Nota>();
        private readonly HttpListener listener = new HttpListener();
        public readonly List<string> Recebidos = new List<string>();

        public static void Main(string[] args)
        {
            new Servico().Inicia(args[0]);
            Console.WriteLine("Serviço NFS-e em " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia(string url)
        {
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    XmlDocument soap = new XmlDocument();
                    soap.Load(ctx.Request.InputStream);
                    XmlNode op = soap.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].SelectSingleNode("*");
                    string parametros = op.SelectSingleNode("*[local-name()='parameters']").InnerText;
                    Recebidos.Add(parametros);
                    XmlDocument msg = new XmlDocument();
                    msg.LoadXml(parametros);
                    XmlDocument d = new XmlDocument();
                    d.LoadXml(SemNamespace(msg.DocumentElement));
                    string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + op.LocalName + "Response xmlns=\"" + NS + "\"><return xmlns=\"\">"
                        + SecurityElement.Escape(Responde(op.LocalName, d)) + "</return></" + op.LocalName + "Response></soap:Body></soap:Envelope>";
                    byte[] bytes = Encoding.UTF8.GetBytes(envelope);
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        private string Responde(string operacao, XmlDocument d)
        {
            string cnpj = Texto(d, "/*/Prestador/Cnpj");
            switch (operacao)
            {
                case "RecepcionarLoteRps":
                    return Recepciona(d.SelectSingleNode("/*/LoteRps"));
                case "ConsultarLoteRps":
                    return Resposta("ConsultarLoteRpsResposta", true, notas.FindAll(n => n.Cnpj == cnpj && n.Protocolo == Texto(d, "/*/Protocolo")), "Protocolo não encontrado");
                case "ConsultarNfsePorRps":
                    return Resposta("ConsultarNfseRpsResposta", false, notas.FindAll(n => n.Cnpj == cnpj && n.Serie == Texto(d, "/*/IdentificacaoRps/Serie") && n.NumeroRps == Texto(d, "/*/IdentificacaoRps/Numero")), "RPS não encontrado");
                case "ConsultarNfse":
                    return Resposta("ConsultarNfseResposta", true, notas.FindAll(n => n.Cnpj == cnpj && n.Numero == Texto(d, "/*/NumeroNfse")), "NFS-e não encontrada");
            }
            return Erro(operacao + "Resposta", "E9", "Operação " + operacao + " desconhecida.", "");
        }

        private string Recepciona(XmlNode lote)
        {
            string cnpj = Texto(lote, "Cnpj");
            XmlNodeList lista = lote.SelectNodes("ListaRps/Rps/InfRps");
            if (Texto(lote, "InscricaoMunicipal") == "")
                return Erro("RecepcionarLoteRpsResposta", "E1", "Inscrição municipal do prestador não informada.", "Informe a inscrição municipal.");
            if (Texto(lote, "QuantidadeRps") != lista.Count.ToString())
                return Erro("RecepcionarLoteRpsResposta", "E2", "QuantidadeRps difere do número de RPS do lote.", "Informe em QuantidadeRps o número de RPS.");
            foreach (XmlNode rps in lista)
            {
                string serie = Texto(rps, "IdentificacaoRps/Serie"), numero = Texto(rps, "IdentificacaoRps/Numero");
                if (notas.Exists(n => n.Cnpj == cnpj && n.Serie == serie && n.NumeroRps == numero))
                    return Erro("RecepcionarLoteRpsResposta", "E3", "RPS " + serie + "." + numero + " já convertido em NFS-e.", "Envie um RPS não convertido.");
            }

            string protocolo = Guid.NewGuid().ToString();
            foreach (XmlNode rps in lista)
            {
                Nota n = new Nota { Cnpj = cnpj, Protocolo = protocolo, Serie = Texto(rps, "IdentificacaoRps/Serie"), NumeroRps = Texto(rps, "IdentificacaoRps/Numero"), Numero = (notas.Count + 1).ToString() };
                n.Xml = "<CompNfse><Nfse><InfNfse><Numero>" + n.Numero + "</Numero><CodigoVerificacao>" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper() + "</CodigoVerificacao><DataEmissao>" + DateTime.Today.ToString("yyyy-MM-dd") + "</DataEmissao>"
                    + rps.SelectSingleNode("IdentificacaoRps").OuterXml + "<DataEmissaoRps>" + Data(Texto(rps, "DataEmissao")) + "</DataEmissaoRps>"
                    + Copia(rps, "NaturezaOperacao") + Copia(rps, "OptanteSimplesNacional") + Copia(rps, "IncentivadorCultural") + "<Competencia>" + Data(Texto(rps, "DataCompetencia")) + "</Competencia>" + Copia(rps, "Servico")
                    + "<PrestadorServico><IdentificacaoPrestador>" + rps.SelectSingleNode("Prestador").InnerXml + "</IdentificacaoPrestador></PrestadorServico><TomadorServico>" + rps.SelectSingleNode("Tomador").InnerXml + "</TomadorServico></InfNfse></Nfse></CompNfse>";
                notas.Add(n);
            }
            return "<RecepcionarLoteRpsResposta><NumeroLote>" + Texto(lote, "NumeroLote") + "</NumeroLote><DataRecebimento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></RecepcionarLoteRpsResposta>";
        }

        private static string Resposta(string raiz, bool lista, List<Nota> achadas, string erro)
        {
            if (achadas.Count == 0)
                return Erro(raiz, "E4", erro + " para o prestador.", "Verifique os dados da consulta.");
            string xml = "";
            foreach (Nota n in achadas)
                xml += n.Xml;
            return "<" + raiz + ">" + (lista ? "<ListaNfse>" + xml + "</ListaNfse>" : xml) + "</" + raiz + ">";
        }

        private static string Erro(string raiz, string codigo, string mensagem, string correcao)
        {
            return "<" + raiz + "><ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + mensagem + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno></ListaMensagemRetorno></" + raiz + ">";
        }

        private static string SemNamespace(XmlNode no)
        {
            if (no.NodeType == XmlNodeType.Text)
                return SecurityElement.Escape(no.Value);
            string filhos = "";
            foreach (XmlNode filho in no.ChildNodes)
                filhos += SemNamespace(filho);
            return "<" + no.LocalName + ">" + filhos + "</" + no.LocalName + ">";
        }

        private static string Texto(XmlNode no, string caminho)
        {
            XmlNode achado = no.SelectSingleNode(caminho);
            return achado == null ? "" : achado.InnerText;
        }

        private static string Copia(XmlNode no, string nome)
        {
            XmlNode achado = no.SelectSingleNode(nome);
            return achado == null ? "" : achado.OuterXml;
        }

        private static string Data(string dataHora)
        {
            return dataHora.Length < 10 ? dataHora : dataHora.Substring(0, 10);
        }
    }
}
