// Small working replacement for the support server that the app uploads files and databases to, and downloads
// replacement databases from. Listens on 127.0.0.1 only: dotnet run --project stubs/SupportServer -- PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SupportServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("support server on http://127.0.0.1:" + args[0] + "/, folder " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() => { while (true) Handle(listener.GetContext(), folder); });
            return listener;
        }

        // POST saves the uploaded file under the query's fileLocation name; GET serves the file of the last path segment.
        private static void Handle(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            try
            {
                if (request.HttpMethod == "POST")
                {
                    byte[] file = Upload(request);
                    File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(request.QueryString["fileLocation"])), file);
                    Console.WriteLine("upload: esn=" + request.QueryString["esn"] + " message=" + request.QueryString["message"]
                        + " emailAddress=" + request.QueryString["emailAddress"] + " S=" + request.QueryString["S"] + " size=" + file.Length);
                }
                else
                {
                    string path = Path.Combine(folder, Path.GetFileName(request.Url.AbsolutePath));
                    if (File.Exists(path))
                        context.Response.OutputStream.Write(File.ReadAllBytes(path));
                    else
                        context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Console.WriteLine("error: " + ex.Message);
            }
            context.Response.Close();
        }

        // The file part of a multipart/form-data body: what lies between its headers and the closing boundary.
        private static byte[] Upload(HttpListenerRequest request)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            byte[] data = body.ToArray();
            string boundary = "\r\n--" + request.ContentType.Split("boundary=")[1].Trim('"');
            int start = data.AsSpan().IndexOf(Encoding.ASCII.GetBytes("\r\n\r\n")) + 4;
            return data[start..(start + data.AsSpan(start).IndexOf(Encoding.ASCII.GetBytes(boundary)))];
        }
    }
}
