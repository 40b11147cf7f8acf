using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The saved record's file format: AES (CBC, PKCS7) over the JSON text, written as Base64.
/// </summary>
public static class EncryptUtils
{
    private const string Key = "SavedRecordKey16";
    private const string IV = "SavedRecordIV_16";

    public static string Decrypt(string base64)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.ASCII.GetBytes(Key);
            aes.IV = Encoding.ASCII.GetBytes(IV);
            byte[] cipher = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
        }
    }
}
