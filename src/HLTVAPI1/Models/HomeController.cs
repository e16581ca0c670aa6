using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc;

namespace HLTVAPI1.Models
{
    /// <summary>
    /// Holds the shared page download helper used by the controllers.
    /// </summary>
    public class HomeController
    {
        /// <summary>
        /// Returns the whole response body as a string, or null on any failure, so every caller
        /// receives null instead of an exception. When the environment variable SITE_URL is set,
        /// it takes the place of the scheme and host at the start of the URL.
        /// </summary>
        public static string GetHTML(string uri)
        {
            try
            {
                var site = Environment.GetEnvironmentVariable("SITE_URL");
                if (!string.IsNullOrEmpty(site))
                    uri = site.TrimEnd('/') + uri.Substring(new Uri(uri).GetLeftPart(UriPartial.Authority).Length);

                var request = (HttpWebRequest)WebRequest.Create(uri); //Создаем запрос
                using var response = (HttpWebResponse)request.GetResponse(); //Получаем ответ
                using var stream = response.GetResponseStream(); //Создаем временный буффер
                var buf = new Byte[16384]; // Создаем буфер для считывания
                var decoder = Encoding.Default.GetDecoder();
                var chars = new char[Encoding.Default.GetMaxCharCount(buf.Length)];
                int count = 0;
                var sb = new StringBuilder();
                do
                {
                    count = stream.Read(buf, 0, buf.Length);
                    if (count != 0)
                    {
                        // Each chunk is decoded with the platform default encoding before it is
                        // appended; the decoder keeps a character split between two chunks whole.
                        sb.Append(chars, 0, decoder.GetChars(buf, 0, count, chars, 0));
                    }
                } while (count > 0);

                return sb.ToString(); // Возвращаем результат запроса в строке выходных данных
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
