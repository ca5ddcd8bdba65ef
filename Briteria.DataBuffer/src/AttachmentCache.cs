/*
 * Keeps an in-memory list of cached attachment files and a running byte total, over a folder tree
 * laid out as root, park name, an optional thumbnail folder, then one folder per attachment id.
 * InitAttachmentCache stores the root, thumbnail folder name and limit, and rebuilds the list from
 * disk when it is empty. GetParkName supplies the park segment that the id-based path builders
 * use. Files enter by moving a local file or by writing bytes; AddInCache also evicts the least
 * recently accessed entries above the global size limit. Reads find entries by path or by id and
 * refresh LastAccess by replacing the stored struct.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteria.Logger;
using Briteria.Common;


namespace Briteria.DataBuffer
{
    public class AttachmentCache
    {
        /// <summary>
        /// Sum in bytes of the Size of entries counted in; Initialize and AddInCache raise it, and
        /// eviction lowers it; AddInCache compares it with Global.MaxFileCacheSize.
        /// </summary>
        private long cacheSize = 0;
        private string _FileAttachmentCachePATH ;
        private string _ThumbnailFolderName ;
        private long _MaxCacheSizeForAttachment ;
        /// <summary>
        /// Park segment inserted between the root and the thumbnail or id folders; it stays null
        /// until GetParkName is called.
        /// </summary>
        private string _PARKNAME; 

        /// <summary>
        /// Because this is a struct, List.Find returns a copy, so changing an entry means removing
        /// it and adding the updated value; a default value with FilePath null is how the lookups
        /// detect "not found".
        /// </summary>
        public struct CacheElement
        {
            public int? AttachmentId;
            /// <summary>
            /// When non-empty, RenameLocalFileCache parses the text before the first '-' as an int
            /// and matches it against an activity id.
            /// </summary>
            public string tempId;
            public string FilePath;
            public DateTime LastAccess;
            public long Size;
        }
        
        /// <summary>
        /// Questo metodo inzializza la cache se non è gia stata inzializzata
        /// </summary>
        public void InitAttachmentCache(string FileAttachmentCachePATH,string ThumbnailFolderName,long MaxCacheSizeForAttachment) {
            // Settings are overwritten on every call, even when the list is already populated and
            // no disk scan follows.
            _FileAttachmentCachePATH = FileAttachmentCachePATH;
            _ThumbnailFolderName= ThumbnailFolderName ;
            _MaxCacheSizeForAttachment  = MaxCacheSizeForAttachment ;


            // The disk scan runs only while the list is empty, so repeated initialisation does not
            // re-add the same files.
            if (Cache.Count == 0){
                Initialize(_FileAttachmentCachePATH);
            }            
        }
        public void GetParkName(string Parkname)
        {
            // Despite the method name this only stores the park name used by the path-building
            // methods.
            _PARKNAME = Parkname;
        }

        /// <summary>
        /// copy the file into the cache directory and delete the source file
        /// </summary>
        /// <param name="FullDestinationFilePath"></param>
        /// <param name="fileName"></param>
        /// <param name="isThumbnail"></param>
        /// <param name="SourceFilePath"></param>
        /// <returns>percorso di destanazione del file</returns>
        public string AddInCacheFromLocal(string FullDestinationFilePath, string fileName, bool isThumbnail, string SourceFilePath) {
            // Returns null until InitAttachmentCache has set a root, a thumbnail folder name and a
            // non-zero limit; this overload then uses FullDestinationFilePath as given and does
            // not use fileName or isThumbnail.
            if (_FileAttachmentCachePATH  == null || _ThumbnailFolderName == null || _MaxCacheSizeForAttachment == 0) {
                return null;
            }
              
            string _dirpath = Path.GetDirectoryName(FullDestinationFilePath);
            if (!Directory.Exists(_dirpath)) {
                Directory.CreateDirectory(_dirpath);
            }
          
            // An existing destination is kept and the source is still deleted, so the copy already
            // in the cache wins; the returned file is not added to the list or the byte total.
            if (!File.Exists(FullDestinationFilePath)) {
                File.Copy(SourceFilePath, FullDestinationFilePath);
            }

            File.Delete(SourceFilePath);
            return FullDestinationFilePath;


        }

        /// <summary>
        /// copy the file into the cache directory and delete the source file
        /// </summary>
        /// <param name="AttachmentId"></param>
        /// <param name="fileName"></param>
        /// <param name="isThumbnail"></param>
        /// <param name="SourceFilePath"></param>
        /// <returns>percorso di destanazione del file</returns>
        public string AddInCacheFromLocal(int AttachmentId, string fileName, bool isThumbnail, string SourceFilePath)
        {
            string AttachmentIdPath = AttachmentId.ToString();
            if (_FileAttachmentCachePATH== null || _ThumbnailFolderName == null || _MaxCacheSizeForAttachment == 0)
            {
                return null;
            }
            // Example: root R, park P, thumbnail folder T and id 42 give R\P\T\42 for a thumbnail
            // and R\P\42 otherwise.
            string attachmentFolder = isThumbnail ? Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName , AttachmentIdPath.ToString()) : Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), AttachmentIdPath.ToString());

            if (!Directory.Exists(attachmentFolder))
            {
                Directory.CreateDirectory(attachmentFolder);
            }

            string destFilePath = isThumbnail ? Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName, AttachmentIdPath,fileName) : Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), AttachmentIdPath, fileName);
            // A fileName such as "..\x" resolves outside the id folder; returning null here
            // happens before anything is copied or the source deleted, though the folder may
            // already have been created.
            if (!IsInsideFolder(attachmentFolder, destFilePath))
            {
                return null;
            }
            if (!File.Exists(destFilePath))
            {
                File.Copy(SourceFilePath, destFilePath);                
            }

            // As in the other overload, the result is a move, and the list and byte total are not
            // updated.
            File.Delete(SourceFilePath);
            return destFilePath;


        }

        /// <summary>
        /// Rename the cache file
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ActivityId"></param>
        /// <param name="fileName"></param>
        /// <param name="isThumbnail"></param>
        public void RenameLocalFileCache(int Id, int ActivityId, string fileName, bool isThumbnail) {

            // Finds the first entry whose tempId prefix equals ActivityId, e.g. tempId "17-3" with
            // ActivityId 17; a non-numeric prefix makes Convert.ToInt32 throw. Changing Cache
            // inside this foreach works only because break leaves the loop straight after.
            foreach (CacheElement c in Cache) {
                if (c.tempId != string.Empty && Convert.ToInt32(c.tempId.Split('-')[0]) == ActivityId) {
                    CacheElement cacheElement = new CacheElement();
                    cacheElement.AttachmentId = Id;
                    cacheElement.LastAccess = DateTime.Now;
                    // The new entry carries the permanent Id and an empty tempId, so it can never
                    // match a later rename.
                    cacheElement.tempId = string.Empty;

                    string attachmentFolder = isThumbnail ? Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName, Id.ToString()) : Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), Id.ToString());

                    cacheElement.FilePath = Path.Combine(attachmentFolder, fileName);
                    if (!IsInsideFolder(attachmentFolder, cacheElement.FilePath))
                    {
                        // Leaves the old entry and its file unchanged when fileName would escape
                        // the new id folder.
                        return;
                    }
                    cacheElement.Size = c.Size;
                    // File.Copy without overwrite throws if the destination exists, and
                    // Directory.Delete without recursion throws if the old folder still holds
                    // other files; Size is carried over, so cacheSize is left as it is.
                    Directory.CreateDirectory(attachmentFolder);
                    System.IO.File.Copy(c.FilePath, cacheElement.FilePath);
                    System.IO.File.Delete(c.FilePath);
                    Directory.Delete(Path.GetDirectoryName(c.FilePath));
                    Cache.Add(cacheElement);
                    Cache.Remove(c);
                    break;
                }
            }
        }


        /// <summary>
        /// Aggiunge il file in cache se non viene rimosso
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="filename"></param>
        /// <param name="size"></param>
        /// <param name="isThumbnail"></param>
        /// <param name="data"></param>
        /// <returns>percorso di destanazione del file</returns>
        public string AddInCache(int attachmentId, string filename, int size, bool isThumbnail, byte[] data)
        {
            // Unlike the other methods, paths come from AppSettings.CurrentPark instead of the
            // root and park fields; with no park or the Emtpy value nothing is written.
            ParkSettings currentPark = AppSettings.CurrentPark;
            if (currentPark == null || currentPark == ParkSettings.Emtpy)
                return null;

            string attachmentFolder = isThumbnail ? currentPark.ThumbnailsPath : currentPark.AttachmentsPath;
            string attachmentIdFolder = Path.Combine(attachmentFolder, attachmentId.ToString());
            string destFilePath = Path.Combine(attachmentIdFolder, filename);

            if (!IsInsideFolder(attachmentIdFolder, destFilePath))
                return null;

            if (!Directory.Exists(attachmentIdFolder))
            {
                Directory.CreateDirectory(attachmentIdFolder);
            }

            // FileMode.Create truncates any existing file, so the bytes replace an earlier copy;
            // Size is read back from disk afterwards.
            using (BinaryWriter bw = new BinaryWriter(File.Open(destFilePath, FileMode.Create)))
            {
                bw.Write(data);
                bw.Close();
                bw.Dispose();
            }

            CacheElement cacheElement = new CacheElement()
            {
                tempId = string.Empty,
                AttachmentId = attachmentId,
                LastAccess = DateTime.Now,
                FilePath = destFilePath,
                Size = new FileInfo(destFilePath).Length
            };
            //non cancello se ho sotto i  maxsize mb

            lock (Cache)
            {
                // Total and list change together under the lock, so eviction below sees a
                // consistent pair.
                cacheSize += cacheElement.Size;
                Cache.Add(cacheElement);

                Briteria.Logger.Logger.Default.Log("CACHE - size: " + cacheSize + ", max size: " + Briteria.Common.App.Global.MaxFileCacheSize);
             
                // cancello le entry più vecchie fino a che l'occupazione in memoria è inferiore al limite
                while (cacheSize > Briteria.Common.App.Global.MaxFileCacheSize)
                {
                    // Evicts the entry with the oldest LastAccess; example: limit 100, entries A
                    // (30 bytes, older) and B (50), adding C (40) gives 120, A is removed, 90
                    // stops the loop. Ties resolve to the first matching entry in list order.
                    CacheElement CacheTemp = Cache.Find(c1 => c1.LastAccess == Cache.Min(c2 => c2.LastAccess));

                    // cancella il file dalla cache solo se esiste
                    if (File.Exists(CacheTemp.FilePath))
                        File.Delete(CacheTemp.FilePath);

                    // The size is subtracted even when the file was already gone, so the total
                    // keeps matching the list.
                    cacheSize -= CacheTemp.Size;
                    Cache.Remove(CacheTemp);
                }
            }
          




            return destFilePath;
        }

      

        /// <summary>
        /// Returns true if a file was already inserted in the cache
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="filename"></param>
        /// <param name="isThumbnail"></param>
        /// <returns></returns>
        public bool IsAttachmentInCache(int attachmentId, string filename, bool isThumbnail)
        {
            ParkSettings currentPark = AppSettings.CurrentPark;
            if (currentPark == null || currentPark == ParkSettings.Emtpy)
                return false;

            // Same path building as AddInCache, so this answers for files written there.
            string attachmentFolder = isThumbnail ? currentPark.ThumbnailsPath : currentPark.AttachmentsPath;
            string attachmentIdFolder = Path.Combine(attachmentFolder, attachmentId.ToString());
            string targetPath = Path.Combine(attachmentIdFolder, filename);
            lock (Cache)
            {
                // True only when an entry has exactly this path string and the file still exists
                // on disk.
                if (Cache.Find(c => c.FilePath == targetPath).FilePath != null && File.Exists(targetPath))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Cerco un file in base al path e filename
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="fileName"></param>
        /// <param name="isThumbnail"></param>
        /// <returns></returns>
        public string ReadFromCache(int Id, string fileName, bool isThumbnail)
        {
            string filenamePATH;

            if (isThumbnail) {
                     // Built from the root and park fields; the lookup is an ordinal string match
                     // on FilePath, so entries stored under differently built paths are not found.
                     filenamePATH = Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName, Id.ToString(), fileName);
            } else {
                 filenamePATH = Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), Id.ToString(), fileName);
            }

            lock (Cache)
            {
                CacheElement cacheElement = Cache.Find(c => c.FilePath.Equals(filenamePATH));
                if (cacheElement.FilePath == null)
                {
                    return null;
                }
                    else
                {
                    if (File.Exists(filenamePATH))
                    {
                        // Removing and re-adding puts the refreshed entry at the end of the list
                        // with the newest LastAccess, so eviction reaches it last.
                        Cache.Remove(cacheElement);
                        cacheElement.LastAccess = DateTime.Now;
                        Cache.Add(cacheElement);
                        return filenamePATH;
                    }
                }
                }

            // Reached when the entry exists but its file is gone; the entry stays in the list.
            return null;
        }
        /// <summary>
        /// Cerco un file In base all'id
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="isThumbnail"></param>
        /// <returns></returns>
        public string ReadFromCache(int Id, bool isThumbnail)
        {

            string PathTemp;
            // Matching on the parent folder as well as the id keeps a thumbnail and a full-size
            // file with the same id apart.
            CacheElement cacheElement = Cache.Find(c => c.AttachmentId == Id && c.FilePath != null && Path.GetDirectoryName(c.FilePath) == (isThumbnail ? Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName, Id.ToString()) : Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), Id.ToString())));
            if (cacheElement.FilePath != null) {

                if (isThumbnail) {
                    // When the stored FilePath is rooted, Path.Combine returns it unchanged and
                    // the preceding segments are ignored.
                    PathTemp = Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), _ThumbnailFolderName, Id.ToString(), cacheElement.FilePath);
                } else {
                    PathTemp = Path.Combine(Path.Combine(_FileAttachmentCachePATH, _PARKNAME), Id.ToString(), cacheElement.FilePath);
                }

                if (File.Exists(PathTemp)) {
                    // Only the list update is locked; the Find above runs without the lock.
                    lock (Cache) {
                        Cache.Remove(cacheElement);
                        cacheElement.LastAccess = DateTime.Now;
                        Cache.Add(cacheElement);
                    }
                    return PathTemp;
                }
            }
                


            return null;
        }
        /// <summary>
        /// AddInCache, IsAttachmentInCache and both ReadFromCache overloads lock on this list
        /// object.
        /// </summary>
        private List<CacheElement> Cache = new List<CacheElement>();

        private static bool IsInsideFolder(string folder, string filePath)
        {
            // The appended separator stops "R\12" from matching "R\123\x"; GetFullPath resolves
            // ".." segments first, and the ordinal comparison is case-sensitive.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(filePath);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }

        /// <summary>
        /// Recurses into each subdirectory and then adds that subdirectory's files; files lying
        /// directly in rootFilePath are added only when it has no subdirectories.
        /// </summary>
        private void Initialize(String rootFilePath)
        {
            List<string> storageDirectories = null;

            if (Directory.Exists(rootFilePath))
                storageDirectories = Directory.GetDirectories(rootFilePath).ToList();

            if (storageDirectories != null && storageDirectories.Count > 0)
            {
                for (int i = 0; i < storageDirectories.Count; i++)
                {
                    Initialize(storageDirectories[i]);
                    List<string> filesDirectories = Directory.GetFiles(storageDirectories[i]).ToList();
                    if (filesDirectories != null)
                    {
                        for (int j = 0; j < filesDirectories.Count; j++)
                        {
                            CacheElement cacheElement = new CacheElement();
                            // The id is the name of the folder holding the file, splitting on '/',
                            // e.g. "R/P/42/a.jpg" gives 42; in this branch a parse failure is not
                            // caught and leaves the scan.
                            cacheElement.AttachmentId = Convert.ToInt32(filesDirectories[j].Split('/')[filesDirectories[j].Split('/').Length - 2]);
                            // Every rebuilt entry gets the scan time, so eviction order among them
                            // follows list order.
                            cacheElement.LastAccess = DateTime.Now;
                            cacheElement.FilePath = filesDirectories[j];
                            cacheElement.tempId = string.Empty;                            
                            cacheElement.Size = new FileInfo(filesDirectories[j]).Length;
                            // Skips a path already in the list, and counts its size only when it
                            // is added.
                            if(!Cache.Exists(Ca => Ca.FilePath == cacheElement.FilePath))
                            {
                            cacheSize += cacheElement.Size;
                            Cache.Add(cacheElement);
                            }
                        }
                    }
                }
                return;
            }
            else if (Directory.Exists(rootFilePath))
            {
                List<string> filesDirectories = Directory.GetFiles(rootFilePath).ToList();
                if (filesDirectories != null)
                {
                    for (int i= 0; i < filesDirectories.Count; i++){
                        // Per-file try: a folder name that does not parse as an int, or an
                        // unreadable file, skips just that file and the loop goes on.
                        try {
                            CacheElement cacheElement = new CacheElement();
                            cacheElement.AttachmentId = Convert.ToInt32(filesDirectories[i].Split('/')[filesDirectories[i].Split('/').Length - 2]);
                            cacheElement.LastAccess = DateTime.Now;
                            cacheElement.FilePath = filesDirectories[i];
                            cacheElement.tempId = string.Empty;
                            cacheElement.Size = new FileInfo(filesDirectories[i]).Length;
                            cacheSize += cacheElement.Size;
                            if (!Cache.Exists(Ca => Ca.FilePath == cacheElement.FilePath))
                                Cache.Add(cacheElement);
                        }
                        catch (Exception e){

                        }
                    }
                }
        }
    }
}
}
