using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SyriRel
{
    /// <summary>
    /// POST / CROSS DOMAIN AJAX etc AJAX Framework
    /// </summary>
    public class Network{
        
        /// <summary>
        /// The function post makes a request to a URL with any arguments that are strings and stored
        /// in a Dictionary, the return argument is what the program returned on the other side.
        /// </summary>
        /// <param name="url">location of the target to make the server request in the form 'http://127.0.0.1:57676'</param>
        /// <param name="arguments">a Domain.key=value to send to the </param>
        /// <returns>the response body, or an empty string on failure</returns>
        public static String post(String url, Dictionary<String, String> arguments)
        {
            System.Net.ServicePointManager.Expect100Continue = false;

            String results = "";
            try
            {
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded" ;
                webRequest.Timeout = 30000;

                // send client settings.
                Dictionary<String, String> clientSettings = Config.getDomain("Client");
                arguments = new Dictionary<String, String>(arguments);
                foreach (String key in clientSettings.Keys) arguments.Add("Client." + key, clientSettings[key]);


                List<String> values = new List<string>();
                foreach(String key in arguments.Keys){
                    values.Add( System.Net.WebUtility.UrlEncode(key) + "=" + System.Net.WebUtility.UrlEncode(arguments[key]) );
                }

                byte[] data = Encoding.UTF8.GetBytes(String.Join("&", values.ToArray()));

                webRequest.ContentLength = data.Length;
                Stream requestStream = webRequest.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();

                System.Net.WebResponse webResponse = webRequest.GetResponse();
                if (((System.Net.HttpWebResponse)webResponse).StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Debug.writeLine("Web Request made to '" + url + "' has not returned correctly (" + ((System.Net.HttpWebResponse)webResponse).StatusDescription + ")", ErrorLevel.Error, ErrorType.Network);
                    throw new Exception("Failed Web request");
                }
                Stream webResponseStream = webResponse.GetResponseStream();
                StreamReader response = new StreamReader(webResponseStream);
                results = response.ReadToEnd();
                response.Close();

                webResponseStream.Close();
                webResponse.Close();
            }
            catch (System.Exception e)
            {
                Debug.writeLine("Web request failed, " + url, ErrorLevel.Error, ErrorType.Network, e);
            }

            return results;
        }
    }
}
