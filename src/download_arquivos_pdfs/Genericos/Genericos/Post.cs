/*
 * Data holder with two string properties, data and message.
 */
namespace download_arquivos_pdfs.Genericos.Genericos
{
    class Post
    {
        public string data { get; set; }
        public string message { get; set; }
    }
}
