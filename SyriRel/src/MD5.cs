/*
 * Produces MD5 digests as lowercase hex strings from text, bytes or a file's contents, and the
 * text and file versions both end in the byte-array overload. For files, a missing file or a read
 * failure is logged through Debug and returned as an empty string instead of an exception.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using System.IO;
using System.Collections.Generic;

namespace SyriRel
{
    public class MD5
    {
        public static String getMD5Hash(String input)
        {   
            // Text is UTF-8 encoded, so the same text hashes the same whatever the system code
            // page.
            Encoding encoder = new UTF8Encoding();
            byte[] bytes = encoder.GetBytes(input);

            return getMD5Hash(bytes);
        }

        public static String getMD5Hash(byte[] data)
        {
            // Generate the MD5 Hash
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedData = md5Hasher.ComputeHash(data);

            // BitConverter gives upper-case pairs separated by dashes, such as "A1-B2"; removing
            // the dashes and lowering turns the 16-byte digest into 32 characters.
            return System.BitConverter.ToString(hashedData).Replace("-", "").ToLower();
        }

        public static String getMD5HashOfFile(String path)
        {
            FileInfo checkFileExists = new FileInfo( path );
            if (!checkFileExists.Exists)
            {
                Debug.writeLine("Cannot find file '" + path + "' for MD5 operation.", ErrorLevel.Error);
                return "";
            }

            try
            {
                // Read file data
                List<byte> data             = new List<byte>();
                System.IO.BinaryReader br   = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
                int readData                = 0;
                // Reads 1024-byte blocks until ReadBytes returns none, holding the whole file in
                // memory before hashing; an empty file hashes zero bytes.
                do
                {
                    // Read data and append it to the existing data
                    byte[] bytes = br.ReadBytes(1024);
                    readData = bytes.Length;
                    data.AddRange(bytes);
                } while (readData > 0);
                br.Close();

                // return the MD5 Hash of that file
                return MD5.getMD5Hash(data.ToArray());
            }
            catch (Exception ex)
            {
                Debug.writeLine("Failed opening file '" + path + "' for MD5 operation. ", ErrorLevel.Error, ex);
                return "";
            }
        }

        /// <summary>
        /// Produces the same lowercase two-characters-per-byte text as the end of
        /// getMD5Hash(byte[]).
        /// </summary>
        static private string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
                sb.Append(data[i].ToString("x2"));
            return sb.ToString();
        }
    }
}
