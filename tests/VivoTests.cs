/*
 * Runs the Vivo robot against the old portal: a fixo login through Main with slow downloads of the
 * bill and the conta eletrônica, a móvel login with coleta 1 over a range, and three failing rows
 * in one table. The login is given with punctuation, and the expected file names use only its
 * digits.
 */
using System;
using System.Data;
using System.IO;
using download_arquivos_pdfs.Contas;
using OpenQA.Selenium;
using Xunit;

namespace download_arquivos_pdfs.Tests
{
    public class VivoTests
    {
        // Accounts of stubs/portais/dados.json on login.vivo.com.br.
        static readonly (string, object)[] Conta = { ("fornecedor_conta", "VIVO"), ("login", "22.333.444/0001-90"), ("senha", "fixo123"),
                ("id_variavel_1", 1), ("id_variavel_2", "NAO"), ("coleta", 0), ("unidade_consumidora", "1133334444"), ("data_vencimento", new DateTime(2024, 3, 5)) };

        /// <summary>
        /// Returns the text so the caller can check the file's start: "%PDF" for a PDF, "PK" for a
        /// ZIP. The portal stores the PDF in the ZIP without compression, so the account text is
        /// also found inside the ZIP.
        /// </summary>
        static string Baixado(string nome, string conta, string data)
        {
            string texto = File.ReadAllText(Path.Combine(Planilha.Downloads, nome));
            Assert.Contains("conta " + conta + " - vencimento " + data, texto);
            return texto;
        }

        [Fact]
        public void fixo_coleta_0_pela_Main_espera_os_downloads_lentos_da_fatura_e_da_conta_eletronica()
        {
            // These are the names as the test expects them, including the space before each
            // extension and the upper-case ZIP. The last two are the portal's own names, which
            // must be gone once each download has been renamed.
            string[] nomes = { "VIVO_22333444000190_05_03_2024 .pdf", "VIVO_22333444000190_05_03_2024 .ZIP", "fatura_22333444000190_05-03-2024.pdf", "conta_eletronica_22333444000190_05-03-2024.zip" };
            Array.ForEach(nomes, nome => File.Delete(Path.Combine(Planilha.Downloads, nome)));

            // With id_variavel_2 set to "SIM", the test expects the conta eletrônica ZIP as well
            // as the bill PDF.
            Program.Main(new[] { Planilha.Criar(Planilha.Linha(Conta, ("id_variavel_2", "SIM"))) });

            Assert.StartsWith("%PDF", Baixado(nomes[0], "22333444000190", "05/03/2024"));
            Assert.StartsWith("PK", Baixado(nomes[1], "22333444000190", "05/03/2024"));
            // Nothing is left under the portal's own names: each finished download was renamed.
            Assert.False(File.Exists(Path.Combine(Planilha.Downloads, nomes[2])));
            Assert.False(File.Exists(Path.Combine(Planilha.Downloads, nomes[3])));
            // The expected log message is matched exactly, including its double space.
            Assert.Contains("Finalizou o download VIVO  dos arquivos com sucesso", File.ReadAllText(Planilha.Log));
        }

        [Fact]
        public void movel_coleta_1_baixa_os_meses_com_fatura_e_pula_os_sem()
        {
            // The account has bills due on 31/01, 31/03 and 30/04/2024: none in December and February.
            string[] datas = { "31/01/2024", "31/03/2024", "30/04/2024" };
            Array.ForEach(datas, data => File.Delete(Path.Combine(Planilha.Downloads, "VIVO_33444555000101_" + data.Replace("/", "_") + ".pdf")));
            Vivo vivo = new Vivo();

            // Setting id_variavel_1 to 2 and putting a mobile line in unidade_consumidora selects
            // the móvel login. The range from 31/12/2023 to 30/04/2024 spans five month-ends, and
            // only three of them have bills.
            vivo.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("login", "33.444.555/0001-01"), ("senha", "movel123"), ("id_variavel_1", 2), ("unidade_consumidora", "11987654321"),
                ("coleta", 1), ("coleta_inicio", new DateTime(2023, 12, 31)), ("coleta_fim", new DateTime(2024, 4, 30)))));

            Array.ForEach(datas, data => Baixado("VIVO_33444555000101_" + data.Replace("/", "_") + ".pdf", "33444555000101", data));
        }

        [Fact]
        public void sem_faturas_login_recusado_e_campo_vazio_marcam_o_status_e_fecham_o_navegador()
        {
            // The three rows are an account with no invoices, a missing unidade_consumidora and a
            // wrong password. A single executeSript call handles them all and must not throw, so
            // each failure has to end up as a status on its own row.
            DataTable dt = Planilha.Ler(
                Planilha.Linha(Conta, ("login", "44555666000112"), ("senha", "vazio123")),
                Planilha.Linha(Conta, ("unidade_consumidora", null)),
                Planilha.Linha(Conta, ("senha", "senha_errada")));
            Vivo vivo = new Vivo();
            try
            {
                vivo.executeSript(dt);
                // After the whole table has been processed, the robot's browser session must
                // already be quit.
                Assert.Null(((WebDriver)vivo.driver).SessionId);
            }
            finally
            {
                vivo.driver?.Quit();
            }

            Assert.Equal("Sem Nfs.", dt.Rows[0]["Status processo"]);
            Assert.Equal("Campos obrigatórios não preenchidos, sessão para este item encerrada.", dt.Rows[1]["Status processo"]);
            Assert.Equal("Login ou senha incorretos.", dt.Rows[2]["Status processo"]);
        }
    }
}
