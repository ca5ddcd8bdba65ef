/*
 * Android activity that links an NFC tag serial and a QR code text to one selected ride or
 * category, kept in the EntityFilterCodeData store. OnCreate initializes the NFC plugin,
 * Essentials and the barcode scanner, then Init wires views and handlers. Picking an asset goes
 * out to SelectCategories and comes back through OnActivityResult, which loads any codes already
 * stored for it or registers it as new. NFC tags arrive in Current_OnMessageReceived and QR codes
 * come from ReadQRcode; both only fill a text field, and LinkNFC/LinkQRCODE store the value.
 * CodeAlreadyLinked stops a code that belongs to another asset, and SetNFCGui/SetQRCODEGui are the
 * only writers of the two linked flags.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Plugin.NFC;
using Briteria.Storage;
using Briteria.UserInterface.Datastore;
using ZXing;
using ZXing.Mobile;
using Briteria.Storage.Entities;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Select filter over asset", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    class EntityFilterCodePage : Activity
    {
        /// <summary>
        /// Holds the selected asset's description; the link and search handlers treat an empty
        /// value as "no asset selected" and stop with a toast.
        /// </summary>
        EditText assetTextField;
        /// <summary>
        /// Candidate or linked NFC serial; LinkNFC stores whatever this field holds, so a value
        /// typed by hand is stored the same way as a scanned one.
        /// </summary>
        EditText nfcCodeTextField;
        EditText qrcodeTextField;

        ImageView assetSearch;
        ImageView nfcSearch;
        ImageView qrcodeSearch;
        /// <summary>
        /// Link/unlink icons also act as the state display, swapped between the link and checked
        /// images by SetNFCGui/SetQRCODEGui.
        /// </summary>
        ImageView linkUnlinkNFC;
        ImageView linkUnlinkQrcode;
        ImageView clean;

        /// <summary>
        /// Id of the selected ride or category, used as the key for every store update; Clean_Click
        /// resets it to 0.
        /// </summary>
        int assetId;
        /// <summary>
        /// Set in OnActivityResult and used only when a new asset is registered with
        /// AddOrUpdateAsset.
        /// </summary>
        QrCodeEntityType entityType;
        string assetDescription;
        /// <summary>
        /// Mirrors the NFC icon state and is changed only through SetNFCGui; it decides whether the
        /// link button links or unlinks and whether NFC listening may start.
        /// </summary>
        bool isNFCLinked;
        bool isQRCODELinked;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            this.SetContentView(Resource.Layout.EntityFilterCodePage);

            // The plugins are initialized before Init because Init queries CrossNFC support and
            // availability.
            CrossNFC.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            MobileBarcodeScanner.Initialize(Application);

            // Init contains no await, so it runs to completion before OnCreate returns.
            Init();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Passes new intents on to the NFC plugin so it can process them and raise
            // OnMessageReceived.
            CrossNFC.OnNewIntent(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();

            CrossNFC.OnResume();

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Pairs with the subscription made in Init when NFC is usable.
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
        }

        private async void Init()
        {
            SetCultureLabels();

            assetTextField = FindViewById<EditText>(Resource.Id.EnityFilterCodeAssetDescription);
            ((TextView)assetTextField).SetTextColor(new Color(ContextCompat.GetColor(this.ApplicationContext, Resource.Color.rm_white)));

            nfcCodeTextField = FindViewById<EditText>(Resource.Id.EnityFilterCodeNFC);
            qrcodeTextField = FindViewById<EditText>(Resource.Id.EnityFilterCodeQRCODE);

            assetSearch = FindViewById<ImageView>(Resource.Id.ImageViewSearchAsset);

            nfcSearch = FindViewById<ImageView>(Resource.Id.ImageViewSearchNFC);
            qrcodeSearch = FindViewById<ImageView>(Resource.Id.ImageViewSearchQRCODE);

            linkUnlinkNFC = FindViewById<ImageView>(Resource.Id.ImageViewLinkUnlinkNFC);
            linkUnlinkQrcode = FindViewById<ImageView>(Resource.Id.ImageViewLinkUnlinkQRCODE);

            clean = FindViewById<ImageView>(Resource.Id.CleanAllData);

            clean.Click += Clean_Click;

            linkUnlinkNFC.Click += LinkUnlinkNFC_Click;
            linkUnlinkQrcode.Click += LinkUnlinkQrcode_Click;

            assetSearch.Click += SearchAsset_Click;

            nfcSearch.Click += SearchNFC_Click;
            qrcodeSearch.Click += ReadQrCode_Click;

            // The two checkboxes act as exclusive options: each click handler unchecks the other
            // box and persists its own tag type as the default.
            CheckBox nfcCheckBox = FindViewById<CheckBox>(Resource.Id.EnityFilterCodeNFCChecked);
            nfcCheckBox.Click += NfcCheckBox_Click;

            CheckBox qrcodeCheckBox = FindViewById<CheckBox>(Resource.Id.EnityFilterCodeQRCODEChecked);
            qrcodeCheckBox.Click += QrcodeCheckBox_Click;

            // Blocks on the task's Result to read the stored default; any value other than NFC
            // checks the QR code box.
            if (EntityFilterCodeData.Instance.GetDefaultTagType().Result == TagTypes.NFC)
            {
                nfcCheckBox.Checked = true;
                qrcodeCheckBox.Checked = false;
            }
            else
            {
                nfcCheckBox.Checked = false;
                qrcodeCheckBox.Checked = true;
            }

            CrossNFC.Legacy = true;

            // The checks run in order and stop at the first failure, so the tag handler is
            // subscribed only when NFC is supported, available and enabled; otherwise tags never
            // reach Current_OnMessageReceived.
            if (!CrossNFC.IsSupported)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Supported, ToastLength.Short).Show();
            }
            else if (!CrossNFC.Current.IsAvailable)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Available, ToastLength.Short).Show();
            }
            else if (!CrossNFC.Current.IsEnabled)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Enabled, ToastLength.Short).Show();
            }
            else
            {
                CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            }
        }

        /// <summary>
        /// Fills the static labels with localized strings from AppResources.
        /// </summary>
        private void SetCultureLabels()
        {
            FindViewById<TextView>(Resource.Id.LabelCategory_Title).Text = AppResources.NFCQRCODE_Button_Default_Action;
            FindViewById<TextView>(Resource.Id.LabelEntityFilterCodeTitle).Text = AppResources.NFCQRCODE_Link_Tag_Asset;
            FindViewById<TextView>(Resource.Id.LabelEntityFilterCodeAssetDescription).Text = AppResources.NFCQRCODE_Select_Asset_Desc;
            FindViewById<TextView>(Resource.Id.LabelReadNfc).Text = AppResources.NFCQRCODE_Read_NFC;
            FindViewById<TextView>(Resource.Id.LabelReadQrCode).Text = AppResources.NFCQRCODE_Read_Qrcode_Label;
        }

        /// <summary>
        /// Uses the tag's serial number as the NFC code. A null serial or one owned by another
        /// asset is rejected; otherwise the current NFC link is cleared in the store and the serial
        /// is put in the field, where it stays unsaved until the link button runs LinkNFC.
        /// </summary>
        private void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            string nfcId = tagInfo.SerialNumber;

            if (nfcId == null)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Empty_NFC_Tag, ToastLength.Short).Show();
                return;
            }

            // Matches against the current assetId are ignored, so rescanning the tag already
            // stored for this asset passes.
            if (CodeAlreadyLinked(nfcId, isNFC: true))
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_nfc_already_linked, ToastLength.Long).Show();
                return;
            }

            this.UnLinkNFC();

            nfcCodeTextField.Text = nfcId;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Request code 0 is the one SearchAsset_Click uses when starting the selection
            // activity.
            this.FinishActivity(0);
        }

        /// <summary>
        /// Resets only the screen: fields, assetId and the linked flags. SetNFCGui/SetQRCODEGui are
        /// called instead of the UnLink methods, so stored links stay untouched, as do entityType
        /// and assetDescription.
        /// </summary>
        void Clean_Click(object sender, EventArgs e)
        {
            assetTextField.Text = "";
            nfcCodeTextField.Text = "";
            qrcodeTextField.Text = "";

            assetId = 0;

            SetNFCGui(false);
            SetQRCODEGui(false);
        }

        /// <summary>
        /// Toggles on the linked flag; if LinkNFC rejects the code, the flag stays false and the
        /// icon keeps showing the link image.
        /// </summary>
        void LinkUnlinkNFC_Click(object sender, EventArgs e)
        {
            if (assetTextField.Text == "")
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Select_Asset, ToastLength.Long).Show();
                return;
            }

            if (isNFCLinked)
            {
                UnLinkNFC();
            }
            else
            {
                LinkNFC();
            }
        }

        void LinkUnlinkQrcode_Click(object sender, EventArgs e)
        {
            if (assetTextField.Text == "")
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Select_Asset, ToastLength.Long).Show();
                return;
            }

            if (isQRCODELinked)
            {
                UnLinkQRCODE();
            }
            else
            {
                LinkQRCODE();
            }
        }

        /// <summary>
        /// Persists QRCODE as the default that Init reads the next time the page opens.
        /// </summary>
        void QrcodeCheckBox_Click(object sender, EventArgs e)
        {
            CheckBox nfcCheckBox = FindViewById<CheckBox>(Resource.Id.EnityFilterCodeNFCChecked);
            nfcCheckBox.Checked = false;

            EntityFilterCodeData.Instance.SetDefaultTagType(TagTypes.QRCODE);
        }

        void NfcCheckBox_Click(object sender, EventArgs e)
        {
            CheckBox qrcodeCheckBox = FindViewById<CheckBox>(Resource.Id.EnityFilterCodeQRCODEChecked);
            qrcodeCheckBox.Checked = false;

            EntityFilterCodeData.Instance.SetDefaultTagType(TagTypes.NFC);
        }

        /// <summary>
        /// Listening starts only while no NFC code is linked; the user must unlink first before a
        /// new tag can replace the current one.
        /// </summary>
        void SearchNFC_Click(object sender, EventArgs e)
        {

            if (assetTextField.Text == "")
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Select_Asset, ToastLength.Long).Show();
                return;
            }

            if (isNFCLinked)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Unlink_NFC, ToastLength.Long).Show();
            }
            else
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Listening, ToastLength.Long).Show();

                CrossNFC.Current.StartListening();
            }
        }

        void ReadQrCode_Click(object sender, EventArgs e)
        {
            if (assetTextField.Text == "")
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Select_Asset, ToastLength.Long).Show();
                return;
            }

            if (isQRCODELinked)
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_Unlink_QRCODE, ToastLength.Long).Show();
            }
            else
            {
                ReadQRcode();
            }
        }

        /// <summary>
        /// Any scanner exception is logged and treated like a null result, so both end with the
        /// "not read" toast. No unlink is needed before filling the field because ReadQrCode_Click
        /// calls this only when no QR code is linked.
        /// </summary>
        private async void ReadQRcode()
        {
            ZXing.Result barcodeResult = null;

            try
            {
                barcodeResult = await new MobileBarcodeScanner().Scan();
            }
            catch (Exception exc)
            {
                Briteria.Logger.Logger.Default.Log("QR Code not read", exc);
            }

            if (barcodeResult == null)
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_not_read, ToastLength.Long).Show();
                return;
            }
            else if (CodeAlreadyLinked(barcodeResult.Text, isQRCODE: true))
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_already_linked, ToastLength.Long).Show();
                return;
            }

            EditText qrcodetextField = FindViewById<EditText>(Resource.Id.EnityFilterCodeQRCODE);
            qrcodetextField.Text = barcodeResult.Text;
        }

        /// <summary>
        /// Opens SelectCategories with an empty path and exactly one selectable item; the chosen
        /// asset returns in OnActivityResult under request code 0.
        /// </summary>
        private void SearchAsset_Click(object sender, EventArgs e)
        {

            Intent intent = new Intent(this, typeof(SelectCategories));
            intent.PutStringArrayListExtra("SelectSubject_Path", new System.Collections.Generic.List<string>());
            intent.PutExtra("SelectSubject_MinSelectedItems", 1);
            intent.PutExtra("SelectSubject_MaxSelectedItems", 1);

            this.StartActivityForResult(intent, 0);
            this.OverridePendingTransition(Resource.Animation.slide_in_from_right, Resource.Animation.slide_out_from_right);
        }

        // When the callee returns
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            // The request code is not checked, so any OK result is read as an asset selection. The
            // ride array is read first and the category array second, so if both hold ids the
            // category wins: rides [7] and categories [3] give entityType Category and assetId 3.
            // If both are empty, assetId keeps its previous value.
            base.OnActivityResult(requestCode, resultCode, data);
            // The callee finished OK
            if (resultCode == Android.App.Result.Ok)
            {

                // These extra names match the SelectSubject_ keys that SearchAsset_Click sends.
                int[] selectedRideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds");

                // If an asset has been selected
                if (selectedRideIds.Length > 0)
                {
                    // Entity type = ride
                    entityType = QrCodeEntityType.Ride;

                    // Get ride id
                    assetId = (int)selectedRideIds[0];
                }

                int[] selectedCategoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds");

                // If a category has been selected
                if (selectedCategoryIds.Length > 0)
                {
                    entityType = QrCodeEntityType.Category;

                    // Get category id
                    assetId = (int)selectedCategoryIds[0];
                }

                var selectedDescriptions = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions");

                // If an asset has been selected
                if (selectedDescriptions.Count > 0)
                {
                    assetDescription = selectedDescriptions[0];
                }
                else
                {
                    assetDescription = "";
                }

                assetTextField.Text = assetDescription;

                try
                {
                    // A stored record means the asset was seen before: its codes are restored into
                    // the fields and LinkNFC/LinkQRCODE re-run their checks before writing the
                    // same values back. If a check fails, the field stays filled but shows as
                    // unlinked.
                    DB_EntityFilterCode assetData = EntityFilterCodeData.Instance.GetAsset(assetId);

                    // If an asset as already been selected
                    if (assetData != null)
                    {

                        // Initialize NFC text field
                        if (assetData.NFC != null)
                        {
                            nfcCodeTextField.Text = assetData.NFC;
                            LinkNFC();
                        }
                        else
                        {
                            nfcCodeTextField.Text = "";
                            UnLinkNFC();
                        }

                        // Initialize QR code text field

                        if (assetData.QRCODE != null)
                        {
                            qrcodeTextField.Text = assetData.QRCODE;
                            LinkQRCODE();
                        }
                        else
                        {
                            qrcodeTextField.Text = "";
                            UnLinkQRCODE();
                        }
                       
                    }
                    // First time an asset is selected
                    else
                    {
                        // New asset: both codes are cleared and unlinked before the record is
                        // added with its type and description.
                        nfcCodeTextField.Text = "";
                        qrcodeTextField.Text = "";
                        UnLinkNFC();
                        UnLinkQRCODE();

                        // Add asset to local data store
                        EntityFilterCodeData.Instance.AddOrUpdateAsset(assetId, entityType, assetDescription);

                    }               
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Stores the trimmed text while the field keeps the original, so " AB12 " is stored as
        /// "AB12". An empty value or a code owned by another asset leaves both the store and the
        /// icon unchanged.
        /// </summary>
        private void LinkNFC() 
        {
            string mNFCCode = nfcCodeTextField.Text.Trim();

            if (string.IsNullOrEmpty(mNFCCode))
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_NFC_Not_Selected, ToastLength.Long).Show();
                return;
            }

            if (CodeAlreadyLinked(mNFCCode, isNFC: true))
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_nfc_already_linked, ToastLength.Long).Show();
                return;
            }

            EntityFilterCodeData.Instance.UpdateNFC(assetId, mNFCCode);

            SetNFCGui(true);
        }

        /// <summary>
        /// Same steps as LinkNFC, applied to the QR code field and the store's QR code value.
        /// </summary>
        private void LinkQRCODE() 
        {
            string mQRCode = qrcodeTextField.Text.Trim();

            if (string.IsNullOrEmpty(mQRCode))
            {
                Toast.MakeText(this, AppResources.NFCQRCODE_QRCODE_Not_Selected, ToastLength.Long).Show();
                return;
            }

            // check if code is already linked
            if (CodeAlreadyLinked(mQRCode, isQRCODE: true))
            {
                Toast.MakeText(this, AppResources.Msg_MainMenu_qrcode_already_linked, ToastLength.Long).Show();
                return;
            }

            EntityFilterCodeData.Instance.UpdateQRCODE(assetId, mQRCode);

            SetQRCODEGui(true);
        }

        /// <summary>
        /// Writes null as this asset's NFC code, then shows the unlinked state; callers handle the
        /// check for a selected asset.
        /// </summary>
        private void UnLinkNFC()
        {
            EntityFilterCodeData.Instance.UpdateNFC(assetId, null);

            SetNFCGui(false);
        }

        private void UnLinkQRCODE()
        {
            EntityFilterCodeData.Instance.UpdateQRCODE(assetId, null);

            SetQRCODEGui(false);
        }

        /// <summary>
        /// Text colour, icon and flag always change together: white text with the checked icon when
        /// linked, black text with the link icon otherwise.
        /// </summary>
        private void SetNFCGui(bool link) 
        {
            if (link)
            {
                nfcCodeTextField.SetTextColor(new Color(ContextCompat.GetColor(this.ApplicationContext, Resource.Color.rm_white)));
                linkUnlinkNFC.SetImageResource(Resource.Drawable.checked_successfully_icon_52);
                isNFCLinked = true;

            }
            else
            {
                nfcCodeTextField.SetTextColor(new Color(ContextCompat.GetColor(this.ApplicationContext, Resource.Color.rm_black)));
                linkUnlinkNFC.SetImageResource(Resource.Drawable.linking_icon_52);
                isNFCLinked = false;
            }
        }

        /// <summary>
        /// QR code counterpart of SetNFCGui, with the same colours and icons.
        /// </summary>
        private void SetQRCODEGui(bool link) 
        {
            if (link)
            {
                qrcodeTextField.SetTextColor(new Color(ContextCompat.GetColor(this.ApplicationContext, Resource.Color.rm_white)));
                linkUnlinkQrcode.SetImageResource(Resource.Drawable.checked_successfully_icon_52);
                isQRCODELinked = true;

            }
            else
            {
                qrcodeTextField.SetTextColor(new Color(ContextCompat.GetColor(this.ApplicationContext, Resource.Color.rm_black)));
                linkUnlinkQrcode.SetImageResource(Resource.Drawable.linking_icon_52);
                isQRCODELinked = false;
            }
        }

        /// <summary>
        /// Returns true only when the store maps the code to an asset other than the current one.
        /// For example, a code mapped to asset 5 gives false while assetId is 5 and true while it
        /// is 8. When isQRCODE is set, only the QR lookup runs; with neither flag set the result is
        /// false. The local assetId shadows the field, hence this.assetId.
        /// </summary>
        private bool CodeAlreadyLinked(string value, bool isQRCODE=false, bool isNFC=false)
        {
            int? assetId;
            QrCodeEntityType assetType;
            string description;
            bool found = false;

            if (isQRCODE)
            {
                // qrcode
                EntityFilterCodeData.Instance.GetAssetIdFromQRCODEId(value, out assetId, out assetType, out description);

                // The null check comes first because a null int? compares as unequal to any int,
                // which would otherwise report an unknown code as linked.
                if (assetId != null && assetId != this.assetId)
                    found = true;                

                return found;
            }

            if (isNFC)
            {
                // nfc
                EntityFilterCodeData.Instance.GetAssetIdFromNFCTagId(value, out assetId, out assetType, out description);

                if (assetId != null && assetId != this.assetId)
                    found = true;                
            }

            return found;
        }

    }
        
}
