/*
 * Uploads one file as multipart/form-data and blocks until the response arrives. The file goes in
 * a part named file with content type text/csv, and the auth value is sent in a header named
 * Authentication. The response body is returned on success; any other status throws from
 * EnsureSuccessStatusCode.
 */
using System.Net;
using System.IO;
using System.Net.Http;

namespace Beltaro.FastSeller.Gerador.Util
{
    public class ApiUtil
    {
        #region Métodos Públicos
        /// <summary>
        /// Blocks until the upload finishes, by reading Result on the task.
        /// </summary>
        public static string Post(string baseUrl, string filename, string auth)
        {
            var result = "";

            // This setting is process-wide, so it also applies to every later HTTPS connection the
            // program opens.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var httpClient = new HttpClient();

            httpClient.DefaultRequestHeaders.Add("Authentication", auth);

            var fileInfo = new FileInfo(filename);

            // The file stream stays open until PostAsync's Result returns, because the blocking
            // wait sits inside the using block.
            using (FileStream fs = File.OpenRead(filename))
            {
                var streamContent = new StreamContent(fs);
                // The quotes are added by hand, so a file named stock.csv goes out as name="file";
                // filename="stock.csv".
                streamContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"file\"",
                    FileName = "\"" + fileInfo.Name + "\""
                };
                streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/csv");
                var multipartContent = new MultipartFormDataContent { streamContent };
                var message = httpClient.PostAsync(baseUrl, multipartContent).Result;
                // Only a success status reads the body; on failure EnsureSuccessStatusCode throws
                // HttpRequestException and nothing is returned.
                if (message.IsSuccessStatusCode)
                    result = message.Content.ReadAsStringAsync().Result;
                else
                    message.EnsureSuccessStatusCode();
            }

            return result;
        }
        #endregion
    }
}
