/*
 * A user control that shows image thumbnails in a grid through a nested BaseAdapter, either as
 * attachment images with camera and gallery entries or as spare-part drawings. Init must run first
 * to find the views, and SetNumberCols next, because it creates the adapter and works out the
 * thumbnail size that every add method uses. The adapter keeps parallel lists of paths,
 * backgrounds and thumbnail ImageViews, and GetView copies each stored thumbnail into the view it
 * binds. Taps start camera capture, a gallery picker, a full-screen viewer or a spare-parts
 * drawing page, and the host routes results back through OnActivityResult, which adds the new
 * image.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Java.IO;
using Briteria.UserInterface.Pages;
using Briteria.UserInterface.Utils;
using static Briteria.BusinessLogic.RepoManager;
using System.Linq;
using Briteria.UIEntities.Entities;
using Uri = Android.Net.Uri;

namespace Briteria.UserInterface.UserControls
{
	internal class UGen_GridImages : UserControl
	{
		/// <summary>
		/// Request codes for StartActivityForResult that OnActivityResult matches; the adapter
		/// starts the camera with a literal 0, which equals TAKE_CAMERA.
		/// </summary>
		const int TAKE_CAMERA = 0;
		const int TAKE_GALLERY = 1;

		/// <summary>
		/// Carries the spare-part list and scheduled-activity values that the adapter forwards as
		/// intent extras when a drawing is tapped.
		/// </summary>
		public class GridImagesParameter
		{
			public List<SparePartEx> SpareParts { get; set; }
			public int LocalScheduledActivityId { get; set; }
			public int ScheduledActivityId { get; set; }
			public bool EditableUsages { get; set; }
			public bool ShowSuggestedFirst { get; set; }
		}

		public UGen_GridImages (UActivity activity) : 
		base (activity)
		{ }
		
		protected override int ClientResourceId ()
		{
			return Resource.Layout.UGEN_GridImages;
		}
		
		private TextView _Title;
		private GridView _GridImages;
		private GridImagesAdapter gridImagesAdapter;
		private int _NumCols;
		private List<AttachmentInfo> ImageInfo = new List<AttachmentInfo> ();

		/// <summary>
		/// Works only after SetNumberCols has created the adapter, because it reads and writes the
		/// adapter's flag.
		/// </summary>
		public bool IsSparePartsDrawings {
			get{ return gridImagesAdapter._IsSparePartsDrawings; }
			set{ gridImagesAdapter._IsSparePartsDrawings = value; }
		}
		
		public override void Init (Android.Views.ViewGroup layout, bool attachToRoot = true)
		{
			base.Init (layout, attachToRoot);
			
			_containerResourceId = Resource.Id.UGen_GridImages;
			_Title = _View.FindViewById<TextView> (Resource.Id.UGen_GridImages_TextViewTitle);
			_GridImages = _View.FindViewById<GridView> (Resource.Id.UGen_GridImages_GridViewImages);
		}
		
		/// <summary>
		/// Each call builds a new adapter, so any images added earlier are dropped; call it once,
		/// before adding images.
		/// </summary>
		public void SetNumberCols(int numCols)
		{
			_NumCols = numCols;
			_GridImages.SetNumColumns (_NumCols);
			_GridImages.Clickable = false;

			gridImagesAdapter = new GridImagesAdapter (_activity);
			gridImagesAdapter.SetNumCols (_NumCols);

			// A new adapter starts in attachment mode; SetSpareParts switches it to drawings.
			IsSparePartsDrawings = false;

			_GridImages.Adapter = gridImagesAdapter;
		}

		public void SetNumberCols(int numCols, bool isVertical){
			SetNumberCols (numCols);
		}
		
		public void SetTitle(string title)
		{
			_Title.Visibility = ViewStates.Visible;
			_Title.Text = title;
		}

		/// <summary>
		/// The background value is passed on as a resource id to SetBackgroundResource.
		/// </summary>
		public void AddPreviousImage(Uri image, int backgroundColor = 2131034112)
		{
			gridImagesAdapter.AddPreviousImage (image.ToString (), backgroundColor);
			
			gridImagesAdapter.NotifyDataSetChanged ();
		}

		/// <summary>
		/// The attachment info is kept both here and in the adapter, which later uses it to collect
		/// IDs and thumbnails.
		/// </summary>
		public void AddImage(Uri image, AttachmentInfo _imageInfo, int backgroundColor = 2131034112)
		{
			ImageInfo.Add (_imageInfo);
			gridImagesAdapter.AddImage (image.ToString (),_imageInfo, backgroundColor);

			gridImagesAdapter.NotifyDataSetChanged ();
		}

		public void SetSpareParts(GridImagesParameter parameter)
		{
			gridImagesAdapter.SetSpareParts(parameter);
		}

		public IList<string> GetList()
		{
			return gridImagesAdapter.GetList ();
		}
		public void ShowAddElement(bool showAddElement = true)
		{
			gridImagesAdapter.ShowAddElement = showAddElement;
		}

		public string GetAbsoluteFilePath()
		{
			return gridImagesAdapter.GetAbsoluteFilePath ();
		}
		
		/// <summary>
		/// Only Result.Ok is handled. A camera result takes the photo path that the adapter stored
		/// when it started the capture, and a gallery result takes the URI from the returned
		/// intent.
		/// </summary>
		public void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok)
			{
				Uri uri = null;
				switch (requestCode)
				{
				case TAKE_CAMERA:
					
					// Create intent to perform the Media Scanner
					Intent mediaScanIntent = new Intent (Intent.ActionMediaScannerScanFile);
					
					// Get's the URI from the path
					uri = Uri.FromFile (new File (gridImagesAdapter.GetAbsoluteFilePath ()));
					
					mediaScanIntent.SetData (uri);
					
					// Broadcasting the scan request makes the new photo file known to the media
					// store.
					_context.SendBroadcast (mediaScanIntent);
					break;
				case TAKE_GALLERY:
					uri = data.Data;
					break;
				}
				
				AddPreviousImage (uri);
			}
		}
		#region Adapter
		public class GridImagesAdapter : BaseAdapter
		{
			private UActivity _activity;
			private File _File;
			private File _Directory;
			/// <summary>
			/// _Images, _Background and _Thumbnail are indexed by grid position and kept in step;
			/// Count follows _Images.
			/// </summary>
			private List<string> _Images;
			private List<int> _Background;
			private List<ImageView> _Thumbnail;
			private int _NumCols;
			private int ImageViewerNumber;
			/// <summary>
			/// Thumbnail side in pixels, set by SetNumCols and used by every add method and by
			/// GetView.
			/// </summary>
			private int size;
			private List<Java.Lang.Integer> IdsList = new List<Java.Lang.Integer>();
			private List<AttachmentInfo> AttachmentInfoList = new List<AttachmentInfo>();
			public bool _IsSparePartsDrawings;
			private GridImagesParameter _Parameter;
			
			public bool ShowAddElement { get; set;}
			
			public GridImagesAdapter (UActivity activity)
			{
				_activity = activity;
				_Images = new List<string>();
				_Background = new List<int>();
				_Thumbnail = new List<ImageView>();
				ShowAddElement = true;
				ImageViewerNumber = 0;
			}
			
			public void SetNumCols(int numCols)
			{
				_NumCols = numCols;
				Display d = _activity.WindowManager.DefaultDisplay;
				Point pointSize = new Point ();
				d.GetSize (pointSize);
				ViewGroup.MarginLayoutParams gridViewLayoutParams = (ViewGroup.MarginLayoutParams)_activity.FindViewById<GridView> (Resource.Id.UGen_GridImages_GridViewImages).LayoutParameters;
				// Integer math: a display 1080 px wide with margins of 20 and 20 and three columns
				// gives (1080 - 40) / 3 - 4 = 346 - 4 = 342 px.
				size = (pointSize.X - gridViewLayoutParams.LeftMargin - gridViewLayoutParams.RightMargin) / _NumCols - 4;
			}

			public void AddPreviousImage(string image, int backgroundColor)
			{
				// Inserting at index 2 keeps the first two entries in front and needs at least two
				// entries already, or Insert throws.
				_Images.Insert (2, image);
				// A null is added for an image without attachment info; the loops in the click
				// handler skip nulls.
				AttachmentInfoList.Add(null);
				_Background.Insert (2, backgroundColor);
				
				ImageView imageThumbnail = new ImageView (_activity);
				// Loads the full bitmap through the content resolver, then scales it to a size ×
				// size square without filtering.
				imageThumbnail.SetImageBitmap(Bitmap.CreateScaledBitmap(Android.Provider.MediaStore.Images.Media.GetBitmap(_activity.ContentResolver, Uri.Parse(image)), size, size, false));
				
				imageThumbnail.SetBackgroundResource (backgroundColor);
				
				_Thumbnail.Insert (2, imageThumbnail);
				
				// Hiding the add element also makes GetList skip the first two entries.
				ShowAddElement = false;
				NotifyDataSetChanged ();
			}
			
			public void AddImage(string image, AttachmentInfo _attInf, int backgroundColor)
			{
				// New images go to the front of the grid, but their info is appended to the end of
				// AttachmentInfoList, so the two lists run in opposite order.
				_Images.Insert (0, image);
				_Background.Insert (0, backgroundColor);
				AttachmentInfoList.Add (_attInf);
				
				ImageView imageThumbnail = new ImageView (_activity);
				imageThumbnail.SetImageBitmap(CryptoHelper.DecryptAndShrinkBitmap(image, size, size));
				imageThumbnail.SetBackgroundResource (backgroundColor);
				
				_Thumbnail.Insert (0, imageThumbnail);
			}
			
			/// <summary>
			/// Replaces the paths and thumbnails with one entry for each spare part; _Background
			/// and AttachmentInfoList are not cleared.
			/// </summary>
			public void SetSpareParts(GridImagesParameter parameter)
			{
				_Parameter = parameter;
				_IsSparePartsDrawings = true;
				ShowAddElement = false;
				_Images.Clear ();
				_Thumbnail.Clear ();
				foreach (var sparePart in parameter.SpareParts)
				{
					_Images.Add (sparePart.FilePath);
					ImageView imageThumbnail = new ImageView (_activity);
					// A part that is not downloaded, or whose file is missing, gets an empty
					// thumbnail that still takes up a slot.
					if (sparePart.FileDownloaded && System.IO.File.Exists (sparePart.FilePath))
						imageThumbnail.SetImageBitmap (CryptoHelper.DecryptAndShrinkBitmap (sparePart.FilePath, size, size));
					_Thumbnail.Add (imageThumbnail);
				}
				NotifyDataSetChanged ();
			}

			/// <summary>
			/// With the add element shown it returns the live list itself; otherwise it returns a
			/// copy without the first two entries, which needs at least two entries.
			/// </summary>
			public List<string> GetList()
			{
				if (ShowAddElement) {
					return _Images;
				} else {
					return _Images.GetRange (2, _Images.Count - 2);
				}
			}
			
			public override int Count 
			{
				get
				{
					return _Images.Count;
				}
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return _Images [position];
			}
			
			public override long GetItemId (int position)
			{
				// Every item has id 0; each view's Tag carries its position instead.
				return 0;
			}
			
			private bool IsThereAnAppToTakePictures()
			{
				Intent intent = new Intent (Android.Provider.MediaStore.ActionImageCapture);
				IList<ResolveInfo> availableActivities =
					_activity.PackageManager.QueryIntentActivities (intent, PackageInfoFlags.MatchDefaultOnly);
				// True only when at least one activity can handle the image-capture intent.
				return availableActivities != null && availableActivities.Count > 0;
			}

			private void CreateDirectoryForPictures()
			{
				_Directory = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Opera");

				if (!_Directory.Exists ())
				{
					_Directory.Mkdirs();
				}
			}
			
			/// <summary>
			/// The click handler is attached only when a new view is created. It reads Tag at click
			/// time, so a recycled view still opens the entry it is bound to now.
			/// </summary>
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				ImageView imageView;

				if (convertView == null)
				{
					imageView = new ImageView (_activity);
					
					imageView.LayoutParameters = new AbsListView.LayoutParams (size, size);
					imageView.SetScaleType (ImageView.ScaleType.FitCenter);
					
					imageView.Click += async delegate(object s, EventArgs arg)
					{

						if (_IsSparePartsDrawings) {

							Intent intent = new Intent (_activity, typeof(SparePartsDrawing));

							// The drawing paths come from the host activity's own intent, not from
							// this adapter.
							intent.PutStringArrayListExtra (SparePartsDrawing.PathIntentName, _activity.Intent.GetStringArrayListExtra (SparePartsGallery.PathIntentName).ToList ());

							intent.PutExtra ("PreviousPage", "SparePartsGallery");

							intent.PutStringArrayListExtra (SparePartsDrawing.SparePartListIntentName, _Parameter.SpareParts.Select (sp => Briteria.Storage.SerDes.ObjectToXmlString (sp)).ToList ());

							intent.PutExtra (SparePartsDrawing.SparePartIndexIntentName, (int)imageView.Tag);

							intent.PutExtra (SparePartsDrawing.ScheduledActivityIdIntentName, _Parameter.ScheduledActivityId);
							intent.PutExtra (SparePartsDrawing.LocalScheduledActivityIdIntentName, _Parameter.LocalScheduledActivityId);
							intent.PutExtra (SparePartsDrawing.EditUsagesIntentName, _Parameter.EditableUsages);
							intent.PutExtra (SparePartsDrawing.ShowSuggestedIntentName, _Parameter.ShowSuggestedFirst);

							intent.PutExtra ("ShowBasket", false);

							// Inserting at the front reverses AttachmentInfoList, so the IDs
							// follow grid order, newest first.
							IdsList.Clear ();
							for (int i = 0; i < AttachmentInfoList.Count; i++)
							{
								if (AttachmentInfoList[i] != null) {
									IdsList.Insert (0, (Java.Lang.Integer)AttachmentInfoList[i].ID);
								}
							}
							intent.PutIntegerArrayListExtra("ImageIDs", IdsList);
							intent.PutExtra ("SparePartsDrawing_ImageID", 1);

							_activity.StartActivityForResult (intent, 0);
							_activity.OverridePendingTransition (Resource.Animation.notifications_sliding_in, Resource.Animation.notifications_sliding_out);

						} else {
							// The tapped path is compared with an android.resource URI built from
							// the camera drawable; that entry starts a capture.
							if (_Images [(int)imageView.Tag].CompareTo (Uri.Parse ("android.resource://" + _activity.Resources.GetResourcePackageName (Resource.Drawable.ImageTakeCamera) + '/' + _activity.Resources.GetResourceTypeName (Resource.Drawable.ImageTakeCamera) + '/' + _activity.Resources.GetResourceEntryName (Resource.Drawable.ImageTakeCamera)).ToString ()) == 0) {

								if (IsThereAnAppToTakePictures ()) {

									CreateDirectoryForPictures ();

									Intent photoIntent = new Intent (Android.Provider.MediaStore.ActionImageCapture); 

									// A GUID gives each capture its own file name; _File is kept
									// for GetAbsoluteFilePath when the result comes back.
									_File = new File (_Directory, string.Format ("OperaPhoto_{0}.jpg", Guid.NewGuid ()));

									photoIntent.PutExtra (MediaStore.ExtraOutput, FileManager.GetUriForFile (_activity, _File));
	
									_activity.StartActivityForResult (photoIntent, 0);

								}
							} else {
								// The same comparison against the gallery drawable's URI opens a
								// picker limited to images.
								if (_Images [(int)imageView.Tag].CompareTo (Uri.Parse ("android.resource://" + _activity.Resources.GetResourcePackageName (Resource.Drawable.ImageGallery) + '/' + _activity.Resources.GetResourceTypeName (Resource.Drawable.ImageGallery) + '/' + _activity.Resources.GetResourceEntryName (Resource.Drawable.ImageGallery)).ToString ()) == 0) {

									Intent intent = new Intent (Intent.ActionPick);
									intent.SetType ("image/*");
									intent.SetAction (Intent.ActionGetContent);
									_activity.StartActivityForResult (Intent.CreateChooser (intent, "Select Picture"), TAKE_GALLERY);
								}
								else {
									Intent exchangeData = new Intent (_activity, typeof(ImageFullScreen));
									
									// With the add element shown, the raw paths and the grid
									// position are passed on; otherwise a thumbnail path is
									// fetched for each attachment.
									if (ShowAddElement) {
										exchangeData.PutStringArrayListExtra ("ImageViewerPath", _Images);
										exchangeData.PutExtra ("ImageViewerNumber", (int)imageView.Tag);
									} else {
										List<String> filepaths = new List<string> ();
										
										IdsList.Clear ();
										for (int i = 0; i < AttachmentInfoList.Count; i++) {
											if (AttachmentInfoList [i] == null)
												continue;
											// Thumbnails are awaited one after another, so the
											// viewer opens only after all of them are fetched.
											string filepath = await ActivityAttachmentRepository.GetThumbnail(AttachmentInfoList [i].ID , AttachmentInfoList [i]);
											
											IdsList.Add ((Java.Lang.Integer)AttachmentInfoList [i].ID);
											
											filepaths.Add (filepath);
										}
										
										exchangeData.PutStringArrayListExtra ("ImageViewerPath", filepaths);
										exchangeData.PutIntegerArrayListExtra ("ImageViewerID", IdsList);
										// The index is mirrored because the grid runs newest first
										// and the attachment list oldest first: with 5 entries, a
										// tap on position 0 opens index 4.
										exchangeData.PutExtra ("ImageViewerNumber", _Images.Count - (int)imageView.Tag - 1);

									}
									_activity.StartActivity (exchangeData);
								}
							}
						}
					};
					
				}
				else
				{
					imageView = (ImageView)convertView;
				}
				
				// Tag and images are set on every bind, so a recycled view shows the new
				// position's thumbnail and background.
				imageView.Tag = position;
				imageView.SetImageDrawable (_Thumbnail [position].Drawable);
				imageView.SetBackgroundDrawable (_Thumbnail [position].Background);
				return imageView;
			}

			public string GetAbsoluteFilePath()
			{
				// _File is set only when a camera capture starts, so this works only after one has
				// begun.
				return _File.AbsolutePath;
			}

			private int ConvertDpToPixels(int dpValue)
			{
				float density = _activity.Resources.DisplayMetrics.Density;

				// Truncates the result: 16 dp at a density of 2.0 gives 32 px, and at 1.5 gives 24
				// px.
				return (int)(dpValue * density);
			}
		}
		#endregion
	}
}
