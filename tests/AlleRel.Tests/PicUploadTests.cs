/*
 * Tests the picture upload paths against live loopback endpoints: one FubarDev FTP server shared
 * by the whole test class, and an HttpListener started inside the HTTP test. Each test points the
 * RenbeviaParams singleton at the loopback server and writes small picture files into its own temp
 * folder. It then checks which bytes land under the server's root folder and which local files
 * remain. The constructor saves the five shared settings the tests overwrite, and Dispose writes
 * them back, so one test's settings do not carry into the next. ReadParts splits the multipart
 * body of the HTTP post into fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlleRel;
using AlleRel.Bussiness;
using AlleRel.FileUpload;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AlleRel.Tests
{
    /// <summary>
    /// A real FTP server (FubarDev.FtpServer) on loopback for the class, serving only a temp folder,
    /// with one user "pic"/"secret".
    /// </summary>
    public sealed class LoopbackFtpServer : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder; the "N" format gives 32 hex digits with no hyphens.
        /// This folder is also the FTP file system root, so a remote path maps directly onto a file
        /// below it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "allerel-ftp-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        private readonly ServiceProvider provider;
        private readonly IFtpServerHost host;

        public LoopbackFtpServer()
        {
            Directory.CreateDirectory(Root);
            var services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = Root);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = Port; });
            services.AddFtpServer(b => b.UseDotNetFileSystem());
            // Swaps in Members below, so only "pic"/"secret" can log in.
            services.AddSingleton<IMembershipProvider, Members>();
            provider = services.BuildServiceProvider();
            host = provider.GetRequiredService<IFtpServerHost>();
            // A constructor cannot await, so the start is waited on synchronously; the server is
            // listening before any test in the class runs.
            host.StartAsync(CancellationToken.None).Wait();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. LocalEndpoint gives its number after Start, and
            // the listener is stopped so the FTP server or HttpListener can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // The host stops before the provider that owns its services is disposed; the root is
            // then deleted with every uploaded file.
            host.StopAsync(CancellationToken.None).Wait();
            provider.Dispose();
            Directory.Delete(Root, true);
        }

        private class Members : IMembershipProvider
        {
            public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
            {
                // Exact, case-sensitive match; any other pair, such as the "wrong" password in the
                // first test, gives InvalidLogin.
                if (username == "pic" && password == "secret")
                {
                    // A non-null authentication type ("custom") makes the identity count as
                    // authenticated.
                    var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, username) }, "custom"));
                    return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, user));
                }
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
            }
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one LoopbackFtpServer for every test here, while a new
    /// instance of this class, with its own localDir, is created and disposed around each test.
    /// </summary>
    public class PicUploadTests : IClassFixture<LoopbackFtpServer>, IDisposable
    {
        private readonly LoopbackFtpServer ftp;
        private readonly string localDir = Path.Combine(Path.GetTempPath(), "allerel-pic-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Order is FtpUser, FtpPwd, FtpPath, imageUploadUrl, strPicDir; Dispose reads indexes 0 to
        /// 4 in the same order.
        /// </summary>
        private readonly string[] saved;

        public PicUploadTests(LoopbackFtpServer ftp)
        {
            this.ftp = ftp;
            Directory.CreateDirectory(localDir);
            var p = RenbeviaParams.Instance;
            saved = new[] { p.FtpUser, p.FtpPwd, p.FtpPath, p.imageUploadUrl, p.strPicDir };
        }

        public void Dispose()
        {
            var p = RenbeviaParams.Instance;
            p.FtpUser = saved[0]; p.FtpPwd = saved[1]; p.FtpPath = saved[2]; p.imageUploadUrl = saved[3]; p.strPicDir = saved[4];
            Directory.Delete(localDir, true);
        }

        private string Picture(string name, out byte[] bytes)
        {
            string path = Path.Combine(localDir, name);
            // The content holds the name and a fresh GUID, so each call's bytes differ and a match
            // on the server proves it came from this upload.
            bytes = Encoding.ASCII.GetBytes("JPEG " + name + " " + Guid.NewGuid());
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void UploadNoInfoImgPutsPictureOnFtpAndDeletesItButKeepsItWhenLoginIsRefused()
        {
            RenbeviaParams.Instance.FtpUser = "pic";
            RenbeviaParams.Instance.FtpPwd = "secret";
            RenbeviaParams.Instance.FtpPath = "ftp://127.0.0.1:" + ftp.Port + "/";
            string file = Picture("A1_x_D3_W9.jpg", out byte[] bytes);

            Assert.True(FtpUploadProcess.Instance.uploadNoInfoImg(file));
            // The file is expected at the server root, under its local name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(ftp.Root, "A1_x_D3_W9.jpg")));
            Assert.False(File.Exists(file));

            // Only the password changes on the same server, so a false result comes from the
            // refused login.
            RenbeviaParams.Instance.FtpPwd = "wrong";
            string kept = Picture("refused.jpg", out _);
            Assert.False(FtpUploadProcess.Instance.uploadNoInfoImg(kept));
            Assert.True(File.Exists(kept));
            // On failure nothing reaches the server and the local file is not deleted.
            Assert.False(File.Exists(Path.Combine(ftp.Root, "refused.jpg")));
        }

        [Fact]
        public void UploadPassSendsSmallPicturesByFtpAndDeletesOversizeOnesUnsent()
        {
            var p = RenbeviaParams.Instance;
            p.FtpUser = "pic";
            p.FtpPwd = "secret";
            p.FtpPath = "ftp://127.0.0.1:" + ftp.Port + "/";
            // The folder the pass scans, given as a prefix that ends in a separator.
            p.strPicDir = localDir + Path.DirectorySeparatorChar;
            Picture("A1_1_D3_W9.jpg", out byte[] first);
            Picture("A1_2_D3_W9.jpg", out byte[] second);
            // 5 * 1024 * 1024 = 5,242,880 zero bytes, the file expected to be dropped without
            // upload; the two above are a few dozen bytes each.
            File.WriteAllBytes(Path.Combine(localDir, "A1_3_D3_W9.jpg"), new byte[5 * 1024 * 1024]);
            FtpUploadProcess pass = FtpUploadProcess.Instance;
            // Set false only for this direct call, and set to true again in finally even when the
            // invoked handler throws (wrapped in TargetInvocationException).
            pass.SYSTEM_BUSY_STATUS = false;
            try
            {
                // The pass DoFileUpload hands its BackgroundWorker (the dialog around it is WPF).
                typeof(FtpUploadProcess).GetMethod("workerBackgroundHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(pass, new object[] { null, new DoWorkEventArgs(null) });
            }
            finally
            {
                pass.SYSTEM_BUSY_STATUS = true;
            }

            Assert.Equal(first, File.ReadAllBytes(Path.Combine(ftp.Root, "A1_1_D3_W9.jpg")));
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(ftp.Root, "A1_2_D3_W9.jpg")));
            Assert.False(File.Exists(Path.Combine(ftp.Root, "A1_3_D3_W9.jpg")));
            // All three local files are gone: the two sent, and the oversize one deleted unsent.
            Assert.Empty(Directory.GetFiles(localDir));
        }

        [Fact]
        public void FluentHelperPutsPictureIntoPicUploadThreadsHourDirectory()
        {
            string file = Picture("6901234567890.jpg", out byte[] bytes);
            // CreationTime is local time, and the remote folder comes from it, so the test reads
            // it from the file rather than from the clock.
            DateTime dt = new FileInfo(file).CreationTime;
            // as PicUploadThread builds it
            string remoteDir = "renbevia" + "//" + dt.Year + "//" + dt.Month + "//" + dt.Day + "//" + dt.Hour + "//";

            Assert.True(new FtpFluentHelper("127.0.0.1", ftp.Port, "pic", "secret").UploadFile(file, remoteDir));
            // Segments are unpadded numbers from ToString, e.g. hour 7 is folder "7", not "07";
            // UploadFile must have created every nested level.
            string onServer = Path.Combine(ftp.Root, "renbevia", dt.Year.ToString(), dt.Month.ToString(), dt.Day.ToString(), dt.Hour.ToString(), "6901234567890.jpg");
            Assert.Equal(bytes, File.ReadAllBytes(onServer));
        }

        [Fact]
        public async Task UploadImageToServerPostsPictureWithFieldsAndFailsWhenRefused()
        {
            int port = LoopbackFtpServer.FreePort();
            // HttpListener prefixes must end in "/"; the same string serves as the upload URL.
            string url = "http://127.0.0.1:" + port + "/upload/";
            RenbeviaParams.Instance.imageUploadUrl = url;
            string file = Picture("A1_x_D3_W9.jpg", out byte[] bytes);
            var parts = new Dictionary<string, string>();
            string contentType = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Runs on the thread pool because GetContext below blocks this thread until the
                // request arrives.
                Task<bool> accepted = Task.Run(() => PacketInfo.Instance.uploadImageToServer(file, "A1", "W9", "D3"));
                HttpListenerContext ctx = listener.GetContext();
                contentType = ctx.Request.ContentType;
                var body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                ReadParts(Encoding.Latin1.GetString(body.ToArray()), contentType, parts);
                ctx.Response.StatusCode = 200;
                ctx.Response.Close();
                // Awaited only after the response is closed; status 200 makes the upload return
                // true.
                Assert.True(await accepted);

                Task<bool> refused = Task.Run(() => PacketInfo.Instance.uploadImageToServer(file, "A1", "W9", "D3"));
                ctx = listener.GetContext();
                ctx.Request.InputStream.CopyTo(Stream.Null);
                // A 500 answer must make the same call return false.
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
                Assert.False(await refused);
            }
            // Checked after the listener is disposed, on values captured from the first request.
            Assert.StartsWith("multipart/form-data", contentType);
            Assert.Equal("A1", parts["orgCode"]);
            Assert.Equal("W9", parts["workno"]);
            Assert.Equal("D3", parts["dir"]);
            Assert.Equal(Encoding.Latin1.GetString(bytes), parts["file"]);
            Assert.Contains("A1_x_D3_W9.jpg", parts["file:filename"]);
        }

        private static void ReadParts(string body, string contentType, Dictionary<string, string> parts)
        {
            // 9 is the length of "boundary="; quotes around the value are trimmed, and the "--"
            // prefix is what separates parts in the body.
            string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
            foreach (string part in body.Split(boundary))
            {
                int split = part.IndexOf("\r\n\r\n");
                // The preamble before the first boundary and the closing "--" after the last one
                // have no blank line, so they are skipped.
                if (split < 0) continue;
                string head = part.Substring(0, split);
                string name = System.Text.RegularExpressions.Regex.Match(head, "name=\"?([^\";\r\n]+)").Groups[1].Value;
                // The value starts after the four-char blank line; subtracting 6 rather than 4
                // also drops the CRLF before the next boundary. E.g. split 40 in a 50-char part
                // gives a 4-char value.
                parts[name] = part.Substring(split + 4, part.Length - split - 6);
                var fileName = System.Text.RegularExpressions.Regex.Match(head, "filename=\"?([^\";\r\n]+)");
                // Only file parts carry filename=, stored as e.g. "file:filename".
                if (fileName.Success) parts[name + ":filename"] = fileName.Groups[1].Value;
            }
        }
    }
}
