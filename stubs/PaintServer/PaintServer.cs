// Stand-in for the app's painting and sales server. No painting model here: a painting is a PNG of
// the asked size whose colours are computed from the text and the style. A POST body is fields
// split by '@' (see HTTPManager):
//   @<text>@<style>@<W>*<H>@            answers b'<base64 PNG>'
//   @<name>@<base64>                    holds a painting for sale under that name
//   DeletImg@<name>@<base64>            takes it down
//   @管理员&用户列表@                    lists the user files with their states
//   管理员&更改状态@<file>@<state>@      sets a user file's state
// Usage: PaintServer <port>   (listens on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using StbImageWriteSharp;

public class PaintServer
{
    readonly HttpListener listener = new HttpListener();
    public readonly Dictionary<string, string> sales = new Dictionary<string, string>();
    public readonly Dictionary<string, string> users = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine("PaintServer on http://127.0.0.1:" + args[0] + "/ (Ctrl+C stops it)");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public static PaintServer Start(int port)
    {
        var server = new PaintServer();
        server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.listener.Start();
        System.Threading.Tasks.Task.Run(server.Serve);
        return server;
    }

    public void Stop() => listener.Close();

    async System.Threading.Tasks.Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] answer = Encoding.UTF8.GetBytes(Answer(body));
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public string Answer(string body)
    {
        int last = body.LastIndexOf('@');
        lock (this)
        {
            if (body == "@管理员&用户列表@")
                return string.Join("\n", users.Select(u => u.Key + " " + u.Value));
            if (body.StartsWith("管理员&更改状态@"))
            {
                var f = body.Split('@');
                users[f[1]] = f[2];
                return "OK";
            }
            if (body.StartsWith("DeletImg@"))
                return sales.Remove(body.Substring(9, last - 9)) ? "OK" : "NotFound";
            if (last == body.Length - 1)
            {
                var f = body.Split('@');
                var size = f[f.Length - 2].Split('*');
                return "b'" + Convert.ToBase64String(Paint(string.Join("@", f.Skip(1).Take(f.Length - 4)), f[f.Length - 3], int.Parse(size[0]), int.Parse(size[1]))) + "'";
            }
            sales[body.Substring(1, last - 1)] = body.Substring(last + 1);
            return "OK";
        }
    }

    // Each row a blend from one colour to another, both taken from the text's and style's bytes.
    static byte[] Paint(string text, string style, int width, int height)
    {
        byte[] seed = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text + "@" + style));
        var pixels = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                for (int c = 0; c < 4; c++)
                    pixels[(y * width + x) * 4 + c] = c == 3 ? (byte)255 : (byte)((seed[c] * (width - x) + seed[c + 4] * x) / width + y * seed[c + 8] / height);
        var ms = new MemoryStream();
        new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, ms);
        return ms.ToArray();
    }
}
