using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mirelor.Mobile.Helpers
{
    public static class StreamExtension
    {
        /// <summary>
        /// Copies from the current position to the end. If the copy throws, the source stays open.
        /// </summary>
        public static async Task<byte[]> ToBytesAsync(this Stream stream, bool disposeStream = true)
        {
            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);

                if (disposeStream)
                {
                    stream.Close();
                    stream.Dispose();
                }

                return ms.ToArray();
            }
        }
    }
}
