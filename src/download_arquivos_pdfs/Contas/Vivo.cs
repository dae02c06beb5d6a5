/*
 * Logs in to the Vivo business portal through Selenium-driven Chrome, once for each qualifying row
 * of a DataTable, and downloads invoice PDFs into the user's Downloads folder, plus ZIP files when
 * requested. executeSript walks the rows and opens a new driver for each one. It logs in through
 * the mobile or fixed-line form chosen by id_variavel_1, then hands off to downloadByData for a
 * single due date or to downloadTotalPdfs for a monthly range, chosen by coleta. Both download
 * methods set inicioDownload just before each click and then call renameRecentFile, which waits
 * for the finished file and renames it to VIVO_cnpj_date plus the extension. The driver, directory
 * and inicioDownload fields are shared across these calls, so the download methods only work after
 * executeSript has set them. An error in any row is logged and the loop moves on to the next row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using download_arquivos_pdfs.Genericos;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;

namespace download_arquivos_pdfs.Contas
{
    class Vivo
    {
        /// <summary>
        /// itemExcel is the 1-based row counter shown in log lines. indiceTable is the position of
        /// a data row in the invoice table and is used to build element ids and showMenu arguments.
        /// </summary>
        public int itemExcel, rowCount, indiceTable;
        public string folder, tipoServ, loadingScript, tpOperadora, statusAnalise, pastaServ, dtaInit, dtaFim, url;
        public bool elementsExists;
        public IWebDriver driver;
        public DirectoryInfo directory;
        public FileInfo fileReName;
        public DateTime inicioDownload;
        public Utils log;
        public string newUrl;
        public string data;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Every row of dtBase is visited, but only rows whose fornecedor_conta contains VIVO (in
        /// any case) and whose Status processo is not already the success text are processed.
        /// Status processo is written back into the row on some failures, so the caller can read
        /// per-row outcomes from the same table.
        /// </summary>
        public void executeSript(DataTable dtBase)
        {
            folder = Environment.CurrentDirectory;
            log = new Utils();
            itemExcel = 1;
            elementsExists = false;
            url = @"https://login.vivo.com.br/loginmarca/appmanager/marca/publico?acesso=empresas&_ga=1.215903191.1168325316.1480354519&documento=chaveCnpj&app=legacy#";
            // The path keeps a trailing separator, so the plain string concatenation in
            // renameRecentFile forms a valid file path.
            directory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") + Path.DirectorySeparatorChar);
            GC.Collect();

            foreach (DataRow dr in dtBase.Rows)
            {
                try
                {
                    string login = dr["login"].ToString();
                    string unidadeConsumidora = dr["unidade_consumidora"].ToString();
                    string senha = dr["senha"].ToString();
                    // data, dtaInit and dtaFim go into fields rather than locals. data is the due
                    // date used by single-date collection.
                    data = dr["data_vencimento"].ToString();
                    string idVariavel1 = dr["id_variavel_1"].ToString();
                    string coleta = dr["coleta"].ToString();
                    dtaInit = dr["coleta_inicio"].ToString();
                    dtaFim = dr["coleta_fim"].ToString();
                    string statusAnalise = dr["status"].ToString();
                    string idVariavel2 = dr["id_variavel_2"].ToString();
                    string nomeOperadora = dr["fornecedor_conta"].ToString();
                    pastaServ = dr["pasta_ftp"].ToString();
                    GC.Collect();

                    if (nomeOperadora.ToUpper().Contains("VIVO") && !dr["Status processo"].ToString().Equals("Processo concluido com sucesso"))
                    {
                        // Strips slashes, dots and dashes, so 12.345.678/0001-90 becomes
                        // 12345678000190. That value fills the chaveCnpj placeholder in the URL
                        // and is also used in the saved file names.
                        string cnpjCliente = login.Replace(@"/", "").Replace(".", "").Replace("-", "");
                        newUrl = url.Replace("chaveCnpj", cnpjCliente);

                        // Both the consumer unit and the due date are required even in range mode.
                        // Without them the row is marked and the thrown exception lands in the
                        // catch below.
                        if (!String.IsNullOrEmpty(unidadeConsumidora) && !String.IsNullOrEmpty(data))
                        {
                            loadingScript = "return document.readyState";
                            var chromeOptions = new ChromeOptions();
                            chromeOptions.AddArgument("no-sandbox");
                            // A fresh browser is opened for each row. It is quit on the success
                            // path, on the no-invoice path, and by the catch on any exception.
                            driver = new ChromeDriver(chromeOptions);

                            log.txtLog("Item: " + itemExcel + " | Iniciando a abertura do site da vivo...| " + DateTime.Now);
                            // The first navigation gets a 20-minute page-load limit, which is
                            // lowered to 5 minutes after login.
                            driver.Manage().Timeouts().PageLoad = new TimeSpan(0, 20, 0);
                            driver.Navigate().GoToUrl(newUrl);
                            driver.Manage().Window.Maximize();
                            GC.Collect();

                            IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
                            WaitForLoad(driver);

                            log.txtLog("Item: " + itemExcel + " | Abertura realizada com sucesso | " + DateTime.Now);
                            Thread.Sleep(1000);

                            // Hides the pre-home modal through script. FindElement throws if the
                            // modal is absent, which aborts this row.
                            js.ExecuteScript("arguments[0].style.display = 'none';", driver.FindElement(By.ClassName("modal_prehome")));
                            Thread.Sleep(2000);

                            if (buscaElemento(By.Id("")))
                            {
                                throw new ArgumentException("Item: " + itemExcel + " | Cnpj ou cpf inválido, ou incompleto.");
                            }
                            GC.Collect();

                            Thread.Sleep(2000);

                            if (buscaElemento(By.Id("")))
                            {
                                throw new ArgumentException("Item: " + itemExcel + " | Cnpj ou cpf inválido.");
                            }
                            GC.Collect();

                            WaitForLoad(driver);

                            // id_variavel_1 picks the login flow: 2 is mobile (password, submit,
                            // line number, submit again) and 1 is fixed-line (password, submit).
                            // Any other value skips login entirely. Convert.ToInt16 throws on
                            // non-numeric text, which ends the row in the catch.
                            if (Convert.ToInt16(idVariavel1) == 2)
                            {
                                Thread.Sleep(3000);

                                if (buscaElemento(By.Id("loginPJ_vivo_movel")))
                                {
                                    driver.FindElement(By.Id("loginPJ_vivo_movel")).Click();
                                }

                                Thread.Sleep(6000);

                                driver.FindElement(By.Id("senha_movel")).SendKeys(senha);

                                Thread.Sleep(6000);

                                driver.FindElement(By.Id("loginMovel")).Click();
                                Thread.Sleep(12000);

                                driver.FindElement(By.Id("linha_gestor")).SendKeys(unidadeConsumidora);
                                Thread.Sleep(6000);

                                driver.FindElement(By.Id("loginMovel")).Click();

                                // A displayed errorMovel element after the second submit is taken
                                // as rejected credentials.
                                if (buscaElemento(By.Id("errorMovel")))
                                {
                                    dr["Status processo"] = "Login ou senha Vivo incorretos.";
                                    throw new ArgumentException("Item: " + itemExcel + " | Login ou senha Vivo incorretos.");
                                }
                                log.txtLog("Item: " + itemExcel + " | Finalizou o Login no site da Vivo com sucesso | " + DateTime.Now);
                                GC.Collect();
                            }

                            if (Convert.ToInt16(idVariavel1) == 1)
                            {
                                Thread.Sleep(2000);

                                if (buscaElemento(By.Id("loginPJ_vivo_fixo")))
                                {
                                    driver.FindElement(By.Id("loginPJ_vivo_fixo")).Click();
                                }

                                Thread.Sleep(2000);

                                driver.FindElement(By.Id("senha_fixo")).SendKeys(senha);

                                Thread.Sleep(2000);

                                driver.FindElement(By.Id("loginFixo")).Click();

                                Thread.Sleep(2000);

                                // The fixed-line form reports rejected credentials through
                                // errorFixo instead.
                                if (buscaElemento(By.Id("errorFixo")))
                                {
                                    dr["Status processo"] = "Login ou senha incorretos.";
                                    throw new ArgumentException("Item: " + itemExcel + " | Login ou senha incorretos.");
                                }
                                log.txtLog("Item: " + itemExcel + " | Finalizou o Login no site da Vivo com sucesso | " + DateTime.Now);
                                GC.Collect();
                            }

                            // After login the page-load limit drops to 5 minutes, and a 16-second
                            // pause precedes the dashboard checks.
                            driver.Manage().Timeouts().PageLoad = new TimeSpan(0, 5, 0);
                            WaitForLoad(driver);
                            Thread.Sleep(16000);

                            if (buscaElemento(By.Id("")))
                            {
                                driver.FindElement(By.Id("")).Click();
                            }
                            GC.Collect();
                            Thread.Sleep(6000);

                            // linhaA0 being displayed means the invoice list loaded. Otherwise the
                            // row is marked as having no invoices and the browser is closed.
                            if (buscaElemento(By.Id("linhaA0")))
                            {
                                log.txtLog("Item: " + itemExcel + " | Dashboard Vivo carregada.| " + DateTime.Now);

                                // With coleta 0, only the invoice whose row text contains the due
                                // date is downloaded, with the time part "00:00:00" removed from
                                // the value. With coleta 1, one invoice per month is downloaded
                                // from coleta_inicio to coleta_fim.
                                if (Convert.ToInt16(coleta) == 0)
                                {                                    
                                    downloadByData(driver, data.Replace("00:00:00", ""), js, idVariavel2, cnpjCliente);
                                }

                                if (Convert.ToInt16(coleta) == 1)
                                {                                  
                                    downloadTotalPdfs(driver, js, Convert.ToDateTime(dtaInit.Replace("00:00:00", "")), Convert.ToDateTime(dtaFim.Replace("00:00:00", "")), idVariavel2, cnpjCliente);
                                }

                                Thread.Sleep(2000);
                                // Logs out through the page's own script before the browser is
                                // closed.
                                js.ExecuteScript("doLogoutNewNav()");
                                Thread.Sleep(2000);
                                driver.Close();
                                driver.Quit();
                            }
                            else
                            {
                                dr["Status processo"] = "Sem Nfs.";
                                driver.Close();
                                driver.Quit();
                            }
                            GC.Collect();
                        }
                        else
                        {
                            dr["Status processo"] = "Campos obrigatórios não preenchidos, sessão para este item encerrada.";
                            throw new ArgumentException("Item: " + itemExcel + " | Campos obrigatórios não preenchidos, sessão para este item encerrada.| ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    //fecha o navegador que o erro deixou aberto
                    driver?.Quit();
                    // Only the exception message reaches the log. Status processo is set only
                    // where the throwing branch set it beforehand.
                    log.txtLog("Item: Ops ocorreu um erro durante o download.. | " + ex.Message + " " + DateTime.Now);
                    GC.Collect();
                }
                // The counter increases for every row, including skipped and failed ones, so log
                // item numbers match row positions.
                itemExcel++;
            }

            log.txtLog("Processo Vivo concluido.");
            GC.Collect();
        }

        /// <summary>
        /// Header rows (any containing Mês, Vencimento, Situação, Valor or Opções) and empty rows
        /// are skipped. indiceTable counts only the remaining data rows, so the third data row maps
        /// to showMenu('2') and to the id downloadFatura2. The first matching row gets its PDF
        /// downloaded, and also its ZIP when contaEletronica is SIM (ignoring case and surrounding
        /// spaces), and then the scan stops. If no row matches, nothing is downloaded and nothing
        /// is logged.
        /// </summary>
        public void downloadByData(IWebDriver driver, string data, IJavaScriptExecutor js, string contaEletronica, string cnpjCliente)
        {
            IWebElement resultadoConsultaTable = driver.FindElement(By.TagName("table"));
            IList<IWebElement> rows = resultadoConsultaTable.FindElements(By.TagName("tr"));
            indiceTable = 0;

            foreach (var row in rows)
            {
                if (!row.Text.Contains("Mês") && !row.Text.Contains("Vencimento") && !row.Text.Contains("Situação") && !row.Text.Contains("Valor") && !row.Text.Contains("Opções"))
                {
                    if (!String.IsNullOrEmpty(row.Text))
                    {
                        if (row.Text.Contains(data))
                        {
                            Thread.Sleep(3000);

                            // Each download link sits in a row menu, which is opened before each
                            // click.
                            js.ExecuteScript("showMenu('" + indiceTable + "')");
                            Thread.Sleep(4000);

                            // The timestamp is taken just before the click, because
                            // renameRecentFile only accepts files written at or after it.
                            inicioDownload = DateTime.Now;
                            driver.FindElement(By.Id("downloadFatura" + indiceTable)).Click();
                            Thread.Sleep(8000);
                            renameRecentFile("VIVO_", cnpjCliente, data.Replace("/", "_"), ".pdf");
                            Thread.Sleep(4000);

                            js.ExecuteScript("showMenu('" + indiceTable + "')");
                            Thread.Sleep(4000);

                            if (contaEletronica.Trim().ToUpper().Equals("SIM"))
                            {
                                inicioDownload = DateTime.Now;
                                driver.FindElement(By.Id("downloadContaEletronica" + indiceTable)).Click();
                                Thread.Sleep(8000);
                                renameRecentFile("VIVO_", cnpjCliente, data.Replace("/", "_"), ".ZIP");
                                Thread.Sleep(4000);
                            }

                            log.txtLog("Item: " + itemExcel + " | Finalizou o download VIVO  dos arquivos com sucesso | " + DateTime.Now);
                            break;
                        }
                        indiceTable++;
                    }
                }
            }
        }

        /// <summary>
        /// For each month from dataInicio to dataFim, the method looks for a table row whose date
        /// token equals that month's date. It then downloads the PDF, and the ZIP when
        /// contaEletronica is SIM, using the matched row's index. If dataInicio is after dataFim,
        /// nothing happens.
        /// </summary>
        public void downloadTotalPdfs(IWebDriver driver, IJavaScriptExecutor js, DateTime dataInicio, DateTime dataFim, string contaEletronica, string cnpjCliente)
        {
            indiceTable = 0;
            int chave = 0;
            string data_busca = "";
            int linhas;
            bool encontrou=false;
            IWebElement resultadoConsultaTable = driver.FindElement(By.TagName("table"));
            linhas = resultadoConsultaTable.FindElements(By.TagName("tr")).Count;
            // Uses integer division, so 14 or 15 tr elements both give 5 scan passes. Fewer than 4
            // rows gives zero or a negative number, which means no pass runs and no month is
            // found.
            linhas = ((linhas / 2)-2);

            if (dataInicio <= dataFim)
            {
                int mes = 0;
                //cada mês parte da data inicial, para um dia 29, 30 ou 31 não ficar reduzido depois de um mês curto
                for (DateTime dt = dataInicio; dt <= dataFim; dt = dataInicio.AddMonths(++mes))
                {
                    encontrou = false;
                    // Each pass re-reads every tr element and repeats the same scan. It stops as
                    // soon as a match sets encontrou.
                    for (int linha = 1; linha <= linhas; linha++)
                    {
                        chave = 0;
                        foreach (var row in driver.FindElements(By.TagName("tr")))
                        {
                            if (row.Text != "")
                            {
                                if (!(row.Text.Contains("Mês") && row.Text.Contains("Vencimento") && row.Text.Contains("Situação")) || !row.Text.Contains("Valor"))
                            {
                                    // A row with exactly three slashes is treated as a dated
                                    // invoice row. extractData takes its second space-separated
                                    // token as the date.
                                    int countBarras = row.Text.Count(x => x == '/');
                                    if (countBarras == 3)
                                    {
                                        data_busca = extractData(row.Text);
                                        // dt formatted as dd/MM/yyyy must equal that token
                                        // exactly. chave counts the non-empty rows checked before
                                        // the match and becomes the index for showMenu and the
                                        // download ids.
                                        if (dt.ToString("dd/MM/yyyy").Equals(data_busca))
                                        {
                                            log.txtLog(chave + " indice data elemento igual a data de download");
                                            encontrou = true;
                                            break;
                                        }
                                    }
                                    chave++;
                                }
                            }                                                       
                        }
                        if (encontrou)
                        {
                            break;
                        }
                    }

                    //mês sem fatura na lista: nada a baixar
                    if (!encontrou)
                    {
                        continue;
                    }
                                    
                    Thread.Sleep(2000);
                    js.ExecuteScript("showMenu('" + chave + "')");
                    Thread.Sleep(4000);

                    inicioDownload = DateTime.Now;
                    driver.FindElement(By.Id("downloadFatura" + chave)).Click();
                    Thread.Sleep(6000);
                    // The file is named from the matched token with slashes turned into
                    // underscores, so dd/MM/yyyy becomes dd_MM_yyyy.
                    renameRecentFile("VIVO_", cnpjCliente, data_busca.Replace("/", "_"), ".pdf");
                    Thread.Sleep(4000);

                    js.ExecuteScript("showMenu('" + chave + "')");
                    Thread.Sleep(3000);

                    if (contaEletronica.Trim().ToUpper().Equals("SIM"))
                    {
                        inicioDownload = DateTime.Now;
                        driver.FindElement(By.Id("downloadContaEletronica" + chave)).Click();
                        Thread.Sleep(6000);
                        renameRecentFile("VIVO_", cnpjCliente, data_busca.Replace("/", "_"), ".ZIP");
                        Thread.Sleep(4000);
                    }

                    Thread.Sleep(4000);
                    log.txtLog("Item: " + itemExcel + " | Finalizou o download dos arquivos com sucesso | " + DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Splits on single spaces and returns the second token trimmed. Text with no space throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string extractData(string texto)
        {
            string[] partes = texto.Split(' ');
            return partes[1].Trim();
        }      

        /// <summary>
        /// Returns true only when the element is found and displayed. Any exception from the
        /// lookup, including not found, gives false. The lookup uses the driver field, not a
        /// parameter.
        /// </summary>
        public bool buscaElemento(By by)
        {
            elementsExists = false;
            try
            {
                elementsExists = driver.FindElement(by).Displayed;
                return elementsExists;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the script in the current page of the driver field and returns whatever value the
        /// script produces.
        /// </summary>
        public Object ExecuteJavaScript(String script)
        {
            return ((IJavaScriptExecutor)driver).ExecuteScript(script);
        }
        /// <summary>
        /// Polls document.readyState until it reads complete, for up to 15 seconds. WebDriverWait
        /// throws WebDriverTimeoutException when time runs out, which ends the row in
        /// executeSript's catch.
        /// </summary>
        public static void WaitForLoad(IWebDriver driver)
        {
            IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
            int timeoutSec = 15;
            WebDriverWait wait = new WebDriverWait(driver, TimeSpan.FromSeconds(timeoutSec));

            wait.Until(wd => js.ExecuteScript("return document.readyState").ToString() == "complete");
        }

        //renomeia o arquivo quando termina o download iniciado em inicioDownload (enquanto baixa, o Chrome grava um .crdownload)
        public void renameRecentFile(string operadora, string cnpj, string dataVencimento, string extensao)
        {
            // Polls for up to five minutes for the most recently written file in Downloads with a
            // write time at or after inicioDownload, excluding .crdownload files. The match is
            // kept in fileReName. A timeout throws and skips the rename.
            new WebDriverWait(driver, TimeSpan.FromMinutes(5)).Until(d => (fileReName = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault(f => f.LastWriteTime >= inicioDownload && f.Extension != ".crdownload")) != null);

            // Any earlier file with the target name is deleted first, because File.Move throws
            // when the destination exists.
            if (File.Exists(directory.ToString() + operadora + cnpj + "_" + dataVencimento + extensao))
            {
                File.Delete(directory.ToString() + operadora + cnpj + "_" + dataVencimento + extensao);
                Thread.Sleep(2000);
            }

            File.Move(fileReName?.FullName, Path.Combine(directory.ToString(), operadora + cnpj + "_" + dataVencimento + extensao));
        }
    }
}
