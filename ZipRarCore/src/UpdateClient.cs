namespace ZipRar.Core;

using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A published release: its version, where its installer lies and the installer's ECDSA
/// P-256 / SHA-256 signature (DER, base64).
/// </summary>
public sealed record UpdateInfo(Version Version, Uri Installer, string Signature);

/// <summary>
/// Reads the release description (latest.json under the base address) and downloads the
/// installer it names, handing it out only once its signature checks out.
/// </summary>
public sealed class UpdateClient(HttpClient http, Uri baseAddress, string publicKeyPem)
{
    private const string ReleaseFile = "latest.json";

    /// <summary>
    /// The newest release, or null when current is as new or newer.
    /// </summary>
    public async Task<UpdateInfo?> CheckAsync(Version current, CancellationToken token = default)
    {
        var release = await http.GetFromJsonAsync<Release>(new Uri(baseAddress, ReleaseFile), token)
            ?? throw new InvalidDataException("Empty release description.");
        var version = Version.Parse(release.Version);
        return version > current
            ? new UpdateInfo(version, new Uri(baseAddress, release.Installer), release.Signature)
            : null;
    }

    /// <summary>
    /// Downloads the installer into the folder and returns its path. A file whose signature
    /// fails is deleted and a CryptographicException thrown.
    /// </summary>
    public async Task<string> DownloadAsync(UpdateInfo info, string folder, CancellationToken token = default)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, Path.GetFileName(info.Installer.LocalPath));
        try
        {
            await using (var output = File.Create(path))
            {
                await using var input = await http.GetStreamAsync(info.Installer, token);
                await input.CopyToAsync(output, token);
                output.Position = 0;
                using var key = ECDsa.Create();
                key.ImportFromPem(publicKeyPem);
                if (!key.VerifyData(
                        output, Convert.FromBase64String(info.Signature), HashAlgorithmName.SHA256,
                        DSASignatureFormat.Rfc3279DerSequence))
                {
                    throw new CryptographicException("The installer's signature does not match.");
                }
            }

            return path;
        }
        catch
        {
            File.Delete(path);
            throw;
        }
    }

    private sealed record Release(string Version, string Installer, string Signature);
}
