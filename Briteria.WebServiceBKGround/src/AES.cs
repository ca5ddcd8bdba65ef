/*
 * Wraps a RijndaelManaged cipher in CBC mode with PKCS7 padding to encrypt and decrypt byte arrays
 * and streams. It also carries objects through BinaryFormatter or Json.NET serialization before
 * encryption and after decryption. Key and KeyIv are shared state that every call reads, so they
 * must be set before encoding and stay unchanged until the matching decode. The byte-array Encode
 * and Decode pass data through unchanged when either is null or empty, while the stream variants
 * always run the cipher. Decoding to objects resolves type names only through the nested binder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text;

namespace Briteria.WebServiceBKGround
{
	public class AES
	{
		#region Constructors

		public AES()
		{
			_aes = new RijndaelManaged();
			_aes.Padding = PaddingMode.PKCS7;
			_aes.Mode = CipherMode.CBC;

			Key = new byte[16];
			// The IV buffer is sized by the cipher's block size and keeps that length, because
			// KeyIv copies into it rather than replacing it.
			_keyIV = new byte[_aes.IV.Length];
		}

		#endregion

		#region Properties
		
		private byte[] _keyIV;
        private RijndaelManaged _aes;
		
		public byte[] Key {
			get;
			set;
		}
		
		public byte[] KeyIv {
			get { return _keyIV; }
			set 
			{
                if (value == null)
                {
                    _keyIV = null;
                }
                else
                {
				    // Shorter input is zero-padded and longer input is truncated. With a 16-byte
				    // IV, a 10-byte value fills bytes 0–9 and leaves 10–15 zero, and a 20-byte
				    // value keeps only its first 16 bytes.
				    int keyIvCount = value.Length < _keyIV.Length ? value.Length : _keyIV.Length;
				    Array.Clear(_keyIV, 0, _keyIV.Length);
				    Array.Copy(value, 0, _keyIV, 0, keyIvCount);
                }
			}
		}

		#endregion

		public byte[] Encode(byte[] value, int offset, int count)
		{
			// With no key or IV, the input array itself is returned unencrypted.
			if (Key == null || KeyIv == null || Key.Length == 0 || KeyIv.Length == 0) {
				return value;
			}
			using (MemoryStream ms = new MemoryStream())
            {
                using (ICryptoTransform encryptor = _aes.CreateEncryptor(Key, _keyIV))
                {
                    using (CryptoStream encStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        encStream.Write(value, offset, count);
                        // FlushFinalBlock writes the padded last block. PKCS7 always adds 1 to 16
                        // bytes, so 20 input bytes give 32 and 16 input bytes also give 32.
                        encStream.FlushFinalBlock();
                    }
                }
                return ms.ToArray();
            }
        }

		public MemoryStream EncodeFromStream(MemoryStream value)
		{
			
			// ToArray takes the whole buffer regardless of the stream's Position.
			byte[] encrypted = value.ToArray();
			
			MemoryStream result = new MemoryStream();
			using (ICryptoTransform encryptor = _aes.CreateEncryptor(Key, _keyIV)) {
				using (CryptoStream encStream = new CryptoStream(result, encryptor, CryptoStreamMode.Write)) {
					encStream.Write(encrypted, 0, encrypted.Length);
					encStream.FlushFinalBlock();
					// The ciphertext is copied to a fresh stream here because disposing the
					// CryptoStream also closes the stream it writes to. The returned stream is
					// open and positioned at 0.
					result = new MemoryStream(result.ToArray());
				}
			}
			
			return result;
		}
		
		public byte[] EncodeBinaryFromObject(object value)
		{
			byte[] temp = null;
			using (MemoryStream fStream = new MemoryStream()) {
				BinaryFormatter b = new BinaryFormatter();
				b.Serialize(fStream, value);
				temp = fStream.ToArray();
				fStream.Close();
			}
			return Encode(temp, 0, temp.Length);
		}
		
		public byte[] EncodeJsonFromObject(object value)
		{
			// Auto writes $type names only where the runtime type differs from the declared one,
			// and the decoding side resolves those names through OwnTypesBinder.
			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
			string json = JsonConvert.SerializeObject(value, settings);
			byte[] temp = Encoding.UTF8.GetBytes(json);
			return Encode(temp, 0, temp.Length);
		}

		public byte[] Decode(byte[] value, int offset, int count)
		{
			if (Key == null || KeyIv == null || Key.Length == 0 || KeyIv.Length == 0) {
				return value;
			}
			using (MemoryStream ms = new MemoryStream(value, offset, count)) {
                using (ICryptoTransform decryptor = _aes.CreateDecryptor(Key, _keyIV))
                {
					using (CryptoStream decStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read)) {
						// Plaintext is never longer than its ciphertext, so count bytes is enough.
						// Read may return fewer bytes than asked, hence the loop.
						byte[] result = new byte[count];
						int total = 0, read;
						while (total < count && (read = decStream.Read(result, total, count - total)) > 0) {
							total += read;
						}
						// Trims the room left by the removed padding, so 32 cipher bytes of a
						// 20-byte plaintext leave total at 20.
						Array.Resize(ref result, total);
						return result;
					}
                }
            }
        }
		
		public MemoryStream DecodeToStream(Stream value, int count)
		{
			// Decryption starts at value's current position, and disposing the CryptoStream closes
			// value as well.
			Stream ms = value;
			using (ICryptoTransform decryptor = _aes.CreateDecryptor(Key, _keyIV)) {
				using (CryptoStream decStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read)) {
					byte[] result = new byte[count];
					int total = 0, read;
					while (total < count && (read = decStream.Read(result, total, count - total)) > 0) {
						total += read;
					}
					return new MemoryStream(result, 0, total);
				}
			}
		}
		
		public T DecodeBinaryToObject<T>(byte[] value)
		{
			return DecodeBinaryToObject<T>(value, 0, value.Length);
		}
		public T DecodeBinaryToObject<T>(byte[] value, int offset, int count)
		{
			T temp;
			using (MemoryStream fStream = new MemoryStream(Decode(value, offset, count))) {
				BinaryFormatter b = new BinaryFormatter();
				// Deserialization throws a SerializationException for any type the binder rejects.
				b.Binder = new OwnTypesBinder();
				temp = (T)b.Deserialize(fStream);
				fStream.Close();
			}
			return temp;
		}
		
		public T DecodeJsonToObject<T>(byte[] value)
		{
			return DecodeJsonToObject<T>(value, 0, value.Length);
		}
		public T DecodeJsonToObject<T>(byte[] value, int offset, int count)
		{
			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, SerializationBinder = new OwnTypesBinder() };
			byte[] temp = Decode(value, offset, count);
			return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(temp), settings);
		}

		// Binds only the project's own types (of its Briteria and Rides assemblies), and the plain values,
		// arrays and generic collections of them that their members carry.
		private sealed class OwnTypesBinder : DefaultSerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = base.BindToType(assemblyName, typeName);
				if (!IsOwn(type))
					throw new SerializationException("Type not allowed: " + typeName);
				return type;
			}

			private static bool IsOwn(Type type)
			{
				if (type.IsArray)
					return IsOwn(type.GetElementType());
				// Core-library generics such as List<string> or Nullable<int> pass on their type
				// arguments. Dictionary<string, object> fails because object is neither primitive
				// nor from an own assembly.
				if (type.IsGenericType && type.Assembly == typeof(object).Assembly)
					return type.GetGenericArguments().All(IsOwn);
				var name = type.Assembly.GetName().Name;
				return name.StartsWith("Briteria", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Rides.", StringComparison.OrdinalIgnoreCase)
					|| type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
			}
		}
	}
}
