using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Names of the files the cloud keeps for a client.
/// </summary>
public static class FileNetworkItem
{
    /// <summary>
    /// The Medicaid number as a file name: the SHA-256 hash of it, in lower-case hex.
    /// </summary>
    public static string EncryptMedicaid(string medicaid)
    {
        using (SHA256 sha = SHA256.Create())
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(medicaid ?? "")).Select(b => b.ToString("x2")));
    }
}
