/*
 * Fetches the full image for one entry of an image viewer in the background and shows it when it
 * arrives. TryExecute either starts the task or, while a fetch is running, cancels the server
 * request and stores the newest index and attachment id. RunInBackground fetches, drops a
 * cancelled result, writes the path into the shared URI list, and updates the viewer and counter
 * on the UI thread. It then keeps serving stored requests until none is left. The context must be
 * an ImageFullScreen, since every UI update goes through its RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Briteria.BusinessLogic;
using static Briteria.BusinessLogic.RepoManager;
using Briteria.UserInterface.Pages;
using Java.Lang;
using System.Linq;
using Android.Content;
using Android.App;
using Environment = System.Environment;
namespace Briteria.UserInterface.UserControls
{
    class DownloadFilesTask : AsyncTask<Integer, Integer, Long>
    {
        private TextView _ImageNumber;
        private IList<Android.Net.Uri> _ListImages;
        private UGen_ImageViewer _ImageV;
        private Context _ctx;
        private bool cancel;
        /// <summary>
        /// Holds the latest request that arrived while a fetch was running; a newer TryExecute
        /// overwrites it, so only the last one is served.
        /// </summary>
        int? unservicedIdx = null;
        int? unservicedImgId = null;

        public DownloadFilesTask(UGen_ImageViewer ImageV, Context ctx)
        {
            _ctx = ctx;
            if (ImageV != null) _ImageNumber = ImageV._ImageNumber;
            if (ImageV != null) _ListImages = ImageV._ListImages;
            _ImageV = ImageV;
        }

        public void TryExecute(int idx, Integer imgId)
        {
            // If a fetch is running, its server request is cancelled and cancel is set, so the
            // path that fetch returns is discarded instead of shown.
            cancel = false;
            if (GetStatus().Equals(Android.OS.AsyncTask.Status.Running))
            {
                ServiceInfoFromServerRepository.CancelRequest();
                cancel = true;
            }

            if (!GetStatus().Equals(Android.OS.AsyncTask.Status.Running)) Execute(new Integer(idx), imgId);
            else
            {
                unservicedIdx = idx;
                unservicedImgId = (int)imgId;
            }
        }

        protected override Java.Lang.Long RunInBackground(params Integer[] @params)
        {
            Java.Lang.Long result = new Java.Lang.Long(1);
            int _Index = (int)@params[0];
            int IdAttachment = (int)@params[1];

            // Example: index 2 in a list of 10 shows "3/10 Retrieving full image..."; the int sum
            // 2 + 1 is done before the string join.
            if (_ImageNumber != null && _ListImages != null)
            {
                ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageNumber.Text = _Index + 1 + @"/" + _ListImages.Count + " Retrieving full image...");
            }
            string imgPath = string.Empty;
            // .Result blocks this background thread until the attachment path arrives.
            imgPath = ActivityAttachmentRepository.GetAttachment(IdAttachment).Result;
            if (cancel)
            {
                imgPath = null;
                cancel = false;
            }


            if (!string.IsNullOrEmpty(imgPath))
            {
                // The list is shared with the viewer, so this entry's URI is replaced by the full
                // image's path.
                _ListImages[_Index] = Android.Net.Uri.Parse(imgPath);
            }

            if (_ImageV != null && !string.IsNullOrEmpty(imgPath))
            {
                ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageV.SetImageURI(Android.Net.Uri.Parse(imgPath)));
            }

            if (_ImageNumber != null && _ListImages != null)
            {
                ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageNumber.Text = _Index + 1 + @"/" + _ListImages.Count);
            }
            // The pending fields are copied and cleared before fetching, so a TryExecute during
            // this fetch queues again and the loop picks it up.
            while (unservicedIdx != null && unservicedImgId != null)
            {
                _Index = (int)unservicedIdx;
                IdAttachment = (int)unservicedImgId;
                unservicedIdx = null;
                unservicedImgId = null;
                if (_ImageNumber != null && _ListImages != null)
                {
                    ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageNumber.Text = _Index + 1 + @"/" + _ListImages.Count + " Retrieving full image...");
                }
                imgPath = string.Empty;
                imgPath = ActivityAttachmentRepository.GetAttachment(IdAttachment).Result;
                if (cancel)
                {
                    imgPath = null;
                    cancel = false;
                }


                if (!string.IsNullOrEmpty(imgPath))
                {
                    _ListImages[_Index] = Android.Net.Uri.Parse(imgPath);
                }

                if (_ImageV != null && !string.IsNullOrEmpty(imgPath))
                {
                    ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageV.SetImageURI(Android.Net.Uri.Parse(imgPath)));
                }

                if (_ImageNumber != null && _ListImages != null)
                {
                    ((ImageFullScreen)_ctx).RunOnUiThread(() => _ImageNumber.Text = _Index + 1 + @"/" + _ListImages.Count);
                }
            }
            // The result is always 1; callers learn of the image through the UI updates, not this
            // value.
            return result;
        }
    }
}
