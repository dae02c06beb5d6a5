/*
 * Starts a Chrome session when constructed and quits it on Dispose, so a using block bounds the
 * browser's lifetime. The Vivo method scripts a login sequence on a web portal. It hides a modal
 * overlay with JavaScript, picks the company login option and enters a document number. It then
 * chooses the mobile line option and fills in the line and password fields before submitting.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using System.Threading;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.DevTools;
using OpenQA.Selenium.Support.Extensions;

namespace download_arquivos_pdfs.Contas
{
    class testeSelenium : IDisposable
    {

        public IWebDriver driver { get; private set; }
        public IDictionary<string, object> vars { get; private set; }
        public IJavaScriptExecutor js { get; private set; }

        public testeSelenium()
        {
            driver = new OpenQA.Selenium.Chrome.ChromeDriver();
            // The cast works because ChromeDriver implements IJavaScriptExecutor; js and driver
            // refer to the same browser session.
            js = (IJavaScriptExecutor)driver;
            vars = new Dictionary<string, object>();
            

        }

        public void Dispose()
        {
            // Quit closes every window of the session and ends the driver process.
            driver.Quit();
        }

        public void Vivo()
        {
            driver.Navigate().GoToUrl("https://login.vivo.com.br/loginmarca/appmanager/marca/publico?acesso=empresas&_ga=1.000000000.0000000000.0000000000&documento=00000000000000&app=legacy");
            driver.Manage().Window.Maximize();
            Thread.Sleep(1000);
            // Setting display to none on the overlay keeps it from intercepting the clicks that
            // follow.
            js.ExecuteScript("arguments[0].style.display = 'none';", driver.FindElement(By.ClassName("modal_prehome")));
            Thread.Sleep(2000);
            driver.FindElement(By.CssSelector("#div_cpf_cnpj > .loginMVE_middle")).Click();
            driver.FindElement(By.Id("")).SendKeys("00000000000");
            driver.FindElement(By.CssSelector("#loginPJ_cpfcnpj_button > p")).Click();
            Thread.Sleep(2000);
            driver.FindElement(By.CssSelector("#loginPJ_vivo_movel > .loginMVE_middle")).Click();
            Thread.Sleep(2000);
            driver.FindElement(By.Id("linha_gestor")).Click();
            driver.FindElement(By.CssSelector("html")).Click();
            driver.FindElement(By.Id("linha_gestor")).SendKeys("(11)  90000-0000");
            driver.FindElement(By.Id("senha_movel")).Click();
            driver.FindElement(By.Id("senha_movel")).SendKeys("SENHA_PLACEHOLDER");
            driver.FindElement(By.CssSelector("#loginMovel > p")).Click();

        }
            
    }

    



}
