using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;

namespace SyriRel
{
    public class FTP
    {
        protected string server = "localhost";
        protected string port = "21";
        protected string username = "username";
        protected string password = "password";
        protected bool useCompression = true;
        protected static int blockSize = 2048;

        protected List<string> manifest = new List<string>();

        /// <summary>
        /// Loads the connection information from config
        /// </summary>
        public FTP()
        {
            this.server = Config.get("FTP", "server", this.server);
            this.port = Config.get("FTP", "port", this.port);
            this.username = Config.get("FTP", "username", this.username);
            this.password = Config.get("FTP", "password", this.password);
            this.useCompression = Config.get("FTP", "useCompression", this.useCompression);
        }

        /// <summary>
        /// Sets the server, password and username but fails to set the port therefore will always use port 21
        /// </summary>
        /// <param name="server"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public FTP(string server, string username, string password)
        {
            this.server = server;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Overwrites (or create) a new file which contains all the details about other files
        /// </summary>
        /// <param name="filename"></param>
        public void writeManifest( string filename )
        {
            StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Create));

            foreach( string line in manifest )
            {
                sw.WriteLine(line);
            }

            sw.Close();
            
            this.manifest = new List<string>();
        }

        /// <summary>
        /// Uploads a file to the target by name with the source filename
        /// </summary>
        /// <param name="remoteFilename"></param>
        /// <param name="localFilename"></param>
        /// <returns></returns>
        public bool uploadFile(string remoteFilename, string localFilename)
        {
            try
            {
                Debug.writeLine("Opening FTP Connection", ErrorLevel.Notice, ErrorType.Network);
                Debug.writeLine("Reading local file '" + localFilename + "'", ErrorLevel.Information, ErrorType.Network);
                
                // Retrieve the uncompressed version to use for the manifest
                FileInfo fileInfo         = new FileInfo( localFilename );
                string uncompressedFileLength   = fileInfo.Length.ToString();

                // Worlds simplest compression format using filename.extension.gz
                string isCompressed = "0";
                if (this.useCompression)
                {
                    isCompressed             = "1";
                    Debug.writeLine("Using Compression", ErrorLevel.Information, ErrorType.Network);

                    string compressedFile    = localFilename + ".csgz";
                    GZip.compressFile(localFilename, compressedFile);
                    localFilename            = compressedFile;
                    remoteFilename          += ".csgz";
                }

                // Make a second request to the post file length
                fileInfo         = new FileInfo( localFilename );
                string compressedFileLength     = fileInfo.Length.ToString();

                string url = "ftp://" + this.server + ":" + this.port + "/" + remoteFilename;
                Debug.writeLine("Connection '" + url + "'", ErrorLevel.Information, ErrorType.Network);
                FtpWebRequest request = (FtpWebRequest) WebRequest.Create(url);
                request.Timeout = 3600000;  // One hour
                request.Method = WebRequestMethods.Ftp.UploadFile;

                // Setup the credentials
                request.Credentials = new NetworkCredential(this.username, this.password);
                request.ContentLength = fileInfo.Length;

                // Setup the data stream
                Stream requestStream = request.GetRequestStream();
                requestStream.WriteTimeout = 3600000; // One hour


                // Open a filestream for the local file
                BinaryReader br = new BinaryReader(new FileStream(localFilename, FileMode.Open, FileAccess.Read));

                // Transmit the data
                while (true)
                {
                    // Read some bytes from the specified FILE with a blocksize that can be changed
                    byte[] bytes = br.ReadBytes(blockSize);
                    if (bytes.Length == 0) 
                    {
                        // Finished if there is no more bytes to send
                        break;
                    }

                    // Write the bytes out
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                // Close the connections
                br.Close();
                requestStream.Close();

                // Retrieve the FileResponse stream to get some information about what happened with the file
                FtpWebResponse response = (FtpWebResponse) request.GetResponse();
                Debug.writeLine("Server Reponse: '" + response.StatusDescription + "'", ErrorLevel.Information, ErrorType.Network);

                // Close the connections
                response.Close();

                manifest.Add(remoteFilename + "|" + compressedFileLength + "|" + isCompressed + "|" + uncompressedFileLength);

                // Delete a file that has been compress if it has been successfully compressed
                if (this.useCompression)
                    File.Delete(localFilename);
            }
            catch( Exception ex )
            {
                Debug.writeLine("Failed to upload: '" + localFilename + "' ", ErrorLevel.Error, ErrorType.Network, ex);
                return false;
            }

            Debug.writeLine("Closing FTP Connection, Success", ErrorLevel.Notice, ErrorType.Network);
            return true;
        }
    }
}
