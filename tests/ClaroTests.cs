/*
 * Runs the Claro robot against the local portal in two ways: through Program.Main with a workbook
 * saved to disk, and through executeSript on a DataTable built by Planilha.Ler. Each test deletes
 * the files it expects before the run, so a file left by an earlier run can't make it pass. The
 * checks cover the renamed PDF's text, the log, the row's status column and, after a failure,
 * whether the browser was closed.
 */
using System;
using System.Data;
using System.IO;
using download_arquivos_pdfs.Contas;
using OpenQA.Selenium;
using Xunit;

namespace download_arquivos_pdfs.Tests
{
    public class ClaroTests
    {
        // An account of stubs/portais/dados.json; the portal offers its bills of the 10th, January to April 2024 (March's
        // a slow download), and of the last day of January to March 2024.
        static readonly (string, object)[] Conta = { ("fornecedor_conta", "Claro"), ("login", "11222333000181"), ("senha", "claro123"),
                ("id_variavel_1", 1), ("coleta", 0), ("data_vencimento", new DateTime(2024, 3, 10)) };

        /// <summary>
        /// Gives the name the robot is expected to save a bill under: CLARO, the login and the due
        /// date with slashes turned into underscores. For example, "10/03/2024" gives
        /// CLARO_11222333000181_10_03_2024.pdf in the Downloads folder.
        /// </summary>
        static string Arquivo(string data)
        {
            return Path.Combine(Planilha.Downloads, "CLARO_11222333000181_" + data.Replace("/", "_") + ".pdf");
        }

        /// <summary>
        /// ReadAllText throws if the file is absent. The text check then shows the file is the bill
        /// of this account and date, because the portal writes "conta &lt;login&gt; - vencimento
        /// &lt;date&gt;" into each PDF.
        /// </summary>
        static void Baixado(string data)
        {
            string texto = File.ReadAllText(Arquivo(data));
            Assert.Contains("conta 11222333000181 - vencimento " + data, texto);
        }

        [Fact]
        public void coleta_0_pela_Main_espera_o_download_lento_e_renomeia()
        {
            // This is the name the portal sends the March bill under: the type, the login digits
            // and the date with dashes instead of slashes.
            string doPortal = Path.Combine(Planilha.Downloads, "fatura_11222333000181_10-03-2024.pdf");
            File.Delete(Arquivo("10/03/2024"));
            File.Delete(doPortal);

            // Main takes the workbook path as args[0]. The row keeps the account's coleta 0 and
            // due date 10/03/2024, which is the slow download.
            Program.Main(new[] { Planilha.Criar(Planilha.Linha(Conta)) });

            Baixado("10/03/2024");
            // Nothing is left under the portal's own name: the finished download was renamed.
            Assert.False(File.Exists(doPortal));
            // Planilha.Log is Documentos/LogFile.txt under the working directory, the file Main's
            // run appends to.
            Assert.Contains("Item: 0 | Processo concluido com sucesso", File.ReadAllText(Planilha.Log));
        }

        [Fact]
        public void coleta_1_baixa_uma_fatura_por_mes_e_o_dia_31_volta_depois_de_fevereiro()
        {
            string[] datas = { "31/01/2024", "29/02/2024", "31/03/2024" };
            Array.ForEach(datas, data => File.Delete(Arquivo(data)));
            // With coleta 1 and a range from 31/01 to 31/03/2024, the expected dates show the day
            // 31 held back to 29 in February 2024, a leap year, and coming back to 31 in March.
            DataTable dt = Planilha.Ler(Planilha.Linha(Conta, ("coleta", 1), ("coleta_inicio", new DateTime(2024, 1, 31)), ("coleta_fim", new DateTime(2024, 3, 31))));

            new Claro().executeSript(dt);

            Array.ForEach(datas, Baixado);
            // The robot writes the status into the row of the DataTable it was given, so the test
            // reads it from dt.
            Assert.Equal("Processo concluido com sucesso", dt.Rows[0]["Status processo"]);
        }

        /// <summary>
        /// The cases are a wrong password; the right password with 11/02/2024, a day with no bill,
        /// since the account's bills fall on the 10th and the last day of the month; and an empty
        /// password, which is expected to fail with the dashboard message.
        /// </summary>
        [Theory]
        [InlineData("senha_errada", 10, "Erro ao reliazar o login")]
        [InlineData("claro123", 11, "não está disponivel")]
        [InlineData("", 10, "Erro ao carregar dashboard")]
        public void login_recusado_data_ausente_ou_campo_vazio_lancam_ArgumentException_e_fecham_o_navegador(string senha, int dia, string mensagem)
        {
            Claro claro = new Claro();
            try
            {
                var erro = Assert.Throws<ArgumentException>(() => claro.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("senha", senha), ("data_vencimento", new DateTime(2024, 2, dia))))));
                Assert.Contains(mensagem, erro.Message);
                // A WebDriver whose session has been quit reports a null SessionId. This checks
                // that the robot closed the browser before the exception left executeSript.
                Assert.Null((claro.driver as WebDriver)?.SessionId);
            }
            finally
            {
                // Quits the browser if an assertion failed before the robot closed it, so a
                // failing case leaves no browser for the following tests.
                claro.driver?.Quit();
            }
        }

        [Fact]
        public void linha_ja_concluida_nao_e_processada()
        {
            Claro claro = new Claro();

            // An empty password would fail at login. Because the row already carries the concluded
            // status, it is skipped, and a null driver shows that no browser was even started.
            claro.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("senha", ""), ("Status processo", "Processo concluido com sucesso"))));

            Assert.Null(claro.driver);
        }
    }
}
