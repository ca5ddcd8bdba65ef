/*
 * Encrypts and decrypts byte ranges with a Rijndael cipher in CBC mode with zero padding, and
 * round-trips objects by binary serialization before encryption and after decryption. Each enc and
 * dec call builds a fresh transform from the current key and IV buffers. decToObject deserializes
 * only through a binder that rejects types outside an allowed set.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Runtime.Serialization;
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
            // Zero padding rounds ciphertext up to whole 16-byte blocks (20 bytes gives 32), and
            // decryption does not strip it.
            _aes.Padding = PaddingMode.Zeros;


            _aes.Mode = CipherMode.CBC;

            _key = new byte[16];
            // Sized to the cipher's IV, which equals its block size (16 bytes by default).
            _keyIV = new byte[_aes.IV.Length];
        }




        public byte[] key
        {
            get { return _key; }
            // Stores the reference unchecked; the length must be a valid Rijndael key size or
            // creating the transform fails.
            set { _key = value; }
        }

        public byte[] keyIV
        {
            get { return _keyIV; }
            set
            {
                // A longer value is truncated and a shorter one leaves trailing zeros: a 10-byte
                // value fills bytes 0-9, bytes 10-15 stay zero.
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
            // Writes the final padded block; without it the last block would be missing from ms.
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
            // Read may return fewer bytes than asked, so it loops until count bytes or end of
            // stream.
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
            // GetBuffer returns the whole internal buffer, which can extend past ms.Length with
            // unused bytes that get encrypted too.
            bObj = ms.GetBuffer();
            ms.Close();
            return enc(bObj,0,bObj.Length);
        }


        public object decToObject(byte[] value, int offset, int count)
        {
            MemoryStream ms = new MemoryStream(dec(value, offset, count));
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new OwnTypesBinder();
            object obj = bf.Deserialize(ms);
            ms.Close();
            return obj;
        }

        // Binds only the project's own types (of its Briteria and Rides assemblies), and the plain values,
        // arrays and generic collections of them that their members carry.
        private sealed class OwnTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Not throwing on failure lets a null result be rejected the same way as a
                // disallowed type.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsOwn(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            private static bool IsOwn(Type type)
            {
                // Arrays are judged by element type, so int[][] recurses down to int.
                if (type.IsArray)
                    return IsOwn(type.GetElementType());
                // Core-library generics such as List<string> pass only if every type argument
                // passes.
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly)
                    return type.GetGenericArguments().All(IsOwn);
                string name = type.Assembly.GetName().Name;
                return name.StartsWith("Briteria", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Rides.", StringComparison.OrdinalIgnoreCase)
                    || type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }
    }
}
