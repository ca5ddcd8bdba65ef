/*
 * Wraps one Briteria.Utils.AES instance, whose key and IV are set in the constructor, to encrypt
 * and decrypt files, byte arrays and strings. Small payloads use the AES object-level calls
 * encFromObject and decToObject, while the big-file methods stream data in 10 MiB chunks through
 * enc and dec. Strings are stored as lowercase hex of the encrypted bytes. The bitmap, file and
 * byte methods log failures and return null, EncryptBigFile logs and rethrows, DecryptBigFile
 * returns false, and the string methods let exceptions through.
 */
using Android.Graphics;
using Java.IO;
using Java.Util;
using Briteria.Logger;
using System;
using System.Threading.Tasks;

namespace Briteria.UserInterface.Utils
{
	public class AndroidEncryption
	{
        private Briteria.Utils.AES _aes;
        private byte[] chiaro;

        public AndroidEncryption()
        {
            this._aes = new Briteria.Utils.AES();

            this._aes.key = new Byte[] { 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };
            this._aes.keyIV= new Byte[] { 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };
        }
        /// <summary>
        /// Decrypts the whole file into memory, then decodes twice: first only the bounds, to learn
        /// the size, then the pixels with a sample size. The larger of the two rounded-up ratios
        /// wins. For example, a 2000x3000 image with a 1000x1000 target gives width ratio 2 and
        /// height ratio 3, so InSampleSize is 3. If both ratios are 1 or less, the image is decoded
        /// at full size.
        /// </summary>
        public Bitmap ShrinkBitmapAndDecrypt(string sourceFile, int width, int height)
        {
            try
            {
                byte[] inputData = System.IO.File.ReadAllBytes(sourceFile);

                byte[] chiaro = (byte[])_aes.decToObject(inputData, 0, inputData.Length);

                BitmapFactory.Options options = new BitmapFactory.Options() { InJustDecodeBounds = true };
                BitmapFactory.DecodeByteArray(chiaro, 0, chiaro.Length, options);
                int heightRatio = (int)Math.Ceiling(options.OutHeight / (float)height);
                int widthRatio = (int)Math.Ceiling(options.OutWidth / (float)width);
                if (heightRatio > 1 || widthRatio > 1)
                {
                    if (heightRatio > widthRatio)
                    {
                        options.InSampleSize = heightRatio;
                    }
                    else
                        options.InSampleSize = widthRatio;
                }
                // Must be reset, or the second decode would again fill in only the bounds and
                // return no bitmap.
                options.InJustDecodeBounds = false;
                return BitmapFactory.DecodeByteArray(chiaro, 0, chiaro.Length, options);
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }

        public async Task<byte[]> DecryptFile(string sourceFile)
        {
            try
            {
                byte[] inputData = System.IO.File.ReadAllBytes(sourceFile);

                byte[] chiaro = (byte[])_aes.decToObject(inputData, 0, inputData.Length);
                return chiaro; 
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }


        public async Task<byte[]> DecryptByte(byte[] by)
        {
            try
            {                
                byte[] chiaro = (byte[])_aes.decToObject(by, 0, by.Length);
                return chiaro;
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }

        public async Task<byte[]> EncryptByte(byte[] by)
        {
            try
            {
                byte[] chiaro = _aes.encFromObject(by);
                return chiaro;
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }

        public byte[] DecryptFileChunk(byte[] FileChunk)
        {
            try
            {

                return (byte[])_aes.decToObject(FileChunk, 0, FileChunk.Length);
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads 10 MiB (10485760-byte) chunks, encrypts each one on its own with enc and appends
        /// the result, so the output is a run of separately encrypted blocks. The Java stream
        /// returns -1 at the end, and that stops the loop just as 0 does. Errors are logged and
        /// rethrown.
        /// </summary>
        public void EncryptBigFile(string filesource, string fileOut)
        {

            try
            {

                FileInputStream fis = new FileInputStream(filesource);
                System.IO.FileStream fos = new System.IO.FileStream(fileOut, System.IO.FileMode.Create);
                int read;
                byte[] b = new byte[10485760]; bool EOF = false;
                while (EOF == false)
                {
                    read = fis.Read(b);
                    if (read != 0 && read != -1)
                    {
                        byte[] k = _aes.enc(b, 0, read);
                        fos.Write(k, 0, k.Length);

                    }
                    else
                    {
                        EOF = true;
                    }
                }
                fos.Flush();
                fos.Close();
                fis.Close();


            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads chunks of the same 10 MiB size, decrypts each with dec and appends the result. It
        /// returns true at the end of the input and false on any exception, which is not logged.
        /// </summary>
        public async Task<bool> DecryptBigFile(string filesource, string fileOut)
        {
            System.IO.FileStream fis = null;

            FileOutputStream fos = null;


            try
            {
                fis = new System.IO.FileStream(filesource, System.IO.FileMode.Open);
                fos = new FileOutputStream(fileOut);
                byte[] b = new byte[10485760]; bool EOF = false;
                while (EOF == false)
                {
                    int read = await fis.ReadAsync(b, 0, 10485760);
                    if (read != 0)
                    {
                        byte[] k = _aes.dec(b, 0, read);
                        await fos.WriteAsync(k, 0, k.Length);
                    }
                    else
                    {
                        EOF = true;
                    }
                }
                if (fos != null)
                {
                    fos.Flush();
                    fos.Close();
                }
                if (fis != null)
                    fis.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Closes again in finally, so both streams are released even when a read, a
                // decrypt or a write throws.
                if (fos != null)
                {
                    fos.Close(); 
                }
                if (fis != null)
                {
                    fis.Close();
                }
            }




        }

        public byte[] EncryptFile(byte[] sourceData)
        {
            try
            {
                byte[] target = _aes.encFromObject(sourceData);

                return target;
            }
            catch (Exception e)
            {
                Logger.Logger.Default.Log(e.Message + e.StackTrace, LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// Encrypts the string object through encFromObject and returns lowercase hex.
        /// DecryptString turns that hex back into bytes and casts the decrypted object to string.
        /// </summary>
        public string EncryptString(string StrToEnc)
        {
            return ByteArrayToString(_aes.encFromObject(StrToEnc));
        }

        public string DecryptString(string StrToDec)
        {
            //decrypt
            byte[] inputData = GetBytes(StrToDec);
            return (string)_aes.decToObject(inputData, 0, inputData.Length);
        }

        /// <summary>
        /// Parses two hex characters per byte, so "0aff" gives {0x0A, 0xFF}. An odd-length string
        /// throws at the last lone character, and non-hex characters throw FormatException.
        /// </summary>
        public static byte[] GetBytes(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Does the inverse of GetBytes: each byte becomes two lowercase hex digits, so {0x0A,
        /// 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
    }
}
