using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Compression;
using Xunit;

namespace TeltaNo.Tests
{
    public class GZipHelperTests
    {
        private const string Text = "家政 gzip text";

        [Fact]
        public void TextBytesAndBase64RoundTrip()
        {
            var packed = GZipHelper.CompressToBytes(Text);
            Assert.Equal(Text, GZipHelper.DecompressToText(packed));
            Assert.Equal(Text, GZipHelper.DecompressBase64ToText(Convert.ToBase64String(packed)));

            var data = Encoding.UTF8.GetBytes(Text);
            Assert.Equal(data, GZipHelper.DecompressBytes(GZipHelper.CompressBytes(data)));
            Assert.Equal(data, GZipHelper.DecompressBase64(Convert.ToBase64String(GZipHelper.CompressBytes(data))));

            var unicode = GZipHelper.CompressToBytes(Text, encoding: Encoding.Unicode);
            Assert.Equal(Text, GZipHelper.DecompressToText(unicode, Encoding.Unicode));
        }

        [Fact]
        public async Task AsyncFormsRoundTrip()
        {
            var packed = await GZipHelper.CompressTextAsync(Text);
            Assert.Equal(Text, await GZipHelper.DecompressToTextAsync(packed));
            Assert.Equal(Text, await GZipHelper.DecompressBase64ToTextAsync(Convert.ToBase64String(packed)));

            var data = Encoding.UTF8.GetBytes(Text);
            var output = new MemoryStream();
            await GZipHelper.DecompressBytesToStreamAsync(await GZipHelper.CompressBytesAsync(data), output);
            Assert.Equal(data, output.ToArray());

            // Cancelled after the first block is written: the rest must not pass for the whole.
            var cancelling = new CancellingStream();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => GZipHelper.DecompressStreamAsync(new MemoryStream(packed), cancelling, 4, cancelling.Source.Token));
        }

        private sealed class CancellingStream : MemoryStream
        {
            public readonly CancellationTokenSource Source = new CancellationTokenSource();

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                Source.Cancel();
            }
        }

        [Fact]
        public void StreamsKeepTheCallersStreamOpen()
        {
            var packed = new MemoryStream();
            GZipHelper.CompressToStream(Text, packed);
            packed.Position = 0;
            var output = new MemoryStream();

            GZipHelper.DecompressStream(packed, output);

            Assert.True(packed.CanRead);
            Assert.Equal(Text, Encoding.UTF8.GetString(output.ToArray()));
        }

        [Fact]
        public async Task EmptyAndNullInputGiveEmptyResults()
        {
            Assert.Empty(GZipHelper.CompressToBytes(""));
            Assert.Empty(GZipHelper.CompressBytes(null));
            Assert.Empty(GZipHelper.DecompressBytes(null));
            Assert.Empty(GZipHelper.DecompressBase64(null));
            Assert.Equal(string.Empty, GZipHelper.DecompressToText(null));
            Assert.Empty(await GZipHelper.CompressTextAsync(null));
            Assert.Equal(string.Empty, await GZipHelper.DecompressBase64ToTextAsync(""));
        }

        [Fact]
        public async Task NullStreamIsReportedOnlyWhenThereIsSomethingToWrite()
        {
            GZipHelper.CompressToStream("", null);
            GZipHelper.CompressBytesToStream(null, null);
            GZipHelper.DecompressBytesToStream(null, null);
            await GZipHelper.CompressTextToStreamAsync(null, null);

            Assert.Throws<ArgumentNullException>(() => GZipHelper.CompressToStream(Text, null));
            Assert.Throws<ArgumentNullException>(() => GZipHelper.CompressBytesToStream(new byte[1], null));
            Assert.Throws<ArgumentNullException>(() => GZipHelper.DecompressBytesToStream(GZipHelper.CompressToBytes(Text), null));
            await Assert.ThrowsAsync<ArgumentNullException>(() => GZipHelper.CompressBytesToStreamAsync(new byte[1], null));
        }
    }
}
