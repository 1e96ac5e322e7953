/*
 * Compresses strings and byte arrays into gzip data and turns gzip data back into bytes or text,
 * in both synchronous and asynchronous forms. The methods that take or return byte arrays or
 * base64 wrap the data in a MemoryStream and hand it to the stream methods, and only those stream
 * methods touch GZipStream. Text is encoded with the given encoding, or UTF-8 when none is given,
 * before compression, and decoded the same way after decompression. Null input, and empty text,
 * return a shared empty array or an empty string without creating any gzip data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Compression
{
    internal static class GZipHelper
    {
        /// <summary>
        /// Used whenever a caller passes a null encoding. It is set to UTF-8 in the static
        /// constructor, and that encoding's GetBytes writes no byte-order mark, so compressed text
        /// carries none.
        /// </summary>
        private static readonly Encoding DefaultEncoding;
        /// <summary>
        /// Zero-length array returned for null input and for empty text. It is one shared instance,
        /// so every such call returns the same object, which is harmless because it has no elements
        /// to change.
        /// </summary>
        private static readonly byte[] EmptyBytes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CompressToBytes(string text, CompressionLevel level = CompressionLevel.Fastest, Encoding encoding = null)
        {
            // Empty text returns an empty array rather than gzip data that holds zero bytes, so
            // this result has no gzip header.
            if(string.IsNullOrEmpty(text))
                return EmptyBytes;
            using(MemoryStream output = new MemoryStream())
            {
                // CompressToStream disposes its GZipStream before it returns, and that disposal
                // writes the last compressed block and the gzip trailer into output. Calling
                // ToArray only after that is what makes the array complete gzip data.
                CompressToStream(text, output, level, encoding);
                return output.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CompressToStream(string text, Stream stream, CompressionLevel level = CompressionLevel.Fastest, Encoding encoding = null)
        {
            if(string.IsNullOrEmpty(text))
                return;
            if(stream == null)
                throw new ArgumentNullException(nameof(stream));
            // Example: with the UTF-8 default, "héllo" becomes 6 bytes, because é takes two.
            byte[] bytes = (encoding ?? DefaultEncoding).GetBytes(text);
            // The true argument leaves the caller's stream open when the GZipStream is disposed,
            // so the caller can keep using it. Disposal at the end of this block flushes the final
            // compressed data.
            using(GZipStream zip = new GZipStream(stream, level, true))
            {
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CompressBytes(byte[] data, CompressionLevel level = CompressionLevel.Fastest)
        {
            // Only null is short-circuited here. An empty array is passed on to GZipStream like
            // any other array.
            if(data == null)
                return EmptyBytes;
            using(MemoryStream output = new MemoryStream())
            {
                CompressBytesToStream(data, output, level);
                return output.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CompressBytesToStream(byte[] data, Stream stream, CompressionLevel level = CompressionLevel.Fastest)
        {
            if(data == null)
                return;
            if(stream == null)
                throw new ArgumentNullException(nameof(stream));
            // The caller's stream stays open, as in CompressToStream, and disposal flushes the
            // compressed output into it.
            using(GZipStream zip = new GZipStream(stream, level, true))
            {
                zip.Write(data, 0, data.Length);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> CompressTextAsync(string text, CompressionLevel level = CompressionLevel.Fastest, Encoding encoding = null, CancellationToken token = default(CancellationToken))
        {
            if(string.IsNullOrEmpty(text))
                return EmptyBytes;
            using(MemoryStream output = new MemoryStream())
            {
                // The call is awaited inside the using, so output is still alive when ToArray
                // reads the finished gzip data.
                await CompressTextToStreamAsync(text, output, level, encoding, token).ConfigureAwait(false);
                return output.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task CompressTextToStreamAsync(string text, Stream stream, CompressionLevel level = CompressionLevel.Fastest, Encoding encoding = null, CancellationToken token = default(CancellationToken))
        {
            if(string.IsNullOrEmpty(text))
                return;
            if(stream == null)
                throw new ArgumentNullException(nameof(stream));
            byte[] bytes = (encoding ?? DefaultEncoding).GetBytes(text);
            using(GZipStream zip = new GZipStream(stream, level, true))
            {
                // The token is passed only to WriteAsync. Leaving the using block disposes zip
                // synchronously, and that flush does not check the token.
                await zip.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> CompressBytesAsync(byte[] data, CompressionLevel level = CompressionLevel.Fastest, CancellationToken token = default(CancellationToken))
        {
            if(data == null)
                return EmptyBytes;
            using(MemoryStream output = new MemoryStream())
            {
                // As in the text variant, ToArray runs only after the awaited call has disposed
                // its GZipStream, so the trailer is already in output.
                await CompressBytesToStreamAsync(data, output, level, token).ConfigureAwait(false);
                return output.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task CompressBytesToStreamAsync(byte[] data, Stream stream, CompressionLevel level = CompressionLevel.Fastest, CancellationToken token = default(CancellationToken))
        {
            if(data == null)
                return;
            if(stream == null)
                throw new ArgumentNullException(nameof(stream));
            using(GZipStream zip = new GZipStream(stream, level, true))
            {
                await zip.WriteAsync(data, 0, data.Length, token).ConfigureAwait(false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecompressBytes(byte[] data, int blockSize = 8192)
        {
            // Null returns an empty array. Data that is not valid gzip fails while
            // DecompressStream reads from the GZipStream.
            if(data == null)
                return EmptyBytes;
            using(MemoryStream input = new MemoryStream(data))
            {
                using(MemoryStream output = new MemoryStream())
                {
                    DecompressStream(input, output, blockSize);
                    return output.ToArray();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecompressBytesToStream(byte[] data, Stream outStream, int blockSize = 8192)
        {
            if(data == null)
                return;
            using(MemoryStream inStream = new MemoryStream(data, false))
            {
                DecompressStream(inStream, outStream, blockSize);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecompressStream(Stream inStream, Stream outStream, int blockSize = 8192)
        {
            if(inStream == null)
                throw new ArgumentNullException(nameof(inStream));
            if(outStream == null)
                throw new ArgumentNullException(nameof(outStream));
            using(GZipStream zip = new GZipStream(inStream, CompressionMode.Decompress, true))
            {
                // One buffer is reused for every block. blockSize must be positive: a negative
                // value makes this allocation throw OverflowException, and zero makes each Read
                // ask for no bytes, get 0 back, and leave the loop with nothing written.
                byte[] data = new byte[blockSize];
                while(true)
                {
                    // Read can return fewer than blockSize bytes, so only size bytes are copied,
                    // and 0 marks the end of the decompressed data. Example: 20000 decompressed
                    // bytes with the default 8192 can arrive as 8192, 8192 and 3616, followed by
                    // 0.
                    int size = zip.Read(data, 0, blockSize);
                    if(size <= 0)
                        break;
                    outStream.Write(data, 0, size);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DecompressBase64(string base64String)
        {
            if(string.IsNullOrEmpty(base64String))
                return EmptyBytes;
            // Convert.FromBase64String throws FormatException for text that is not valid base64,
            // before any decompression starts.
            return DecompressBytes(Convert.FromBase64String(base64String));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecompressBase64ToText(string base64String, Encoding encoding = null)
        {
            // Null or empty base64 gives an empty array from DecompressBase64, which decodes to an
            // empty string.
            return (encoding ?? DefaultEncoding).GetString(DecompressBase64(base64String));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecompressToText(byte[] data, Encoding encoding = null)
        {
            // Only null is short-circuited here. An empty array still goes through
            // DecompressBytes, unlike empty base64 text.
            if(data == null)
                return string.Empty;
            return (encoding ?? DefaultEncoding).GetString(DecompressBytes(data));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> DecompressBytesAsync(byte[] data, int blockSize = 8192, CancellationToken token = default(CancellationToken))
        {
            if(data == null)
                return EmptyBytes;
            // The input stream is opened read-only, and output must stay undisposed until ToArray
            // has copied the result after the awaited copy finishes.
            using(MemoryStream input = new MemoryStream(data, false))
            {
                using(MemoryStream output = new MemoryStream())
                {
                    await DecompressStreamAsync(input, output, blockSize, token).ConfigureAwait(false);
                    return output.ToArray();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task DecompressBytesToStreamAsync(byte[] data, Stream outStream, int blockSize = 8192, CancellationToken token = default(CancellationToken))
        {
            if(data == null)
                return;
            using(MemoryStream inStream = new MemoryStream(data, false))
            {
                await DecompressStreamAsync(inStream, outStream, blockSize, token).ConfigureAwait(false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task DecompressStreamAsync(Stream inStream, Stream outStream, int blockSize = 8192, CancellationToken token = default(CancellationToken))
        {
            if(inStream == null)
                throw new ArgumentNullException(nameof(inStream));
            if(outStream == null)
                throw new ArgumentNullException(nameof(outStream));
            using(GZipStream zip = new GZipStream(inStream, CompressionMode.Decompress, true))
            {
                byte[] data = new byte[blockSize];
                // Cancellation seen between blocks throws OperationCanceledException, so a caller
                // never takes the blocks copied so far for a complete result.
                while(true)
                {
                    // The token is checked before each block and is also passed to the read and
                    // write. A cancellation requested after a write finishes therefore stops the
                    // loop before the next read.
                    token.ThrowIfCancellationRequested();
                    int size = await zip.ReadAsync(data, 0, blockSize, token).ConfigureAwait(false);
                    if(size <= 0)
                        break;
                    // Only the size bytes filled by this read are written, for the same reason as
                    // in the synchronous loop.
                    await outStream.WriteAsync(data, 0, size, token).ConfigureAwait(false);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<byte[]> DecompressBase64Async(string base64String, CancellationToken token = default(CancellationToken))
        {
            if(string.IsNullOrEmpty(base64String))
                return EmptyBytes;
            // Uses the fixed block size of 8192, so callers of this method cannot choose another.
            return await DecompressBytesAsync(Convert.FromBase64String(base64String), 8192, token).ConfigureAwait(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> DecompressBase64ToTextAsync(string base64String, Encoding encoding = null, CancellationToken token = default(CancellationToken))
        {
            byte[] bytes = await DecompressBase64Async(base64String, token).ConfigureAwait(false);
            // An empty array from null or empty base64 decodes to an empty string here as well.
            return (encoding ?? DefaultEncoding).GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<string> DecompressToTextAsync(byte[] data, Encoding encoding = null, CancellationToken token = default(CancellationToken))
        {
            if(data == null)
                return string.Empty;
            // Uses the default 8192-byte blocks before decoding with the chosen encoding.
            byte[] bytes = await DecompressBytesAsync(data, 8192, token).ConfigureAwait(false);

            return (encoding ?? DefaultEncoding).GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static GZipHelper()
        {
            // Both shared fields are assigned here, before any static method of the class can run,
            // so they are never null when used.
            DefaultEncoding = Encoding.UTF8;
            EmptyBytes = Array.Empty<byte>();
        }
    }
}
