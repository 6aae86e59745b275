// Stand-in for the licence server, which these machines cannot reach: a loopback HTTP server that
// answers every activation request with a refusal (a reason code and a reason, no activation code),
// whatever the request holds. A run points the library at it as its HTTP proxy.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal sealed class LicenceServer : IDisposable
{
    public const string ReasonCode = "403";
    public const string Reason = "The licence server refuses every activation.";

    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly Thread thread;

    public LicenceServer()
    {
        listener.Start();
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start();
    }

    /// <summary>
    /// The address to use as the proxy.
    /// </summary>
    public Uri Address
    {
        get { return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"); }
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                    }
                    byte[] body = Encoding.UTF8.GetBytes("<ResponseInfo><ReasonCode>" + ReasonCode + "</ReasonCode><Reason>" + Reason + "</Reason></ResponseInfo>");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (InvalidOperationException)
        {
            // Stopped before the next accept began.
        }
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
