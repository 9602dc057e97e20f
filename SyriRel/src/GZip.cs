namespace SyriRel
{
    /// <summary>
    /// EVVOVAN GZip Tooling
    /// </summary>
    public class GZip
    {
        protected static int blockSize = 2048;

        /// <summary>
        /// Compress raw bytes with GZip.
        /// </summary>
        /// <param name="raw">Bytes to compress.</param>
        /// <returns>GZip Byte Array.</returns>
        public static byte[] compress(byte[] raw)
        {
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
            {
                using (System.IO.Compression.GZipStream gzip =
                    new System.IO.Compression.GZipStream(memory, System.IO.Compression.CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Compress one file into another using GZipStream.
        /// </summary>
        /// <param name="inputFilename">Filename for input.</param>
        /// <param name="outputFilename">Filename for compressed output.</param>
        public static void compressFile(string inputFilename, string outputFilename)
        {
            System.IO.BinaryReader inputFile = new System.IO.BinaryReader(
                new System.IO.FileStream(inputFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            System.IO.FileStream outputFile = new System.IO.FileStream(outputFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(outputFile, System.IO.Compression.CompressionMode.Compress, true);
            // read from input file
            while (true)
            {
                byte[] buffer = inputFile.ReadBytes(blockSize);
                if (buffer.Length != 0)
                { // if stuff was read
                    gzipStream.Write(buffer, 0, buffer.Length);
                    continue;
                } 
                break;
            }
            gzipStream.Flush();
            gzipStream.Close();
            outputFile.Close();
            inputFile.Close();
        }

        /// <summary>
        /// Decompress a GZip'd byte array into decompressed format.
        /// </summary>
        /// <param name="gzip">GZip'd byte array.</param>
        /// <returns>Decompressed contents.</returns>
        public static byte[] decompress(byte[] gzip)
        {
            using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(
                new System.IO.MemoryStream(gzip), System.IO.Compression.CompressionMode.Decompress))
            {
                byte[] buffer = new byte[blockSize]; // 2K buffer
                using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, blockSize);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Decompress one file into another using GZipStream.
        /// </summary>
        /// <param name="inputFilename">Compressed file to use for input.</param>
        /// <param name="outputFilename">Filename for output.</param>
        public static void decompressFile(string inputFilename, string outputFilename)
        {
            System.IO.Compression.GZipStream gzipStream = new System.IO.Compression.GZipStream(
                new System.IO.FileStream(inputFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read),
                    System.IO.Compression.CompressionMode.Decompress);
            System.IO.FileStream outputFile = new System.IO.FileStream(outputFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            byte[] buffer = new byte[blockSize]; // 2K buffer
            
            // read from compressed file
            while (true)
            {
                int count = gzipStream.Read(buffer, 0, blockSize);
                if (count != 0)
                {
                    outputFile.Write(buffer, 0, count);
                    continue;
                }
                break;
            }
            outputFile.Close();
            gzipStream.Close();
        }
    }
}
