// Stand-in for the network's file service, not the real one: it answers the file information and the bytes of the
// files listed in data/files.txt (id, file name in data/files, title, then extra "name=value" fields of the
// information), and refuses every pre-order access check.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ComradeServer
{
    public static class FileService
    {
        /// <summary>
        /// files/info?fileid=N, files/get?fileid=N (with a "bytes=from-" Range) and files/preorder?fileid=N.
        /// </summary>
        public static void Register(StandInServer server)
        {
            server.Map("files", ctx => Answer(server, ctx));
        }

        private static void Answer(StandInServer server, HttpListenerContext ctx)
        {
            string fileId = ctx.Request.QueryString["fileid"];
            string[] row = server.ReadTable("files.txt").FirstOrDefault(r => r[0] == fileId);
            if (row == null)
            {
                StandInServer.Reply(ctx, 404, "text/plain", "no file " + fileId);
                return;
            }
            byte[] bytes = File.ReadAllBytes(Path.Combine(server.DataDir, "files", row[1]));
            switch (ctx.Request.Url.Segments.Last().Trim('/'))
            {
                case "info":
                    StringBuilder info = new StringBuilder();
                    info.AppendLine("Filename=" + row[1]);
                    info.AppendLine("Title=" + row[2]);
                    info.AppendLine("FileSize=" + bytes.Length);
                    using (MD5 md5 = MD5.Create())
                        info.AppendLine("Md5=" + BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", ""));
                    info.AppendLine("Url=" + new Uri(ctx.Request.Url, "/files/get?fileid=" + fileId));
                    foreach (string field in row.Skip(3))
                        info.AppendLine(field);
                    StandInServer.Reply(ctx, 200, "text/plain", info.ToString());
                    break;
                case "get":
                    string range = ctx.Request.Headers["Range"];
                    int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                    if (from > 0)
                        ctx.Response.AddHeader("Content-Range", "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length);
                    StandInServer.Reply(ctx, from > 0 ? 206 : 200, "application/octet-stream", bytes.Skip(from).ToArray());
                    break;
                case "preorder":
                    StandInServer.Reply(ctx, 403, "text/plain", "no pre-order access");
                    break;
                default:
                    StandInServer.Reply(ctx, 404, "text/plain", "not found");
                    break;
            }
        }
    }
}
