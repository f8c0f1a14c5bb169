// Stand-in for the device's way out to the internet, for the app's HttpClient calls (net10.0 build
// only): HttpClient.DefaultProxy is a listener on the loopback that opens a CONNECT tunnel to a
// host served in this process and speaks https there with a certificate for the host, signed by
// the device's CA, which the device adds to the user's root store (under HOME).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static partial class Network
    {
        static X509Certificate2 authority;
        static readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>();

        static partial void OpenTunnel()
        {
            lock (certificates)
            {
                if (authority != null)
                    return;
                var request = new CertificateRequest("CN=Stand-in device CA", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                authority = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                HttpClient.DefaultProxy = new WebProxy("http://" + listener.LocalEndpoint);
                Task.Run(async () =>
                {
                    while (true)
                        _ = Answer(await listener.AcceptTcpClientAsync());
                });
            }
        }

        static X509Certificate2 CertificateFor(string host)
        {
            lock (certificates)
            {
                if (!certificates.TryGetValue(host, out var certificate))
                {
                    var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                    var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                    var names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName(host);
                    request.CertificateExtensions.Add(names.Build());
                    certificates[host] = certificate = request.Create(authority, DateTimeOffset.Now.AddDays(-1),
                        DateTimeOffset.Now.AddMonths(1), Guid.NewGuid().ToByteArray()).CopyWithPrivateKey(key);
                }
                // The store lives under HOME, which each phone has its own of.
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(X509CertificateLoader.LoadCertificate(authority.RawData));
                }
                return certificate;
            }
        }

        static async Task Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var connect = ReadHead(stream)[0].Split(' ');
                var host = connect[1].Split(':')[0];
                Func<HttpRequestMessage, HttpResponseMessage> server;
                lock (hosts)
                    hosts.TryGetValue(host, out server);
                if (connect[0] != "CONNECT" || server == null || Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n"));
                    return;
                }
                var certificate = CertificateFor(host);
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                using (var tls = new SslStream(stream))
                {
                    await tls.AuthenticateAsServerAsync(certificate);
                    var head = ReadHead(tls);
                    var line = head[0].Split(' ');
                    var request = new HttpRequestMessage(new HttpMethod(line[0]), "https://" + host + line[1]);
                    var headers = head.Skip(1).Select(h => h.Split(new[] { ": " }, 2, StringSplitOptions.None)).ToList();
                    var length = headers.Where(h => h[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)).Select(h => int.Parse(h[1])).FirstOrDefault();
                    if (length > 0)
                    {
                        var body = new byte[length];
                        await tls.ReadExactlyAsync(body);
                        request.Content = new ByteArrayContent(body);
                    }
                    foreach (var header in headers)
                        if (!request.Headers.TryAddWithoutValidation(header[0], header[1]))
                            request.Content?.Headers.TryAddWithoutValidation(header[0], header[1]);

                    var response = server(request);
                    var content = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    var answer = new StringBuilder($"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}\r\n");
                    foreach (var header in response.Headers.Concat(response.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
                        if (header.Key != "Content-Length")
                            answer.Append(header.Key + ": " + string.Join(", ", header.Value) + "\r\n");
                    answer.Append("Content-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    await tls.WriteAsync(Encoding.ASCII.GetBytes(answer.ToString()));
                    await tls.WriteAsync(content);
                }
            }
        }

        /// <summary>The request line and the headers, up to the empty line.</summary>
        static List<string> ReadHead(Stream stream)
        {
            var head = new List<byte>();
            int next;
            while (!head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }) && (next = stream.ReadByte()) >= 0)
                head.Add((byte)next);
            return Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
