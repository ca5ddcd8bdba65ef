/*
 * Shows one image at a time from a list of file URIs and decodes a downscaled bitmap for each,
 * decrypting it first when in local, encrypted mode. The user can pan, pinch-zoom, double-tap zoom
 * and fling to neighbouring images. All geometry lives in the shared mMatrix: SetFrame fits the
 * image to the view and records the minimum scale, touch handling posts scale and translation onto
 * it, and Cutting clamps it back inside the view. Initialize reruns after each image change,
 * resetting the matrix and rebuilding the gesture listener. That listener reads ImageIds,
 * allImagesinLocal and spareParts at the moment it is built.
 */
using System;
using System.IO;

using Briteria.UserInterface.Pages;
using Briteria.UserInterface.Utils;

using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;


namespace Briteria.UserInterface.UserControls
{
	internal class UGen_ImageViewer : ImageView, View.IOnTouchListener
	{
		public Context _Context;

        /// <summary>
        /// Images in display order, with _Index pointing at the one shown. Entries are read through
        /// their Path, so they must refer to files on the device.
        /// </summary>
        public IList<Android.Net.Uri> _ListImages;

		private int _Index;
		/// <summary>
		/// In local mode, flings do no ImageIds lookups or downloads. Together with encrypted, this
		/// flag selects the decrypting decode path in SetImageURI.
		/// </summary>
		private bool allImagesinLocal = false;
		/// <summary>
		/// Starts as true; SetImagesURI clears it and SetImageInfos recomputes it from the
		/// ImageInfo entries.
		/// </summary>
		private bool encrypted = true;

		public TextView _ImageNumber;

		private bool disableOnFling;

		public bool DisableOnFling
		{
			get { return disableOnFling; }
			set { disableOnFling = value; }
		}

		private bool downloadingInAction = false;

		private GestureListener Gesture;

		public bool spareParts = true;

		#region Costants
		private float SWIPE_MIN_DISTANCE;
		/// <summary>
		/// A fling changes the image only while the current scale is at most 0.2 above the fitted
		/// minimum, so a zoomed-in image is panned instead.
		/// </summary>
		private float SWIPE_MIN_ZOOM = 0.2f;

		private float SWIPE_THRESHOLD_VELOCITY;
		/// <summary>
		/// Upper zoom bound, used both by the pinch limits and by double-tap zoom.
		/// </summary>
		private float MAX_SCALE = 10.0f;
		#endregion

		#region Variables
		private Matrix mMatrix;
		/// <summary>
		/// Buffer reused by GetValue for every matrix read instead of allocating a new array per
		/// call.
		/// </summary>
		private readonly float[] mMatrixValues = new float[9];

		//display width height.

		private int mWidth;
		private int mHeight;

		private int mIntrinsicWidth;
		private int mIntrinsicHeight;
		private float mScale;
		/// <summary>
		/// Fit-to-view scale computed in SetFrame; pinch zoom and Cutting never let the image
		/// shrink below it.
		/// </summary>
		private float mMinScale;

		/// <summary>
		/// Finger spacing at the previous pinch event; the pinch scale comes from the change since
		/// then.
		/// </summary>
		private float mPrevDistance;

		//detect scaling
		private bool isScaling;

		/// <summary>
		/// Last single-finger position; each move pans by the difference from it.
		/// </summary>
		private int mPrevMoveX;
		private int mPrevMoveY;

		private GestureDetector _GestureDetector;

		#endregion

		/// <summary>
		/// Per-image ids parallel to _ListImages, used only outside local mode. An id of 0 means
		/// the counter is shown directly; any other value is passed to the download task.
		/// </summary>
		public IList<Java.Lang.Integer> ImageIds;

		/// <summary>
		/// Must be called before the next Initialize, because GestureListener reads the list
		/// reference when it is constructed.
		/// </summary>
		public void SetImageIds(IList<Java.Lang.Integer> _ImageIds)
		{
			ImageIds = _ImageIds;
		
		}

