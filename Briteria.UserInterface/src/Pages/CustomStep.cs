/*
 * Activity page for editing a step, covering how it closes on back press and how it builds the
 * step thumbnail it hands back to the calling page. OnBackPressed checks whether the step is new
 * and whether it was modified, then either opens a save-or-discard dialog or finishes at once with
 * a result intent. The intent carries the position, the final state and a thumbnail from
 * GetContentDescriptionToByteArray. That method encodes a Bitmap as PNG and passes it to
 * CompressImageIfTooLarge, which re-encodes it as JPEG while it is too large. The other helpers
 * render a view into a bitmap and convert dp to pixels.
 */
using rides.step.def;
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Briteria.Logger;
using Briteria.Common;
using Briteria.BusinessLogic;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using System.Linq;
using Android.Widget;
using Briteria.UIEntities;
using Android.Views;
using System.Security.Cryptography;
using Android.Graphics;
using Android.Util;
using System.IO;
using File = Java.IO.File;
using AndroidX.DocumentFile.Provider;
using Briteria.Storage.Repositories;
using ZXing.Mobile;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using AndroidX.Core.Content;
using Result = Android.App.Result;

namespace Briteria.UserInterface.Pages
{
	[Activity(Label = "CustomStep", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
	public partial class CustomStep : UActivity, View.IOnTouchListener
	{
		/// <summary>
		/// Set when the user changes the form; it decides whether closing shows the save-or-discard
		/// dialog.
		/// </summary>
		bool _isModified = false;
		bool _isNewStep = false;
		bool _userIsGuest = false;
		/// <summary>
		/// Request codes used when starting other activities for a result; each needs a distinct
		/// value so the returned results can be told apart.
		/// </summary>
		private const int PICTURE_FROM_GALLERY = 33;
		private const int FILE_FROM_SELECTOR = 34;
		private const int PICTURE_FROM_CAMERA = 100;
		private const int SELECT_ASSET = 110;
		private const int SELECT_GENERIC = 111;
		private const int CREATE_LINKED_STEP = 150;
		public int _scheduledActivityId;

		ActivityDef _activityDef;
		private string _stepName;
		private int _finalStepState = 0;
		private int _stepIndex = 0;
		private string _fieldName;
		private bool _enable = false;
		private bool _stepHasChildReferenceWithModification = false;
        private bool _stepRenamed = false;

		private bool _isLinkedStep = false;
		private int _imageViewId;
		private int _fileViewId;
		private int StepListId;
		/// <summary>
		/// While true, OnBackPressed returns at once and the back key does nothing.
		/// </summary>
		private bool back = false;
		/// <summary>
		/// Thumbnail from when the page opened, encoded again when changes are discarded so the
		/// caller gets back the previous image.
		/// </summary>
		private Bitmap _initialThumbnail;
		private ModifiedImageByCustomStep _currentCameraPhoto;

		protected override int TopLayoutResourceId()
		{
			return Resource.Layout.CustomStep;
		}

		/// <summary>
		/// Returning false leaves the event unconsumed, so the view's own touch handling still
		/// runs, and parents may still intercept the gesture.
		/// </summary>
		public bool OnTouch(View v, MotionEvent e)
		{
			v.Parent.RequestDisallowInterceptTouchEvent(false);
			return false;
		}
        
        public override void OnBack(string previousPage = null)
		{
		}

        /// <summary>
        /// The base method is never called, so the activity closes only through the Finish calls
        /// below. When a dialog is shown, closing waits for the user's choice.
        /// </summary>
        public override void OnBackPressed()
		{
			if (back)
			{
				return;
			}
			//Popup per salvataggio
			UAlertDialog uAlertDialog;
			// Both buttons are created first and handed to the dialog, and their click handlers
			// are attached in each branch.
			Android.Widget.Button customStepSaveButton = new Android.Widget.Button(this) { Text = AppResources.ButtonGeneric_save };
			Android.Widget.Button customStepCancelButton = new Android.Widget.Button(this) { Text = AppResources.ButtonGeneric_quit };

			if (_isNewStep)
			{
				if (_isModified)
				{
					uAlertDialog = new UAlertDialog(this, Resource.Drawable.ri_warning_red,
							AppResources.Msg_Generic_confirmation,
							AppResources.Msg_CustomStep_confirm_ignore_step_creation,
							customStepSaveButton, customStepCancelButton, false);
					// The save button's true argument goes to SaveForm along with the list id,
					// step name, index and changed controls.
					customStepSaveButton.Click += (o, e) =>
					{
						SaveForm(listId, _stepName, _stepIndex, true, listModifiedControls);
					};

					// Discarding a new step deletes the step list row and activity data created
					// for it. Failures are logged and swallowed so the page still closes,
					// returning Canceled.
					customStepCancelButton.Click += async (o, e) =>
					{
						try
						{
							var dbConnSteBuilder = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
							var dbDataRepo = new ActivityDataDbRepoAsync(dbConnSteBuilder);
							var dbStepListRepo = new StepListDbRepoAsync(dbConnSteBuilder);
							await dbStepListRepo.DeleteStepListById(StepListId);
							await dbDataRepo.DeleteActivityDataById(this.ListActivityDataId);
						}
						catch (Exception ex)
						{
							Logger.Logger.Default.Log("Exception during remove new step", ex);
						}

						Intent data = new Intent();
						data.PutExtra("StepPosition", _stepPosition);
						data.PutExtra("FinalStepState", _finalStepState);
						// A one-byte array is the same value GetContentDescriptionToByteArray
						// returns when there is no image.
						data.PutExtra("img", new byte[1]);
						data.PutExtra("NewStep", true);
						data.PutExtra("ReturnedPage", "CustomStep");
						data.PutExtra("Translation", "LeftToRight");
						data.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
						SetResult(Result.Canceled, data);
						Finish();
					};
				}
				else
				{
					// An untouched new step is returned with Ok, its current thumbnail and the ids
					// of its stored rows.
					Intent data = new Intent();
					data.PutExtra("StepPosition", _stepPosition);
					data.PutExtra("FinalStepState", _finalStepState);
					data.PutExtra("img", this.GetContentDescriptionToByteArray());
					data.PutExtra("NewStep", true);
					data.PutExtra("ReturnedPage", "CustomStep");
					data.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
					data.PutExtra("Translation", "LeftToRight");
					data.PutExtra("HasChildReferenceWithModification", _stepHasChildReferenceWithModification);
					data.PutExtra("StepRenamed", _stepRenamed);

					// The parent control id and child reference are echoed back only when the
					// caller supplied them.
					if (Intent.HasExtra("CustomStep_ParentControlId"))
					{
						data.PutExtra("CustomStep_ParentControlId", Intent.GetIntExtra("CustomStep_ParentControlId", -1));
					}

					if (Intent.HasExtra("CustomStep_ChildReference"))
					{
						data.PutExtra("CustomStep_ChildReference", Intent.GetStringExtra("CustomStep_ChildReference"));
					}

					data.PutExtra("StepListId", StepListId);
					// The id collection becomes an array so it can be stored as an intent extra.
					data.PutExtra("ListActivityDataId", ListActivityDataId.ToArray());
					SetResult(Result.Ok, data);
					Finish();
				}
				// Stops here so the existing-step logic below does not also run.
				return;
			}
			
			//Si chiede se si vuole salvare o ignorare i cambiamenti
			if (_isModified)
			{
				uAlertDialog = new UAlertDialog(this, Resource.Drawable.ri_warning_red,
						AppResources.Msg_Generic_confirmation,
						AppResources.Msg_CustomStep_data_save_or_not, customStepSaveButton, customStepCancelButton, false);

				customStepSaveButton.Click += (o, e) =>
				{
					SaveForm(listId, _stepName, _stepIndex, true, listModifiedControls);
				};

				// Discarding deletes every step created during this edit, as listed in
				// _newStepDictionary by step list id with its activity data ids, then sends the
				// initial thumbnail via revert.
				customStepCancelButton.Click += async (o, e) =>
				{
					try
					{
						var dbConnSteBuilder = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
						var dbDataRepo = new ActivityDataDbRepoAsync(dbConnSteBuilder);
						var dbStepListRepo = new StepListDbRepoAsync(dbConnSteBuilder);
						foreach (KeyValuePair<int, IList<int>> newStep in _newStepDictionary)
						{
							await dbStepListRepo.DeleteStepListById(newStep.Key);
							await dbDataRepo.DeleteActivityDataById(newStep.Value);
						}

					}
					catch (Exception ex)
					{
						Logger.Logger.Default.Log("Exception during remove new step", ex);
					}

					_isModified = false;

					Intent data = new Intent();
					data.PutExtra("StepPosition", _stepPosition);
					data.PutExtra("FinalStepState", _finalStepState);
					data.PutExtra("img", this.GetContentDescriptionToByteArray(true));
					data.PutExtra("NewStep", _isNewStep);
					data.PutExtra("ReturnedPage", "CustomStep");
					data.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
					data.PutExtra("Translation", "LeftToRight");
					SetResult(Result.Canceled, data);
					Finish();
				};
			}
			else
			{
				// Unchanged existing step: it closes with Ok and the current thumbnail, and no
				// dialog is shown.
				Intent data = new Intent();
				data.PutExtra("StepPosition", _stepPosition);
				data.PutExtra("FinalStepState", _finalStepState);
				data.PutExtra("img", this.GetContentDescriptionToByteArray());
				data.PutExtra("NewStep", _isNewStep);
				data.PutExtra("HasChildReferenceWithModification", _stepHasChildReferenceWithModification);
				data.PutExtra("StepRenamed", _stepRenamed);
				data.PutExtra("ReturnedPage", "CustomStep");
				data.PutExtra("PreviousPage", Intent.GetStringExtra("PreviousPage"));
				data.PutExtra("Translation", "LeftToRight");

				if (Intent.HasExtra("CustomStep_ParentControlId"))
				{
					data.PutExtra("CustomStep_ParentControlId", Intent.GetIntExtra("CustomStep_ParentControlId", -1));
				}

				if (Intent.HasExtra("CustomStep_ChildReference"))
				{
					data.PutExtra("CustomStep_ChildReference", Intent.GetStringExtra("CustomStep_ChildReference"));
				}

				SetResult(Result.Ok, data);
				Finish();
			}
		}

		/// <summary>
		/// With revert set it encodes _initialThumbnail. Otherwise it encodes the first
		/// _toShowImage entry that is both shown and has a photo. An empty list, no match, a null
		/// initial thumbnail or an exception each yield a one-byte array.
		/// </summary>
		private byte[] GetContentDescriptionToByteArray(bool revert = false)
		{
			if (revert)
			{
				var bitmap = _initialThumbnail;
				if (bitmap != null)
				{
					byte[] bitmapData;
					using(var byteStream = new MemoryStream())
					{
						// PNG is lossless, so the quality argument of 0 does not lower image
						// quality.
						bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, byteStream);
						bitmapData = byteStream.ToArray();
					}

					return CompressImageIfTooLarge(bitmapData);
				}
				else
				{
					return new byte[1];
				}
			}
			
			if (!_toShowImage.Any())
			{
				return new byte[1];
			}

			var imageState = _toShowImage.FirstOrDefault(i => i.ShownImage && i.HasPhoto);
			if (imageState is null)
			{
				return new byte[1];
			}

			try
			{
				byte[] bitmapData;
				using (var byteStream = new MemoryStream())
				{
					imageState.Bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 0, byteStream);
					bitmapData = byteStream.ToArray();
				}

				return CompressImageIfTooLarge(bitmapData);
			}
			catch (Exception ex)
			{
				Logger.Logger.Default.Log(ex);
			}

			return new byte[1];
		}
		
		/// <summary>
		/// When width and height are both positive, the view is measured at exactly those dp sizes
		/// converted to pixels. Otherwise its earlier measured size is used. It is then laid out at
		/// the origin and drawn, after its background, onto a new ARGB_8888 bitmap.
		/// </summary>
		public Bitmap CreateBitmapFromView(View view, int width, int height)
		{
			if (width > 0 && height > 0)
			{
				view.Measure(View.MeasureSpec.MakeMeasureSpec(GuiHelper.ConvertDpToPixels(view, width), MeasureSpecMode.Exactly),
						View.MeasureSpec.MakeMeasureSpec(GuiHelper.ConvertDpToPixels(view, height), MeasureSpecMode.Exactly));
			}
			
			view.Layout(0, 0, view.MeasuredWidth, view.MeasuredHeight);
			
			Bitmap bitmap = Bitmap.CreateBitmap(view.MeasuredWidth, view.MeasuredHeight, Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(bitmap);
			
			var bgDrawable = view.Background;
			if (bgDrawable != null)
			{
				bgDrawable.Draw(canvas);
			}

			view.Draw(canvas);
			
			return bitmap;
		}

		/// <summary>
		/// While the data exceeds 450000 bytes, it runs at most five passes. Each pass decodes the
		/// current bytes and re-encodes them as JPEG at quality 50. Data that is still too large
		/// after five passes is returned as it is. If a pass throws, the exception is logged and
		/// the bytes from the last completed pass are returned.
		/// </summary>
		private byte[] CompressImageIfTooLarge(byte[] bitmapData)
		{
			//approx 600k max * 3/4 (default compression ratio)
			const long MAX_BITMAP_SIZE = 450000;

			try
			{
				int iterator = 5;
				// The counter ends the loop even when re-encoding never gets the data below the
				// limit.
				while (bitmapData.Length > MAX_BITMAP_SIZE && iterator > 0)
				{
					var recompressedBitmap = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
					using (var byteStream = new MemoryStream())
					{
						recompressedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, byteStream);
						bitmapData = byteStream.ToArray();
					}

					iterator--;
				}
			}
			catch (Exception ex)
			{
				Logger.Logger.Default.Log(ex);
			}

			return bitmapData;
		}

		/// <summary>
		/// Multiplies by the display density and rounds, for example 10 dp at density 2.625 gives
		/// 26.25, returned as 26 px.
		/// </summary>
		public int dpToPx(int dp)
		{
			DisplayMetrics displayMetrics = ApplicationContext.Resources.DisplayMetrics;
			int px = (int)Math.Round(dp * (displayMetrics.Density));
			return px;
		}
	}
}
