// Stand-in for the launcher's update server, which can't be had. Serves one real file on 127.0.0.1:
//   UpdateServer.exe <port> <file> <version> [chunk-size]   (no chunk size or 0: plain download)
// GET /api/update/manifest -> {available, version, sha256, force, download_mode, chunks, bytes}
// GET /api/update/download -> the whole file; GET /api/update/chunk/N -> part N, each byte XOR 165.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

internal static class UpdateServer
{
    private static int Main(string[] args)
    {
        if (args.Length < 3) { Console.Error.WriteLine("usage: UpdateServer.exe <port> <file> <version> [chunk-size]"); return 2; }
        byte[] file = File.ReadAllBytes(args[1]);
        int size = args.Length > 3 ? int.Parse(args[3]) : 0;
        long chunks = size > 0 ? (file.Length + size - 1) / size : 1;
        string sha;
        using (SHA256 hash = SHA256.Create()) sha = BitConverter.ToString(hash.ComputeHash(file)).Replace("-", "");
        string manifest = "{\"available\":true,\"version\":\"" + args[2] + "\",\"sha256\":\"" + sha + "\",\"force\":false,\"download_mode\":\""
            + (size > 0 ? "chunked" : "plain") + "\",\"chunks\":" + chunks + ",\"bytes\":" + file.Length + "}";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("Serving " + args[1] + " as " + args[2] + " on http://127.0.0.1:" + args[0] + "/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = context.Request.Url.AbsolutePath;
            byte[] body = null;
            int index;
            if (path == "/api/update/manifest") { body = Encoding.UTF8.GetBytes(manifest); context.Response.ContentType = "application/json"; }
            else if (path == "/api/update/download") body = file;
            else if (size > 0 && path.StartsWith("/api/update/chunk/") && int.TryParse(path.Substring(18), out index) && index >= 0 && index < chunks)
            {
                body = new byte[Math.Min(size, file.Length - (long)index * size)];
                for (int i = 0; i < body.Length; i++) body[i] = (byte)(file[(long)index * size + i] ^ 165);
            }
            if (body == null) context.Response.StatusCode = 404;
            else context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
