using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using download_arquivos_pdfs.Genericos;
using MiniExcelLibs;

namespace download_arquivos_pdfs.Tests
{
    /// <summary>
    /// Writes the Para_Processar workbooks the tests feed to the program, and gives the folders it
    /// writes to: Documentos (the log) under the working directory and the user's Downloads.
    /// </summary>
    static class Planilha
    {
        public static readonly string[] Colunas = { "login", "senha", "data_vencimento", "id_variavel_1", "id_variavel_2", "coleta", "coleta_inicio", "coleta_fim", "pasta_ftp", "status", "fornecedor_conta", "unidade_consumidora", "layout_vivo_novo", "email_vivo", "Status processo" };

        public static readonly string Downloads = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")).FullName;

        public static readonly string Log = Path.Combine(Directory.CreateDirectory("Documentos").Name, "LogFile.txt");

        /// <summary>A row with the values of an account, then the test's own values over them.</summary>
        public static Dictionary<string, object> Linha((string, object)[] conta, params (string coluna, object valor)[] valores)
        {
            Dictionary<string, object> linha = Colunas.ToDictionary(c => c, c => (object)null);
            foreach (var (coluna, valor) in conta.Concat(valores))
            {
                linha[coluna] = valor;
            }
            return linha;
        }

        public static string Criar(params Dictionary<string, object>[] linhas)
        {
            string caminho = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            MiniExcel.SaveAs(caminho, linhas, sheetName: "Para_Processar");
            return caminho;
        }

        public static DataTable Ler(params Dictionary<string, object>[] linhas)
        {
            return new Utils().getDadosAprocessar(Criar(linhas));
        }
    }
}
