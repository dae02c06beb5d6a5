// Stand-in for System.Data.OleDb with the Microsoft ACE provider, which Mono does not implement
// ("OleDb is not implemented") and which exists only on Windows. Declared in the namespace of
// Utils, so its "using System.Data.OleDb;" stays as it is; reads the .xlsx with MiniExcel.
// Compiled only when the build is not on Windows (see download_arquivos_pdfs.csproj).
using System;
using System.Data;
using System.Text.RegularExpressions;
using MiniExcelLibs;

namespace download_arquivos_pdfs.Genericos
{
    public class OleDbConnection : IDisposable
    {
        public string arquivo;
        public bool cabecalho;
        private readonly string connectionString;

        public OleDbConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Open()
        {
            arquivo = Regex.Match(connectionString, "Data Source=([^;]*)").Groups[1].Value;
            cabecalho = connectionString.Contains("HDR=YES");
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbDataAdapter
    {
        private readonly string selectCommand;
        private readonly OleDbConnection conn;

        public OleDbDataAdapter(string selectCommand, OleDbConnection conn)
        {
            this.selectCommand = selectCommand;
            this.conn = conn;
        }

        // Only "SELECT * FROM [Planilha$]" is understood: the whole sheet, the first row giving
        // the column names when the connection says HDR=YES.
        public int Fill(DataTable dt)
        {
            string planilha = Regex.Match(selectCommand, @"\[(.+)\$\]").Groups[1].Value;
            DataTable lida = MiniExcel.QueryAsDataTable(conn.arquivo, useHeaderRow: conn.cabecalho, sheetName: planilha);
            foreach (DataColumn coluna in lida.Columns)
            {
                dt.Columns.Add(coluna.ColumnName, coluna.DataType);
            }
            foreach (DataRow linha in lida.Rows)
            {
                dt.Rows.Add(linha.ItemArray);
            }
            return lida.Rows.Count;
        }
    }
}
