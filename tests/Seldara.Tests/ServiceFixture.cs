/*
 * Starts three child processes once for every test class in the "service" collection: a SQL server
 * built under stubs and loaded with the schema scripts and then the seed scripts, an SMTP server
 * that writes what it receives into a mail folder, and the host under mono. The host runs from a
 * temporary copy whose configuration is rewritten with this run's ports. Each start blocks until
 * its port or route answers, so the host starts only after the database and mail ports accept
 * connections. Tests then share one HttpClient through Post, Get, Send and RequestToken, and
 * Dispose kills the processes and deletes the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Seldara.Tests
{
    /// <summary>
    /// xUnit builds one ServiceFixture for all classes marked [Collection("service")] and disposes
    /// it after the last of them finishes.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    /// <summary>
    /// Starts the host under Mono on a free loopback port for the whole run, and stops it after.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Static, so it is resolved before the constructor builds its first path from it.
        /// </summary>
        public static readonly string Root = FindRoot();
        private readonly Process sqlServer, smtp, host;
        private readonly string copy;
        public HttpClient Client { get; }

        public ServiceFixture()
        {
            var sqlPort = FreePort();
            // Ordinal ordering makes script order depend only on file names, for example
            // "002_a.sql" before "010_b.sql". Every database script comes before every seed
            // script, so seed rows land on an existing schema.
            var scripts = Directory.GetFiles(Path.Combine(Root, "database"), "*.sql").OrderBy(f => f, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(Path.Combine(Root, "tests", "seed"), "*.sql").OrderBy(f => f, StringComparer.Ordinal));
            // Each script path is quoted so that a path with spaces stays a single argument.
            sqlServer = Start("dotnet", $"\"{Newest("stubs/SqlServer/bin", "SqlServer.dll")}\" {sqlPort} " + string.Join(" ", scripts.Select(s => $"\"{s}\"")));
            WaitForPort(sqlPort, sqlServer);

            // The mail server stand-in; ClienteAppTests reads what it receives from this folder.
            var smtpPort = FreePort();
            var mail = Path.Combine(AppContext.BaseDirectory, "mail");
            // Clearing the previous run's folder means tests only see mail sent during this run.
            if (Directory.Exists(mail))
                Directory.Delete(mail, true);
            smtp = Start("dotnet", $"\"{Newest("stubs/Smtp/bin", "Smtp.dll")}\" {smtpPort} \"{mail}\"");
            WaitForPort(smtpPort, smtp);

            // The host runs from a copy whose configuration points at this run's database stand-in.
            var hostDir = Path.GetDirectoryName(Newest("stubs/Host/bin", "Seldara.Host.exe"));
            // A fresh temporary folder keeps the rewritten configuration out of the build output
            // that Newest searches.
            copy = Directory.CreateTempSubdirectory("seldara-host").FullName;
            foreach (var file in Directory.GetFiles(hostDir))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            var config = Path.Combine(copy, "Seldara.Host.exe.config");
            // Both replacements are literal text matches. If the configuration spells the address
            // or the SmtpPort entry differently, nothing is replaced and the host keeps the ports
            // written in that file.
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,14330", "127.0.0.1," + sqlPort)
                .Replace("<add key=\"SmtpPort\" value=\"2525\" />", $"<add key=\"SmtpPort\" value=\"{smtpPort}\" />"));
            var baseAddress = $"http://127.0.0.1:{FreePort()}/";
            host = Start("mono", $"\"{Path.Combine(copy, "Seldara.Host.exe")}\" {baseAddress}");
            Client = new HttpClient { BaseAddress = new Uri(baseAddress) };
            // The host counts as ready once Prueba answers 200. Connection errors raised before it
            // listens are swallowed by WaitUntil.
            WaitUntil(() => Client.PostAsync("seldara/Prueba", null).Result.StatusCode == HttpStatusCode.OK, host);
        }

        public Task<HttpResponseMessage> Post(string route, object body, string token = null) =>
            Send(HttpMethod.Post, route, body, token);

        public Task<HttpResponseMessage> Get(string route, string token = null) =>
            Send(HttpMethod.Get, route, null, token);

        public async Task<HttpResponseMessage> Send(HttpMethod method, string route, object body, string token)
        {
            var request = new HttpRequestMessage(method, "seldara/" + route);
            // With a null body the request carries no content and no Content-Type.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return await Client.SendAsync(request);
        }

        /// <summary>The JSON body of a response that must be 200.</summary>
        public static async Task<JToken> Json(Task<HttpResponseMessage> sending)
        {
            var response = await sending;
            var text = await response.Content.ReadAsStringAsync();
            // The failure message carries the numeric status and the body, for example "500: ..."
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode}: {text}");
            return JToken.Parse(text);
        }

        /// <summary>
        /// The token request goes to "token" at the root, not under "seldara/", and is sent
        /// form-urlencoded rather than as JSON.
        /// </summary>
        public Task<HttpResponseMessage> RequestToken(params (string, string)[] form) =>
            Client.PostAsync("token", new FormUrlEncodedContent(form.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Item1, f.Item2))));

        private static string Newest(string folder, string name) =>
            Directory.GetFiles(Path.Combine(Root, folder), name, SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();

        private static Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Set for every child process, including the dotnet ones.
            info.Environment["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            // Output from the children is echoed to the test run's console and error streams.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void WaitUntil(Func<bool> ready, Process process)
        {
            // 300 tries 200 ms apart give about a minute, plus however long each ready call takes.
            for (var i = 0; i < 300; i++)
            {
                // Checked before each try, so a process that crashes fails the fixture at once
                // with its exit code instead of waiting out the timeout.
                if (process.HasExited)
                    throw new InvalidOperationException($"{process.StartInfo.FileName} exited with {process.ExitCode}");
                try { if (ready()) return; } catch (Exception) { }
                Thread.Sleep(200);
            }
            throw new TimeoutException(process.StartInfo.Arguments);
        }

        private static void WaitForPort(int port, Process process) =>
            WaitUntil(() => { using (var probe = new TcpClient()) { probe.Connect(IPAddress.Loopback, port); return true; } }, process);

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the child
            // process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it reaches a folder that holds
            // src/Seldara.Web.Api.csproj.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Seldara.Web.Api.csproj")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            Client.Dispose();
            // Kill(true) also ends each process's descendants. Processes that have already exited
            // are skipped.
            foreach (var process in new[] { host, smtp, sqlServer })
                if (!process.HasExited)
                    process.Kill(true);
            // Waiting for the host ensures it no longer runs from the copy when that copy is
            // deleted.
            host.WaitForExit();
            Directory.Delete(copy, true);
        }
    }
}
