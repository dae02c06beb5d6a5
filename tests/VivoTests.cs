using System;
using System.Data;
using System.IO;
using download_arquivos_pdfs.Contas;
using Xunit;

namespace download_arquivos_pdfs.Tests
{
    public class VivoTests
    {
        // Accounts of stubs/portais/dados.json on login.vivo.com.br.
        static readonly (string, object)[] Conta = { ("fornecedor_conta", "VIVO"), ("login", "22.333.444/0001-90"), ("senha", "fixo123"),
                ("id_variavel_1", 1), ("id_variavel_2", "NAO"), ("coleta", 0), ("unidade_consumidora", "1133334444"), ("data_vencimento", new DateTime(2024, 3, 5)) };

        static string Baixado(string nome, string conta, string data)
        {
            string texto = File.ReadAllText(Path.Combine(Planilha.Downloads, nome));
            Assert.Contains("conta " + conta + " - vencimento " + data, texto);
            return texto;
        }

        [Fact]
        public void fixo_coleta_0_pela_Main_baixa_fatura_e_conta_eletronica()
        {
            string[] nomes = { "VIVO_05_03_2024 .pdf", "VIVO_05_03_2024 .ZIP" };
            Array.ForEach(nomes, nome => File.Delete(Path.Combine(Planilha.Downloads, nome)));

            Program.Main(new[] { Planilha.Criar(Planilha.Linha(Conta, ("id_variavel_2", "SIM"))) });

            Assert.StartsWith("%PDF", Baixado(nomes[0], "22333444000190", "05/03/2024"));
            Assert.StartsWith("PK", Baixado(nomes[1], "22333444000190", "05/03/2024"));
            Assert.Contains("Finalizou o download VIVO  dos arquivos com sucesso", File.ReadAllText(Planilha.Log));
        }

        [Fact]
        public void movel_coleta_1_baixa_uma_fatura_por_mes()
        {
            string[] nomes = { "VIVO_20_01_2024.pdf", "VIVO_20_02_2024.pdf" };
            Array.ForEach(nomes, nome => File.Delete(Path.Combine(Planilha.Downloads, nome)));
            Vivo vivo = new Vivo();

            vivo.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("login", "33.444.555/0001-01"), ("senha", "movel123"), ("id_variavel_1", 2), ("unidade_consumidora", "11987654321"),
                ("coleta", 1), ("coleta_inicio", new DateTime(2024, 1, 20)), ("coleta_fim", new DateTime(2024, 2, 20)))));

            Baixado(nomes[0], "33444555000101", "20/01/2024");
            Baixado(nomes[1], "33444555000101", "20/02/2024");
        }

        [Fact]
        public void sem_faturas_login_recusado_e_campo_vazio_marcam_o_status()
        {
            DataTable dt = Planilha.Ler(
                Planilha.Linha(Conta, ("login", "44555666000112"), ("senha", "vazio123")),
                Planilha.Linha(Conta, ("unidade_consumidora", null)),
                Planilha.Linha(Conta, ("senha", "senha_errada")));
            Vivo vivo = new Vivo();
            try
            {
                vivo.executeSript(dt);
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
