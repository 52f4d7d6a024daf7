// Stand-in for the update site http://updates.example, which cannot be had here. It is not part
// of WM Passwords: it serves the files under stubs/updates by the path of the URL asked for, on
// 127.0.0.1 only. The program reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:PORT), so
// the request line holds the whole URL and the host in it is not looked at.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.GetFullPath(args.Length > 1 ? args[1] : "stubs/updates");
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", root, port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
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
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }
    }
}
