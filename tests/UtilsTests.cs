/*
 * Tests Utils reading the Para_Processar sheet into a DataTable, appending to the log file, and
 * Main's message for a workbook that does not exist. The assembly attribute below turns off
 * parallel runs for the whole test assembly. This matters because the tests share the Downloads
 * folder, the log file, Console.Out and the browser.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using download_arquivos_pdfs.Genericos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace download_arquivos_pdfs.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void getDadosAprocessar_le_linhas_e_colunas_da_planilha()
        {
            string caminho = Planilha.Criar(
                Planilha.Linha(new (string, object)[0], ("login", "11222333000181"), ("data_vencimento", new DateTime(2024, 3, 5))),
                Planilha.Linha(new (string, object)[0], ("login", "outro"), ("coleta", 1)));

            DataTable dt = new Utils().getDadosAprocessar(caminho);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(Planilha.Colunas, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("11222333000181", dt.Rows[0]["login"].ToString());
            // The cell comes back as a DateTime, and its ToString follows the current culture of
            // the test run.
            Assert.Equal("05/03/2024 00:00:00", dt.Rows[0]["data_vencimento"].ToString());
            Assert.Equal("1", dt.Rows[1]["coleta"].ToString());
            // An empty cell becomes DBNull, whose ToString is the empty string.
            Assert.Equal("", dt.Rows[1]["senha"].ToString());
        }

        [Fact]
        public void txtLog_guarda_todas_as_linhas_de_um_log_novo()
        {
            File.Delete(Planilha.Log);

            new Utils().txtLog("primeira");
            new Utils().txtLog("segunda");

            Assert.Equal(new[] { "primeira", "segunda" }, File.ReadAllLines(Planilha.Log));
        }

        [Fact]
        public void planilha_inexistente_nao_e_lida_e_Main_avisa()
        {
            string caminho = Path.Combine(Path.GetTempPath(), "nao_existe.xlsx");
            // Console.SetOut changes the output for the whole process, so the original writer is
            // kept and put back right after Main.
            TextWriter saida = Console.Out;
            StringWriter console = new StringWriter();
            Console.SetOut(console);

            Program.Main(new[] { caminho });
            Console.SetOut(saida);

            Assert.Null(new Utils().getDadosAprocessar(caminho));
            Assert.Contains(caminho, console.ToString());
        }
    }
}
