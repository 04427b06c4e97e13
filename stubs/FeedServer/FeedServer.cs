// Stand-in for the publication's feed server, which can't be had here. It answers on 127.0.0.1
// from a data file that is read again on each request: the category lists, each category's feed
// and a blank placeholder for the image urls.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Indigo.Quibbler.FeedServer
{
    public class FeedServer
    {
        // A transparent 1x1 GIF.
        private static readonly byte[] BlankImage = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
        private HttpListener _listener;
        private string _dataFile;

        public FeedServer(int port, string dataFile)
        {
            _dataFile = dataFile;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// Usage: FeedServer.exe [port] [data file]; it serves until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feeds.xml");
            new FeedServer(port, dataFile).Start();
            Console.WriteLine("Feed server on http://127.0.0.1:{0}/ from {1}", port, dataFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(_Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void _Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    _Answer(context);
                }
                catch
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// categories/{news|photo|video} gives that kind's category list, feed/{callBackName}/{since}/{count}
        /// the category's items newer than since ("null": all), newest first, and images/... the
        /// placeholder; anything else is not found.
        /// </summary>
        private void _Answer(HttpListenerContext context)
        {
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            XElement data = XElement.Parse(File.ReadAllText(_dataFile).Replace("{host}", context.Request.Url.Authority));

            if (parts[0] == "images")
            {
                context.Response.ContentType = "image/gif";
                context.Response.OutputStream.Write(BlankImage, 0, BlankImage.Length);
            }
            else if (parts[0] == "categories" && parts.Length == 2)
            {
                _Write(context, new XElement("publication",
                    from category in data.Elements("category")
                    where (string)category.Attribute("kind") == parts[1]
                    select new XElement("category", category.Attribute("callBackName"), category.Attribute("categoryName"))));
            }
            else if (parts[0] == "feed" && parts.Length == 4)
            {
                XElement category = data.Elements("category").FirstOrDefault(c => (string)c.Attribute("callBackName") == parts[1]);
                if (category == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                long since = parts[2] == "null" ? long.MinValue : long.Parse(parts[2]);
                _Write(context, new XElement("pub", new XElement("channel",
                    new XElement("category", (string)category.Attribute("categoryName")),
                    category.Elements("item")
                        .Where(item => (long)item.Element("syncTime") > since)
                        .OrderByDescending(item => (long)item.Element("syncTime"))
                        .Take(int.Parse(parts[3])))));
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private void _Write(HttpListenerContext context, XElement answer)
        {
            byte[] body = Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + answer);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
