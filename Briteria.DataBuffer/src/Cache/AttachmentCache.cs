/*
 * Keeps a size-limited disk cache of attachment files and thumbnails, with an in-memory list of
 * entries that records each file's full path, size and last access time. InitAttachmentCache must
 * run first: it stores the root folder, thumbnail folder name and byte limit, and on first use
 * rebuilds the list by scanning folders already on disk. Files enter through AddInCache (bytes
 * from memory) or AddInCacheFromLocal (copy of a local file). Both evict the least recently
 * accessed entries until the running total fits the limit. Reads refresh an entry's access time,
 * and RenameLocalFileCache moves a locally added file under its final numeric Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Briteria.UIEntities.Entities;
using Logger;

namespace Briteria.DataBuffer.Cache
{
    /// <summary>
    /// Class for manipulate the cache of attachments
    /// </summary>
    public class AttachmentCache
    {
        /// <summary>
        /// One cached file. Entries from AddInCache or the disk scan have Id set and tempId empty.
        /// Entries from AddInCacheFromLocal have Id null and tempId holding the id text until
        /// RenameLocalFileCache replaces them.
        /// </summary>
        public struct CacheElement
        {
            public int? Id;
            /// <summary>
            /// Matched by RenameLocalFileCache on the integer before the first '-', so it must
            /// parse as an int whenever it is not empty.
            /// </summary>
            public string tempId;
            /// <summary>
            /// Full path of the file on disk, and the key used by lookups; a null value marks the
            /// default struct that List.Find returns when nothing matches.
            /// </summary>
            public string fileName;
            public DateTime LastAccess;
            public long size;
        }

        /// <summary>
        /// Cache data structure
        /// </summary>
        private List<CacheElement> Cache = new List<CacheElement>();
        /// <summary>
        /// Sum of the size of every entry in Cache, in bytes; changed only together with Cache and
        /// compared against _MaxCacheSizeForAttachment.
        /// </summary>
        private long cacheSize;
        private string _FileAttachmentCachePATH;
        private string _ThumbnailFolderName;
        /// <summary>
        /// Byte limit for cacheSize; zero makes both add methods return null without writing
        /// anything.
        /// </summary>
        private int _MaxCacheSizeForAttachment;

        /// <summary>
        /// Inits the attachment cache.
        /// </summary>
        /// <param name="FileAttachmentCachePATH"> File attachment cache path.</param>
        /// <param name="ThumbnailFolderName">Thumbnail folder name.</param>
        /// <param name="MaxCacheSizeForAttachment"> Max cache size for att.</param>
        public void InitAttachmentCache(string FileAttachmentCachePATH,string ThumbnailFolderName,int MaxCacheSizeForAttachment)
        {
            _FileAttachmentCachePATH = FileAttachmentCachePATH;
            _ThumbnailFolderName = ThumbnailFolderName;
            _MaxCacheSizeForAttachment = MaxCacheSizeForAttachment;

            // Rescans the disk only while the list is empty, so calling this again just replaces
            // the settings and keeps existing entries.
            if (Cache.Count == 0)
            {
                Initialize(_FileAttachmentCachePATH);
            }
        }

        public string AddInCacheFromLocal(int AttachmentId, string fileName, bool isThumbnail, string	SourceFilePath){
            
            int Id = AttachmentId;

            // Without settings from InitAttachmentCache no path can be built, so the method
            // returns null before touching the disk.
            if (_FileAttachmentCachePATH == null || _ThumbnailFolderName == null || _MaxCacheSizeForAttachment == 0)
            {
                return null;
            }
            
            // The folder is root/Id or root/thumbnailFolder/Id, so each attachment's files share
            // one folder named after its Id.
            var foldPath = isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString()) : Path.Combine(_FileAttachmentCachePATH, Id.ToString());

            if (!Directory.Exists(foldPath))
            {
                Directory.CreateDirectory(foldPath);
            }

            var path = isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString(), fileName) : Path.Combine(_FileAttachmentCachePATH, Id.ToString(), fileName);
            
			// File.Copy without an overwrite flag throws IOException if the destination already
			// exists.
			System.IO.File.Copy(SourceFilePath,path);

            CacheElement e = new CacheElement();

            // The Id goes only into tempId, with Id null, so RenameLocalFileCache can later find
            // this entry by that value.
            e.tempId = Id.ToString();
            e.Id = null;
            e.LastAccess = DateTime.Now;
            e.fileName = path;
			e.size = new FileInfo(path).Length;
            lock (Cache)
            {
                cacheSize += e.size;

                Cache.Add(e);

                // Eviction example: with a limit of 1000, cacheSize 900 and a new 300-byte file
                // the total is 1200, so the oldest entry (say 250 bytes) is removed, leaving 950,
                // and the loop stops.
                while (cacheSize > _MaxCacheSizeForAttachment)
                {
                    // Picks the first entry whose LastAccess equals the smallest LastAccess in the
                    // list, which is the least recently used entry.
                    CacheElement x = Cache.Find(c1 => c1.LastAccess == Cache.Min(c2 => c2.LastAccess));
                    if (System.IO.File.Exists(x.fileName))
                    {
                        System.IO.File.Delete(x.fileName);
                    }

                    // Removes the last '/' segment to get the file's folder, so for "/c/7/a.png"
                    // this yields "/c/7/".
                    var folderpath = x.fileName.Replace(x.fileName.Split('/').Last(), string.Empty);

                    if (Directory.Exists(folderpath))
                    {
                        // Directory.Delete without the recursive flag succeeds only on an empty
                        // folder, and it throws IOException if other files remain.
                        Directory.Delete(folderpath);
                    }
                    cacheSize -= x.size;
                    Cache.Remove(x);
                }
            }

            return path;
        }

        public void RenameLocalFileCache(int Id, int ActivityId, string fileName, bool isThumbnail)
        {
            // Moves the first entry whose tempId begins with ActivityId into the folder for Id,
            // and renames the file on the way. For example, an entry from AddInCacheFromLocal(17,
            // ...) matches ActivityId 17 and moves from root/17/old to root/Id/fileName. Entries
            // with an empty tempId are skipped.
            foreach(CacheElement c in Cache){
                if(c.tempId != string.Empty && Convert.ToInt32(c.tempId.Split('-')[0]) == ActivityId){
                    
                    CacheElement e = new CacheElement();
                    e.Id = Id;
                    e.LastAccess = DateTime.Now;
                    e.tempId = string.Empty;
                    var tempPath = isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString()) : Path.Combine(_FileAttachmentCachePATH, Id.ToString());

                    e.fileName = Path.Combine(tempPath, fileName);
                    e.size = c.size;

                    Directory.CreateDirectory(tempPath);
                    // Copy, then delete the source file and its folder. Directory.Delete needs
                    // that folder to be empty, or it throws.
                    System.IO.File.Copy(c.fileName, e.fileName);
                    System.IO.File.Delete(c.fileName);
                    System.IO.Directory.Delete(Path.GetDirectoryName(c.fileName));

                    // The list holds structs, so the entry is replaced rather than edited. The
                    // break right after is needed because changing the list during foreach would
                    // make the next iteration throw.
                    Cache.Add(e);
                    Cache.Remove(c); 
                    break;
                }
            }
        }

        /// <summary>
        /// Adds in cache.
        /// With a Id, file name, size and the binary of the image.
        /// </summary>
        /// <returns> The file path in cache or null if it is incorrectly.</returns>
        /// <param name="Id"> identifier for the attachment.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="size">Size.</param>
        /// <param name="isThumbnail">If set to <c>file</c> the file is a thumbnail.</param>
        /// <param name="fileDat">File dat.</param>
        public string AddInCache(int Id, string fileName, int size, bool isThumbnail, byte[] fileDat)
        {
            
            if (_FileAttachmentCachePATH == null || _ThumbnailFolderName == null || _MaxCacheSizeForAttachment == 0)
            {
                return null;
            }

            var foldPath = isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString()) : Path.Combine(_FileAttachmentCachePATH, Id.ToString());

            if (!Directory.Exists(foldPath))
            {
                Directory.CreateDirectory(foldPath);
            }

            var path = isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString(), fileName) : Path.Combine(_FileAttachmentCachePATH, Id.ToString(), fileName);
			// FileMode.Create overwrites an existing file with the same path. The stored size
			// comes from the written file, not from the size argument.
			BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Create));

			bw.Write(fileDat);
			bw.Close();
            bw.Dispose();

            CacheElement e = new CacheElement();

			e.tempId = string.Empty;
            e.Id = Id;
            e.LastAccess = DateTime.Now;
            e.fileName = path;
			e.size = new FileInfo(path).Length;
			lock (Cache)
			{
                cacheSize += e.size;
				Cache.Add(e);
                Logger.logger.log("CACHE - size " + cacheSize + " max size _MaxCacheSizeForAttachment", LogType.DEBUG);

				while (cacheSize > _MaxCacheSizeForAttachment)
				{
					// Same least-recently-used eviction as in AddInCacheFromLocal, but only the
					// file is deleted; its folder is left in place.
					CacheElement x = Cache.Find(c1 => c1.LastAccess == Cache.Min(c2 => c2.LastAccess));
					if (System.IO.File.Exists(x.fileName))
					{
						System.IO.File.Delete(x.fileName);
					}
					cacheSize -= x.size;
					Cache.Remove(x);
				}
			}

			return path;
        }

        /// <summary>
        /// Determines if is attachment in cache the specified attachment.
        /// </summary>
        /// <returns><c>true</c> if is attachment in cache the specified attachment; otherwise, <c>false</c>.</returns>
        /// <param name="attachment">Attachment.</param>
        /// <param name="isThumbnail">If set to <c>true</c> is thumbnail.</param>
        public bool IsAttachmentInCache(int Id, string fileName, bool isThumbnail)
        {
            string filenamePATH;
            if (isThumbnail)
            {
                filenamePATH = Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString(), fileName);
            }
            else
            {
                filenamePATH = Path.Combine(_FileAttachmentCachePATH, Id.ToString(), fileName);
            }

            lock (Cache)
            {
                // Find returns a default struct with a null fileName when nothing matches, so the
                // file must be both listed and present on disk.
                var item = Cache.Find(c => c.fileName == filenamePATH);

                if (item.fileName != null && System.IO.File.Exists(filenamePATH))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads from cache the specified attachment.
        /// </summary>
        /// <returns>The full file path on success;otherwise,null.</returns>
        /// <param name="attachment">Attachment whose content we want to get.</param>
        /// <param name="isThumbnail">If set to <c>true</c> is thumbnail.</param>
        public string ReadFromCache(int Id, string fileName, bool isThumbnail)
        {
            string filenamePATH;
            if (isThumbnail)
            {
				filenamePATH = Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName , Id.ToString(), fileName);
            }
            else
            {
                filenamePATH = Path.Combine(_FileAttachmentCachePATH, Id.ToString(), fileName);
            }

            lock (Cache)
            {

                // Needs InitAttachmentCache first: Path.Combine throws ArgumentNullException if
                // the root or thumbnail folder name is still null.
                CacheElement y = Cache.Find(c => c.fileName.Equals(filenamePATH));
                if (y.fileName == null)
                {
                    return null;
                }
                if (System.IO.File.Exists(filenamePATH))
                {
                    // Find returned a copy of the struct, so changing LastAccess on it alone would
                    // not affect eviction. The old entry is removed by value equality and the
                    // updated copy is added back.
                    Cache.Remove(y);
                    y.LastAccess = DateTime.Now;
                    Cache.Add(y);

                    return filenamePATH;
                }

            }
            
            return null;
        }

        /// <summary>
        /// Reads from cache the specified attachment.
        /// </summary>
        /// <returns>The full file path on success;otherwise,null.</returns>
        /// <param name="attachment">Attachment whose content we want to get.</param>
        /// <param name="isThumbnail">If set to <c>true</c> is thumbnail.</param>
        public string ReadFromCache(int Id, bool isThumbnail)
        {
            string dirAndFilePath;
            // Matches on Id and on the entry's folder being the thumbnail or normal folder for
            // that Id, because both kinds can share an Id. Entries from AddInCacheFromLocal have a
            // null Id and never match.
            var cacheItem = Cache.Find(c => c.Id == Id && c.fileName != null && Path.GetDirectoryName(c.fileName) == (isThumbnail ? Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString()) : Path.Combine(_FileAttachmentCachePATH, Id.ToString())));
            
            if (cacheItem.fileName != null)
            {
                if (isThumbnail)
                {
                    // Stored fileName values built from a rooted cache path are absolute, and
                    // Path.Combine returns a rooted last argument unchanged. In that case
                    // dirAndFilePath equals the stored path.
                    dirAndFilePath = Path.Combine(_FileAttachmentCachePATH, _ThumbnailFolderName, Id.ToString(), cacheItem.fileName);
                }
                else
                {
                    dirAndFilePath = Path.Combine(_FileAttachmentCachePATH, Id.ToString(), cacheItem.fileName);
                }

                if (System.IO.File.Exists(dirAndFilePath))
                {
                    lock (Cache)
                    {
                        // Same copy-update-replace step as the other ReadFromCache, which moves
                        // the entry to the newest end of the access order.
                        Cache.Remove(cacheItem);
                        cacheItem.LastAccess = DateTime.Now;

                        Cache.Add(cacheItem);
                    }
                    return dirAndFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Initialize the informacion of the elements present in root file path.
        /// </summary>
        /// <param name="rootFilePath">Root file path.</param>
        private void Initialize(string rootFilePath)
        {

			List<string> items = null;
			// A missing root leaves items null and skips both branches, so nothing is loaded.
			if (Directory.Exists(rootFilePath))
			{
				items = Directory.GetDirectories(rootFilePath).ToList();
			}

            if (items != null && items.Count > 0)
            {
                for (int x = 0; x < items.Count; x++)
                {
                    // Recursion loads files in deeper folders first. For root/thumbs/42/a.png, the
                    // call on root/thumbs reaches 42 through its own loop, and the Id comes from
                    // the segment before the file name.
                    Initialize(items[x]);

					// Files directly inside each subfolder are read again here, even if the
					// recursive call already loaded them. The Exists check below keeps them from
					// being counted twice.
					List<string> subFiles = Directory.GetFiles(items[x]).ToList();

					if (subFiles != null)
					{
						for (int y = 0; y < subFiles.Count; y++)
						{
							CacheElement auxC = new CacheElement();

							// Id is the second-to-last '/' segment. For "/c/42/a.png" this gives
							// "42"; a non-numeric folder name throws FormatException here, because
							// this branch has no try.
							auxC.Id = Convert.ToInt32(subFiles[y].Split('/')[(subFiles[y].Split('/').Length - 2)]);
							// Files found on disk get the scan time as LastAccess, so their order
							// for eviction matches scan order.
							auxC.LastAccess = DateTime.Now;
							auxC.fileName = subFiles[y];
							auxC.tempId = string.Empty;
							auxC.size = new FileInfo(subFiles[y]).Length;
                            if (!Cache.Exists(Ca => Ca.fileName == auxC.fileName))
                            {
							    cacheSize += auxC.size;
							    Cache.Add(auxC);
                            }
						}
					}
                }
            }
			else if (Directory.Exists(rootFilePath))
			{
				List<string> files = Directory.GetFiles(rootFilePath).ToList();
				if (files != null)
				{
                    for (int x = 0; x < files.Count; x++)
					{
                        try
                        {
                            CacheElement auxC = new CacheElement();
                            auxC.Id = Convert.ToInt32(files[x].Split('/')[(files[x].Split('/').Length - 2)]);
                            auxC.LastAccess = DateTime.Now;
                            auxC.fileName = files[x];
                            auxC.tempId = string.Empty;
                            auxC.size = new FileInfo(files[x]).Length;
                            if (!Cache.Exists(Ca => Ca.fileName == auxC.fileName))
                            {
                                cacheSize += auxC.size;
                                Cache.Add(auxC);
                            }
                        }
                        catch (Exception) {}
                        
					}
				}
			}

        }
    }
}