		public void SetToLocalPath()
		{
			allImagesinLocal = true;
		}
			
		/// <summary>
		/// basic Construct.
		/// </summary>
		/// <param name="context">application context.</param>
		/// <param name="attr">images view xml node attribute.</param>
		public UGen_ImageViewer (Context context, IAttributeSet attr): base(context, attr)
		{
			_Context = context;
			_ListImages = new List<Android.Net.Uri> ();

			DisableOnFling = false;

			Initialize ();
		}
		/// <summary>
		/// basic Construct
		/// </summary>
		/// <param name="context">application context.</param>
		public UGen_ImageViewer (Context context): base(context)
		{
			_Context = context;
			_ListImages = new List<Android.Net.Uri> ();
			DisableOnFling = false;

			Initialize ();
		}

		/// <summary>
		/// BitmapDrawable cannot set another BitmapDrawable in disappeared.
		/// This deletes the BitmapDrawable, run the garbage collection, 
		/// deletes data in advance of other BitmapDrawable.
		/// </summary>
		public void DeleteImage() {
			((Drawable as BitmapDrawable)).Dispose ();
			// Runs after the cast-and-dispose above, which expects the current drawable to be a
			// BitmapDrawable.
			System.GC.Collect();
		}
		/// <summary>
		/// set Bitmap to ImageView.
		/// </summary>
		/// <param name="bm">set bitmap. Calling SetImageRes, SetImageURI also.</param>
		public override void SetImageBitmap (Bitmap bm)
		{
			base.SetImageBitmap (bm);

			this.Invalidate ();
			// Re-reads the intrinsic size of the new bitmap and resets the matrix and gesture
			// listener.
			Initialize ();
		}

		/// <summary>
		/// set resource.
		/// </summary>
		/// <param name="resId">resource id</param>
		public override void SetImageResource (int resId)
		{
			base.SetImageResource (resId);
			Initialize ();
		}

		/// <summary>
		/// Decodes in two passes: the first reads only the dimensions, and the second subsamples by
		/// the larger of the height and width ratios, each rounded up. A 3000x1600 file with bounds
		/// 1000x800 gives ratios 2 and 3, so InSampleSize is 3. If neither ratio exceeds 1, the
		/// file decodes at full size.
		/// </summary>
		private Bitmap ShrinkBitmap(string file, int width, int height){
			BitmapFactory.Options options = new BitmapFactory.Options ();
			options.InJustDecodeBounds = true;

			BitmapFactory.DecodeFile (file, options);

			int heightRatio = (int) Math.Ceiling(((float)options.OutHeight / (float)height));
			int widthRatio = (int) Math.Ceiling(((float)options.OutWidth / (float)width));

			if(heightRatio > 1 || widthRatio > 1)
				if(heightRatio > widthRatio)
					options.InSampleSize = heightRatio;
				else
					options.InSampleSize = widthRatio;

			options.InJustDecodeBounds = false;

			return BitmapFactory.DecodeFile (file, options);
		}

		/// <summary>
		/// Specify URI of image to be displayed.
		/// </summary>
		/// <param name="image">URI.</param>
		public override void SetImageURI (Android.Net.Uri image)
		{
			// Any exception during disposal or decoding is caught and dropped, and the view is not
			// updated.
			try {
				// The old bitmap drawable is disposed and a collection forced before the next
				// image is decoded.
				if(Drawable != null){
					((Drawable as BitmapDrawable)).Dispose ();
					System.GC.Collect ();
				}
				// Local, encrypted files go through CryptoHelper, which decrypts and shrinks to
				// the same bounds; everything else is read straight from the file path.
				if (allImagesinLocal && encrypted) {
					Bitmap bmp = CryptoHelper.DecryptAndShrinkBitmap (image.Path, 1027, 768);
					base.SetImageBitmap (bmp);

					bmp.Dispose();

				} else {
					var bmp1 = ShrinkBitmap (image.Path, 1027, 768);

					base.SetImageBitmap (bmp1);

					bmp1.Dispose ();
				}

				this.Invalidate ();
				// Initialize rebuilds the matrix and gesture listener for the new image.
				Initialize ();
			} catch (Exception) {
			}
		}

