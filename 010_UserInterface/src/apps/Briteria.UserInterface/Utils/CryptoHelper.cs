using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Graphics;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Utils
{
    public class DecryptionResult
    {
        public bool Success { get; set; }
        public string DestinationFile { get; set; }
    }

    // Attachments are kept on the device encrypted (AES, the IV ahead of the data, ".opr" files); they are
    // decrypted into the Temp/Decr folder to be shown, and that folder is cleared at sign-in and sign-out.
    public static class CryptoHelper
    {
        static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Briteria.Opera.Attachments"));

        public static async Task<bool> EncryptBigFileAsync(string sourceFile, string destFile)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var source = File.OpenRead(sourceFile))
                using (var dest = File.Create(destFile))
                {
                    aes.Key = Key;
                    await dest.WriteAsync(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(dest, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        await source.CopyToAsync(crypto);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("CryptoHelper - encryption failed: " + sourceFile, LogType.Error, ex);
                return false;
            }
        }

        public static DecryptionResult DecryptAttachment(DB_Attachment attachment)
        {
            if (attachment.ToUpload)
                return new DecryptionResult { Success = File.Exists(attachment.FullFilePath), DestinationFile = attachment.FullFilePath };

            var destFile = System.IO.Path.Combine(App.Global.DecryptTempDataPath, attachment.FileName ?? System.IO.Path.GetFileNameWithoutExtension(attachment.FullFilePath));
            try
            {
                File.WriteAllBytes(destFile, Decrypt(attachment.FullFilePath));
                return new DecryptionResult { Success = true, DestinationFile = destFile };
            }
            catch (Exception ex)
            {
                Logger.Logger.Default.Log("CryptoHelper - decryption failed: " + attachment.FullFilePath, LogType.Error, ex);
                return new DecryptionResult { Success = false };
            }
        }

        public static Task<DecryptionResult> DecryptAttachmentAsync(DB_Attachment attachment)
        {
            return Task.Run(() => DecryptAttachment(attachment));
        }

        public static Bitmap DecryptAndShrinkBitmap(string encryptedFile, int width, int height)
        {
            var data = Decrypt(encryptedFile);
            var bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            return bitmap == null ? null : Bitmap.CreateScaledBitmap(bitmap, width, height, true);
        }

        public static Task ClearFolderAsync()
        {
            return Task.Run(() =>
            {
                foreach (var file in Directory.GetFiles(App.Global.DecryptTempDataPath))
                {
                    File.Delete(file);
                }
            });
        }

        static byte[] Decrypt(string encryptedFile)
        {
            using (var aes = Aes.Create())
            using (var source = File.OpenRead(encryptedFile))
            using (var result = new MemoryStream())
            {
                var iv = new byte[aes.BlockSize / 8];
                source.ReadExactly(iv);
                using (var crypto = new CryptoStream(source, aes.CreateDecryptor(Key, iv), CryptoStreamMode.Read))
                {
                    crypto.CopyTo(result);
                }
                return result.ToArray();
            }
        }
    }
}
