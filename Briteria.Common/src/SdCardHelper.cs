/*
 * Keeps two boolean flags in a private shared-preferences file and finds or deletes encrypted
 * attachment files, either on the normal file system or, when App.Global.UseSdCard is set, through
 * a document tree granted by a URI permission. GetAttachmentUriPermission walks, and creates where
 * missing, the path Android/data/<package>/files/data/Attachment inside the granted tree.
 * GetParkAttachmentDocument then finds or creates a subfolder named after the current park under
 * App.Global.AttachmentDocumentFile and caches it per park name. The exist and remove methods map
 * a file path into that tree using only its parent folder name and its file name. Most failures
 * come back as null or false rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.DocumentFile.Provider;
using Briteria.Logger;
using Uri = Android.Net.Uri;
using Briteria.Storage.Entities;

namespace Briteria.Common
{
    public class SdCardHelper
    {
        /// <summary>
        /// Name of the preferences file that every getter and SetPreferences open, so both flags
        /// live in the same store.
        /// </summary>
        public const string SdCardSharedPreferencesName = "sdCardPreference";

        public const string KeyUseSdCard = "useSdCard";


        public const string KeyRequestShowToUser = "requestShowToUser";

        /// <summary>
        /// Written through SetPreferences, which commits synchronously before returning.
        /// </summary>
        public static void SetUseSdCard(bool value)
        {
            SetPreferences(KeyUseSdCard, value);
        }

        /// <summary>
        /// Returns false when the key has never been written.
        /// </summary>
        public static bool GetUseSdCard()
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences(SdCardSharedPreferencesName, FileCreationMode.Private);
            return pref.GetBoolean(KeyUseSdCard, false);
        }


        public static void SetRequestShowToUser(bool value)
        {
            SetPreferences(KeyRequestShowToUser, value);
        }

        /// <summary>
        /// Returns false when the key has never been written.
        /// </summary>
        public static bool GetRequestShowToUser()
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences(SdCardSharedPreferencesName, FileCreationMode.Private);
            return pref.GetBoolean(KeyRequestShowToUser, false);
        }   

        /// <summary>
        /// Takes the first permission that grants both read and write. Returns null when none
        /// exists or when any step inside the try throws, including a missing Android or data
        /// folder or a folder that cannot be created.
        /// </summary>
        public static DocumentFile GetAttachmentUriPermission(IList<UriPermission> permissions)
        {
            var permissionSelected = permissions.FirstOrDefault(f => f.IsReadPermission && f.IsWritePermission);
            if (permissionSelected == null)
                return null;
            var documentFileRoot = DocumentFile.FromTreeUri(Application.Context, permissionSelected.Uri);

            try {
                // First throws when no folder named Android exists (any letter case); the catch
                // below turns that into a null result.
                var documentFileAndroidDirectory = documentFileRoot.ListFiles().First(f => f.Name.Equals("Android", StringComparison.InvariantCultureIgnoreCase));
                var documentFileDataDirectory = documentFileAndroidDirectory.ListFiles().First(f => f.Name.Equals("data", StringComparison.InvariantCultureIgnoreCase));

                // Matched against App.Global.PackageName, not against the package constant in
                // RRConstants.
                var documentFilePackageDirectory = documentFileDataDirectory.ListFiles().FirstOrDefault(f => f.Name.Equals(App.Global.PackageName, StringComparison.InvariantCultureIgnoreCase));
                if (documentFilePackageDirectory == null) {
                    // A null from CreateDirectory means the folder could not be made in this tree;
                    // the exception is caught below, so the caller only sees null.
                    documentFilePackageDirectory = documentFileDataDirectory.CreateDirectory(App.Global.PackageName);
                    if (documentFilePackageDirectory == null) {
                        throw new InvalidDataException("Invalid permission");
                    }
                }

                var documentFilePackageFilesDirectory = documentFilePackageDirectory.ListFiles().FirstOrDefault(f => f.Name.Equals("files", StringComparison.InvariantCultureIgnoreCase));
                if (documentFilePackageFilesDirectory == null) {
                    documentFilePackageFilesDirectory = documentFilePackageDirectory.CreateDirectory("files");
                    if (documentFilePackageFilesDirectory == null) {
                        throw new InvalidDataException("Invalid permission");
                    }
                }
                // Each level is looked up case-insensitively and created if absent, building
                // Android/data/<package>/files/data/Attachment.
                var documentFileAndroidData = documentFilePackageFilesDirectory.ListFiles().FirstOrDefault(f => f.Name.Equals("data", StringComparison.InvariantCultureIgnoreCase));
                if (documentFileAndroidData == null) {
                    documentFileAndroidData = documentFilePackageFilesDirectory.CreateDirectory("data");
                    if (documentFileAndroidData == null) {
                        throw new InvalidDataException("Invalid permission");
                    }
                }
                var documentFileAttachment = documentFileAndroidData.ListFiles().FirstOrDefault(f => f.Name.Equals("Attachment", StringComparison.InvariantCultureIgnoreCase));
                if (documentFileAttachment == null) {
                    documentFileAttachment = documentFileAndroidData.CreateDirectory("Attachment");
                    if (documentFileAttachment == null) {
                        throw new InvalidDataException("Invalid permission");
                    }
                }
                return documentFileAttachment;
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Folder cache keyed by park name. Entries are never removed here, so a folder found once
        /// is reused for the life of the process.
        /// </summary>
        private static readonly  Dictionary<string,DocumentFile> ParkDocumentFiles = new Dictionary<string,DocumentFile>();

        /// <summary>
        /// Returns null on any exception, for example when App.Global.AttachmentDocumentFile or the
        /// current park settings are null.
        /// </summary>
        public static DocumentFile GetParkAttachmentDocument()
        {
            try {
                var parkName = AppSettings.CurrentPark.Configuration.ParkName;
                if (ParkDocumentFiles.ContainsKey(parkName))
                    return ParkDocumentFiles[parkName];

                var instanceAttachmentDocumentFile = App.Global.AttachmentDocumentFile;
                var parkDocumentFile = instanceAttachmentDocumentFile.ListFiles().FirstOrDefault(f => f.Name.Equals(parkName, StringComparison.InvariantCultureIgnoreCase) );
                // A folder created here is found by name on later lookups because the search
                // ignores letter case.
                if (parkDocumentFile == null) {
                    Logger.Logger.Default.Log("Instance folder is NULL");
                    parkDocumentFile = instanceAttachmentDocumentFile.CreateDirectory(parkName);
                }
               
                if (parkDocumentFile == null) {
                    Logger.Logger.Default.Log("Instance folder [" + parkName + "] is not correctly created.");
                    throw new InvalidDataException("Invalid permission");
                }
                // Reached only after a non-null folder is found or created, so a failed attempt is
                // retried on the next call.
                ParkDocumentFiles.Add(parkName,parkDocumentFile);
                return parkDocumentFile;
            } catch (Exception) {
                return null;
            }
        }


        /// <summary>
        /// An attachment still waiting for upload is always checked on the normal file system,
        /// whatever the SD card setting; others go through the path overload.
        /// </summary>
        public static bool LocalEncryptedFileExist(DB_Attachment att){
            if (att.ToUpload)
                return File.Exists(att.FullFilePath);
            return LocalEncryptedFileExist(att.FullFilePath);
        }

        /// <summary>
        /// In SD card mode only the last two path parts count: for ".../abc/photo.bin" it looks for
        /// folder "abc", then file "photo.bin", inside the park folder, ignoring letter case in
        /// both.
        /// </summary>
        public static bool LocalEncryptedFileExist(string sourceFile)
        {
            if (!App.Global.UseSdCard) {
                return File.Exists(sourceFile);
            } else {
                var instanceDocumentFile = GetParkAttachmentDocument();
                var contentFolder = System.IO.Path.GetFileName(Path.GetDirectoryName(sourceFile));
                var filename = Path.GetFileName(sourceFile);

                var documentFolder = instanceDocumentFile.ListFiles().FirstOrDefault(f => f.Name.Equals(contentFolder, StringComparison.InvariantCultureIgnoreCase));
                var documentFile = documentFolder?.ListFiles().FirstOrDefault(f => f.Name.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
                return documentFile != null;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to delete and false only when an exception is caught.
        /// </summary>
        public static bool RemoveLocallEncryptedFilePath(DB_Attachment att, bool removeSubFolder = false)
        {
            try {
                var contentFolder = System.IO.Path.GetFileName(Path.GetDirectoryName(att.FullFilePath));
                if (!App.Global.UseSdCard) {
                    // In local mode a missing file returns true at once, so the folder is not
                    // removed even when removeSubFolder is set.
                    if (!File.Exists(att.FullFilePath))
                        return true;
                    File.Delete
                        (att.FullFilePath);
                    // Directory.Delete is not recursive: a non-empty folder throws, the catch
                    // returns false, and the file has already been deleted.
                    if (removeSubFolder)
                        Directory.Delete(Path.GetDirectoryName(att.FullFilePath));
                    return true;
                }
                var documentFolder = GetParkAttachmentDocument().ListFiles().FirstOrDefault(f => f.Name.Equals(contentFolder, StringComparison.InvariantCultureIgnoreCase)); 
                if (documentFolder == null) {
                    return true;
                }
                var filename = Path.GetFileName(att.FullFilePath);
                var existingFile = documentFolder.ListFiles().FirstOrDefault(f => f.Name.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
                if (existingFile == null) {
                    // Unlike the local branch, the SD card branch deletes the folder even when the
                    // file is missing.
                    if (removeSubFolder) {
                        documentFolder.Delete();   
                    }
                    return true;
                }
                existingFile.Delete();
                if (removeSubFolder) {
                    documentFolder.Delete();   
                }
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Any exception stops the loop and returns false, and deletions already made are kept.
        /// </summary>
        public static bool RemoveLocallEncryptedFilesPath(List<DB_Attachment> atts, bool removeSubFolder = false)
        {
            try {
                if (!App.Global.UseSdCard) {
                    foreach (var att in atts) {
                        // In local mode a folder is removed only when its file existed; the
                        // non-recursive delete throws if other files remain, such as when two
                        // attachments share a folder.
                        if (File.Exists(att.FullFilePath))
                        {
                            File.Delete(att.FullFilePath);
                            if (removeSubFolder)
                                Directory.Delete(Path.GetDirectoryName(att.FullFilePath));
                        }
                    }
                    return true;
                }
                var instanceDocumentFile = GetParkAttachmentDocument();
                foreach (var att in atts) {
                    var contentFolder = System.IO.Path.GetFileName(Path.GetDirectoryName(att.FullFilePath));
                    var filename = Path.GetFileName(att.FullFilePath);

                    // The park folder is listed again for every attachment.
                    var documentFolder = instanceDocumentFile.ListFiles().FirstOrDefault(f => f.Name.Equals(contentFolder, StringComparison.InvariantCultureIgnoreCase));
                    var documentFile = documentFolder?.ListFiles().FirstOrDefault(f => f.Name.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
                    documentFile?.Delete();
                    // The folder delete runs whether or not the file was found; the
                    // null-conditional skips it only when no matching folder exists.
                    if (removeSubFolder) {
                        var documentFileFolder = documentFolder;
                        documentFileFolder?.Delete();
                    }
                }       
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Accepts only string and bool values; any other type throws NotImplementedException
        /// before anything is written. Commit writes synchronously.
        /// </summary>
        private static void SetPreferences(string key, object value)
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences(SdCardSharedPreferencesName, FileCreationMode.Private);
            ISharedPreferencesEditor editor = pref.Edit();
            if (value is string) {
                editor.PutString(key, (string)value);
            } else if (value is bool) {
                editor.PutBoolean(key, (bool)value);       
            } else {
                throw new NotImplementedException("Data type not implemented");
            }
            editor.Commit();
        }
    }
}