        /// <summary>
        /// set images array.
        /// </summary>
        /// <param name="images">images(URI-String format) array </param>
        /// <param name="index">first display image index</param>
        public void SetImagesURI(IList<String> images, int index) {
            // Switches to local, unencrypted mode and replaces the list. index must be a valid
            // position in images; a null list leaves the list empty and passes null on to
            // SetImageURI.
            SetToLocalPath();
            encrypted = false;
            _ListImages.Clear();
            if (images == null)
            {
                SetImageURI(null);
                return;
            }
            for (int i = 0; i < images.Count; i++)
            {
                _ListImages.Add(Android.Net.Uri.Parse(images[i]));
            }
            _Index = index;
            SetImageURI(_ListImages[_Index]);
            this.Invalidate();
            Initialize();
        }

		public void SetImageInfos(IList<ImageInfo> images, int index)
		{
			// SetImagesURI resets encrypted to false, so the first decode reads without
			// decryption. The flag is set only afterwards, and the current image is decoded again
			// with it. encrypted becomes true if any entry is encrypted, and then applies to the
			// whole list.
			SetImagesURI(images.Select(i => i.FilePath).ToList(), index);
			encrypted = images.Any(i => i.Encrypted);
			SetImageURI(_ListImages[_Index]);
		}

		public void SetImageInfo(ImageInfo image)
		{
			SetImageInfos(new List<ImageInfo> { image }, 0);
		}

		/// <summary>
		/// Works like SetImagesURI but leaves encrypted untouched, so local files are decrypted
		/// unless an earlier call cleared the flag.
		/// </summary>
		public void SetImagesURIFromSparePartsDrawing(IList<String> images, int index)
		{
			allImagesinLocal = true;
			_ListImages.Clear();
			if (images == null)
			{
				SetImageURI(null);
				return;
			}
			for (int i = 0; i < images.Count; i++)
			{
				_ListImages.Add(Android.Net.Uri.Parse(images[i]));
			}
			_Index = index;
			SetImageURI(_ListImages[_Index]);
			this.Invalidate();
			Initialize();
		}

		/// <summary>
		/// Redisplays the current image. Outside local mode it then writes the "n/total" counter
		/// when the id is 0, or otherwise starts the download task for the current id. The download
		/// task exists only if spareParts was false when the listener was built. In local mode the
		/// counter is not written here.
		/// </summary>
		public void SetNumberControl(TextView imageNumber) {
			_ImageNumber = imageNumber;

			SetImageURI (_ListImages[_Index]);
			if(!allImagesinLocal){
				if ((int)ImageIds[_Index] == 0) {
					_ImageNumber.Text = (_Index + 1) + "/" + _ListImages.Count;
				} else {
					this.Gesture.downL.Execute (new Java.Lang.Integer(_Index),ImageIds[_Index]);
				}
			}
		}	

		/// <summary>
		/// initialize current variables.
		/// </summary>
		private void Initialize() {

			// The Matrix scale type makes ImageMatrix control drawing, and a fresh identity matrix
			// discards any previous zoom.
			SetScaleType (ImageView.ScaleType.Matrix);
			mMatrix = new Matrix();

			Drawable d = Drawable;
			if(d != null){
				mIntrinsicWidth = d.IntrinsicWidth;
				mIntrinsicHeight = d.IntrinsicHeight;

				// The touch listener is attached only once a drawable exists.
				this.SetOnTouchListener(this);
			}
				
			// A new listener is created each time, so changes to DisableOnFling, ImageIds, local
			// mode or spareParts take effect at the next Initialize.
			Gesture = new GestureListener (this, DisableOnFling);
            _GestureDetector = new GestureDetector(_Context, Gesture);

		}

