/*
 * Holds two small shared data holders for the attachment pages. PreviousPage keeps the name of the
 * page the user came from in a static property, and the attachment adapter compares it with page
 * names to block adding files and to switch to history display. LocalAttachmentManager is a plain
 * record of one local attachment: its content type, path, optional step, order and attachment ids,
 * and its upload and deleted flags.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.DocumentFile.Provider;
using AndroidX.Fragment.App;
using Java.IO;
using Briteria.Common;
using static Briteria.Common.App;
using Briteria.Storage.Entities;
using Briteria.UIEntities.Enums;
using Briteria.UIEntities.Entities.Enum;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using Briteria.WebServiceBKGround;
using Xamarin.Essentials;
using static Android.Content.ClipData;
using static Android.Views.View;
using ActivityCompat = AndroidX.Core.App.ActivityCompat;


namespace Briteria.UserInterface.Pages
{
    static public class PreviousPage { 
        static public string MyPreviousPage { get; set; }
    }

    public class LocalAttachmentManager
    {
        public string path;
        public int? stepId;
        public int? _stepOder;
        public int? _attachmentId;
        public ConstContent type;
        public bool uploaded;
        public bool deleted;

        public LocalAttachmentManager(ConstContent _type,
            string _path,
            int? _stepId = null,
            int? stepOder = null,
            int? attachmentId = null,
            bool _uploaded = false)
        {
            path = _path;
            stepId = _stepId;
            _stepOder = stepOder;
            type = _type;
            _attachmentId = attachmentId;
            uploaded = _uploaded;
            // Every new record starts as not deleted; of the two flags, only uploaded can be set
            // at construction.
            deleted = false;
        }
    }
}
