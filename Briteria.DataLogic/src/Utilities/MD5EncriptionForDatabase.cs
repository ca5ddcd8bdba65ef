using System;
using System.Linq;
using System.Security.Cryptography;

namespace Briteria.DataLogic.Utilities
{
    public class MD5EncriptionForDatabase
    {
        public string CalculateMD5Hash(string input)
        {
            //encoding string "input" in a certain charset (in this case ASCII) into an array of bytes 
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII maps every non-ASCII character to '?', so inputs differing only there hash
            // alike; a null input throws.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            //hashing the bytes with MD5
            byte[] hash = md5.ComputeHash(inputBytes);
            // "X2" converts a single byte of the hash to its two-digit hexadecimal value
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            // The 16-byte digest becomes 32 lowercase hex characters.
            return sb.ToString().ToLower();
        }
    }
}
