// Stand-in for the host program's routines (the host cannot be had): log, the not-implemented answer,
// the configurator's settings and the saving of the web service's answers, as the plug-in calls them.
using System;
using System.IO;
using nfsecomum;

namespace Funcoes
{
    public static class Log
    {
        public static void WriteLine(string texto)
        {
            File.AppendAllText("plugins.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto + Environment.NewLine);
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>999</Codigo><Mensagem>Operação " + operacao + " não implementada para este município.</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }

    public static class FunGenericas
    {
        // configurador.txt: one setting a line, "cnpj;campo;valor"
        public static string BuscaComplementosConfigurador(string cnpj, string campo)
        {
            if (!File.Exists("configurador.txt"))
                return "";
            foreach (string linha in File.ReadAllLines("configurador.txt"))
            {
                string[] partes = linha.Split(new[] { ';' }, 3);
                if (partes.Length == 3 && partes[0].Trim() == cnpj && partes[1].Trim() == campo)
                    return partes[2].Trim();
            }
            return "";
        }

        public static string BuscaChaveConfigurador(BeltaroEnviarLoteRpsEnvio envio)
        {
            return BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "ChaveHomologacao");
        }
    }

    public static class GravaXmlPrefeitura
    {
        public static void GravaXmlPrefeituraConsulta(string cnpj, string numeroNota, string xml)
        {
            Directory.CreateDirectory("xmlprefeitura");
            File.WriteAllText(Path.Combine("xmlprefeitura", cnpj + "_" + numeroNota + ".xml"), xml);
        }
    }
}
