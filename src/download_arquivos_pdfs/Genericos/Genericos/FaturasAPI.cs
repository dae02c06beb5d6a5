/*
 * Builds a fixed form-encoded body, posts it with HttpWebRequest, and then waits for console
 * input; the folder field is not used by the method.
 */
using System;

using System.Text;
using System.Net;
using System.IO;

namespace download_arquivos_pdfs.Genericos.Genericos
{
    class FaturasAPI
    {

        public string folder;
        /// <summary>
        /// Sends a fixed form-encoded POST to a public test endpoint and closes the response unread.
        /// </summary>
        public static void EnviaRequisicaoPOST()
        {
            string data = "title=fulano";
            data += "&body=teste de envio de post";
            data += "&userId=1";

            byte[] dataStreamPost = System.Text.Encoding.UTF8.GetBytes(data);
            HttpWebRequest webRequestPost = (HttpWebRequest)WebRequest.Create("http://jsonplaceholder.typicode.com/posts");
            webRequestPost.Method = "POST";
            webRequestPost.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is set from the UTF-8 byte count, which is what the stream write must
            // match.
            webRequestPost.ContentLength = dataStreamPost.Length;
            webRequestPost.UserAgent = "RequisicaoWebDemo";


            using (Stream requestStream = webRequestPost.GetRequestStream())
            {
                requestStream.Write(dataStreamPost, 0, dataStreamPost.Length);
                requestStream.Close();
            }

            // GetResponse throws WebException on a failing status code, so a server error surfaces
            // here.
            webRequestPost.GetResponse().Close();

            
           

            // Blocks until a line is read from the console.
            Console.ReadLine();
        }

        }
    }
