// Stand-in for the update site http://updates.example, which cannot be had here. It is not part
// of WM Passwords: it serves the files under stubs/updates by the path of the URL asked for, on
// 127.0.0.1 only. The program reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:PORT), so
// the request line holds the whole URL and the host in it is not looked at. An https URL comes as
// CONNECT: the tunnel is answered with TLS under the certificate in the .pfx file given as the third
// argument, which the client must trust.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.GetFullPath(args.Length > 1 ? args[1] : "stubs/updates");
            X509Certificate2 certificate = args.Length > 2 ? new X509Certificate2(args[2], string.Empty) : null;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", root, port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (Stream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = ReadRequest(reader);
                    Stream answer = stream;
                    if (request[0] == "CONNECT" && certificate != null)
                    {
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        SslStream tls = new SslStream(stream);
                        tls.AuthenticateAsServer(certificate);
                        answer = tls;
                        request = ReadRequest(new StreamReader(tls, Encoding.ASCII));
                    }

                    string status = "404 Not Found";
                    byte[] body = new byte[0];
                    if (request.Length == 3 && request[0] == "GET")
                    {
                        string path = new Uri(new Uri("http://updates.example"), request[1]).AbsolutePath;
                        string file = Path.Combine(root, Uri.UnescapeDataString(path).TrimStart('/'));
                        if (File.Exists(file))
                        {
                            status = "200 OK";
                            body = File.ReadAllBytes(file);
                        }
                    }
                    Console.WriteLine("{0} {1}", status, request.Length > 1 ? request[1] : string.Empty);

                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    answer.Write(head, 0, head.Length);
                    answer.Write(body, 0, body.Length);
                    answer.Flush();
                }
            }
        }

        static string[] ReadRequest(StreamReader reader)
        {
            string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            return request;
        }
    }
}
