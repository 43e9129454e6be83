using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the stored service tokens with AES under the key and IV the caller gives.
/// </summary>
internal static class TokenProtector
{
    /// <summary>
    /// Encrypts text and returns it as Base64.
    /// </summary>
    internal static string Encrypt(string text, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    /// <summary>
    /// Decrypts Base64 text made by Encrypt. Text that does not decrypt under the key and IV gives
    /// an empty string.
    /// </summary>
    internal static string Decrypt(string text, byte[] key, byte[] iv)
    {
        try
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
}
