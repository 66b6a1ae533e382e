/*
 * Computes an MD5 digest of a string's UTF-8 bytes and writes it as uppercase hexadecimal; the
 * wrapper uses the result as the account password.
 */
using System.Security.Cryptography;
using System.Text;

namespace Gem.Jabber {
public static class Security
{
    public static byte[] GetHash(string inputString) {
        return MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString));
    }

    public static string GetHashString(string inputString) {
        StringBuilder sb = new StringBuilder ();
        foreach (byte b in GetHash (inputString)) {
            // "X2" writes two uppercase hex digits per byte, so the 16-byte digest becomes 32
            // characters.
            sb.Append (b.ToString ("X2"));
        }
        return sb.ToString ();
    }
}
}
