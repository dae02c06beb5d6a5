/*
 * Property bag for one invoice-configuration record, with names that follow the spreadsheet
 * columns and the numeric fields typed as int.
 */
namespace download_arquivos_pdfs.Genericos.Genericos
{
    class Faturas
    {

        public int id { get; set; }
        public string cliente { get; set; }
        public string pasta { get; set; }
        public string fornecedor { get; set; }
        public int id_variavel_1 { get; set; }
        public int id_variavel_2 { get; set; }
        /// <summary>
        /// dia_vencimento and dias_antes_vencimento are plain ints with no range check.
        /// </summary>
        public int dia_vencimento { get; set; }
        public string login { get; set; }
        public string senha { get; set; }
        public int dias_antes_vencimento { get; set; }
        public string unidade_consumidora { get; set; }
        public int coleta { get; set; }
        public string coleta_inicio { get; set; }
        public string coleta_fim { get; set; }
    }
}
