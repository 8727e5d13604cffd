using System.Text;

namespace Tortevik.SqlBak3.App.SqlBakCli.Utils;

internal static class SshUtils
{
    /// <summary>
    /// Reads a private key given as its text or as the path of its file.
    /// </summary>
    public static byte[]? ReadPrivateKey(string? keyOrFilePath)
    {
        if (string.IsNullOrWhiteSpace(keyOrFilePath))
        {
            return null;
        }
        return File.Exists(keyOrFilePath) ? File.ReadAllBytes(keyOrFilePath) : Encoding.UTF8.GetBytes(keyOrFilePath);
    }
}