		public void SpareParts(bool sp) 
		{
			spareParts = sp;
		}

		/// <summary>
		/// Sets the frame.
		/// </summary>
		/// <returns>The frame.</returns>
		/// <param name="l">The left position</param>
		/// <param name="t">The top position</param>
		/// <param name="r">The right position</param>
		/// <param name="b">The bottom position</param>
		///
		protected override bool SetFrame (int l, int t, int r, int b)
		{
			// Receives the new bounds of the view and fits the image by width first. A 2000x1000
			// image in a 1000x800 view gets scale 0.5 and height 500, which fits. A 1000x2000
			// image would be 2000 tall, more than 800, so it is fitted by height at 0.4 instead.
			// The fitted scale becomes mMinScale, and Cutting then centers the result.
			mWidth = r - l;
			mHeight = b - t;
			mMatrix.Reset();

			int viewWidth = r - l;

			//fitting.
			mScale = (float)viewWidth / (float)mIntrinsicWidth;

			int ydistance = 0, xdistance = 0;

			//fit to vertical
			if(mScale * mIntrinsicHeight > mHeight){
				mScale = (float)mHeight / (float)mIntrinsicHeight;
				mMatrix.PostScale(mScale, mScale);

				xdistance = (r - mWidth) / 2;
				ydistance = 0;
			}else{
				mMatrix.PostScale(mScale, mScale);

				ydistance = (b - mHeight) / 2;
				xdistance = 0;
			}
			mMatrix.PostTranslate(xdistance, ydistance);
			ImageMatrix = mMatrix;
			mMinScale = mScale;

			ZoomTo (mMinScale / GetScale (), mWidth / 2, mHeight / 2);

			Cutting ();

			return base.SetFrame (l, t, r, b);
		}

		protected float GetValue(Matrix matrix, int whichValue) {
			matrix.GetValues (mMatrixValues);
			return mMatrixValues [whichValue];
		}
		/// <summary>
		/// return current image scale.
		/// </summary>
		/// <returns>The scale.</returns>
		protected float GetScale() {
			return GetValue (mMatrix, Matrix.MscaleX);
		}

		/// <summary>
		/// return current image x position.
		/// </summary>
		/// <returns>The translate x.</returns>
		public float GetTranslateX() {
			return GetValue (mMatrix, Matrix.MtransX);
		}
		/// <summary>
		/// return current image y position.
		/// </summary>
		/// <returns>The translate y.</returns>
		protected float GetTranslateY() {
			return GetValue (mMatrix, Matrix.MtransY);
		}


		/// <summary>
		/// Toggles the zoom: if the scale is more than 0.1 above the fitted scale, it returns to
		/// that scale; otherwise it zooms to MAX_SCALE. Both branches pass a ratio to the current
		/// scale because ZoomTo multiplies; at scale 2 with a minimum of 0.5 the factor is 0.25.
		/// Setting isScaling blocks single-finger panning until the fingers lift.
		/// </summary>
		protected void MaxZoomTo(int x, int y) {
			if (mMinScale != GetScale() && (GetScale() - mMinScale) > 0.1f){
				float scale = (mMinScale / GetScale());
				ZoomTo(scale, x, y);
			}else{
				float scale = (MAX_SCALE / GetScale());
				ZoomTo(scale, x, y);
			}
			//detect scaling
			isScaling = true;
		}

