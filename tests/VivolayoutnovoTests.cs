/*
 * Runs the new Vivo portal robot: the invoice list through Main with id_variavel_1 2, the Vivo
 * Fixo list with id_variavel_1 1, a refused password, and the DDD-to-state lookup in Utils. File
 * names from this portal use the invoice number when it has one and the due date with dashes when
 * it doesn't.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using download_arquivos_pdfs.Genericos;
using OpenQA.Selenium;
using Xunit;

namespace download_arquivos_pdfs.Tests
{
    public class VivolayoutnovoTests
    {
        // The account of stubs/portais/dados.json on www.vivo.com.br: invoices 1002 (contested) and
        // 1003 fall due on 15/03/2024; its Vivo Fixo list has a bill due on 25/03/2024.
        static readonly (string, object)[] Conta = { ("fornecedor_conta", "VIVO"), ("layout_vivo_novo", "sim"), ("login", "55.666.777/0001-23"),
                ("email_vivo", "financeiro@empresa.com.br"), ("senha", "empresas123"), ("unidade_consumidora", "11912345678"), ("coleta", 0) };

        static string Arquivo(string nome)
        {
            return Path.Combine(Planilha.Downloads, nome);
        }

        [Fact]
        public void corporativo_pela_Main_baixa_os_tres_arquivos_da_data_menos_os_contestados()
        {
            // The first three are the boleto, detalhada and conta eletrônica files of invoice
            // 1003. The fourth is the boleto of invoice 1002, which is contested and must not be
            // downloaded.
            string[] nomes = { "boleto_55666777000123_1003.pdf", "detalhada_55666777000123_1003.pdf", "conta_eletronica_55666777000123_1003.zip", "boleto_55666777000123_1002.pdf" };
            Array.ForEach(nomes, nome => File.Delete(Arquivo(nome)));

            Program.Main(new[] { Planilha.Criar(Planilha.Linha(Conta, ("id_variavel_1", 2), ("data_vencimento", new DateTime(2024, 3, 15)))) });

            foreach (string nome in nomes.Take(3))
            {
                Assert.Contains("conta 55666777000123 - vencimento 15/03/2024 - fatura 1003", File.ReadAllText(Arquivo(nome)));
            }
            // The file was deleted before the run, so its absence means it was never downloaded.
            Assert.False(File.Exists(Arquivo(nomes[3])));
        }

        [Fact]
        public void vivo_fixo_baixa_a_fatura_e_a_conta_eletronica_da_data()
        {
            string[] nomes = { "fatura_55666777000123_25-03-2024.pdf", "conta_eletronica_55666777000123_25-03-2024.zip" };
            Array.ForEach(nomes, nome => File.Delete(Arquivo(nome)));

            new VivolayoutnovoTest().vivolayoutnovo(Planilha.Ler(Planilha.Linha(Conta, ("id_variavel_1", 1), ("id_variavel_2", "SIM"), ("data_vencimento", new DateTime(2024, 3, 25)))));

            Assert.StartsWith("%PDF", File.ReadAllText(Arquivo(nomes[0])));
            Assert.StartsWith("PK", File.ReadAllText(Arquivo(nomes[1])));
            Assert.All(nomes, nome => Assert.Contains("conta 55666777000123 - vencimento 25/03/2024", File.ReadAllText(Arquivo(nome))));
        }

        [Fact]
        public void senha_recusada_lanca_e_fecha_o_navegador()
        {
            // Counting chromedriver processes before and after the run shows that the robot quit
            // its driver before throwing. Any other chromedriver processes cancel out, as long as
            // none start or stop during the test.
            int abertos = Process.GetProcessesByName("chromedriver").Length;

            // ThrowsAny passes for WebDriverException and for any type derived from it.
            Assert.ThrowsAny<WebDriverException>(() => new VivolayoutnovoTest().vivolayoutnovo(Planilha.Ler(Planilha.Linha(Conta, ("senha", "senha_errada"), ("id_variavel_1", 2)))));

            Assert.Equal(abertos, Process.GetProcessesByName("chromedriver").Length);
        }

        [Fact]
        public void verificaEStadoDoNumero_da_o_estado_do_ddd_e_vazio_para_um_desconhecido()
        {
            Utils util = new Utils();

            // Area codes 11, 68 and 63 map to São Paulo, Acre and Tocantins. An unknown code such
            // as 99 gives an empty string rather than an exception.
            Assert.Equal("São Paulo", util.verificaEStadoDoNumero("11"));
            Assert.Equal("Acre", util.verificaEStadoDoNumero("68"));
            Assert.Equal("Tocantins", util.verificaEStadoDoNumero("63"));
            Assert.Equal("", util.verificaEStadoDoNumero("99"));
        }
    }
}
