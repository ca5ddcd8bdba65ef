using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Opengl;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.IO;
using Java.Lang;
using Java.Util.Zip;
using Briteria.Resources.DataStore;
using Briteria.Resources.UserControls;
using Briteria.UserInterface.Resources.Utils;
using Briteria.UserInterface.Resources.pages;
using Briteria.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Briteria.Resources.Pages
{
    class DirectoryListAdapter : BaseAdapter
    {
        Context _Context;
        List<ItemFile> FolderList;
        public NavigationInFolder callingObject;
        int ImageViewerNumber;
        List<string> ImagesList;
        string _label;

        public DirectoryListAdapter(Context context, string root, string label)
        {
            this._Context = context;
            this.FolderList = new List<ItemFile>();
            ImageViewerNumber = 0;
            ImagesList = new List<string>();
            this._label = label;

            if (new Java.IO.File(root).List() != null)
            {
                foreach (var item in new Java.IO.File(root).List())
                {
                    var f = new Java.IO.File(root + "/" + item);
                    if (!f.IsDirectory || (f.IsDirectory && f.List().Length != 0))
                    {
                        var itemFile = new ItemFile();
                        itemFile.FilePath = root + "/" + item;
                        if (!item.Contains("."))
                        {
                            itemFile.FileName = item;
                            itemFile.FileExtension = string.Empty;
                        }
                        else
                        {
                            itemFile.FileName = item.Split('.').First();
                            itemFile.FileExtension = item.Split('.').Last().ToLower();
                        }
                        FolderList.Add(itemFile);
                    }
                }
                FolderList = FolderList.OrderBy(ItemList => ItemList.FileName).OrderBy(ItemList => ItemList.FileExtension).ToList();
                foreach (var item in FolderList)
                {
                    switch (item.FileExtension)
                    {
                        case "bmp":
                        case "gif":
                        case "png":
                        case "jpg":
                            {
                                item.ImagePosition = ImageViewerNumber++;
                                if (!ImagesList.Contains("file://" + item.FilePath))
                                {
                                    ImagesList.Add(item.FilePath);
                                }
                                break;
                            }
                        default:
                            {
                                item.ImagePosition = null;
                                break;
                            }
                    }
                }
            }
        }

        class ItemFile
        {
            public string FilePath { get; set; }
            public string FileName { get; set; }
            public string FileExtension { get; set; }
            public int? ImagePosition { get; set; }
        }

        public override int Count
        {
            get { return FolderList.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return FolderList[position].FilePath;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;

            if (convertView == null)
            {
                if (FolderList[position].FileExtension == string.Empty)
                {
                    view = OpenFolder(view, parent);
                }
                else
                {
                    view = OpenFile(view, parent).Result;
                }
            }
            else
                view = convertView;

            if (view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL) != null)
                view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag = position;
            else
                view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag = position;

            if (FolderList[position].FileExtension == string.Empty)
            {
                if (view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL) == null)
                {
                    view.Dispose();
                    view = OpenFolder(view, parent);
                    view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag = position;
                }

                view.FindViewById<TextView>(Resource.Id.Folder_Name).Text = FolderList[position].FileName;
            }
            else
            {
                if (view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL) == null)
                {
                    view.Dispose();
                    view = OpenFile(view, parent).Result;
                    view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag = position;
                }

                var fileExtension = FolderList[position].FileExtension;
                switch (fileExtension)
                {
                    case "avi":
                    case "mp4":
                        {
                            Bitmap bitmapVideo = ThumbnailUtils.CreateVideoThumbnail(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath, ThumbnailKind.MicroKind);
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageBitmap(bitmapVideo);
                            break;
                        }
                    case "bmp":
                    case "gif":
                    case "png":
                    case "jpg":
                        {

                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.image);

                            break;
                        }
                    case "pdf":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.files_pdf);
                            break;
                        }
                    case "doc":
                    case "docx":
                    case "txt":
                        {

                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_doc);

                            break;
                        }
                    case "xls":
                    case "xlsx":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_xls);
                            break;
                        }
                    case "dwg":
                    case "dxf":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_dwg);
                            break;
                        }
                    case "htm":
                    case "html":
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.file_html);
                            break;
                        }
                    default:
                        {
                            view.FindViewById<ImageView>(Resource.Id.FileRowItem_FileExtensionImage).SetImageResource(Resource.Drawable.ic_file_gray_24dp);
                            break;
                        }
                }
                view.FindViewById<TextView>(Resource.Id.FileRowItem_FullFileName).Text = FolderList[position].FileName;

            }
            return view;
        }

        View OpenFolder(View view, ViewGroup parent)
        {
            view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.NavigationInFolder_Folder, parent, false);
            view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Click += (s, arg) =>
            {
                Intent intent = new Intent(_Context as Activity, typeof(NavigationInFolder));
                intent.PutStringArrayListExtra("NavigationInFolderPath", (_Context as Activity).Intent.GetStringArrayListExtra("NavigationInFolderPath").ToList());
                intent.PutExtra("PreviousPage", "ActivitiesPending");
                intent.PutExtra("NavigationInFolder_Position", FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag].FilePath);
                intent.PutExtra("NavigationInFolder_Label", System.IO.Path.Combine(_label, FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.NavigationInFolder_Folder_RL).Tag].FilePath.Split(System.IO.Path.DirectorySeparatorChar).LastOrDefault()));
                (_Context as Activity).StartActivityForResult(intent, 0);
                (_Context as Activity).OverridePendingTransition(Resource.Animation.Right_In, Resource.Animation.Left_Out);
            };

            return view;
        }

        async Task<View> OpenFile(View view, ViewGroup parent)
        {
            view = ((LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.FileRowItem, parent, false);
            view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Click += async (s, arg) =>
            {
                var fileExtension = FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FileExtension.ToLower();

                switch (fileExtension)
                {
                    case "avi":
                    case "mp4":
                    case "mp3":
                        {
                            OpenAVI(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "bmp":
                    case "gif":
                    case "png":
                    case "jpg":
                        {
                            OpenImage(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath, (int)FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].ImagePosition);
                            break;
                        }
                    case "pdf":
                        {
                            OpenPDF(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "doc":
                    case "docx":
                        {
                            OpenDOC(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "xls":
                    case "xlsx":
                    case "xlsm":
                        {
                            OpenXLS(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "dwg":
                    case "dxf":
                        {
                            OpenDWG(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }
                    case "htm":
                    case "html":
                        {
                            OpenHTML(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            break;
                        }

                    default:
                        {
                            var resultDecrypt = await DecryptFile(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FilePath);
                            if (resultDecrypt == false)
                                return;
                            var intent = new Intent();
                            intent.SetAction(Intent.ActionView);
                            intent.SetDataAndType(Android.Net.Uri.Parse("file://" + (_Context as NavigationInFolder).fullFileUri), Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(FolderList[(int)view.FindViewById<RelativeLayout>(Resource.Id.FileRowItem_RL).Tag].FileExtension));
                            (_Context as Activity).StartActivity(intent);
                            break;
                        }
                }
            };
            return view;
        }

        async void OpenAVI(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenAVI(fileUri, _Context);

        }

        void OpenImage(string fileUri, int numberOfImage)
        {
            FileManager.OpenImage(fileUri, numberOfImage, ImagesList, _Context);
        }

        async void OpenDOC(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenDOC((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        async void OpenXLS(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenXLS((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        async void OpenPDF(string fileUri)
        {
            if (!System.IO.File.Exists(fileUri))
                return;

            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenPDF((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        async Task<bool> DecryptFile(string sourceFile)
        {
            try
            {
                var fileInfo = new FileInfo(sourceFile);
                AndroidEncryption decrypt = new AndroidEncryption();

                (_Context as NavigationInFolder).tempPath = System.IO.Path.Combine(RRConstants.ServiceFileRootFolderPath, "." + Guid.NewGuid());
                string fileName = Guid.NewGuid().ToString();

                if (!Directory.Exists((_Context as NavigationInFolder).tempPath))
                {
                    Directory.CreateDirectory((_Context as NavigationInFolder).tempPath);
                }

                if (fileInfo.Length < 10485760)
                {
                    var d = await callingObject.UILockManager.Execute(decrypt.DecryptFile(sourceFile));
                    (_Context as NavigationInFolder).fullFileUri = System.IO.Path.Combine((_Context as NavigationInFolder).tempPath, fileName+ ".opr");
                    System.IO.File.WriteAllBytes((_Context as NavigationInFolder).fullFileUri, d);
                }
                else
                {
                    (_Context as NavigationInFolder).fullFileUri = System.IO.Path.Combine((_Context as NavigationInFolder).tempPath, fileName + ".opr");
                    await callingObject.UILockManager.Execute(decrypt.DecryptBigFile(sourceFile, (_Context as NavigationInFolder).fullFileUri));
                }
            }
            catch (System.Exception e)
            {
                Logger.Logger.logger.log(e.Message + e.StackTrace, Logger.LogType.Error);
                return false;
            }

            return true;


        }

        async void OpenDWG(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenDWG((_Context as NavigationInFolder).fullFileUri, _Context);
        }

        async void OpenHTML(string fileUri)
        {
            if (await DecryptFile(fileUri) == false)
                return;

            FileManager.OpenHTML((_Context as NavigationInFolder).fullFileUri, _Context);
        }
    }
}
