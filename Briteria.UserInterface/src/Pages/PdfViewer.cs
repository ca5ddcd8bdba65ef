/*
 * Shows a PDF attachment in an embedded viewer, or hands it to an external app when the document's
 * permissions are not the default. Edits saved from the viewer's toolbar, or confirmed when
 * leaving, are written to a new revision file; leaving then inserts that file into the database as
 * a new attachment record. The record's id is returned to the caller through the result intent.
 * PrepareTemporaryFile must run before any write, because it loads the original record and fixes
 * the target path that the save handlers and AddNewAttachment share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using SQLite;

using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.SfPdfViewer.Android;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Pdf viewer", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class PdfViewer : UActivity
    {
        public const int PdfViewerResultCode = 70;
        public const int PdfViewerIntentResultCode = 80;
        /// <summary>
        /// Keys of the result extras: whether a new attachment was created, and that attachment's
        /// id.
        /// </summary>
        public const string NewAttachmentRequest = "new_attachment";
        public const string NewAttachmentId = "new_attachment_id";

        private SfPdfViewer _pdfViewerControl;
        /// <summary>
        /// Set by PrepareTemporaryFile; AddNewAttachment copies the content and owner ids from this
        /// record.
        /// </summary>
        private DB_Attachment _originalAttachment;
        private AttachmentDbRepo _attDbRepo;
        /// <summary>
        /// Holds the incremented revision number and the revision type, which decides which owner
        /// id the new record inherits.
        /// </summary>
        private FileManager.MaxRevision _maxRevision;
        private int _id;
        /// <summary>
        /// Set once a toolbar save has written the revision file, so leaving without further edits
        /// still inserts the attachment.
        /// </summary>
        private bool _saveAsNewAttachment;
        private bool _initialized;
        /// <summary>
        /// Mirrors the viewer's CanUndo flag; it is cleared again when every edit is undone or
        /// after a toolbar save.
        /// </summary>
        private bool _modified;
        private bool _readOnly;

        private string _temporaryFileName, _tempPath, _attachmentPath, _newFileName, _newPath;
        private long _newFileLength;

        protected override int TopLayoutResourceId() => 0;

        /// <summary>
        /// Picks one of three ways to leave: read-only closes as Canceled, unsaved edits prompt
        /// Save/Quit/Cancel, and otherwise it returns Ok with the new attachment only if a toolbar
        /// save happened.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            if (_readOnly)
            {
                Intent r = new Intent();
                r.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
                r.PutExtra("Transition", (int)GuiHelper.TransitionsEnum.SlideRight);
                r.PutExtra(NewAttachmentRequest, false);
                SetResult(Result.Canceled, r);
                // OnCreate lets the screen rotate freely, so portrait is restored before returning
                // to the caller.
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                Finish();
                return;
            }

            if(_modified)
            {
                // The cancel button gets no click handler, so choosing it keeps the viewer open
                // with the edits intact.
                Button neutralButton = new Button(this) { Text = AppResources.ButtonGeneric_cancel };
                Button yesButton = new Button(this) { Text = AppResources.ButtonGeneric_save };
                Button noButton = new Button(this) { Text = AppResources.ButtonGeneric_quit };

                new UAlertDialog(
                    this,
                    Resource.Drawable.question,
                    AppResources.Msg_Generic_confirmation,
                    AppResources.Msg_PdfViewer_confirm_ignore_save_pdf_modification,
                    noButton, neutralButton, yesButton, false);

                yesButton.Click += (o, e) =>
                {
                    Intent r = new Intent();
                    r.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
                    r.PutExtra("Transition", (int)GuiHelper.TransitionsEnum.SlideRight);

                    // Save from the dialog bypasses DocumentSaveInitiated, so the target path and
                    // revision must be prepared here as well.
                    PrepareTemporaryFile();
                    Stream stream = _pdfViewerControl.SaveDocument();
                    if (stream.CanSeek)
                    {
                        // CopyTo reads from the current position; if the stream were left at its
                        // end, an empty file would be written.
                        stream.Position = 0;
                    }
                    using (var fs = new FileStream(_newPath, FileMode.Create, FileAccess.Write))
                    {
                        stream.CopyTo(fs);
                        fs.Flush();
                        // The length is recorded because AddNewAttachment stores it as the
                        // record's file size.
                        _newFileLength = fs.Length;
                    }
                    stream.Flush();
                    stream.Close();

                    DB_Attachment attachment = null;
                    attachment = AddNewAttachment();

                    if (attachment != null)
                    {
                        r.PutExtra(NewAttachmentRequest, true);
                        r.PutExtra(NewAttachmentId, attachment.Id);
                    }

                    SetResult(Result.Ok, r);
                    Finish();
                };

                noButton.Click += (o, e) =>
                {
                    Intent r = new Intent();
                    r.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
                    r.PutExtra("Transition", (int)GuiHelper.TransitionsEnum.SlideRight);
                    r.PutExtra(NewAttachmentRequest, false);
                    SetResult(Android.App.Result.Canceled, r);
                    Finish();
                    return;
                };
                return;
            }

            Intent intent = new Intent();
            intent.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
            intent.PutExtra("Transition", (int)GuiHelper.TransitionsEnum.SlideRight);
            // A toolbar save has already written the file to _newPath, so only the database record
            // is still missing.
            if (_saveAsNewAttachment)
            {
                DB_Attachment attachment = AddNewAttachment();
                if (attachment != null)
                {
                    intent.PutExtra(NewAttachmentRequest, true);
                    intent.PutExtra(NewAttachmentId, attachment.Id);
                }
                SetResult(Result.Ok, intent);
            }
            else
            {
                intent.PutExtra(NewAttachmentRequest, false);
                SetResult(Result.Canceled, intent);
            }
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            Finish();
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.pdf_viewer);
            _pdfViewerControl = FindViewById<SfPdfViewer>(Resource.Id.pdfViewerControl);
            RequestedOrientation = Android.Content.PM.ScreenOrientation.User;

            _attachmentPath = Intent.GetStringExtra("attachment_path");
            // -10000 marks an absent id; PrepareTemporaryFile looks this id up later and throws if
            // no record matches.
            _id = Intent.GetIntExtra("attachment_Id", -10000);
            _readOnly = Intent.GetBooleanExtra("attachment_readonly", false);

            if (string.IsNullOrEmpty(_attachmentPath))
            {
                Logger.Logger.Default.Log("Request open PDF file 'NULL'.", LogType.Error);
                AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
                alertDiag.SetTitle(AppResources.Msg_Generic_error);
                alertDiag.SetMessage(AppResources.Msg_Attachment_local_missing);
                alertDiag.SetCancelable(false);
                alertDiag.SetNegativeButton(AppResources.ButtonGeneric_cancel, (v, y) =>
                {
                    Finish();
                    return;
                });
                alertDiag.Create().Show();
                return;
            }

            string fileName = Path.GetFileName(_attachmentPath);

            Logger.Logger.Default.Log("Request open PDF file '" + fileName + "'.", LogType.Info);

            Stream stream = null;

            try
            {
                // Opened read-write; the same stream is used first for the permission check and
                // then for loading into the viewer.
                stream = new FileStream(_attachmentPath, FileMode.Open, FileAccess.ReadWrite);

                // Only documents whose permission flags equal Default are edited in place; any
                // other value, such as password protection, sends the file to an external app.
                if(GetPdfPermissionFlag(stream) == PdfPermissionsFlags.Default)
                {
                    OpenPdfInternal(stream);
                }
                else
                {
                    Logger.Logger.Default.Log("File '" + fileName + "' is protected by password.", LogType.Info);
                    OpenPdfByIntent(fileName);
                }
            }
            catch(Exception ex)
            {
                stream?.Close();

                Logger.Logger.Default.Log(ex);
                AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
                alertDiag.SetTitle(AppResources.Msg_Generic_error);
                alertDiag.SetMessage(AppResources.PdfViewer_invalid_pdf_file);
                alertDiag.SetCancelable(false);
                alertDiag.SetNegativeButton(AppResources.ButtonGeneric_cancel, (v, y) =>
                {
                    Finish();
                    return;
                });
                alertDiag.Create().Show();
            }
        }

        private void OpenPdfByIntent(string filename)
        {
            AlertDialog.Builder alertDiag = new AlertDialog.Builder(this);
            alertDiag.SetCancelable(false);
            alertDiag.SetTitle(AppResources.PdfViewer_file_is_protected_title);
            alertDiag.SetMessage(AppResources.PdfViewer_file_is_protected_message);
            alertDiag.SetPositiveButton(AppResources.ButtonGeneric_ok, (c, ev) =>
                {
                    Logger.Logger.Default.Log("Try to open file '" + filename + "' by intent", LogType.Info);
                    // The external app's result arrives in OnActivityResult under
                    // PdfViewerIntentResultCode, which then closes this activity.
                    FileManager.OpenPDFAsIntent(_attachmentPath, this, PdfViewerIntentResultCode);
                });
            alertDiag.SetNegativeButton(AppResources.ButtonGeneric_cancel, (v, y) =>
            {
                Finish();
                return;
            });
            alertDiag.Create().Show();
        }

        /// <summary>
        /// Parses the stream with Syncfusion's loaded-document type just to read its security
        /// permissions; the parsed document is disposed before returning.
        /// </summary>
        private PdfPermissionsFlags GetPdfPermissionFlag(Stream docStream)
        {
            using (PdfLoadedDocument document = new PdfLoadedDocument(docStream))
            {
                Logger.Logger.Default.Log($"PDF file permissions {document.Security.Permissions}.", LogType.Info);
                return document.Security.Permissions;
            }
        }

        private void OpenPdfInternal(Stream docStream)
        {
            _pdfViewerControl.LoadDocument(docStream);
            // These two subscriptions drive the save flow: toolbar saves write the revision file,
            // and undo-state changes keep _modified current.
            _pdfViewerControl.DocumentSaveInitiated += PdfViewerControl_DocumentSaveInitiated;
            _pdfViewerControl.CanUndoModified += _pdfViewerControl_CanUndoModified;
            _pdfViewerControl.PreserveSignaturePadOrientation = true;

            if(_readOnly)
            {
                // Read-only mode turns off annotation, saving and the toolbar, so neither save
                // handler can run.
                _pdfViewerControl.AnnotationMode = AnnotationMode.None;
                _pdfViewerControl.SaveEnabled = false;
                _pdfViewerControl.Toolbar.Enabled = false;
            }
        }

        public override bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            // Back with pending edits goes to OnBack so the save prompt appears; returning false
            // stops the base class from also handling the key.
            if (keyCode == Android.Views.Keycode.Back && _modified)
            {
                OnBack();
                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }

        void _pdfViewerControl_CanUndoModified(object sender, CanUndoModifiedEventArgs e)
        {
            _modified = e.CanUndo;
        }

        /// <summary>
        /// Runs when the user saves from the viewer's toolbar, and writes the edited document to
        /// the revision file instead of the original.
        /// </summary>
        void PdfViewerControl_DocumentSaveInitiated(object sender, DocumentSaveInitiatedEventArgs args)
        {
            if(_readOnly)
            {
                return;
            }

            try
            {
                PrepareTemporaryFile();

                // The GUID-based name from PrepareTemporaryFile rarely collides, but any leftover
                // file of that name is removed first.
                var fileTemp = new Java.IO.File(new Java.IO.File(_tempPath), _temporaryFileName);
                if (fileTemp.Exists())
                {
                    fileTemp.Delete();
                }

                // The cast requires the saved stream to be a MemoryStream; ToArray copies the
                // whole buffer whatever its position.
                var ms = (MemoryStream)args.SavedStream;
                var fos = new Java.IO.FileOutputStream(fileTemp);
                fos.Write(ms.ToArray());
                fos.Flush();
                fos.Close();

                _newFileLength = fileTemp.Length();

                // Overwrite is true, so later toolbar saves replace the same revision file instead
                // of making more revisions.
                File.Copy(fileTemp.Path, _newPath, true);
                fileTemp.Delete();

                _saveAsNewAttachment = true;
                _modified = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs once per activity because of _initialized, so every save reuses the same revision
        /// number, file name and database connection.
        /// </summary>
        private void PrepareTemporaryFile()
        {
            if (_initialized)
            {
                return;
            }

            var db = App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId);
            _attDbRepo = new AttachmentDbRepo(db);
            _originalAttachment = _attDbRepo.FindById(_id);
            if (_originalAttachment == null)
            {
                throw new InvalidDataException("Attachment not found");
            }

            var destTempDir = App.Global.TempDataPath;
            if (!Directory.Exists(destTempDir))
            {
                Directory.CreateDirectory(destTempDir);
            }

            var destTempDirDecr = Path.Combine(App.Global.TempDataPath, "Decr");
            if (!Directory.Exists(destTempDirDecr))
            {
                Directory.CreateDirectory(destTempDirDecr);
            }

            _tempPath = Path.Combine(App.Global.DataPath, "Temp1");
            if (!Directory.Exists(_tempPath))
            {
                Directory.CreateDirectory(_tempPath);
            }

            // The N format gives 32 hex digits with no dashes, for example a name like
            // 3f2a…c9.TMP.
            _temporaryFileName = string.Format("{0:N}.TMP", Guid.NewGuid());

            // Calcolo il nome del nuovo file
            _maxRevision = FileManager.GetMaxRevision(_originalAttachment, _attDbRepo);
            // GetMaxRevision returns the highest existing revision; incrementing it gives the
            // number of the new one, e.g. 2 becomes 3.
            _maxRevision.Value++;

            // Nome file originale più nuova revisione
            var destFileName = _originalAttachment.FileName;
            // Removes a trailing _Rev suffix of 1 to 3 digits followed by an 8-digit date, so
            // revisions don't stack: "Report_Rev2_" plus 8 digits gives "Report", which becomes
            // "Report_Rev3_" plus today's UTC yyyyMMdd plus ".pdf". A name like "Report_Rev1234_…"
            // doesn't match and keeps its suffix.
            var tmpFileName = Regex.Replace(Path.GetFileNameWithoutExtension(destFileName).TrimEnd(), "_Rev(\\d{1,3})_\\d{8}$", "");
            var newRev = $"_Rev{_maxRevision.Value}_{DateTime.UtcNow:yyyyMMdd}";
            var newEstension = Path.GetExtension(destFileName);
            _newFileName = tmpFileName + newRev + newEstension;

            // The new file sits in the temp data folder, not beside the original, and the record's
            // FullFilePath points there.
            _newPath = Path.Combine(App.Global.TempDataPath, _newFileName);

            _initialized = true;
        }

        /// <summary>
        /// Builds a local record that points at the revision file. It is flagged for upload with no
        /// remote copy, and an AttachmentId of 0 means it has no server id yet.
        /// </summary>
        private DB_Attachment AddNewAttachment()
        {
            var newAttachment = new DB_Attachment();

            newAttachment.AttachmentId = 0;
            newAttachment.FileName = _newFileName;
            newAttachment.FullFilePath = _newPath;
            newAttachment.ToUpload = true;
            newAttachment.UserId = AppSettings.CurrentUser.UserId;
            newAttachment.TempFilePath = null;
            newAttachment.ThumbFilePath = null;
            newAttachment.FileSize = _newFileLength;
            newAttachment.FileLocalAvailable = true;
            newAttachment.FileRemoteAvailable = false;
            newAttachment.StepId = null;
            newAttachment.FileDataId = 0;
            newAttachment.StepName = string.Empty;
            newAttachment.FieldName = string.Empty;
            newAttachment.StepIndex = 0;
            newAttachment.ContentId = _originalAttachment.ContentId;

            // Only the owner id that matches the revision type is copied; if the type matches no
            // case, all four stay unset.
            switch (_maxRevision.Type)
            {
                case FileManager.RevisionType.Ride:
                    newAttachment.RideId = _originalAttachment.RideId;
                    break;
                case FileManager.RevisionType.Category:
                    newAttachment.CategoryId = _originalAttachment.CategoryId;
                    break;
                case FileManager.RevisionType.Activity:
                    newAttachment.ActivityId = _originalAttachment.ActivityId;
                    break;
                case FileManager.RevisionType.ScheduledActivity:
                    newAttachment.ScheduledActivityId = _originalAttachment.ScheduledActivityId;
                    break;
            }
            // Inserted as a one-item list through the repository's batch insert.
            _attDbRepo.InsertAttachmentsFromApp(new List<DB_Attachment> { newAttachment }, null);

            return newAttachment;
        }

        protected override void OnDestroy()
        {
            _pdfViewerControl.Unload();
            // Forces a collection after the viewer is unloaded, so its document memory is released
            // before the activity goes away.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Returning from the external PDF app ends this activity too, since it showed nothing
            // itself.
            if(requestCode == PdfViewerIntentResultCode)
            {
                Logger.Logger.Default.Log("File '" + Path.GetFileName(_attachmentPath) +"' opened", LogType.Info);
                Finish();
            }

            if (data != null)
            {
                GuiHelper.ExecuteTransition(this, data);
                // A result that asks to return to MainMenu is passed on through OnBack, so each
                // activity in the chain closes in turn.
                if (string.Equals(data.GetStringExtra("PreviousPage"), "MainMenu", StringComparison.OrdinalIgnoreCase))
                {
                    OnBack("MainMenu");
                }
            }
        }
    }
}