		/// <summary>
		/// zoom to : base on default position. 
		/// </summary>
		/// <param name="scale">display scale.</param>
		/// <param name="x">Position x.</param>
		/// <param name="y">Position y.</param>
		public void ZoomTo(float scale, int x, int y) {
			// Scales relative to the current matrix, then shifts so the view centre stays fixed
			// and the given point moves toward the centre. With mWidth 1000 and factor 2, the
			// first shift is -500, and a tap at x 700 adds -(200 * 2) = -400.
			mMatrix.PostScale(scale, scale);
			mMatrix.PostTranslate(-((mWidth * scale) - mWidth) / 2, -((mHeight * scale) - mHeight) / 2);
			mMatrix.PostTranslate(-(x - (mWidth / 2)) * scale, 0);
			mMatrix.PostTranslate(0, -(y - (mHeight / 2)) * scale);
			ImageMatrix = mMatrix;
		}

		/// <summary>
		/// Cutting : if image is too small in compared to screen, turn image back to original state.
		/// </summary>
		public void Cutting() {

			// For an image larger than the view, clamps the translation so no gap opens at any
			// edge; an axis where the image is smaller is centred instead. For example, an
			// 800-wide image at x 50 in a 1000-wide view is pushed to 0 and then moved right by
			// 100.
			int width = (int) (mIntrinsicWidth * GetScale());
			int height = (int) (mIntrinsicHeight * GetScale());

			//too right
			if(GetTranslateX() < -(width - mWidth)) {

				mMatrix.PostTranslate(-(GetTranslateX() + width - mWidth), 0);
			}

			//too left
			if(GetTranslateX() > 0) {

				mMatrix.PostTranslate(-(GetTranslateX()), 0);
			}

			//too much down
			if(GetTranslateY() < -(height - mHeight)) {

				mMatrix.PostTranslate(0, -(GetTranslateY() + height - mHeight));
			}

			//too much up
			if(GetTranslateY() > 0) {

				mMatrix.PostTranslate(0, -(GetTranslateY()));
			}

			//cutting if it is too much small
			if(width < mWidth) {
				mMatrix.PostTranslate((mWidth - width) / 2, 0);
			}
			if(height < mHeight) {
				mMatrix.PostTranslate(0, (mHeight - height) / 2);
			}

			//image could't be smaller than a certain scale.
			if(GetScale() < mMinScale){

				mMatrix.PostScale(mMinScale / GetScale(), mMinScale / GetScale());
			}

			ImageMatrix = mMatrix;
		}

