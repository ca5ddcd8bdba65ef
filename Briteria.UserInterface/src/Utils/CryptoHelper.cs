using System;
using System.IO;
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

    // Attachments are kept on the device encrypted by AndroidEncryption (".opr" files); they are decrypted into the
    // Temp/Decr folder to be shown, and that folder is cleared at sign-in and sign-out.
    public static class CryptoHelper
    {
        public static async Task<bool> EncryptBigFileAsync(string sourceFile, string destFile)
        {
            await Task.Run(() => new AndroidEncryption().EncryptBigFile(sourceFile, destFile));
            // Success is judged only by the output file existing. An exception from EncryptBigFile
            // surfaces through the awaited task.
            return File.Exists(destFile);
        }

        public static DecryptionResult DecryptAttachment(DB_Attachment attachment)
        {
            // Attachments still to upload are returned from FullFilePath as they are, without
            // decryption.
            if (attachment.ToUpload)
                return new DecryptionResult { Success = File.Exists(attachment.FullFilePath), DestinationFile = attachment.FullFilePath };

            // When FileName is null, the stored file's name without its extension is used.
            var destFile = System.IO.Path.Combine(App.Global.DecryptTempDataPath, attachment.FileName ?? System.IO.Path.GetFileNameWithoutExtension(attachment.FullFilePath));
            // Only an excess of 1 to 15 bytes is cut. For example, 1008 decrypted bytes with
            // FileSize 1000 become 1000; larger differences are left as they are.
            if (Decrypt(attachment.FullFilePath, destFile))
            {
                // AndroidEncryption fills the last block with zeros: the row knows the file's size.
                using (var file = File.OpenWrite(destFile))
                    if (file.Length - attachment.FileSize is > 0 and < 16)
                        file.SetLength(attachment.FileSize);
                return new DecryptionResult { Success = true, DestinationFile = destFile };
            }
            Logger.Logger.Default.Log("CryptoHelper - decryption failed: " + attachment.FullFilePath, LogType.Error);
            return new DecryptionResult { Success = false };
        }

        public static Task<DecryptionResult> DecryptAttachmentAsync(DB_Attachment attachment)
        {
            return Task.Run(() => DecryptAttachment(attachment));
        }

        public static Bitmap DecryptAndShrinkBitmap(string encryptedFile, int width, int height)
        {
            // A random name keeps concurrent calls from sharing a file. The file is deleted once
            // decoded, since the bitmap is then in memory.
            var destFile = System.IO.Path.Combine(App.Global.DecryptTempDataPath, Guid.NewGuid().ToString("N"));
            var bitmap = Decrypt(encryptedFile, destFile) ? BitmapFactory.DecodeFile(destFile) : null;
            File.Delete(destFile);
            // Scales to exactly width x height, regardless of the image's aspect ratio.
            return bitmap == null ? null : Bitmap.CreateScaledBitmap(bitmap, width, height, true);
        }

        public static Task ClearFolderAsync()
        {
            return Task.Run(() =>
            {
                // Only files at the top level are deleted; subfolders remain.
                foreach (var file in Directory.GetFiles(App.Global.DecryptTempDataPath))
                {
                    File.Delete(file);
                }
            });
        }

        static bool Decrypt(string encryptedFile, string destFile)
        {
            // Blocks the calling thread until DecryptBigFile finishes. Every failure arrives here
            // as false.
            return Task.Run(() => new AndroidEncryption().DecryptBigFile(encryptedFile, destFile)).GetAwaiter().GetResult();
        }
    }
}
