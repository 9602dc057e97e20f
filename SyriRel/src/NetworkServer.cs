using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Net; //for HTTPListener
using System.Windows.Forms;

namespace SyriRel
{

    /// <summary>
    /// this class adds support for multi-threaded network server programming.  Essentially create a new instance of the class with a chosen port
    /// then add a handler through requestProcessor void method which writes whatever response we plan to make.
    /// </summary>
    public class NetworkServer{

        /// <summary>
        /// define the delegate that the class would like to use.
        /// </summary>
        public delegate void RequestProcessor(String method, System.Uri url, Dictionary<String, String> getParams, Dictionary<String, String> postParams, ref System.IO.StreamWriter response);

        /// <summary>
        /// This is the delegate that the calling API should create an instance of so that we can determine processing of web requests.
        /// </summary>
        public RequestProcessor requestProcessor = null;

        /// <summary>
        /// Some configuration for the network class.
        /// </summary>
        protected long sleep = 0;
        protected bool active = true;
        protected int port = 2055;

        /// <summary>
        /// the thread is created as a field variable so that we can interact with it after we create it.
        /// </summary>
        protected Thread thread = null;

        /// <summary>
        /// sets up the server, reading the port from the configuration
        /// </summary>
        public NetworkServer() {
            this.port = Config.get("Server", "port", port);
        }

        /// <summary>
        /// Gets a dictionary of get parameters, these parameters are those that are sent to the webserver in the URL e.g.
        /// http://www.google.com/?x=y&y=x
        /// </summary>
        /// <param name="context">the current networking context</param>
        /// <returns>returns a dictionary of the get parameters</returns>
        protected Dictionary<String, String> getGetParameters(HttpListenerContext context) {
            int i = 1;
            Dictionary<String, String> parameters = new Dictionary<String, String>();
            Debug.writeLine("Get Params: " + context.Request.QueryString.Count, ErrorLevel.Information, ErrorType.Network);
            foreach (String key in context.Request.QueryString)
            {
                if (key == null) continue; // a flag without '=' has no key
                Debug.writeLine("GET "+i+": " + key + " = " + context.Request.QueryString[key], ErrorLevel.Information, ErrorType.Network);
                parameters.Add(key, context.Request.QueryString[key]);
                i++;
            }
            return parameters;
        }

        /// <summary>
        /// gets a dictionary of post parameters, these parameters are those that are sent to the webserver via a POST e.g.
        /// c=x&y=x
        /// </summary>
        /// <param name="context">the current networking context</param>
        /// <returns>returns a dictionary of the post parameters</returns>
        protected Dictionary<String, String> getPostParameters(HttpListenerContext context)
        {
            Dictionary<String, String> parameters = new Dictionary<String, String>();
            System.IO.StreamReader httpData = new System.IO.StreamReader(context.Request.InputStream, context.Request.ContentEncoding);
            String data = httpData.ReadToEnd();
            httpData.Close();

            if(data.Length==0) return parameters; //no parameters were given

            String[] pairs = data.Split('&');
            Debug.writeLine("Post Params: " + pairs.Length, ErrorLevel.Information, ErrorType.Network);
            int i = 1;
            foreach (String pair in pairs)
            {
                String[] component = pair.Split(new char[] { '=' }, 2);
                if (component.Length != 2)
                {
                    Debug.writeLine("Failed Parsing Param: " + pair, ErrorLevel.Error, ErrorType.Network);
                    return parameters;
                }

                parameters[WebUtility.UrlDecode(component[0])] = WebUtility.UrlDecode(component[1]);
                Debug.writeLine("Post " + i + ": " + component[0] + " = " + component[1], ErrorLevel.Information);
                i++;
            }

            return parameters;
        }

        /// <summary>
        /// the actual main thread procedure where we accept connections and process them
        /// </summary>
        protected void runServer() {
            // URI prefixes are required,
            // for example "http://contoso.com:8080/index/".
            String httpPrefix = @"http://*:" + port + "/";

            // Create a listener.
            HttpListener httpListener = new HttpListener();
            // Add the prefixes.
            httpListener.Prefixes.Add(httpPrefix);

            httpListener.Start();
            Debug.writeLine("Listening on: " + httpPrefix, ErrorLevel.Notice, ErrorType.Network);

            while (active)
            {
                HttpListenerContext context = httpListener.GetContext();

                try
                {
                    Debug.writeLine(context.Request.HttpMethod + ": "
                        + context.Request.Url.ToString()
                        , ErrorLevel.Information);

                    if (requestProcessor != null)
                    {
                        Dictionary<String, String> getParams = getGetParameters(context);
                        Dictionary<String, String> postParams = getPostParameters(context);

                        StreamWriter response = new StreamWriter(context.Response.OutputStream, System.Text.Encoding.UTF8);
                        requestProcessor(context.Request.HttpMethod, context.Request.Url, getParams, postParams, ref response);
                        response.Close();
                    }
                    else
                    {
                        context.Response.OutputStream.Close();
                    }
                }
                catch (Exception e)
                {
                    Debug.writeLine("Failed processing request", ErrorLevel.Error, ErrorType.Network, e);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
            httpListener.Close();
        }

        /// <summary>
        /// start the server in its own thread
        /// </summary>
        public void startServerThread(){
            Debug.writeLine("Starting HTTP Server", ErrorLevel.Notice, ErrorType.Network); 
            thread = new Thread(new ThreadStart(runServer));
            thread.Start();
        }

        /// <summary>
        /// To shutdown the server we require some web access to the server port (we can't easily just stop it)
        /// Hence we try to do this via programmatic webrequest and then wait up to a second for the thread before aborting it
        /// </summary>
        public void stopServerThread(){
            Debug.writeLine("Stopping HTTP Server", ErrorLevel.Notice, ErrorType.Network); 
            if (thread != null)
            {
                if (thread.IsAlive)
                {
                    active = false;
                    //we need to make a new web request to join the blocking call
                    Network.post("http://127.0.0.1:"+port+"/", new Dictionary<string,string>());
                    
                    //now join the thread
                    thread.Join(1000);
                    thread.Abort();
                }
            }
        }
    }
}
