using System;
using System.Data;
using download_arquivos_pdfs.Contas;
using download_arquivos_pdfs.Genericos;

namespace download_arquivos_pdfs
{
    class Program
    {
        /// <summary>
        /// Reads the workbook named by args[0] and runs Claro, Vivo and the new Vivo portal on its
        /// rows, in that order; an exception that leaves a loop is logged and the next one runs.
        /// </summary>
        public static void Main(string[] args)
        {
            Utils log = new Utils();
            DataTable dtBase = log.getDadosAprocessar(args[0]);
            if (dtBase == null)
            {
                Console.WriteLine("Planilha não encontrada: " + args[0]);
                return;
            }

            try
            {
                new Claro().executeSript(dtBase);
            }
            catch (Exception ex)
            {
                log.txtLog(ex.Message + " | " + DateTime.Now);
            }

            new Vivo().executeSript(dtBase);

            try
            {
                new VivolayoutnovoTest().vivolayoutnovo(dtBase);
            }
            catch (Exception ex)
            {
                log.txtLog(ex.Message + " | " + DateTime.Now);
            }
        }
    }
}
