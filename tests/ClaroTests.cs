using System;
using System.Data;
using System.IO;
using download_arquivos_pdfs.Contas;
using Xunit;

namespace download_arquivos_pdfs.Tests
{
    public class ClaroTests
    {
        // An account of stubs/portais/dados.json; the portal offers its bills of the 10th, January to April 2024.
        static readonly (string, object)[] Conta = { ("fornecedor_conta", "Claro"), ("login", "11222333000181"), ("senha", "claro123"),
                ("id_variavel_1", 1), ("coleta", 0), ("data_vencimento", new DateTime(2024, 2, 10)) };

        static void Baixado(string data)
        {
            string texto = File.ReadAllText(Path.Combine(Planilha.Downloads, "CLARO_" + data.Replace("/", "_") + ".pdf"));
            Assert.Contains("conta 11222333000181 - vencimento " + data, texto);
        }

        [Fact]
        public void coleta_0_pela_Main_baixa_a_fatura_do_vencimento_e_renomeia()
        {
            File.Delete(Path.Combine(Planilha.Downloads, "CLARO_10_02_2024.pdf"));

            Program.Main(new[] { Planilha.Criar(Planilha.Linha(Conta)) });

            Baixado("10/02/2024");
            Assert.Contains("Item: 0 | Processo concluido com sucesso", File.ReadAllText(Planilha.Log));
        }

        [Fact]
        public void coleta_1_baixa_uma_fatura_por_mes()
        {
            File.Delete(Path.Combine(Planilha.Downloads, "CLARO_10_01_2024.pdf"));
            File.Delete(Path.Combine(Planilha.Downloads, "CLARO_10_02_2024.pdf"));
            DataTable dt = Planilha.Ler(Planilha.Linha(Conta, ("coleta", 1), ("coleta_inicio", new DateTime(2024, 1, 10)), ("coleta_fim", new DateTime(2024, 2, 10))));

            new Claro().executeSript(dt);

            Baixado("10/01/2024");
            Baixado("10/02/2024");
            Assert.Equal("Processo concluido com sucesso", dt.Rows[0]["Status processo"]);
        }

        [Theory]
        [InlineData("senha_errada", 10, "Erro ao reliazar o login")]
        [InlineData("claro123", 11, "não está disponivel")]
        [InlineData("", 10, "Erro ao carregar dashboard")]
        public void login_recusado_data_ausente_ou_campo_vazio_lancam_ArgumentException(string senha, int dia, string mensagem)
        {
            Claro claro = new Claro();
            try
            {
                var erro = Assert.Throws<ArgumentException>(() => claro.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("senha", senha), ("data_vencimento", new DateTime(2024, 2, dia))))));
                Assert.Contains(mensagem, erro.Message);
            }
            finally
            {
                claro.driver?.Quit();
            }
        }

        [Fact]
        public void linha_ja_concluida_nao_e_processada()
        {
            Claro claro = new Claro();

            claro.executeSript(Planilha.Ler(Planilha.Linha(Conta, ("senha", ""), ("Status processo", "Processo concluido com sucesso"))));

            Assert.Null(claro.driver);
        }
    }
}
