/*
 * Tests an update client against an in-memory server: a fresh P-256 key signs the fixed installer
 * bytes, the release description carries that signature, and the client gets the matching public
 * key. Each test checks for a release against a current version, then downloads it, and a download
 * that doesn't match the signature must throw and leave no file behind.
 */
namespace ZipRar.Core.Tests;

using System.Net;
using System.Security.Cryptography;
using System.Text;

public sealed class UpdateClientTests : TempTest
{
    private static readonly byte[] Installer = "installer bytes"u8.ToArray();
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    // Serves a release description signed for Installer, and the given bytes as its installer.
    private UpdateClient Client(string version, byte[] served)
    {
        // The signature always covers Installer, not the served bytes, so serving anything else
        // cannot verify.
        var signature = Convert.ToBase64String(
            _key.SignData(Installer, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
        var json = $$"""{"version":"{{version}}","installer":"setup.exe","signature":"{{signature}}"}""";
        // Any path ending in .json gets the description; every other request gets the served
        // bytes.
        var handler = new Handler(uri => uri.AbsolutePath.EndsWith(".json") ? Encoding.UTF8.GetBytes(json) : served);
        return new UpdateClient(new HttpClient(handler), new Uri("http://localhost/update/"), _key.ExportSubjectPublicKeyInfoPem());
    }

    [Fact]
    public async Task NewerReleaseDownloadsToAVerifiedFile()
    {
        var client = Client("2.1.0", Installer);

        // 2.0.5 is below 2.1.0, so an update is expected.
        var info = await client.CheckAsync(new Version(2, 0, 5));

        Assert.Equal(new Version(2, 1, 0), info!.Version);
        Assert.Equal(Installer, File.ReadAllBytes(await client.DownloadAsync(info, Dir)));
    }

    [Fact]
    public async Task SameVersionFindsNoUpdate() =>
        Assert.Null(await Client("2.1.0", Installer).CheckAsync(new Version(2, 1, 0)));

    [Fact]
    public async Task TamperedInstallerIsRefusedAndNotKept()
    {
        var client = Client("2.1.0", "tampered bytes"u8.ToArray());
        var info = await client.CheckAsync(new Version(2, 0, 5));

        await Assert.ThrowsAsync<CryptographicException>(() => client.DownloadAsync(info!, Dir));
        // Only files directly inside Dir are checked.
        Assert.Empty(Directory.GetFiles(Dir));
    }

    private sealed class Handler(Func<Uri, byte[]> serve) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(serve(request.RequestUri!)) });
    }
}
