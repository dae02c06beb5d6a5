/*
 * Automates downloading bill PDFs from a web portal for each qualifying row of a DataTable, then
 * renames each downloaded file in the user's Downloads folder. executeSript drives the run: for
 * each row it starts a fresh Chrome session, logs in, opens the PDF download page in a new tab and
 * calls downloadPDF for one due date or downloadPDFMassa for a monthly range. Both download
 * methods pick a dropdown option, click the confirm button and hand off to renameRecentFile, which
 * relies on the inicioDownload timestamp they set just before clicking. The fields driver and
 * directory are set by executeSript and read by the helpers, so the helpers must not run before
 * it.
 */
using download_arquivos_pdfs.Genericos;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace download_arquivos_pdfs.Contas
{
    class Claro 
    {

        public int itemExcel;
        public int rowCount;
        public int indiceTable;
        public String folder;
        public String tipoServ;
        public String loadingScript;
        public String tpOperadora;
        public String selectOption;
        public String statusAnalise;
        public String pastaServ;

        public bool elementsExists;

        /// <summary>
        /// Shared browser session used by buscaElemento, ExecuteJavaScript and renameRecentFile;
        /// executeSript replaces it with a new ChromeDriver for each processed row.
        /// </summary>
        public IWebDriver driver;
        public IWebElement elementsList;
        public IList<IWebElement> itens;
        public IWebElement eleme;
        public IList<IWebElement> itensElem;

        public DirectoryInfo directory;
        public FileInfo fileReName;
        /// <summary>
        /// Set just before each download click; renameRecentFile accepts only files written at or
        /// after this moment, so older files already in the folder are ignored.
        /// </summary>
        public DateTime inicioDownload;
        public String data;
        public String dtaInit;
        String dtaFim;
       
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        public void executeSript(DataTable dtBase)
        {
            folder = System.Environment.CurrentDirectory;
            Utils log = new Utils();
            itemExcel = 1;
            elementsExists = false;
            indiceTable = 0;
            // The Chrome options set no download directory, so the code expects Chrome's default
            // folder under the user profile; the trailing separator lets file names be appended
            // directly to this path later.
            string directPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") + Path.DirectorySeparatorChar;
            directory = new DirectoryInfo(directPath);
            GC.Collect();
            foreach (DataRow dt in dtBase.Rows)
            {
                String user = dt["login"].ToString();
                String passwd = dt["senha"].ToString();
                data = dt["data_vencimento"].ToString();
                String cdConta = dt["id_variavel_1"].ToString();
                String tpConsulta = dt["coleta"].ToString();
                dtaInit = dt["coleta_inicio"].ToString();
                dtaFim = dt["coleta_fim"].ToString();
                String statusA = dt["status"].ToString();
                String orgMapa = dt["id_variavel_2"].ToString();
                String fornecedor = dt["fornecedor_conta"].ToString();

                pastaServ = dt["pasta_ftp"].ToString();
                GC.Collect();
                
                 
                // Rows for any other supplier are skipped, and so are rows already marked as
                // finished, which lets a repeated run over the same table resume after a failure.
                if (fornecedor.ToUpper().Contains("CLARO") && !dt["Status processo"].ToString().Equals("Processo concluido com sucesso"))
                {
                    // All four fields are required; a row missing any of them stops the whole run
                    // with an exception instead of being skipped.
                    if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(passwd) && !string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(cdConta))
                    {


                        loadingScript = "return document.readyState";
                        ChromeOptions chromeOptions = new ChromeOptions();
                        chromeOptions.AddArguments("no-sandbox");
                        // A new browser is started per row, so every login begins from an empty
                        // session.
                        driver = new ChromeDriver(chromeOptions);

                        try
                        {
                            log.txtLog("Item: " + dtBase.Rows.IndexOf(dt) + " | Iniciando a abertura do site da claro | " + DateTime.Now);

                            driver.Navigate().GoToUrl("https://contaonline.claro.com.br/webbow/login/initPJ_oqe.do");
                            driver.Manage().Window.Maximize();
                            driver.Manage().Timeouts().PageLoad = TimeSpan.FromMinutes(5);
                            GC.Collect();
                            WaitForLoad(driver);
                            log.txtLog("Item: " + dtBase.Rows.IndexOf(dt) + " | Abertura realizada com sucesso | " + DateTime.Now);
                            Thread.Sleep(2000);
                            //Login
                            driver.FindElement(By.Name("userVO.loginCode")).SendKeys(user); //Login
                            Thread.Sleep(2000);
                            driver.FindElement(By.Name("userVO.password")).SendKeys(passwd);//Senha
                            Thread.Sleep(2000);
                            driver.FindElement(By.ClassName("GifButtonPtr")).Click();//Logar
                            Thread.Sleep(2000);

                            // The error element is checked two seconds after the login click;
                            // buscaElemento returns false when it is absent, so only a visible
                            // error aborts the row.
                            if (buscaElemento(By.Id("tbMainError")))
                            {
                                throw new ArgumentException("Item: " + dtBase.Rows.IndexOf(dt) + " | Erro ao reliazar o login. Verifique se os dados estão corretos.");
                            }

                            GC.Collect();

                            WaitForLoad(driver);
                            //Abre nova aba
                            driver.FindElement(By.CssSelector("body")).SendKeys(Keys.Control + "t");
                            driver.SwitchTo().Window(driver.WindowHandles.Last());

                            //Seleciona a aba desejada
                            driver.Navigate().GoToUrl("https://contaonline.claro.com.br/webbow/downloadPDF/init.do");
                            driver.Manage().Timeouts().PageLoad = TimeSpan.FromMinutes(5);

                            // The login is used as the client's document number; stripping slash,
                            // dot and hyphen leaves only digits for the file name, so
                            // 12.345.678/0001-90 becomes 12345678000190.
                            String cnpjCliente = user.Replace(@"/", "").Replace(".", "").Replace("-", "");
                            // A coleta of 0 downloads one bill for data_vencimento and 1 downloads
                            // every month from coleta_inicio to coleta_fim; any other number
                            // downloads nothing, yet the row is still logged out and marked
                            // successful, while non-numeric text throws and reaches the catch
                            // below.
                            if (Convert.ToInt16(tpConsulta) == 0)
                            {
                                // A date value whose text ends in a midnight time part loses that
                                // suffix, leaving only the date text that is matched against the
                                // dropdown option labels.
                                downloadPDF(log, driver, dtBase.Rows.IndexOf(dt), data.Replace(" 00:00:00",""), cnpjCliente);
                            }

                            if (Convert.ToInt16(tpConsulta) == 1)
                            {
                                downloadPDFMassa(log, driver, Convert.ToDateTime(dtaInit), Convert.ToDateTime(dtaFim), dtBase.Rows.IndexOf(dt), cnpjCliente);
                            }

                            GC.Collect();
                            Thread.Sleep(4000);
                            driver.FindElement(By.ClassName("linkSair")).Click();

                            Thread.Sleep(3000);
                        }
                        catch (Exception)
                        {
                            //fecha o navegador antes de repassar o erro
                            driver.Quit();
                            // Rethrowing ends the foreach, so later rows are not processed, while
                            // rows already marked successful keep that status in the table.
                            throw;
                        }
                        driver.Quit();
                        // The status is written into the caller's DataTable, and this is the value
                        // the check at the top of the loop reads on a later pass.
                        dt["Status processo"] = "Processo concluido com sucesso";
                        log.txtLog("Item: " + dtBase.Rows.IndexOf(dt) + " | Processo concluido com sucesso | " + DateTime.Now);
                    }

                    else
                    {
                        throw new ArgumentException("Item: " + dtBase.Rows.IndexOf(dt) + " | Erro ao carregar dashboard.");
                    }

                }
               
                
                
            }
            GC.Collect();
        }

        


        /// <summary>
        /// Selects the first due-date option whose text contains dataDownload, clicks the confirm
        /// button in the download form and renames the result; it throws when no option matches. A
        /// short or partial dataDownload could match an earlier option.
        /// </summary>
        public void downloadPDF(Utils log, IWebDriver driver, int itemDt, String dataDownload, String cnpjCliente)
        {
            WaitForLoad(driver);
            //Lista para as opções do Drop Down
            elementsList = driver.FindElement(By.Name("billDueDate"));
            itens = elementsList.FindElements(By.TagName("option"));

            Thread.Sleep(2000);

            selectOption = null;
            //Percorre todas as opções na Lista e seleciona a opção apartir do dia digitador pelo robo
            foreach (IWebElement item in itens)
            {

                if (item.Text.Contains(dataDownload))
                {
                    selectOption = item.Text;
                    break;
                }     
            }
            GC.Collect();
            //Realiza o download do arquivo pdf.
            if(!string.IsNullOrEmpty(selectOption))
            {
                // Typing the option text into the select element makes the browser pick the
                // matching option.
                driver.FindElement(By.Name("billDueDate")).SendKeys(selectOption);
                Thread.Sleep(2000);
                eleme = driver.FindElement(By.Name("downloadPDFForm"));
                itensElem = eleme.FindElements(By.TagName("tr"));

                // Each cell whose markup contains the confirm-button image has its input clicked;
                // break leaves only the cell loop, so the remaining rows of the form are still
                // scanned.
                foreach (IWebElement items in itensElem)
                {
                    ReadOnlyCollection<IWebElement> itemTDs = items.FindElements(By.TagName("td"));
                    foreach (IWebElement itemTd in itemTDs)
                    {
                        ReadOnlyCollection<IWebElement> tags = itemTd.FindElements(By.TagName("input"));

                        if (tags != null)
                        {
                            if (itemTd.GetAttribute("innerHTML").Contains("/webbow/images/bot_ok.gif"))
                            {
                                Thread.Sleep(2000);
                                inicioDownload = DateTime.Now;
                                itemTd.FindElement(By.TagName("input")).Click();
                                // The fixed pause gives the download time to start before
                                // renameRecentFile begins polling the folder.
                                Thread.Sleep(8000);
                                log.txtLog("Item: " + itemDt + " | Download realizado com sucesso | " + DateTime.Now);
                                // Slashes are replaced because a file name cannot contain them, so
                                // dd/MM/yyyy text becomes dd_MM_yyyy.
                                renameRecentFile(cnpjCliente, dataDownload.Replace("/", "_"));
                                break;
                            }
                        }
                    }
                }
        }
            else
            {
                throw new ArgumentException("Item: " + itemDt + " | A data indicada não está disponivel no site para selecionar.");
            }

        }

        /// <summary>
        /// Repeats the downloadPDF steps once per month from dataInicio to dataFim inclusive,
        /// matching each dropdown option by the date formatted as dd/MM/yyyy.
        /// </summary>
        public void downloadPDFMassa(Utils log, IWebDriver driver, DateTime dataInicio, DateTime dataFim, int itemDt, String cnpjCliente)
        {

            // Counts the months already visited; each next date is computed from dataInicio rather
            // than from the previous date.
            int mes = 0;
            if (dataInicio <= dataFim)
            {
            //cada mês parte da data inicial, para um dia 29, 30 ou 31 não ficar reduzido depois de um mês curto
            for (DateTime d = dataInicio; d <= dataFim; d = dataInicio.AddMonths(++mes))
            {
                    // For a start on the 31st of January and an end on the 31st of March, the loop
                    // visits the 31st of January, the last day of February and the 31st of March,
                    // then stops because the next date is past dataFim.
                    String dtFormat = d.ToString("dd/MM/yyyy");

                    WaitForLoad(driver);
                    //Lista para as opções do Drop Down
                    elementsList = driver.FindElement(By.Name("billDueDate"));
                    itens = elementsList.FindElements(By.TagName("option"));

                    Thread.Sleep(2000);

                    selectOption = null;
                    //Percorre todas as opções na Lista e seleciona a opção apartir do dia digitador pelo robo
                    foreach (IWebElement item in itens)
                    {

                        if (item.Text.Contains(dtFormat))
                        {
                            selectOption = item.Text;
                            break;
                        }
                    }

                    GC.Collect();
                    //Realiza o download do arquivo pdf.
                    if (!string.IsNullOrEmpty(selectOption))
                    {
                        driver.FindElement(By.Name("billDueDate")).SendKeys(selectOption);
                        Thread.Sleep(2000);
                        eleme = driver.FindElement(By.Name("downloadPDFForm"));
                        itensElem = eleme.FindElements(By.TagName("tr"));

                        foreach (IWebElement items in itensElem)
                        {
                            ReadOnlyCollection<IWebElement> itemTDs = items.FindElements(By.TagName("td"));
                            foreach (IWebElement itemTd in itemTDs)
                            {
                                ReadOnlyCollection<IWebElement> tags = itemTd.FindElements(By.TagName("input"));

                                if (tags != null)
                                {
                                    if (itemTd.GetAttribute("innerHTML").Contains("/webbow/images/bot_ok.gif"))
                                    {
                                        Thread.Sleep(2000);
                                        inicioDownload = DateTime.Now;
                                        itemTd.FindElement(By.TagName("input")).Click();
                                        Thread.Sleep(8000);
                                        log.txtLog("Item: " + itemDt + " | Download realizado com sucesso | " + DateTime.Now);
                                        renameRecentFile(cnpjCliente, dtFormat.Replace("/", "_"));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing month throws and abandons the remaining months; files already
                        // renamed for earlier months stay in the folder.
                        throw new ArgumentException("Item: " + itemDt + " | A data indicada não está disponivel no site para selecionar.");
                    }

                }
            }
            else
            {
                // Reached when dataInicio is later than dataFim.
                throw new ArgumentException("Item: " + itemDt + " | Erro ao realizar o Download em massa. A data de inicio dos downloads não pode ser menor que a data final para os downloads.");
            }

        }

        /// <summary>
        /// Reports whether an element found through the driver field is displayed; any lookup
        /// failure, such as no match, yields false instead of an exception.
        /// </summary>
        public Boolean buscaElemento(By by)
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


        public object ExecuteJavaScript(string script)
        {
            return ((IJavaScriptExecutor)driver).ExecuteScript(script);
        }


        /// <summary>
        /// Polls document.readyState until it reads complete, for at most 15 seconds; a page still
        /// loading after that makes Until throw a timeout exception, which propagates to the
        /// caller.
        /// </summary>
        public static void WaitForLoad(IWebDriver driver)
        {
            IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
            int js_timeout = 15;
            var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(js_timeout));


            wait.Until(wd =>
                js.ExecuteScript("return document.readyState").ToString() == "complete");
        }



        //renomear arquivo pdf da operadora claro, quando termina o download iniciado em inicioDownload (enquanto baixa, o Chrome grava um .crdownload)
        public void renameRecentFile(String cnpj, String dtaVencimento)
        {
            // The lambda both tests for a match and stores it in fileReName: the newest file
            // written since inicioDownload that is not a partial download. WebDriverWait
            // re-evaluates it until it finds one or five minutes pass, after which it throws.
            new WebDriverWait(driver, TimeSpan.FromMinutes(5)).Until(d => (fileReName = directory.GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault(f => f.LastWriteTime >= inicioDownload && f.Extension != ".crdownload")) != null);
            // An earlier file with the target name is removed first so that File.Move does not
            // fail on an existing destination.
            if (File.Exists(directory.ToString() + "CLARO_" + cnpj + "_" + dtaVencimento + ".pdf"))
            {
                File.Delete(directory.ToString() + "CLARO_" + cnpj + "_" + dtaVencimento + ".pdf");
                Thread.Sleep(2000);
            }
            File.Move(fileReName.FullName, Path.Combine(directory.ToString(), "CLARO_" + cnpj + "_" + dtaVencimento + ".pdf"));          
            File.Delete(fileReName.FullName);
        }
     }
}
