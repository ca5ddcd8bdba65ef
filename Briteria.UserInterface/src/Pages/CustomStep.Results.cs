/*
 * Handles the results that come back to the custom step page from the camera, the gallery, a file
 * picker and child pages, and turns picked files into attachment records. OnActivityResult
 * branches on the request code. Image results end up as files under the temp data folder. They may
 * be recompressed, are shrunk to a thumbnail and are stamped with date, user and GPS text, then
 * recorded in _listActivityDataAttachment against the view that asked for them. Linked-step and
 * selector results instead update the Tag object of the control that started them, and each
 * accepted change sets _isModified. InsertCustomStepAtt turns a list of such entries into local
 * attachment rows and links them to activity data rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Briteria.BusinessLogic;
using Briteria.Common;
using Briteria.Storage;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Entities.Enum;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Pages;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;

using Briteria.Logger;
using Path = System.IO.Path;
using Size = System.Drawing.Size;

namespace Briteria.UserInterface.Pages
{
	/// <summary>
	/// This class perform a custom step deployment.
	/// </summary>
	public partial class CustomStep : UActivity, View.IOnTouchListener
	{
		/// <summary>
		/// Request codes matched in OnActivityResult next to the picture and file codes; each must
		/// differ from every other request code the page starts, or a result would land in the
		/// wrong branch.
		/// </summary>
		private const int RESULT_RETRY_CUSTOM_STEP = 150;
		private const int RESULT_SPECIALIZATION = 110;
		private const int RESULT_FROM_SELECTOR = 111;

		#region functions
		/// <summary>
		/// For each entry it inserts one attachment row, reads the row back by step name, field
		/// name, step index and scheduled activity to get its id, then writes that id onto the
		/// activity data row of the same field. Any exception is logged and rethrown to the caller.
		/// </summary>
		private async Task InsertCustomStepAtt(List<ActivityDataAttachment> list)
		{
			try
			{
				int userId = AppSettings.CurrentUser.UserId;
				// The connection is opened for the current user, so both repositories below read
				// and write that user's local store.
				var asyncDbConnection = Briteria.Common.App.Storage.NewAsyncDbConnection(userId);

				AttachmentDbRepoAsync attDbRepo = new AttachmentDbRepoAsync(asyncDbConnection);
				ActivityDataDbRepoAsync dbDataRepo = new ActivityDataDbRepoAsync(asyncDbConnection);
				foreach (ActivityDataAttachment ada in list)
				{
					//inserisco nuovo record in attachment
					DB_Attachment dbAtt = new DB_Attachment();
					// New local ids are negative and lie below every stored id. If the minimum is
					// 5, the new id is -6; if it is -3, the new id is -4; if it is 0, the new id
					// is -1.
					int minAttId = await attDbRepo.GetMinAttachmentId();
					if (minAttId > 0)
						dbAtt.AttachmentId = (-minAttId) - 1;
					else
						dbAtt.AttachmentId = minAttId - 1;

					dbAtt.ContentId = ada.ContentId;
					dbAtt.FileName = ada.FileName;
					dbAtt.FullFilePath = ada.Filepath;
					// A thumbnail path is stored only for image content; other content keeps
					// ThumbFilePath unset.
					if (ada.ContentId == (int)ConstContent.Images && !string.IsNullOrEmpty(ada.ThumbImagePath))
						dbAtt.ThumbFilePath = ada.ThumbImagePath;

					dbAtt.StepId = null; // Custom step fake att. non ha uno stepId
					dbAtt.ToUpload = true;   //foto e file scritto sul fs, mettendo tua da allegare
					dbAtt.FileLocalAvailable = true;

					dbAtt.ScheduledActivityId = ada.ScheduledActivityId;
					dbAtt.StepName = ada.StepName;
					dbAtt.StepIndex = ada.StepIndex;
					dbAtt.FieldName = ada.FieldName;

					await attDbRepo.InsertAttachmentsFromApp(new List<DB_Attachment> { dbAtt });

					//cerco l'id dell'att appena inserito, ignorando il campo attachmentId
					DB_Attachment at = await attDbRepo.GetLocalAttachment(ada.StepName, ada.FieldName, ada.StepIndex, ada.ScheduledActivityId);
					// A row that comes back without an id stops the loop; the catch below logs the
					// exception and rethrows it.
					if (at.AttachmentId == null)
					{
						throw new Exception(string.Format("Attachment not found for ScheduledActivityId: {0} Step:{1} Index:{2} Field:{3}", ada.ScheduledActivityId, ada.StepName, ada.StepIndex, ada.FieldName));
					}
					// cerco activityData
					IEnumerable<DB_ActivityData> coll = await dbDataRepo.GetActivityData(ada.ScheduledActivityId, ada.StepName, ada.StepIndex);
					// The activity data row is matched by field name among the rows of the same
					// step and index; when none matches, the attachment stays inserted but is not
					// linked to any row.
					DB_ActivityData actD = coll.FirstOrDefault(p => p.FieldName.Equals(ada.FieldName));
					if (actD != null)
						await dbDataRepo.UpdateActivityDataAttachmentId(actD.ActivityDataId.GetValueOrDefault(), at.AttachmentId);

				}
			}
			catch (Exception ex)
			{
				Briteria.Logger.Logger.Default.Log(ex);
				throw;
			}


		}


		/// <summary>
		/// Only Result.Ok results run the switch. Afterwards, picture and file request codes, and
		/// any result without data, return before the transition and back-navigation handling at
		/// the end.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == Result.Ok)
			{
				switch (requestCode)
				{
					// The camera result works on _currentCameraPhoto.FilePath. A thumbnail is
					// saved next to it in the temp folder as the file name plus "_th.jpg", so
					// IMG_1.jpg gives IMG_1_th.jpg. Any exception in this branch shows a generic
					// toast, and the attachment entry is then left as it was.
					case PICTURE_FROM_CAMERA:
						try
						{
							var cameraImageView = this.FindViewById(_imageViewId) as ImageView;
							if (cameraImageView != null)
							{
								cameraImageView.SetAdjustViewBounds(true);

								if (_currentCameraPhoto != null)
								{
									DebugAndLog("PICTURE_FROM_CAMERA - original file path " + _currentCameraPhoto.FilePath);
									var imgFileInfo = new Java.IO.File(_currentCameraPhoto.FilePath);
									if (imgFileInfo.Exists())
									{
										DebugAndLog("PICTURE_FROM_CAMERA - File esist ");

										if (AppSettings.CurrentPark.Configuration.Compress)
										{
											DebugAndLog("PICTURE_FROM_CAMERA - Compress");
											// CompressImage rewrites the photo in place at JPEG
											// quality 30 before the bitmap is read, so the sizes
											// and the thumbnail below come from the compressed
											// file.
											CompressImage(_currentCameraPhoto.FilePath);
										}

										Bitmap originalBitmap = Globals.GetBitmap(_currentCameraPhoto.FilePath);

										Bitmap resizedBitmap = null;

										DebugAndLog(string.Format("3 - PICTURE_FROM_CAMERA - original image {0} bits count: {1}", _currentCameraPhoto.FilePath, originalBitmap.ByteCount));


										// Scales the thumbnail so its larger side is 600 pixels; a
										// 4000x3000 photo gives 600x450.
										Size outSize = GetResultSize(originalBitmap.Width, originalBitmap.Height);
										resizedBitmap = ThumbnailUtils.ExtractThumbnail(BitmapFactory.DecodeFile(_currentCameraPhoto.FilePath), outSize.Width, outSize.Height);


										DebugAndLog(string.Format("4 - PICTURE_FROM_CAMERA - thumbnail image bits count: {0}", resizedBitmap.ByteCount));


										string folderPath = Briteria.Common.App.Global.TempDataPath;
										string fileName = Path.GetFileNameWithoutExtension(_currentCameraPhoto.FilePath) + "_th.jpg";
										string filePath = Path.Combine(folderPath, fileName);
										SaveImage(filePath, resizedBitmap);

										DebugAndLog("5 - PICTURE_FROM_CAMERA - saved thumbnail image " + filePath + " " + string.Format("bits count: {0} ", resizedBitmap.ByteCount) + string.Format("size: (W[{0}] H[{1}])", outSize.Width, outSize.Height));

										cameraImageView.SetImageBitmap(resizedBitmap);

										// The shown-image state for this view gets the new
										// thumbnail and is flagged as changed.
										ImageState currentImage = _toShowImage.FirstOrDefault(i => i.ImageView.Id == _imageViewId);
										if (currentImage != null)
										{
											currentImage.Bitmap = resizedBitmap;
											currentImage.IsChanged = true;
										}

										_isModified = true;
										// Only controls already registered in listModifiedControls
										// are flagged here.
										if (listModifiedControls.ContainsKey(_imageViewId))
											listModifiedControls[_imageViewId] = true;

										GpsLocationManager gps = new GpsLocationManager(this);
										DebugAndLog("6 - PICTURE_FROM_CAMERA - write text on image");
										// The caption texts are the current time, the user name
										// and the last known GPS coordinates, and the stamped
										// output goes to the temp data folder.
										Globals.WriteTextOnImage(string.Format(AppResources.TextGeneric_write_on_image_date, DateTime.Now),
											string.Format(AppResources.TextGeneric_write_on_image_user, _username, ""),
											string.Format(AppResources.TextGeneric_write_on_image_latitude, gps.LastKnownLatitudeStr),
											string.Format(AppResources.TextGeneric_write_on_image_longitude, gps.LastKnownLongitudeStr),
											_currentCameraPhoto.FilePath, this, Briteria.Common.App.Global.TempDataPath, AppSettings.CurrentPark.ParkIndex);
										gps.Dispose();


										string filepathForDoc = Path.Combine(Briteria.Common.App.Global.TempDataPath, _currentCameraPhoto.FileName);


										// If no file exists at this path, FileInfo.Length throws,
										// and the catch below shows the generic toast before the
										// attachment entry is touched.
										DebugAndLog(string.Format("6 - PICTURE_FROM_CAMERA - saved image with text {0} bits count: {1}", filepathForDoc, new FileInfo(filepathForDoc).Length));

										// One entry is kept per view. Taking another photo for the
										// same view overwrites that entry's fields instead of
										// adding a second one.
										ActivityDataAttachment listItem = _listActivityDataAttachment.FirstOrDefault(a => a.View.Id == cameraImageView.Id);
										if (listItem == null)
										{
											listItem = new ActivityDataAttachment();
											_listActivityDataAttachment.Add(listItem);
										}
										listItem.FileName = _currentCameraPhoto.FileName;

										// Filepath points at the file of the same name in the temp
										// data folder, which is where the stamped image was
										// written.
										listItem.Filepath = Path.Combine(Briteria.Common.App.Global.TempDataPath, _currentCameraPhoto.FileName);
										listItem.ScheduledActivityId = _scheduledActivityId;
										listItem.ContentId = (int)ConstContent.Images;

										listItem.StepName = _stepName;
										listItem.StepIndex = _stepIndex;
										listItem.FieldName = _fieldName;

										listItem.ThumbImagePath = filePath;

										listItem.View = cameraImageView;
									}
									else
									{
										Toast.MakeText(this, AppResources.Msg_CustomStep_image_not_exist, ToastLength.Long).Show();
										DebugAndLog("PICTURE_FROM_CAMERA - " + AppResources.Msg_CustomStep_image_not_exist);

									}


								}
							}
						}
						catch (Exception ex)
						{
							Toast.MakeText(this, AppResources.Msg_Generic_data_not_available, ToastLength.Long).Show();
							DebugAndLog("PICTURE_FROM_CAMERA - *** EXCEPTION- " + ex.Message);
						}
						break;
					// The gallery result is resolved to a file path and copied into the temp data
					// folder, overwriting any file of the same name. Compression, the thumbnail
					// and the text stamp then all work on that copy.
					case PICTURE_FROM_GALLERY:
						var galleryImageView = this.FindViewById(_imageViewId) as ImageView;
						if (galleryImageView != null)
						{
							galleryImageView.SetAdjustViewBounds(true);
							string path = GetRealPathFromUri(data.Data);

							// An unresolved path leaves the whole method without touching the view
							// or the attachment list.
							if (string.IsNullOrEmpty(path))
								return;

							Java.IO.File file = new Java.IO.File(path);
							if (file.Exists())
							{
								//Selected photo exist and is now loaded
								DebugAndLog("PICTURE_FROM_GALLERY - File esist ");

								string selectedFileName = Path.GetFileName(path);
								string copyFilepath = Path.Combine(Briteria.Common.App.Global.TempDataPath, selectedFileName);
								if (File.Exists(path))
									File.Copy(path, copyFilepath, true);
								path = copyFilepath;

								if (AppSettings.CurrentPark.Configuration.Compress)
								{
									DebugAndLog("PICTURE_FROM_GALLERY - Compress");
									CompressImage(path);
								}

								Bitmap originalBitmap = Globals.GetBitmap(path);

								Bitmap resizedBitmap = null;

								DebugAndLog(string.Format("3 - PICTURE_FROM_GALLERY - original image {0} bits count: {1}", path, originalBitmap.ByteCount));

								Size outSize = GetResultSize(originalBitmap.Width, originalBitmap.Height);
								resizedBitmap = ThumbnailUtils.ExtractThumbnail(BitmapFactory.DecodeFile(path), outSize.Width, outSize.Height);

								DebugAndLog(string.Format("4 - PICTURE_FROM_GALLERY - thumbnail image bits count: {0}", resizedBitmap.ByteCount));

								string folderPath = Briteria.Common.App.Global.TempDataPath;
								string fileName = Path.GetFileNameWithoutExtension(path) + "_th.jpg";
								string filePath = Path.Combine(folderPath, fileName);
								SaveImage(filePath, resizedBitmap);

								DebugAndLog("5 - PICTURE_FROM_GALLERY - saved thumbnail image " + filePath + " " + string.Format("bits count: {0} ", resizedBitmap.ByteCount) + string.Format("size: (W[{0}] H[{1}])", outSize.Width, outSize.Height));

								galleryImageView.SetImageBitmap(resizedBitmap);
								// The view's height is pinned to the thumbnail height, so the view
								// fits the scaled image.
								galleryImageView.SetMaxHeight(outSize.Height);
								galleryImageView.SetMinimumHeight(outSize.Height);

								ImageState currentImage = _toShowImage.FirstOrDefault(i => i.ImageView.Id == _imageViewId);
								if (currentImage != null)
								{
									currentImage.Bitmap = resizedBitmap;
									currentImage.IsChanged = true;
								}

								_isModified = true;
								if (listModifiedControls.ContainsKey(_imageViewId))
									listModifiedControls[_imageViewId] = true;
	
								GpsLocationManager gps = new GpsLocationManager(this);
								DebugAndLog("6 - PICTURE_FROM_GALLERY - write text on image");
								Globals.WriteTextOnImage(string.Format(AppResources.TextGeneric_write_on_image_date, DateTime.Now), 
									string.Format(AppResources.TextGeneric_write_on_image_user, _username, ""),
									string.Format(AppResources.TextGeneric_write_on_image_latitude, gps.LastKnownLatitudeStr),
									string.Format(AppResources.TextGeneric_write_on_image_longitude, gps.LastKnownLongitudeStr),
									path, this, Briteria.Common.App.Global.TempDataPath, AppSettings.CurrentPark.ParkIndex);
								gps.Dispose();

								// Because path already lies in the temp data folder, this resolves
								// to the same file as path.
								string filepathForDoc = Path.Combine(Briteria.Common.App.Global.TempDataPath, Path.GetFileName(path));

								DebugAndLog(string.Format("6 - PICTURE_FROM_GALLERY - saved image with text {0} bits count: {1}", filepathForDoc, new FileInfo(filepathForDoc).Length));

								// The entry is matched by view id, as in the camera branch, so a
								// new pick replaces the earlier one for this view.
								ActivityDataAttachment listItem = _listActivityDataAttachment.FirstOrDefault(a => a.View.Id == galleryImageView.Id);
								if (listItem == null)
								{
									listItem = new ActivityDataAttachment();
									_listActivityDataAttachment.Add(listItem);
								}
								listItem.FileName = selectedFileName;

								listItem.Filepath = path;
								listItem.ScheduledActivityId = _scheduledActivityId;

								listItem.ContentId = (int)ConstContent.Images;

								listItem.StepName = _stepName;
								listItem.StepIndex = _stepIndex;
								listItem.FieldName = _fieldName;

								listItem.ThumbImagePath = filePath;

								listItem.View = galleryImageView;
							}
							else
							{
								Toast.MakeText(this, AppResources.Msg_CustomStep_image_not_exist, ToastLength.Long).Show();
							}
						}
						break;
					// The picked file is copied into the temp data folder, and its name is shown
					// in the edit text. The attachment entry points at the copy, with no
					// thumbnail. Its content id is derived from the picked file's path by
					// ContentHelper.
					case FILE_FROM_SELECTOR:
						//Get the edit view for populate the file name
						var editView = this.FindViewById(_fileViewId) as EditText;
						if (editView != null)
						{
							string uriAsPath = GetRealPathFromUri(data.Data);
							// A path that cannot be resolved leaves the whole method with no
							// change.
							if (uriAsPath == null)
								return;
							Java.IO.File file = new Java.IO.File(uriAsPath);
							String selectedFileName = Path.GetFileName(uriAsPath);
							string dest = Path.Combine(Briteria.Common.App.Global.TempDataPath, selectedFileName);

							if (File.Exists(uriAsPath))
							{
								File.Copy(uriAsPath, dest, true);

								editView.Text = selectedFileName;
								_isModified = true;
								// Unlike the image branches, this sets the modified flag without
								// first checking ContainsKey.
								listModifiedControls[_fileViewId] = true;
							}



							// The entry is recorded only when the picked file exists; otherwise a
							// not-found toast is shown.
							if (file.Exists())
							{
								//File exist and choosed from file selector

								ActivityDataAttachment listItem = _listActivityDataAttachment.FirstOrDefault(a => a.View.Id == editView.Id);
								if (listItem == null)
								{
									listItem = new ActivityDataAttachment();
									_listActivityDataAttachment.Add(listItem);
								}
								listItem.FileName = selectedFileName;


								listItem.Filepath = dest;
								listItem.ScheduledActivityId = _scheduledActivityId;
								listItem.ContentId = ContentHelper.GetContentIdFromFilename(file.AbsolutePath);


								listItem.StepName = _stepName;
								listItem.StepIndex = _stepIndex;
								listItem.FieldName = _fieldName;

								listItem.ThumbImagePath = null;
								listItem.View = editView;
							}
							else
							{
								Toast.MakeText(this, AppResources.Msg_CustomStep_file_not_exist, ToastLength.Long).Show();
							}
						}
						break;
					// A child step returns the id of the parent control that opened it, a
					// serialized reference to itself, its step list id and its activity data ids.
					// The reference is added to the control's FieldLinkMasterEntity, and the list
					// view is refreshed and shown in place of the empty text.
					case RESULT_RETRY_CUSTOM_STEP:
						{
							// Aggiorno controllo relativo al collegamento
							int controlId = data.GetIntExtra("CustomStep_ParentControlId", -1);
							// If the parent control is not found, the result is ignored, including
							// the step list id and data ids.
							View control = this.FindViewById<View>(controlId);
							if (control == null)
								break;

							LinkedStepReferenceWrapper childReference = JsonConvert.DeserializeObject<LinkedStepReferenceWrapper>(data.GetStringExtra("CustomStep_ChildReference"));
							FieldLinkMasterEntity fieldLink = control.Tag as FieldLinkMasterEntity;
							if (fieldLink == null)
								fieldLink = new FieldLinkMasterEntity();

							// The reference is appended only when no existing one has the same
							// step name and index, so the same child returning again is not listed
							// twice.
							if (fieldLink.LinkedSteps.FirstOrDefault(f => f.StepName.Equals(childReference.StepName) && f.StepIndex == childReference.StepIndex) == default(LinkedStepReference))
								fieldLink.LinkedSteps.Add(childReference.LinkedStepReference);

							ListView listView = control.FindViewById<ListView>(Resource.Id.LinkedStepsListView);
							((LinkedStepReferenceAdapter)listView.Adapter).UpdateData(fieldLink.LinkedSteps);

							listView.Enabled = true;
							control.Tag = fieldLink;
							listView.Visibility = ViewStates.Visible;
							control.FindViewById<TextView>(Resource.Id.EmptyText).Visibility = ViewStates.Gone;
							// The list is resized after it gets its new data and becomes visible.
							UpdateListViewSize(listView);

							_stepHasChildReferenceWithModification = true;
							listModifiedControls[control.Id] = true;

							int currentStepListId = data.GetIntExtra("StepListId", -1);
							List<int> idList = data.GetIntArrayExtra("ListActivityDataId").ToList();
							// Records which activity data ids belong to the returned step list.
							_newStepDictionary.Add(currentStepListId, idList);
							_isModified = true;
						}
						break;
					// A selection with no descriptions is ignored. Otherwise the first description
					// fills the edit text, and the field's Table is "Ride" when any ride id came
					// back, else "Category". TableId is the first category id if any, otherwise
					// the first ride id, otherwise null. Ride ids [7] with category ids [3] give
					// Table "Ride" and TableId 3.
					case RESULT_SPECIALIZATION:
						//Ride specializzata
						int[] rideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds");
						int[] categoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds");
						var descriptions = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions");

						if (!descriptions.Any())
							break;

						// Aggiorno Categoria o Ride in base alla selezione
						var controlIdSpec = data.GetIntExtra("CustomStep_ControlId", 0);
						var fieldLayout = this.FindViewById<View>(controlIdSpec);
						if (fieldLayout != null)
						{
							listModifiedControls[controlIdSpec] = true;

							EditText editText = fieldLayout.FindViewById<EditText>(Resource.Id.CustomStep_editText1);

							editText.Text = descriptions.FirstOrDefault();

							TextView label = fieldLayout.FindViewById<TextView>(Resource.Id.CustomStep_TextView1);
							label.SetTextColor(_colorCompiled);

							FieldDbEntity field = fieldLayout.Tag as FieldDbEntity;
							if (field == null)
								field = new FieldDbEntity();

							field.Table = rideIds.Any() ? "Ride" : "Category";
							field.VisibleText = editText.Text;
							field.TableId = categoryIds.Any() ? categoryIds.First() : (rideIds.Any() ? (int?)rideIds.First() : null);

							fieldLayout.Tag = field;
						}
						break;
					// The selector returns the table, the id and the display value.
					// Convert.ToInt32 turns a null id into 0 and throws FormatException on a
					// non-numeric id.
					case RESULT_FROM_SELECTOR:
						string linkedTo_description = data.GetStringExtra("LinkedTo_Table");
						string linkedTo_Id = data.GetStringExtra("LinkedTo_Id");
						string linkedTo_Value = data.GetStringExtra("LinkedTo_Value");

						var controlFromSelectorId = data.GetIntExtra("CustomStep_ControlId", 0);
						var fieldFromSelectorLayout = this.FindViewById<View>(controlFromSelectorId);
						if (fieldFromSelectorLayout != null)
						{
							listModifiedControls[controlFromSelectorId] = true;

							FieldDbEntity field = fieldFromSelectorLayout.Tag as FieldDbEntity;
							if (field == null)
								field = new FieldDbEntity();

							field.Table = linkedTo_description;
							field.VisibleText = linkedTo_Value;
							field.TableId = Convert.ToInt32(linkedTo_Id);

							fieldFromSelectorLayout.Tag = field;

							EditText editText = fieldFromSelectorLayout.FindViewById<EditText>(Resource.Id.CustomStep_editText1);
							editText.Text = linkedTo_Value;

							TextView label = fieldFromSelectorLayout.FindViewById<TextView>(Resource.Id.CustomStep_TextView1);
							label.SetTextColor(_colorCompiled);
						}
						break;
				}
			}

			// This check also covers results that were not Ok, so attachment requests never reach
			// the transition logic below.
			bool isStepAttachment = requestCode == PICTURE_FROM_CAMERA || requestCode == PICTURE_FROM_GALLERY || requestCode == FILE_FROM_SELECTOR;
			
			if (data == null || isStepAttachment)
				return;

			// Se sono ri-atterrato qui per un'attachment non devo fare alcun controllo sulle richieste arrivate dai child.
			if (string.Compare(data.GetStringExtra("Translation"), "TopToBottom", StringComparison.Ordinal) == 0)
				OverridePendingTransition(Resource.Animation.slide_in_top, Resource.Animation.slide_out_bottom);
			else if (string.Compare(data.GetStringExtra("Translation"), "LeftToRight", StringComparison.Ordinal) == 0)
				OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);

			// A child that asked to go back to the main menu gets that request forwarded: the
			// extra is copied into this page's own intent before it navigates back.
			if (data.GetStringExtra("PreviousPage") == "MainMenu")
			{
				this.Intent.PutExtra("PreviousPage", "MainMenu");
				OnBack("ActivityExecute");
			}
		}

		
		/// <summary>
		/// Each time the page comes to the foreground, the broadcast receiver is rebound to this
		/// instance and the network status is refreshed.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			AppServices.Broadcast.UpdateReceiverContext(this);
			RefreshNetworkStatus();
		}

		/// <summary>
		/// Reacts only to changes of IsBusy. While busy, a non-cancelable wait dialog is shown.
		/// When the lock clears, the dialog is hidden, and any error message is logged and shown as
		/// a toast; a failure while logging is swallowed so the toast still appears.
		/// </summary>
		public override void Activity_OnBusy(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "IsBusy")
			{
				if (UILockManager.IsBusy)
				{
					PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_please_wait, false, null);
				}
				else
				{
					PresentationManager.HideWaitDialog();

					String errorMessage = UILockManager.ErrorMessage;
					if (!String.IsNullOrEmpty(errorMessage))
					{
						try
						{
							Briteria.Logger.Logger.Default.Log("Custom step - UILocker Error Message " + errorMessage, new Exception(errorMessage));
						}
						catch (Exception) { };

						Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Writes the bitmap as a JPEG at quality 95 to the given file path, creating the file or
		/// truncating an existing one.
		/// </summary>
		private void SaveImage(string directory, Bitmap bitmap)
		{
			using (var jpgStream = new FileStream(directory, FileMode.Create))
			{
				var result = bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, jpgStream);
			}
		}

		/// <summary>
		/// The bitmap is decoded before FileMode.Create truncates the same file; in the other order
		/// there would be nothing left to decode. The same path is returned, now holding a
		/// quality-30 JPEG.
		/// </summary>
		private string CompressImage(string sourceFilePath)
		{
			Bitmap bitmap = BitmapFactory.DecodeFile(sourceFilePath);
			using (var jpgStream = new FileStream(sourceFilePath, FileMode.Create))
			{
				var result = bitmap.Compress(Bitmap.CompressFormat.Jpeg, 30, jpgStream); 
			}

			return sourceFilePath;

		}



		/// <summary>
		/// The message always passes through string.Format, so any literal braces in it must be
		/// doubled or a FormatException is thrown.
		/// </summary>
		private void DebugAndLog(string message, params object[] paramters)
		{
			Briteria.Logger.Logger.Default.Log(string.Format(message, paramters), LogType.Info);
		}



		/// <summary>
		/// Fields filled in at design time get the compiled colour. Other fields get the required
		/// colour when Required is set, else the normal colour.
		/// </summary>
		private void ApplyTextColor(rides.step.def.FieldDef fieldDef, TextView label)
		{
			if (!fieldDef.AtDesignTime)
				label.SetTextColor(fieldDef.Required ? _colorRequired : _color);
			else
				label.SetTextColor(_colorCompiled);

		}

		/// <summary>
		/// Calculates the image size maintaining the original proportions
		/// </summary>
		/// <param name="width">Width of the original image to be reported</param>
		/// <param name="height">Height of the original image to be reported</param>
		/// <returns></returns>
		private Size GetResultSize(int width, int height)
		{
			// Both ratios are taken against 600, and the smaller one scales both sides, so the
			// larger side becomes 600 and the aspect ratio is kept. A 4000x3000 image gives 0.15
			// and 0.2; with 0.15 it becomes 600x450. Smaller images are enlarged: 300x200 gives
			// ratio 2 and becomes 600x400.
			Size result = new Size(width, height);
			int targetWidth = 600;
			List<float> percentages = new List<float>();
			percentages.Add((float)targetWidth / (float)result.Width);
			percentages.Add((float)targetWidth / (float)result.Height);
			float percent = percentages.Min();
			return new Size((int)Math.Floor(result.Width * percent), (int)Math.Floor(result.Height * percent));
		}

        #region image purpose
        /// <summary>
        /// Tries RealPathUtil first. If that throws or returns an empty string, it asks the content
        /// resolver for the data column of the first row. If that also fails, null is returned,
        /// which the callers treat as "nothing picked".
        /// </summary>
        private string GetRealPathFromUri(Android.Net.Uri contentUri)
		{
			string result;
			try
			{
				result = Briteria.UserInterface.Utils.RealPathUtil.GetRealPath(this, contentUri);
				Briteria.Logger.Logger.Default.Log("1 ret=" + result);

			}
			catch (Exception Ex)
			{
				Briteria.Logger.Logger.Default.Log("Exception during GetRealPathFromUri", Ex);
				result = null;
			}

			if (!string.IsNullOrEmpty(result))
				return result;

            ICursor cursor = null;
			try
			{
				string[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };
				cursor = ContentResolver.Query(contentUri, proj, null, null, null);
				// GetColumnIndexOrThrow throws when the provider has no data column; the catch
				// below then logs and returns null.
				int column_index = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
				cursor.MoveToFirst();
				result = cursor.GetString(column_index);
				Briteria.Logger.Logger.Default.Log("2 ret=" + result);
			}
			catch (Exception Ex)
			{
				Briteria.Logger.Logger.Default.Log("Exception during GetRealPathFromUri", Ex);
				result = null;
			}
            finally
            {
				// The cursor is closed on both the success and the failure path.
				if (cursor != null) { cursor.Close(); }
            }

			return result; 
		}

        #endregion
    }
}
