/*
 * Provides three independent helpers. getDadosAprocessar opens an Excel workbook through the ACE
 * OLE DB provider, using the string from getConnectionString, and reads the Para_Processar sheet
 * into a DataTable. txtLog appends lines to a log file under the working directory.
 * verificaEStadoDoNumero maps a two-digit area code to a state name. The public fields hold no
 * state shared between these methods; txtLog only overwrites folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.IO;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace download_arquivos_pdfs.Genericos
{
    public class Utils
    {


        /// <summary>
        /// Overwritten with the current directory on every txtLog call.
        /// </summary>
        public string folder;
        public int rowCount;
        public DateTime dtaVenc;
        public string dtaVencAtua;
        public string dtaDownload;
        public int diasAntVenc;
  
        public string diaVenc;
        public string dataAtual;

        public static string getConnectionString(string file)
        {


            Dictionary<string, string> props = new Dictionary<string, string>();
            // XLSX - Excel 2007, 2010, 2012, 2013
            props["Provider"] = "Microsoft.ACE.OLEDB.12.0";
            props["Data Source"] = file;
            props["Extended Properties"] = @"'Excel 12.0 Xml;HDR=YES'";


            StringBuilder sb = new StringBuilder();



            foreach (KeyValuePair<string, string> prop in props)
            {
                sb.Append(prop.Key);
                sb.Append('=');

                sb.Append(prop.Value);
                sb.Append(';');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the file is missing, so callers must check before using Rows. Open
        /// throws if the ACE provider is not installed.
        /// </summary>
        public DataTable getDadosAprocessar(string caminhoBase)
        {
            DataTable dt = null;
            if (File.Exists(caminhoBase))
            {

                using (OleDbConnection conn = new OleDbConnection(getConnectionString(caminhoBase)))
                {
                    conn.Open();
                    var selectStatement = string.Format("SELECT *" +
                                  "FROM [Para_Processar$]");
                    OleDbDataAdapter oda = new OleDbDataAdapter(selectStatement, conn);
                    dt = new DataTable("Para_Processar");
                    oda.Fill(dt);
                    conn.Close();

                }

            }

            return dt;
        }


        /// <summary>
        /// Appends one line per call under the working directory's Documentos folder, creating the
        /// file on the first call. The folder must already exist.
        /// </summary>
        public void txtLog(string logInfo)
        {

            folder = Environment.CurrentDirectory;
            if (!File.Exists(folder + @"\Documentos\LogFile.txt"))
            {

                // File.Create returns an open stream, and Close releases it so AppendAllText can
                // open the file.
                File.Create(folder + @"\Documentos\LogFile.txt").Close();
            }
            File.AppendAllText(folder + @"\Documentos\LogFile.txt", String.Format("{0}{1}", logInfo, Environment.NewLine));

        }

        /// <summary>
        /// Matches the exact two-character code and returns an empty string for any unlisted or
        /// malformed input. Only one code is listed per state and the Federal District, so another
        /// code from the same state, such as "19", also returns "". The result is used as a
        /// contains() match against the site's region list.
        /// </summary>
        public string verificaEStadoDoNumero(string dd) {
            string estado = string.Empty;
            if (dd.Equals("68"))
            {
                estado = "Acre";
            }else if (dd.Equals("82")){
                estado = "Alagoas";
            } else if (dd.Equals("96")) {
                estado = "Amapá";
            } else if (dd.Equals("92")) {
                estado = "Amazonas";
            } else if (dd.Equals("71")) {
                estado = "Bahia";
            } else if (dd.Equals("88")) {
                estado = "Ceará";
            } else if (dd.Equals("61")) {
                estado = "Distrito Federal";
            } else if (dd.Equals("27")) {
                estado = "Espirito Santo";
            } else if (dd.Equals("62")) {
                estado = "Goiás";
            } else if (dd.Equals("98")) {
                estado = "Maranhão";
            } else if (dd.Equals("65")) {
                estado = "Mato Grosso";
            } else if (dd.Equals("67")) {
                estado = "Mato grosso do sul";
            } else if (dd.Equals("31")) {
                estado = "Minas Gerais";
            } else if (dd.Equals("41")) {
                estado = "Paraná";
            } else if (dd.Equals("83")) {
                estado = "Paraiba";
            } else if (dd.Equals("91")) {
                estado = "Pará";
            } else if (dd.Equals("81")) {
                estado = "Pernambuco";
            } else if (dd.Equals("86")) {
                estado = "Piaui";
            } else if (dd.Equals("21")) {
                estado = "Rio de Janeiro";
            } else if (dd.Equals("84")) {
                estado = "Rio grande do norte";
            } else if (dd.Equals("51")) {
                estado = "Rio grande do Sul";
            } else if (dd.Equals("69")) {
                estado = "Rondonia";
            } else if (dd.Equals("95")) {
                estado = "Roraima";
            } else if (dd.Equals("48")) {
                estado = "Santa Catarina";
            } else if (dd.Equals("79")) {
                estado = "Sergipe";
            } else if (dd.Equals("11")) {
                estado = "São Paulo";
            } else if (dd.Equals("63")) {
                estado = "Tocantins";
            }
            return estado;
        }



    }




    
}
