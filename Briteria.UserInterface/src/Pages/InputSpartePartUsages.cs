/*
 * Shows one spare part, deserialized from XML passed in the launch intent, and lets the user enter
 * a used quantity and pick the warehouse it comes from. The warehouse list is built from the
 * part's stock entries and sorted by id. The spinner's adapter is built from that same list, so
 * spinner positions index it directly. NumericFilter limits the quantity box to a short decimal
 * number. Save returns an Ok result with the quantity text, the chosen warehouse id and the
 * position the caller passed in; cancel and the back path return Canceled with the page to go back
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Briteria.UserInterface.Utils;
using Briteria.UIEntities.Entities;
using static Briteria.Storage.SerDes;
using Briteria.UserInterface.UserControls;
using Android.Views;
using Android.Views.InputMethods;
using Android.Text;
using Java.Lang;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Briteria.UserInterface.Pages
{
    [Activity(Label = "Select usages qty", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]
    public class InputSpartePartUsages : UActivity, View.IOnTouchListener
    {
        /// <summary>
        /// Keys for the intent extras. The bare InputSparePartsUsages key carries the part as XML
        /// at launch and is also sent back as the returned-page name.
        /// </summary>
        public const string InputSparePartsUsages_PathIntentName = "InputSparePartsUsages_PathIntentName";

        public const string InputSparePartsUsages = "InputSparePartsUsages";
        public const string InputSparePartsUsages_Group = "InputSparePartsUsages_Group";
        public const string InputSparePartsUsages_Quantity = "InputSparePartsUsages_Quantity";
        public const string InputSparePartsUsages_Warehouse = "InputSparePartsUsages_Warehouse";
        public const string InputSparePartsUsages_Position = "InputSparePartsUsages_Position";

        /// <summary>
        /// The part being edited, read once from the launch XML.
        /// </summary>
        private SparePartToolEx _sparePartTool;
        /// <summary>
        /// The chosen warehouse, always an element of _warehouses or null; a null sends -1 on save.
        /// </summary>
        private WarehouseEx _selectedWarehouse;
        /// <summary>
        /// Ordered the same as the spinner adapter, so a spinner position is an index into this
        /// list.
        /// </summary>
        private List<WarehouseEx> _warehouses;

        protected override int TopLayoutResourceId()
        {
            return Resource.Id.topInputSpareParts;
        }

        protected override void OnCreate(Bundle bundle)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.input_spare_parts_usages);

            // The keyboard is requested visible when the page opens.
            Window.SetSoftInputMode(SoftInput.StateVisible);

            RequestedOrientation = ScreenOrientation.Portrait;


            string xmlString = Intent.GetStringExtra(InputSparePartsUsages);
            XmlEncoding encoding;
            _sparePartTool = Storage.SerDes.XmlStringToObject<SparePartToolEx>(xmlString, out encoding);

            // Each stock entry becomes a WarehouseEx holding only id and description, ordered by
            // id.
            _warehouses = _sparePartTool.WarehouseStock.Select(w => new WarehouseEx
            {
                WarehouseId = w.WarehouseId,
                Description = w.WarehouseDescription
            }).OrderBy(w => w.WarehouseId).ToList();

            FindViewById<TextView>(Resource.Id.editTextTabNumber).Text = _sparePartTool.SP_NumInTab;
            FindViewById<TextView>(Resource.Id.editTextCode).Text = _sparePartTool.SP_ProductCode;
            FindViewById<TextView>(Resource.Id.editTextDescription).Text = _sparePartTool.ToolDescription;
            FindViewById<TextView>(Resource.Id.editTextStock).Text = _sparePartTool.StockStr;
            FindViewById<TextView>(Resource.Id.editTextMeasureUnit).Text = _sparePartTool.Um;

            //Group description
            var groupDescription = Intent.GetStringExtra(InputSparePartsUsages_Group);
            FindViewById<TextView>(Resource.Id.editTextGroup).Text = groupDescription;

            //Warehouse spinner
            var comboBoxWarehouse = FindViewById<Spinner>(Resource.Id.spinnerWarehouse);
            // Descriptions are projected from _warehouses in its sorted order, which keeps adapter
            // positions aligned with the list.
            var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, _warehouses.Select(w => w.Description).ToList());
            comboBoxWarehouse.Adapter = adapter;
            comboBoxWarehouse.Prompt = AppResources.Msg_InputSpareParts_select_warehouse;

            // Preselects the warehouse already recorded for the part's usage, if any. IndexOf
            // finds it because the instance is taken from _warehouses itself.
            _selectedWarehouse = _sparePartTool.WarehouseUsageQuantity != null ? _warehouses.FirstOrDefault(w => w.WarehouseId == _sparePartTool.WarehouseUsageQuantity.WarehouseId) : null;
            if (_selectedWarehouse != null)
            {
                comboBoxWarehouse.SetSelection(_warehouses.IndexOf(_selectedWarehouse));
            }
            comboBoxWarehouse.ItemSelected += (sender, e) =>
            {
                // Each spinner selection replaces the choice, looked up by position in
                // _warehouses.
                _selectedWarehouse = _warehouses[e.Position];
            };

            //Quantity input
            var editTextQuantity = FindViewById<EditText>(Resource.Id.editTextQuantity);
            // At most 4 integer digits and, through the one-argument constructor, 2 decimals.
            editTextQuantity.SetFilters(new IInputFilter[] {new NumericFilter(4) });

            //Quantity already present
            if (_sparePartTool.UsedQuantity > 0)
            {
                editTextQuantity.Text = _sparePartTool.UsedQuantityStr;
                editTextQuantity.SetSelection(_sparePartTool.UsedQuantityStr.IndexOf(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, StringComparison.InvariantCulture));
            }

            //Buttons
            var gbut = new UGen_GroupButtons(ApplicationContext);
            gbut.Init(FindViewById<LinearLayout>(Resource.Id.grouSpButtons), true);
            gbut.SetNumberCols(2);

            var saveButton = new Button(this);
            saveButton.Text = AppResources.ButtonGeneric_save;
            saveButton.Click += (sender, arg) =>
            {
                string usages = FindViewById<TextView>(Resource.Id.editTextQuantity).Text;

                // Only an empty box is refused here; otherwise the text is returned as a string
                // without being parsed.
                if (string.IsNullOrEmpty(usages))
                {
                    Android.Widget.Toast.MakeText(this, AppResources.Msg_InputSpareParts_insert_valid_numeric_value, Android.Widget.ToastLength.Short).Show();
                    return;
                }

                var intent = new Android.Content.Intent(this, typeof(SparePartsDrawing));
                // The position extra the caller sent is echoed back unchanged, defaulting to 0.
                intent.PutExtra(InputSparePartsUsages_Position, Intent.GetIntExtra(InputSparePartsUsages_Position, 0));
                intent.PutExtra(InputSparePartsUsages_Quantity, usages);
                // -1 stands for no warehouse selected.
                intent.PutExtra(InputSparePartsUsages_Warehouse, _selectedWarehouse == null ? -1 : _selectedWarehouse.WarehouseId);
                intent.PutExtra("ReturnedPage", InputSparePartsUsages);
                intent.PutExtra("PreviousPage", "SelectSubject");
                intent.PutExtra("Transition", 2); //TransitionEffect.SlideFromLeft
                SetResult(Result.Ok, intent);
                Finish();
            };
            gbut.Set(saveButton);

            var cancelButton = new Button(this);
            cancelButton.Text = AppResources.ButtonGeneric_cancel;
            cancelButton.Click += (sender, arg) =>
            {
                OnBackPressed();
            };
            gbut.Set(cancelButton);

            // Caption texts are set from AppResources after the layout is inflated, replacing the
            // layout's own texts.
            LocalizeResources();
        }

        /// <summary>
        /// Sets each caption TextView from the localized resource strings.
        /// </summary>
        private void LocalizeResources()
        {
            var textViewCode = FindViewById<TextView>(Resource.Id.textViewCode);
            textViewCode.Text = AppResources.InputUsages_code;

            var textViewGroup = FindViewById<TextView>(Resource.Id.textViewGroup);
            textViewGroup.Text = AppResources.InputUsages_group;

            var textViewMarker = FindViewById<TextView>(Resource.Id.textViewMarker);
            textViewMarker.Text = AppResources.InputUsages_marker;

            var textViewUsed = FindViewById<TextView>(Resource.Id.textViewUsed);
            textViewUsed.Text = AppResources.InputUsages_used;

            var textViewDescription = FindViewById<TextView>(Resource.Id.textViewDescription);
            textViewDescription.Text = AppResources.InputUsages_description;

            var textViewInventory = FindViewById<TextView>(Resource.Id.textViewInventory);
            textViewInventory.Text = AppResources.InputUsages_inventory;

            var textViewWarehouse = FindViewById<TextView>(Resource.Id.textViewWarehouse);
            textViewWarehouse.Text = AppResources.InputUsages_warehouse;
        }

        /// <summary>
        /// If a page opened from here returns data, the requested transition runs. A main-menu
        /// request is stored in this page's intent and forwarded through OnBack so every page on
        /// the way closes.
        /// </summary>
        protected override void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult (requestCode, resultCode, data);

            var updatePath = data != null;
            if (updatePath)
            {
                //Need to refresh navigation
                Briteria.UserInterface.Utils.GuiHelper.ExecuteTransition(this, data);

                var action = data.GetStringExtra("PreviousPage");
                if (System.String.Equals(action, "MainMenu", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Intent.PutExtra("PreviousPage", "MainMenu");
                    OnBack("MainMenu");
                }
            }
        }

        /// <summary>
        /// Any view whose exact type is not EditText hides the keyboard and consumes the touch; an
        /// EditText gets false so it handles the touch itself.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            // If the tapped view is not of type EditText, hide the keyboard
            if (v.GetType() != typeof(EditText))
            {
                var inputManager = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finishes with Canceled. PreviousPage is the argument when given, otherwise the value
        /// from this page's launch intent.
        /// </summary>
        public override void OnBack(string previousPage = null)
        {
            var intent = new Android.Content.Intent();
            intent.PutExtra("PreviousPage", previousPage == null ? Intent.GetStringExtra("PreviousPage") : previousPage);
            intent.PutExtra("Transition", 2); //TransitionEffect.SlideFromLeft

            SetResult(Result.Canceled, intent);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Re-targets the app's broadcast handling to this activity on each resume, then
            // refreshes the network status.
            AppServices.Broadcast.UpdateReceiverContext(this);
            RefreshNetworkStatus();
        }
    }

    /// <summary>
    /// Input filter that accepts an edit only if the whole resulting text is a number with up to a
    /// given count of integer digits and, optionally, one '.' or ',' followed by up to a given
    /// count of decimals.
    /// </summary>
    class NumericFilter : Java.Lang.Object, IInputFilter
    {
        private readonly string _regex;

        public NumericFilter(int digits, int decimals)
        {
            // Every part of the pattern is optional, so the empty string matches and clearing the
            // box is allowed; NumericFilter(4) gives ^[0-9]{0,4}([.,]{1}[0-9]{0,2})?$.
            _regex = "^[0-9]{0,"+ digits +"}([.,]{1}[0-9]{0,"+ decimals + "})?$";
        }

        public NumericFilter(int digits) : this(digits, 2) { }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var current = dest.ToString();
            // Builds the text as it would be after the edit: dest before dstart, the inserted
            // slice of source, then dest after dend. With "12.3" and "4" typed at the end this is
            // "12.34", which matches; typing "5" next gives "12.345", which does not.
            var result = current.Substring(0, dstart) + source.ToString().Substring(start, end - start) + current.Substring(dend);
            // A rejected edit is replaced by an empty string, which drops the insertion; null
            // keeps the edit as typed.
            if (!Regex.IsMatch(result, _regex))
            {
                return new Java.Lang.String(string.Empty);
            }

            return null;
        }
    }
}
