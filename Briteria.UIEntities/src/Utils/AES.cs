/*
 * Encrypts and decrypts byte ranges with a Rijndael cipher in CBC mode with zero padding, and does
 * the same for whole objects serialized with BinaryFormatter. enc and dec build a new transform
 * from the current key and keyIV on each call; encFromObject and decToObject wrap them with
 * serialization.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
namespace Briteria.Utils
{
    public class AES
    {
        byte[] _key;
        byte[] _keyIV;

        RijndaelManaged _aes;

        public AES()
        {
            _aes = new RijndaelManaged();
            // Zero padding stores no length, so decrypted data keeps its trailing zeros.
            _aes.Padding = PaddingMode.Zeros;


            _aes.Mode = CipherMode.CBC;

            _key = new byte[16];
            _keyIV = new byte[_aes.IV.Length];
        }




        public byte[] key
        {
            get { return _key; }
            // Stores the caller's array itself, not a copy.
            set { _key = value; }
        }

        public byte[] keyIV
        {
            get { return _keyIV; }
            set
            {
                // A 20-byte value keeps its first 16 bytes; an 8-byte value leaves the last 8
                // zero.
                int len = (value.Length < _keyIV.Length ? 
                    value.Length : _keyIV.Length);

                Array.Clear(_keyIV, 0, _keyIV.Length);
                Array.Copy(value,0,_keyIV, 0, len);
            }
        }


        public byte[] enc(byte[] value,int offset,int count)
        {
            ICryptoTransform enc = _aes.CreateEncryptor(_key, _keyIV);
            MemoryStream ms=new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, enc, 
                CryptoStreamMode.Write);
            cs.Write(value, offset, count);
            // Output is count rounded up to the block size, e.g. 20 bytes give 32.
            cs.FlushFinalBlock();

            return ms.ToArray();
        }


        public byte[] dec(byte[] value,int offset,int count)
        {
            ICryptoTransform enc =  _aes.CreateDecryptor(_key, _keyIV);
            CryptoStream cs = new CryptoStream(new MemoryStream(value, offset, count),
                enc, CryptoStreamMode.Read);
            byte[] dec=new byte[count];//la decifratura restituisce un array di dimensione uguale
            int total = 0, read;
            // One Read may return fewer bytes than asked, hence the loop.
            while (total < count && (read = cs.Read(dec, total, count - total)) > 0)
                total += read;
            return dec;
        }



        public byte[] encFromObject(object value)
        {
            byte[] bObj = null;
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, value);
            // GetBuffer can be longer than the serialized bytes; the whole buffer is encrypted.
            bObj = ms.GetBuffer();
            ms.Close();
            return enc(bObj,0,bObj.Length);
        }


        public object decToObject(byte[] value, int offset, int count)
        {
            MemoryStream ms = new MemoryStream(dec(value, offset, count));
            BinaryFormatter bf = new BinaryFormatter();
            object obj = bf.Deserialize(ms);
            ms.Close();
            return obj;
        }


    }
}
