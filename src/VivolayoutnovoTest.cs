/*
 * Reads spreadsheet rows from a DataTable and, for each row that passes the supplier, layout and
 * status checks, opens a new Chrome session. It picks the region from the first two digits of
 * unidade_consumidora, logs in with the row's credentials and downloads invoice PDFs.
 * id_variavel_1 chooses the path: 2 goes to downloadPdfs, which matches table rows by payment-date
 * text; 1 goes to downloadByDataLayoutAntigo, which calls the page's showMenu script by row index.
 * SetUp must run before any other method because driver and js are shared fields that it replaces.
 * Fixed Thread.Sleep pauses and WaitForLoad set the pace between steps.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using download_arquivos_pdfs.Genericos;


public class VivolayoutnovoTest
{
    /// <summary>
    /// Replaced by each SetUp call and read by every other instance method, so none of them works
    /// before SetUp.
    /// </summary>
    private IWebDriver driver;
    /// <summary>
    /// Together with listaItensPdfAtrasadas, this holds the table last read by downloadPdfs and is
    /// overwritten on each call.
    /// </summary>
    public IList<IWebElement> itensPdfAtrasadas;
    public IWebElement listaItensPdfAtrasadas;
    private IJavaScriptExecutor js;
    public IDictionary<string, object> vars { get; private set; }
    /// <summary>
    /// Starts a new browser on every call without quitting any earlier one, so the caller ends each
    /// session through Quit or TearDown.
    /// </summary>
    public void SetUp()
    {
        driver = new ChromeDriver();
        js = (IJavaScriptExecutor)driver;
        vars = new Dictionary<string, object>();
    }
    /// <summary>
    /// Used only on the failure path, so the browser is not left open when an exception propagates.
    /// </summary>
    protected void TearDown()
    {
        driver.Quit();
    }
    /// <summary>
    /// Each column named below must exist in dtBase, or the DataRow indexer throws
    /// ArgumentException before any browser opens.
    /// </summary>
    public void vivolayoutnovo(DataTable dtBase)
    {

        Utils util = new Utils();
        // Rows are processed in order and a thrown Selenium exception ends the whole loop, after
        // the current browser is quit.
        foreach (DataRow dataRow in dtBase.Rows)
        {
            string login = dataRow["login"].ToString();
            string cnpj = dataRow["login"].ToString();
            string unidadeConsumidora = dataRow["unidade_consumidora"].ToString();
            string senha = dataRow["senha"].ToString();
            string dataVencimento = dataRow["data_vencimento"].ToString();
            string variavel1 = dataRow["id_variavel_1"].ToString();
            string coleta = dataRow["coleta"].ToString();
            string coletaInicio = dataRow["coleta_inicio"].ToString();
            string coletaFim = dataRow["coleta_fim"].ToString();
            string pastaFtp = dataRow["pasta_ftp"].ToString();
            string status = dataRow["status"].ToString();
            string variavel2 = dataRow["id_variavel_2"].ToString();
            string fornecedorConta = dataRow["fornecedor_conta"].ToString();
            string layoutNovo = dataRow["layout_vivo_novo"].ToString();
            string emailVivo = dataRow["email_vivo"].ToString();


            // A row runs only if its upper-cased supplier text contains the expected name,
            // layout_vivo_novo is exactly "sim" (case-sensitive), and "Status processo" is not the
            // success text. This lets a re-run skip finished rows.
            if (fornecedorConta.ToUpper().Contains("VIVO") &&       
                layoutNovo.Equals("sim") &&
                !dataRow["Status processo"].ToString().Equals("Processo concluido com sucesso")
            )
            {
               
                // Each qualifying row gets its own browser, so no session or cookie carries over
                // from one account to the next.
                SetUp();

                try
                {
                    driver.Navigate().GoToUrl("https://www.vivo.com.br/para-empresas");
                    driver.Manage().Window.Maximize();
                    WaitForLoad(driver);

                    System.Threading.Thread.Sleep(6000); //verifica se exibiu popup
                    // buscaElemento returns false instead of throwing when the modal is absent, so
                    // closing it is optional.
                    if (buscaElemento(By.XPath("//*[contains(@class,'col-xl-6 modal-tela-cheia__right')]")))
                    {
                        Thread.Sleep(3000);
                        driver.FindElement(By.XPath("//*[contains(@title,'Fechar')]")).Click();
                        Thread.Sleep(3000);

                    }

                    // Substring throws when unidade_consumidora has fewer than two characters. For
                    // example, "11..." gives "11" and then "São Paulo". An unknown code returns
                    // "", and contains(text(),'') is true for any node, so the first entry in the
                    // list is clicked.
                    string estadoUf = util.verificaEStadoDoNumero(unidadeConsumidora.Substring(0, 2));
                    driver.FindElement(By.XPath("//*[contains(@class,'main-menu__city-tip hide-mobile')]/a")).Click();
                    WaitForLoad(driver);
                    Thread.Sleep(3000);
                    driver.FindElement(By.XPath(".//*[@class='search__results__list']/li//*[contains(text(),'" + estadoUf + "')]")).Click();
                    WaitForLoad(driver);
                    Thread.Sleep(3000);
                    driver.FindElement(By.LinkText("Login")).Click();
                    // Login has two screens: the username and a continue button first, then the
                    // email and password below.
                    driver.FindElement(By.Name("vivo_login_enterprise_username")).Click();
                    driver.FindElement(By.Name("vivo_login_enterprise_username")).SendKeys(login);
                    driver.FindElement(By.CssSelector(".btn-purple:nth-child(3)")).Click();
                    WaitForLoad(driver);
                    Thread.Sleep(3000);

                    driver.FindElement(By.Id("email")).Click();
                    driver.FindElement(By.Id("email")).SendKeys(emailVivo);
                    Thread.Sleep(3000);
                    driver.FindElement(By.Id("password")).Click();
                    Thread.Sleep(3000);
                    driver.FindElement(By.Id("password")).SendKeys(senha);
                    Thread.Sleep(3000);
                    driver.FindElement(By.CssSelector(".label")).Click();
                    WaitForLoad(driver);

                    Thread.Sleep(12000);


                    driver.FindElement(By.XPath("//*[contains(text(),'Contas')]")).Click();
                    WaitForLoad(driver);
                    Thread.Sleep(12000);


                    // This download dialog only sometimes appears; when it does, it is closed and
                    // its confirmation is accepted before the tables are read.
                    if (buscaElemento(By.XPath("//*[contains(text(),'Download de arquivos')]")))
                    {
                        Thread.Sleep(3000);
                        driver.FindElement(By.XPath("//*[contains(@class,'dialog-close dialog-icon')]")).Click();
                        Thread.Sleep(3000);
                        driver.FindElement(By.ClassName("mve-alert-message-button-confirm")).Click();
                        Thread.Sleep(3000);

                    }




                    // Convert.ToInt16 throws FormatException on an empty or non-numeric
                    // id_variavel_1, which ends the run through the catch. Any number other than 1
                    // or 2 just closes the browser.
                    if (Convert.ToInt16(variavel1) == 2) //login corporativo
                    {

                        System.Threading.Thread.Sleep(6000);
                        // The electronic-bill flag is fixed to "sim" here. The Replace turns
                        // "dd/MM/yyyy 00:00:00" into "dd/MM/yyyy ", and downloadPdfs strips the
                        // trailing space.
                        downloadPdfs(util, "sim", dataVencimento.Replace("00:00:00", "")); //case para verificar se o cliente tem conta eletronica
                    }

                    if (Convert.ToInt16(variavel1) == 1) //login por modalidade
                    {
                        driver.FindElement(By.XPath("//*[contains(text(),'Vivo Fixo')]")).Click();
                        Thread.Sleep(3000);
                        // linhaA0 exists only when the older table has a first data row, so an
                        // empty table skips the download.
                        if (buscaElemento(By.Id("linhaA0")))
                        {

                            Thread.Sleep(12000);

                            // id_variavel_2 is passed as the electronic-bill flag, and all spaces
                            // are removed from the date so it can be found inside the row text.
                            downloadByDataLayoutAntigo(dataVencimento.Replace("00:00:00", "").Replace(" ", ""), js, variavel2, cnpj.Replace("/", "").Replace(".", "").Replace("-", ""));
                        }




                    }
                }
                catch (Exception)
                {
                    // Rethrowing keeps the original exception, so the caller sees which Selenium
                    // step failed.
                    TearDown();
                    throw;
                }

        


                // The success path runs only when no exception was thrown.
                driver.Close();
                driver.Quit();

            }

        }

    }

    /// <summary>
    /// Walks the rows of the first tbody on the page and logs each row's text. x is the 1-based tr
    /// position used in the XPaths, and it is raised for every row so it stays in step with the
    /// foreach.
    /// </summary>
    public void downloadPdfs(Utils log, String contaEletronica, string dataExtracao)
    {

        int x = 1;

        listaItensPdfAtrasadas = driver.FindElement(By.TagName("tbody"));
        itensPdfAtrasadas = listaItensPdfAtrasadas.FindElements(By.TagName("tr"));
        Thread.Sleep(2000);
        int countBarras;
        string dataPagamento;

        foreach (var item in itensPdfAtrasadas)
        {

            log.txtLog(item.Text);

            // A row without this cell throws NoSuchElementException, which reaches the caller's
            // catch.
            dataPagamento = item.FindElement(By.XPath(".//*[@class='invoice-table__td--payment-date']/div")).Text;

            countBarras = dataPagamento.Count(c => c == '/');

            // Only text with exactly two slashes, such as dd/MM/yyyy, is parsed. Other text, like
            // a status label, skips the row without a parse error.
            if (countBarras == 2)
            {


                // Both strings are parsed with the current culture. This check only filters, and
                // the string equality below decides the download, so the displayed date must equal
                // the stripped dataExtracao character for character.
                if (Convert.ToDateTime(dataExtracao.Replace(" ", "")).CompareTo(Convert.ToDateTime(dataPagamento)) <= 0) //verifica se a data do banco é MENOR OU IGUAL a data de vencimento da fatura.
                {

                    if (dataExtracao.Replace(" ", "").Equals(dataPagamento)) //verifica se a data de vencimento da fatura é igual  a data do banco.
                    {

                        Thread.Sleep(3000);
                        // Rows whose text contains CONTESTADA in any case are skipped.
                        if (!(item.Text.ToUpper().Contains("CONTESTADA")))//verifica se a fatura não tá contestada, se tiver não faz download
                        {


                            // td[6] is the options cell. Opening it shows the menu, whose Boleto
                            // entry starts a download.
                            driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/td[6]")).Click();
                            Thread.Sleep(3000);
                            driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/ td[6]//*[contains(text(),'Boleto')]")).Click();

                            // Spins with no pause or limit until no displayed "dialog" element is
                            // found.
                            while (buscaElemento(By.ClassName("dialog")))
                            {
                            }



                            Thread.Sleep(3000);
                            // The Baixar menu is opened again before each further download option.
                            driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/td[6]/div/div/div/div//*[contains(text(),'Baixar')]")).Click();
                            Thread.Sleep(3000);
                            driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/ td[6]//*[contains(text(),'Detalhada')]")).Click();


                            while (buscaElemento(By.ClassName("dialog")))
                            {
                            }



                            //verifica se o cliente tem conta eletronica caso sim faz o download dela
                            if (contaEletronica.Trim().ToUpper().Equals("SIM"))
                            {

                                driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/td[6]/div/div/div/div//*[contains(text(),'Baixar')]")).Click();
                                Thread.Sleep(3000);
                                driver.FindElement(By.XPath(".//*[@class='invoice-table__table w-100']/tbody/tr["+x+"]/ td[6]//*[contains(text(),'eletrônica')]")).Click();

                                while (buscaElemento(By.ClassName("dialog")))
                                {
                                }

                            }
                        }
                    }



                }
                Thread.Sleep(3000);

            }

            x++;
        }





    }


    /// <summary>
    /// id counts only non-empty rows that contain none of the header words. It is therefore the
    /// zero-based data-row index that the page's showMenu and element ids use. For example, header,
    /// A, B gives B the id 1, so showMenu('1') and downloadFatura1 are used.
    /// </summary>
    public void downloadByDataLayoutAntigo(string data, IJavaScriptExecutor js, string contaEletronica, string cnpjCliente)
    {

        IWebElement tableRef;
        IList<IWebElement> listaTr;
        int id = 0;
        tableRef = driver.FindElement(By.TagName("table"));
        listaTr = tableRef.FindElements(By.TagName("tr"));

        foreach (var item in listaTr)
        {

            if (!item.Text.Contains("Mês") &&
                !item.Text.Contains("Vencimento") &&
                !item.Text.Contains("Situação") &&
                !item.Text.Contains("Valor") &&
                !item.Text.Contains("Opções"))
            {
                if (!string.IsNullOrEmpty(item.Text))
                {
                    if (item.Text.Contains(data))
                    {
                        Thread.Sleep(3000);
                        // The menu is opened through the page's own showMenu function rather than
                        // by a click.
                        js.ExecuteScript("showMenu('" + id + "')");
                        Thread.Sleep(4000);
                        driver.FindElement(By.Id("downloadFatura" + id)).Click();
                        Thread.Sleep(8000);

                        Thread.Sleep(4000);

                        // showMenu is called again before the electronic-bill link is used.
                        js.ExecuteScript("showMenu('" + id + "')");
                        Thread.Sleep(4000);

                        if (contaEletronica.Trim().ToUpper().Equals("SIM"))
                        {
                            driver.FindElement(By.Id("downloadContaEletronica" + id)).Click();
                            Thread.Sleep(8000);

                           
                            Thread.Sleep(4000);

                        }
                        // Only the first row containing the date is downloaded.
                        break;
                    }
                    id++;
                }
            }
        }
    }





    /// <summary>
    /// Polls document.readyState until it is "complete". WebDriverWait throws
    /// WebDriverTimeoutException after 15 seconds.
    /// </summary>
    public static void WaitForLoad(IWebDriver driver)
    {

        IJavaScriptExecutor js = (IJavaScriptExecutor)driver;
        int timeoutSec = 15;
        WebDriverWait wait = new WebDriverWait(driver, new TimeSpan(0, 0, timeoutSec));
        wait.Until(wd => js.ExecuteScript("return document.readyState").ToString() == "complete");

    }

    /// <summary>
    /// Any exception, including a missing element, yields false, and so does an element that is
    /// present but hidden.
    /// </summary>
    public bool buscaElemento(By by)
    {
        try
        {
            return driver.FindElement(by).Displayed;
        }
        catch (Exception)
        {
            return false;
        }


    }

    /// <summary>
    /// Returns the second space-separated token; a text without a space makes partes[1] throw
    /// IndexOutOfRangeException.
    /// </summary>
    public string extractData(string texto)
    {
        var partes = texto.Split(' ');
        return partes[1].Trim();
    }



}
