// Stand-in for the mail server (smtp.office365.com) that CLAPP_CUENTAS sends the verification mail
// through, for tests and local runs: it listens on 127.0.0.1:<port>, offers STARTTLS with its own
// self-signed certificate for 127.0.0.1/localhost, accepts AUTH only with the credentials the
// service sends, and writes each message it receives as <folder>/<time>-<id>.eml.
//
//   dotnet Smtp.dll <port> <folder>
//
// The certificate is made on the first start and kept for the user in
// ~/.local/share/seldara-smtp-standin/smtp-standin.pfx (and .pem); each start adds it to the user's
// Mono store with `cert-sync --user`, so that Mono's SmtpClient trusts it for 127.0.0.1 and localhost.
using System.Buffers;
using System.Diagnostics;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

if (args.Length != 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: Smtp <port> <folder>");
    return 2;
}
var folder = Path.GetFullPath(args[1]);
Directory.CreateDirectory(folder);
// Mono's SmtpClient speaks TLS 1.0 only: openssl.cnf lets this process accept it. It must be set
// in the native environment before anything here loads OpenSSL.
Native.setenv("OPENSSL_CONF", Path.Combine(AppContext.BaseDirectory, "openssl.cnf"), 1);
var certificate = Certificates.Load();

var options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port))
        .Certificate(certificate)
        .SupportedSslProtocols(SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12)
        .AllowUnsecureAuthentication(false)
        .AuthenticationRequired(true))
    .Build();
var services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new DelegatingUserAuthenticator((user, password) =>
    user == "verificacion@correo.example" && password == "<SMTP_PASSWORD>"));
services.Add(new FolderStore(folder));
var server = new SmtpServer.SmtpServer(options, services);
server.SessionFaulted += (s, e) => Console.Error.WriteLine($"smtp session faulted: {e.Exception.Message}");
Console.WriteLine($"SMTP stand-in on 127.0.0.1:{port}, writing to {folder}");
await server.StartAsync(CancellationToken.None);
return 0;

/// <summary>Writes each message, as received, to a file of its own in the folder.</summary>
class FolderStore(string folder) : MessageStore
{
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var name = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
        var part = Path.Combine(folder, name + ".part");
        await using (var file = File.Create(part))
            foreach (var segment in buffer)
                await file.WriteAsync(segment, cancellationToken);
        File.Move(part, Path.Combine(folder, name + ".eml"));
        return SmtpResponse.Ok;
    }
}

static class Native
{
    [DllImport("libc")]
    public static extern int setenv(string name, string value, int overwrite);
}

static class Certificates
{
    /// <summary>
    /// The stand-in's certificate for 127.0.0.1 and localhost: made by the first start and kept for
    /// the user (so that every build and every run share one, which cert-sync then trusts), and
    /// added to the user's Mono store on each start.
    /// </summary>
    public static X509Certificate2 Load()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var dir = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "seldara-smtp-standin");
        Directory.CreateDirectory(dir);
        var pfx = Path.Combine(dir, "smtp-standin.pfx");
        if (!File.Exists(pfx))
        {
            using var key = RSA.Create(2048);
            // A subject of its own: cert-sync files certificates by subject.
            var request = new CertificateRequest($"CN=localhost, O=Seldara SMTP stand-in {Guid.NewGuid():N}", key,
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            names.AddDnsName("127.0.0.1"); // Mono's TLS checks an address as a DNS name
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            var part = $"{pfx}.{Guid.NewGuid():N}";
            File.WriteAllBytes(part, made.Export(X509ContentType.Pfx));
            try { File.Move(part, pfx); }
            catch (IOException) { File.Delete(part); } // another start made it first
        }
        var certificate = X509CertificateLoader.LoadPkcs12FromFile(pfx, null);

        // cert-sync --user makes the user's store hold exactly the certificates it is given.
        var pem = Path.Combine(dir, "smtp-standin.pem");
        var pemPart = $"{pem}.{Guid.NewGuid():N}";
        File.WriteAllText(pemPart, certificate.ExportCertificatePem());
        File.Move(pemPart, pem, true);
        try
        {
            using var sync = Process.Start(new ProcessStartInfo("cert-sync", $"--quiet --user \"{pem}\"") { RedirectStandardOutput = true });
            sync.StandardOutput.ReadToEnd();
            sync.WaitForExit();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"cert-sync --user {pem} failed ({e.Message}): Mono will not trust the stand-in");
        }
        return certificate;
    }
}
