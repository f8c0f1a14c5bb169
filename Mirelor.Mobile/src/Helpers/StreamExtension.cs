using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mirelor.Mobile.Helpers
{
    public static class StreamExtension
    {
        /// <summary>
        /// Copies from the current position to the end. The source is closed as asked even if the
        /// copy throws.
        /// </summary>
        public static async Task<byte[]> ToBytesAsync(this Stream stream, bool disposeStream = true)
        {
            using (var ms = new MemoryStream())
            {
                try
                {
                    await stream.CopyToAsync(ms);
                }
                finally
                {
                    if (disposeStream)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }

                return ms.ToArray();
            }
        }
    }
}