		/// <summary>
		/// obtain the distance between two point.
		/// </summary>
		/// <returns>The distance.</returns>
		/// <param name="x0">The zeroth x.</param>
		/// <param name="x1">The first x.</param>
		/// <param name="y0">The zeroth y.</param>
		/// <param name="y1">The first y.</param>
		private float Distance(float x0, float x1, float y0, float y1) {
			float x = x0 - x1;
			float y = y0 - y1;
			return FloatMath.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// obtain device display distance.
		/// </summary>
		/// <returns>The distance.</returns>
		private float dispDistance() {
			// Length of the view diagonal, against which pinch movement is measured.
			return FloatMath.Sqrt (mWidth * mWidth + mHeight * mHeight);
		}


		public override bool OnTouchEvent (MotionEvent e)
		{
			// The gesture detector sees every event first. When it consumes one, such as a double
			// tap or an accepted fling, manual pan and pinch handling is skipped.
			if(_GestureDetector.OnTouchEvent (e)) {
				return true;
			}


			int pCount = e.PointerCount;

			switch(e.Action){
			case MotionEventActions.Down:
			case MotionEventActions.PointerDown:
			case MotionEventActions.Pointer2Down:

				//multi touch.
				if(pCount >= 2) {

					// A second finger starts a pinch: the finger spacing is recorded and scaling
					// mode begins.
					float distance = Distance(e.GetX(0), e.GetX(1), e.GetY(0), e.GetY(1));
					mPrevDistance = distance;

					//detect scaling
					isScaling = true;
				}else{

					// A single finger records the start point of the pan.
					mPrevMoveX = (int) e.GetX();
					mPrevMoveY = (int) e.GetY();
				}

				break;

			case MotionEventActions.Move:
				//multi touch.
				if(pCount >= 2 && isScaling == true){
					float distance = Distance(e.GetX(0), e.GetX(1), e.GetY(0), e.GetY(1));
					float moveDistance = distance - mPrevDistance;
					mPrevDistance = distance;

					// The spacing change is divided by the display diagonal, then one is added and
					// the result squared. With a 1000 px diagonal and fingers moving 50 px apart,
					// 0.05 becomes 1.05 and then 1.1025. A zoom that would leave the range between
					// mMinScale and MAX_SCALE is skipped, though clamping still runs.
					float scale = moveDistance / dispDistance();

					scale++;
					scale = (scale * scale);

					if(GetScale() * scale > mMinScale && GetScale() * scale < MAX_SCALE)
						ZoomTo(scale, mWidth / 2, mHeight / 2);

					Cutting();

				} else if (isScaling == false) {

					// Panning moves the image by the finger delta since the last event; this
					// branch is skipped while isScaling is set, even with one finger down.
					int moveX = mPrevMoveX - (int) e.GetX();
					int moveY = mPrevMoveY - (int) e.GetY();

					mPrevMoveX = (int) e.GetX();
					mPrevMoveY = (int) e.GetY();

					mMatrix.PostTranslate(-moveX, -moveY);

					Cutting();
				}
				break;

			case MotionEventActions.Up:
			case MotionEventActions.PointerUp:
			case MotionEventActions.Pointer2Up:
				// On PointerUp the lifted finger is still counted, so lifting one of two fingers
				// reports 2, and scaling continues until the Up of the last finger.
				if(e.PointerCount <= 1) {
					isScaling = false;
				}
				break;
			case MotionEventActions.Cancel:
			case MotionEventActions.Outside:
				break;
			}

			// Returns true for every event so the view keeps receiving the rest of the gesture.
			return true;
		}

		/// <summary>
		/// Handles double taps and flings for the viewer; it reads the local flag and the ImageIds
		/// reference when it is constructed.
		/// </summary>
		private class GestureListener : GestureDetector.SimpleOnGestureListener
		{
			private UGen_ImageViewer _GestureOnImage;

			private bool DisableOnFling;

			public IList<Java.Lang.Integer> ImageIds;

			private bool isLocal;

			public DownloadFilesTask downL;

			public GestureListener(UGen_ImageViewer image, bool disableOnFling)
			{

				_GestureOnImage = image; 

				ImageIds = _GestureOnImage.ImageIds;

				isLocal = _GestureOnImage.allImagesinLocal;

				DisableOnFling = disableOnFling;

				// The download task exists only when spareParts is false, and the paths that call
				// downL depend on that. The viewer's Context is cast to ImageFullScreen, so in
				// this mode the viewer must belong to that activity.
				if (!_GestureOnImage.spareParts) {
					this.downL = new DownloadFilesTask (_GestureOnImage,(ImageFullScreen) _GestureOnImage.Context	              
					             );
				}
			  }


			/// <summary>
			/// Process double tap event.
			/// </summary>
			/// <returns>The double tap.</returns>
			/// <param name="e">The number of tap.</param>
			public override bool OnDoubleTap (MotionEvent e)
			{
				//Max Zoom[or Max Zoom to original size.]
				_GestureOnImage.MaxZoomTo((int)e.GetX(), (int)e.GetY());

				//if image scale is too small.image to original state.
				_GestureOnImage.Cutting();
				return base.OnDoubleTap(e);
			}

			/// <summary>
			/// flick. determine flick is valid.
			/// </summary>
			/// <returns>The fling.</returns>
			/// <param name="e1">E1.</param>
			/// <param name="e2">E2.</param>
			/// <param name="velocityX">Velocity x.</param>
			/// <param name="velocityY">Velocity y.</param>
			public override bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
			{
				// Flings are ignored when disabled or when the image is zoomed more than
				// SWIPE_MIN_ZOOM above the fitted scale. A right-to-left swipe advances and a
				// left-to-right swipe goes back; at either end of the list the fling is not
				// consumed.
				if (!DisableOnFling && _GestureOnImage.GetScale() <= _GestureOnImage.mMinScale + _GestureOnImage.SWIPE_MIN_ZOOM) {
					if (e1 != null && e2 != null 
						&& (e1.GetX() - e2.GetX()) > _GestureOnImage.SWIPE_MIN_DISTANCE 
						&& Math.Abs(velocityX) > _GestureOnImage.SWIPE_THRESHOLD_VELOCITY) {


						//next image
						if(_GestureOnImage._Index < _GestureOnImage._ListImages.Count - 1){

							// Outside local mode, the id at the new position decides the next
							// step: 0 updates the counter at once, and any other id hands the
							// position and id to the download task. _ImageNumber must already be
							// set here, since it is written without a null check.
							if (!isLocal) {
								_GestureOnImage._Index++;
								_GestureOnImage.SetImageURI (_GestureOnImage._ListImages[_GestureOnImage._Index]);
								if ((int)ImageIds [_GestureOnImage._Index] == 0) {
									_GestureOnImage._ImageNumber.Text = (_GestureOnImage._Index + 1) + "/" + _GestureOnImage._ListImages.Count;
								} else {
									this.downL.TryExecute (_GestureOnImage._Index,ImageIds[_GestureOnImage._Index]);
								}
							} else {
								// Local mode increments the index inline and updates the counter
								// only when one was registered through SetNumberControl.
								_GestureOnImage.SetImageURI (_GestureOnImage._ListImages[++_GestureOnImage._Index]);

								if (_GestureOnImage._ImageNumber != null) {
									_GestureOnImage._ImageNumber.Text = (_GestureOnImage._Index + 1) + "/" + _GestureOnImage._ListImages.Count;
								}
							}

	

							return true;
						}else {
							return false;
						}

					} else if (e1 != null && e2 != null 
						&& (e2.GetX() - e1.GetX()) > _GestureOnImage.SWIPE_MIN_DISTANCE 
						&& Math.Abs(velocityX) > _GestureOnImage.SWIPE_THRESHOLD_VELOCITY) {

						//previous image
						if(_GestureOnImage._Index > 0){

							
							// Mirrors the forward case, decrementing the index instead.
							if (!isLocal) {
								_GestureOnImage._Index--;
								_GestureOnImage.SetImageURI (_GestureOnImage._ListImages[_GestureOnImage._Index]);


								if ((int)ImageIds [_GestureOnImage._Index] == 0) {
									_GestureOnImage._ImageNumber.Text = (_GestureOnImage._Index + 1) + "/" + _GestureOnImage._ListImages.Count;

								} else {

									this.downL.TryExecute (_GestureOnImage._Index,ImageIds[_GestureOnImage._Index]);

								}	
							} else {
								_GestureOnImage.SetImageURI (_GestureOnImage._ListImages[--_GestureOnImage._Index]);


								if (_GestureOnImage._ImageNumber != null && _GestureOnImage._ListImages != null) {
									_GestureOnImage._ImageNumber.Text = (_GestureOnImage._Index + 1) + "/" + _GestureOnImage._ListImages.Count;
								}
							}



							return true;
						} else {
							return false;
						}
					}
				}
				return false;
			}

			public override bool OnScroll (MotionEvent e1, MotionEvent e2,
				float distanceX, float distanceY)
			{
				return base.OnScroll (e1, e2, distanceX, distanceY);
			}
		}


		/// <summary>
		/// Touch-listener callback registered in Initialize; it forwards to ImageView's own
		/// OnTouchEvent, not to the override above.
		/// </summary>
		public bool OnTouch (View v, MotionEvent e)
		{
			return base.OnTouchEvent (e);
		}
	}
}
