// Does the host program's part: creates the plug-in, reads the envelope of the operation from an XML file,
// calls the plug-in and prints its answer.  Usage: example OPERACAO [ENVELOPE.xml URL]
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using plugins;

namespace example
{
    public static class Program
    {
        /// <summary>
        /// args[0] picks the operation by exact, case-sensitive match. With no arguments, args[0]
        /// throws IndexOutOfRangeException. A name that matches no case leaves resposta empty, so
        /// only a blank line is printed. Every envelope operation reads its file from args[1],
        /// passes null as the certificate, and prints whatever the plug-in put into resposta.
        /// </summary>
        public static void Main(string[] args)
        {
            Directory.CreateDirectory("lotes");
            IPluginSolucao plugin = new plugin_ralnerex_rtc();
            string resposta = "", homologacao = "";
            // The URL is optional: with two arguments or fewer, the plug-in gets an empty string.
            string url = args.Length > 2 ? args[2] : "";
            switch (args[0])
            {
                case "Versao":
                    plugin.Versao(ref resposta);
                    break;
                case "RetornaURLs":
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    // RetornaURLs fills two refs; the second goes on its own line so that both
                    // appear in one printout.
                    resposta += Environment.NewLine + homologacao;
                    break;
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // The synchronous send gets 1 and 0 for the parameters that the interface
                    // names tentativas and intervalo.
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), url, null, ref resposta);
                    break;
            }
            Console.WriteLine(resposta);
        }

        /// <summary>
        /// Deserializes the whole file as T with a fresh XmlSerializer. A missing file, or XML that
        /// does not match T, throws out of Main uncaught, while the using block still closes the
        /// reader.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (StreamReader sr = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
        }
    }
}
