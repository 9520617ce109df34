namespace ICSharpCode.SharpZipLib.BZip2
{
    using System;
    using System.IO;

    /// <summary>
    /// Interface example for library using BZip2 classes.
    /// </summary>
    /// <example>
    /// This sample shows how BZip2 streams can be used but really only serves as a
    /// wrapper to decompress a stream in one hit.
    /// <code>
    /// using System;
    /// using System.Text;
    /// using System.IO;
    /// using ICSharpCode.SharpZipLib.BZip2;
    /// 
    /// class MainClass
    /// {
    ///		public static void Main(string[] args)
    ///		{
    ///         using ( FileStream bz2Stream = File.Open(args[0], FileMode.Open, FileAccess.Read, FileShare.Read) ) {
    ///			using ( FileStream fs = File.Create(Path.GetFileNameWithoutExtension(args[0])) ) {
    ///		    
    ///				BZip2.Decompress(bz2Stream, fs);
    ///				}
    ///			}
    ///		}
    /// }
    /// </code>
    /// </example>
    internal sealed class BZip2
    {
        /// <summary>
        /// Decompress the <paramref name="inStream">input</paramref> writing
        /// uncompressed data to the <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream containing data to decompress.</param>
        /// <param name="outStream">The output stream to receive the decompressed data.</param>
        public static void Decompress(Stream inStream, Stream outStream)
        {
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // Disposing outStream here closes the caller's output stream once decompression
            // finishes.
            using (outStream)
            {
                using (BZip2InputStream bzipInput = new BZip2InputStream(inStream))
                {
                    // Copies one byte at a time until ReadByte returns -1 at end of stream; an
                    // empty compressed stream still needs a valid header or the BZip2 reader
                    // throws.
                    int bytes = bzipInput.ReadByte();
                    while (bytes != -1)
                    {
                        outStream.WriteByte((byte)bytes);
                        bytes = bzipInput.ReadByte();
                    }
                }
            }
        }

        /// <summary>
        /// Compress the <paramref name="inStream">input stream</paramref> sending
        /// result data to <paramref name="outStream">output stream</paramref>
        /// </summary>
        /// <param name="inStream">The readable stream to compress.</param>
        /// <param name="outStream">The output stream to receive the compressed data.</param>
        /// <param name="blockSize">The block size to use.</param>
        /// <remarks>Valid block sizes are 1 to 9 with 1 giving the lowest compression and 9 the highest.</remarks>
        public static void Compress(Stream inStream, Stream outStream, int blockSize)
        {
            if (inStream == null)
            {
                throw new ArgumentNullException("inStream");
            }

            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // Compress closes the input stream, while BZip2OutputStream by default also closes
            // outStream when disposed.
            using (inStream)
            {
                using (BZip2OutputStream bzipOutput = new BZip2OutputStream(outStream, blockSize))
                {
                    int bytes = inStream.ReadByte();
                    while (bytes != -1)
                    {
                        bzipOutput.WriteByte((byte)bytes);
                        bytes = inStream.ReadByte();
                    }
                }
            }
        }

        #region Constructors
        /// <summary>
        /// Private to prevent construction.
        /// </summary>
        private BZip2()
        {
        }
        #endregion
    }
}
