/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using download_arquivos_pdfs.Genericos;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;

namespace download_arquivos_pdfs.Contas
{
    class VivoLayoutNovo
    {
        public VivoLayoutNovo()
        {
        }
    }
}
