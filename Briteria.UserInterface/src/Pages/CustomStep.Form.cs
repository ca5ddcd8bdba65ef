using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using Briteria.Common;
using Briteria.DataLogic;
using Briteria.Storage.Entities;
using Briteria.Storage.Repositories;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.Services;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;
using rides.step.def;
using SQLite;
using TypeDef = rides.step.def.TypeDef;

namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// The activity that generates a step editor interface based on step definition.
    /// </summary>
    public partial class CustomStep : UActivity, View.IOnTouchListener
    {
        /// <summary>
        /// Method called on activity creation. This method performs initialization operations (such as setting the content view) and the those related to step processing.
        /// </summary>
        /// <param name="savedInstanceState">in case this method is called for Activity recreation, this parameter contains the bundle with last saved configuration state.</param>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            ((UnhandledExceptionApplication)Application).CurrentActivity = this;
            base.OnCreate(savedInstanceState);
            back = true;
            SetContentView(Resource.Layout.page_generic_steps);
            ProgressBar pb = FindViewById<ProgressBar>(Resource.Id.progressBar);
            pb.Indeterminate = true;
            var customStepDetailsPath = Intent.GetStringArrayListExtra("CustomStepDetailsPath").ToList();
            var previousPage = Intent.GetStringExtra("PreviousPage");
            Init(customStepDetailsPath);
            Window.SetSoftInputMode(SoftInput.StateHidden);
            this.RequestedOrientation = ScreenOrientation.Portrait;
            SetPageTitle(customStepDetailsPath);

            _scheduledActivityId = Intent.GetIntExtra("SchedActivityId", 0);
            _username = Intent.GetStringExtra("User");
            _stepName = Intent.GetStringExtra("ActivityStepName");
            _stepPosition = Intent.GetStringExtra("StepPosition");
            _stepIndex = Intent.GetIntExtra("ActivityCustomStepIndex", 0);
            _isNewStep = Intent.GetBooleanExtra("NewStep", false);
            _isLinkedStep = Intent.GetBooleanExtra("IsLinkedStep", false);
            _isModified = false;
            if (_isNewStep)
            {
                ListActivityDataId = Intent.GetIntArrayExtra("ListActivityDataId").ToList();
                StepListId = Intent.GetIntExtra("StepListId", -1);
                _isModified = true;
            }
            _userIsGuest = AppSettings.CurrentUser.IsGuest;
            _enable = string.IsNullOrEmpty(previousPage) || !previousPage.Equals("HistoryActivityDetails");
            _enable &= !_userIsGuest;
            if (Intent.HasExtra("ForceReadOnly"))
            {
                _enable &= !Intent.GetBooleanExtra("ForceReadOnly", false);
            }

            var db = App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
            var dbDataRepo = new ActivityDataDbRepoAsync(db);
            var dbAttachRepo = new AttachmentDbRepoAsync(db);
            List<DB_ActivityData> _activityDataList = await dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);
            int leftMargin = 20;

            int count = 1;

            var principalview = FindViewById<LinearLayout>(Resource.Id.lv_steps);
            principalview.SetBackgroundColor(Android.Graphics.Color.White);

            if (Globals.ActivityDefClass != null)
            {
                _activityDef = Globals.ActivityDefClass;

                //Task title part
                View taskTitleElement = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.layout_title_list, null);
                LinearLayout.LayoutParams layoutparams_taskname = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                ((LinearLayout.LayoutParams) layoutparams_taskname).LeftMargin = leftMargin;

                principalview.AddView(taskTitleElement, layoutparams_taskname);
                TextView labeltaskname = taskTitleElement.FindViewById<TextView>(Resource.Id.textViewParentCustom);
                labeltaskname.Text = AppResources.CustomStep_task_name;
                labeltaskname.SetTextColor(_colorCompiled);
                labeltaskname.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);

                string title = string.IsNullOrEmpty(Intent.GetStringExtra("ActivityStepTitle")) ? _stepName : Intent.GetStringExtra("ActivityStepTitle");
                TextView editTextTitle = taskTitleElement.FindViewById<TextView>(Resource.Id.editTextTextParentCustom);
                editTextTitle.Text = title;
                listId.Add(editTextTitle.Id, Tuple.Create(CustomStepData.KeyStepTitle, TypeDef.String));

                View hyperlinkTaskUrlRef = taskTitleElement.FindViewById<Button>(Resource.Id.buttonHyperlinkParentCustom);
                hyperlinkTaskUrlRef.SetBackgroundResource(Resource.Drawable.hyperlink_icon_36_44_4x4grid);
                hyperlinkTaskUrlRef.Visibility = _enable ? ViewStates.Visible : ViewStates.Gone;
#if OTHER_PRODUCT_SCREENS // opens a screen of another product this code base does not have (see README)
                hyperlinkTaskUrlRef.Click += (sender, e) =>
                {
                    var taskTitleAct = new Intent(this, typeof(dynamicHyperlink));
                    taskTitleAct.PutExtra("User", _username);
                    taskTitleAct.PutStringArrayListExtra("CustomStepDetailsPath", customStepDetailsPath);
                    taskTitleAct.PutExtra("ActivityStepName", _stepName.ToString());
                    taskTitleAct.PutExtra("ActivityCustomStepIndex", _stepIndex);
                    taskTitleAct.PutExtra("TaskTitle", editTextTitle.Text);
                    StartActivity(taskTitleAct);
                };
#endif

                LinearLayout.LayoutParams layoutparams_buttontaskname = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                TextView buttontaskname = new TextView(this);
                buttontaskname.SetHeight(25);
                buttontaskname.SetBackgroundColor(Android.Graphics.Color.White);
                principalview.AddView(buttontaskname, layoutparams_buttontaskname);
                //Task title part ends


                //List of Step Lines (fields)
                LinearLayout.LayoutParams listLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                TextView buttonlistLP = new TextView(this);
                buttonlistLP.SetHeight(25);
                buttonlistLP.SetBackgroundColor(Android.Graphics.Color.White);
                principalview.AddView(buttonlistLP, listLP);

                var wm = WindowManager;
                Display display = wm.DefaultDisplay;
                Android.Graphics.Point size = new Android.Graphics.Point();
                display.GetSize(size);
                int widthscreen = size.X;

                try
                {
                    var linkedToRepo = new ActivityDbRepoAsync(db);
                    var db_stepList = Briteria.Common.App.Storage.NewAsyncDbConnection(AppSettings.CurrentUser.UserId);
                    var dbStepListRepo = new StepListDbRepoAsync(db_stepList);

                    var isReadonly = Intent.GetBooleanExtra("ForceReadOnly", false);
                    foreach (StepDef item in _activityDef.StepList.Where(p => p.Level == 0))
                    {
                        //Looping in Step Fields
                        foreach (rides.step.def.FieldDef fieldDef in item.Fields)
                        {
                            //skip linked master
                            if (!(fieldDef.Type == TypeDef.HyperLinkMaster))
                            {
                                //It is a string or a list?
                                if (fieldDef.Type == TypeDef.String || fieldDef.Type == TypeDef.ListOfActions)
                                {
                                    if (fieldDef.PoolList.Count > 0)
                                    {
                                        LinearLayout.LayoutParams listSepParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                                        TextView listSep = new TextView(this);
                                        listSep.SetHeight(25);
                                        listSep.SetBackgroundColor(Android.Graphics.Color.White);
                                        principalview.AddView(listSep, listSepParams);

                                        LinearLayout.LayoutParams parameters_listcheckboxs = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                            LinearLayout.LayoutParams.WrapContent);

                                        ((LinearLayout.LayoutParams)parameters_listcheckboxs).LeftMargin = leftMargin;

                                        LinearLayout.LayoutParams layoutParamsTitle = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                                        {
                                            Gravity = GravityFlags.Right
                                        };
                                        LinearLayout newLinearLayoutDesc = new LinearLayout(this)
                                        {
                                            LayoutParameters = layoutParamsTitle
                                        };
                                        newLinearLayoutDesc.Orientation = Orientation.Horizontal;
                                        var label = new TextView(this)
                                        {
                                            Text = (string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper()) + "    "
                                        };

                                        ApplyTextColor(fieldDef, label);

                                        label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                                        label.SetTypeface(null, TypefaceStyle.Bold);
                                        label.SetWidth(widthscreen);

                                        label.Clickable = true;
                                        Grantland.Widget.AutofitHelper.Create(label);

                                        newLinearLayoutDesc.AddView(label);

                                        ImageView newView = new ImageView(this);
                                        newView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                                        newView.SetImageResource(Resource.Drawable.Criteria_icon);
                                        newView.SetAdjustViewBounds(true);
                                        newView.SetMaxHeight(30);
                                        newView.SetMaxWidth(19);
                                        newView.Clickable = true;
                                        newLinearLayoutDesc.AddView(newView);

                                        principalview.AddView(newLinearLayoutDesc, parameters_listcheckboxs);

                                        LinearLayout listcheckboxsLongLayout = new LinearLayout(this)
                                        {
                                            Orientation = Orientation.Vertical
                                        };

                                        ListView li = new ListView(this)
                                        {
                                            Tag = "Standard"
                                        };
                                        li.SetOnTouchListener(this);

                                        int listItemLayout = 0;
                                        if (fieldDef.MultiSelect)
                                        {
                                            li.ChoiceMode = ChoiceMode.Multiple;
                                            listItemLayout = Android.Resource.Layout.SimpleListItemMultipleChoice;
                                        }
                                        else
                                        {
                                            li.ChoiceMode = ChoiceMode.Single;
                                            listItemLayout = Android.Resource.Layout.SimpleListItemSingleChoice;
                                        }

                                        li.Adapter = new HomeScreenAdapter(this, listItemLayout, fieldDef.PoolList.ToArray());

                                        var adapter = li.Adapter;
                                        int heightPool = 0;
                                        for (int j = 0; j < adapter.Count; j++)
                                        {
                                            View listItem = adapter.GetView(j, null, li);
                                            int widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(widthscreen, MeasureSpecMode.AtMost);
                                            int heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                                            listItem.Measure(widthMeasureSpec, heightMeasureSpec);
                                            heightPool += listItem.MeasuredHeight;
                                        }
                                        li.DeferNotifyDataSetChanged();
                                        li.Id = count++;
                                        li.Enabled = !fieldDef.AtDesignTime;
                                        listId.Add(li.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                        listModifiedControls.Add(li.Id, false);
                                        RequiredDic.Add(li.Id, fieldDef.Required);
                                        var myl = await dbDataRepo.UpdateActivityDataControlId(li.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                        if (myl.Any())
                                        {
                                            foreach (var item1 in myl)
                                            {
                                                for (int j = 0; j < li.Count; j++)
                                                {
                                                    if (li.GetItemAtPosition(j).ToString().Equals(item1.ValueString))
                                                    {
                                                        li.SetItemChecked(j, true);
                                                        label.SetTextColor(_colorCompiled);
                                                    }
                                                }
                                            }
                                        }
                                        var rl_parameters = li.LayoutParameters;
                                        rl_parameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, heightPool + li.DividerHeight * (adapter.Count - 1));
                                        li.LayoutParameters = rl_parameters;
                                        li.RequestLayout();
                                        li.Visibility = ViewStates.Visible;
                                        var basso = false;

                                        li.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                                        {
                                            basso = !basso;
                                            atleastonechecked(li, label, fieldDef, widthscreen);
                                        };

                                        newView.Click += delegate
                                        {
                                            CloseKeyboardIfOpen();
                                            atleastonechecked(li, label, fieldDef, widthscreen);
                                        };
                                        label.Click += delegate
                                        {
                                            CloseKeyboardIfOpen();
                                            atleastonechecked(li, label, fieldDef, widthscreen);
                                        };
                                        listcheckboxsLongLayout.AddView(li);
                                        principalview.AddView(listcheckboxsLongLayout, parameters_listcheckboxs);

                                        LinearLayout.LayoutParams listLP_post = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                                        TextView tvspace = new TextView(this);
                                        tvspace.SetHeight(25);
                                        tvspace.SetBackgroundColor(Android.Graphics.Color.White);
                                        principalview.AddView(tvspace, listLP_post);
                                        li.Enabled = _enable;
                                    }
                                    else
                                    {
                                        LinearLayout.LayoutParams parameters_listcheckboxs = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                           LinearLayout.LayoutParams.WrapContent);

                                        ((LinearLayout.LayoutParams)parameters_listcheckboxs).LeftMargin += leftMargin;

                                        var label = new TextView(this)
                                        {
                                            Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper()
                                        };
                                        ApplyTextColor(fieldDef, label);

                                        label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15f);
                                        label.SetTypeface(null, TypefaceStyle.Bold);
                                        Grantland.Widget.AutofitHelper.Create(label);

                                        principalview.AddView(label, parameters_listcheckboxs);

                                        var editText = new EditText(this)
                                        {
                                            Enabled = !fieldDef.AtDesignTime,
                                            Id = count++
                                        };

                                        listId.Add(editText.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                        listModifiedControls.Add(editText.Id, false);
                                        RequiredDic.Add(editText.Id, fieldDef.Required);

                                        //Find datarow. Always one line.
                                        var myl = await dbDataRepo.UpdateActivityDataControlId(editText.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                        if (myl.Count > 0 && myl.FirstOrDefault().ValueString != null)
                                        {
                                            editText.Text = myl.FirstOrDefault().ValueString;
                                            if (editText.Text.Length > 0)
                                            {
                                                label.SetTextColor(_colorCompiled);
                                            }
                                        }

                                        editText.TextChanged += (sender, e) =>
                                        {
                                            listModifiedControls[editText.Id] = true;
                                            var ctrl = editText;

                                            Drawable customBorder = ContextCompat.GetDrawable(this, Resource.Drawable.custom_edittext_async);

                                            customBorder.SetColorFilter(Android.Graphics.Color.Rgb(170, 180, 255), PorterDuff.Mode.SrcAtop);

                                            ctrl.Background = customBorder;

                                        };

                                        principalview.AddView(editText, parameters_listcheckboxs);
                                        editText.Enabled &= _enable;
                                    }
                                }

                                //It is a bool
                                if (fieldDef.Type.Equals(TypeDef.Boolean))
                                {
                                    LinearLayout.LayoutParams parameters__bool = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                               LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)parameters__bool).LeftMargin = leftMargin;

                                    LinearLayout parameters_bool_ = new LinearLayout(this)
                                    {
                                        Orientation = Orientation.Horizontal
                                    };

                                    var label = new TextView(this)
                                    {
                                        Text = (string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper()) + "     "
                                    };
                                    label.FocusableInTouchMode = true;
                                    ApplyTextColor(fieldDef, label);

                                    label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                                    label.SetTypeface(null, TypefaceStyle.Bold);
                                    Grantland.Widget.AutofitHelper.Create(label);
                                    parameters_bool_.AddView(label);

                                    var checkbox = new CheckBox(this)
                                    {
                                        Enabled = !fieldDef.AtDesignTime,
                                        Id = count++
                                    };

                                    listId.Add(checkbox.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(checkbox.Id, false);
                                    RequiredDic.Add(checkbox.Id, fieldDef.Required);

                                    var myl = await dbDataRepo.UpdateActivityDataControlId(checkbox.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    if (myl.Count > 0)
                                    {
                                        checkbox.Checked = myl.FirstOrDefault().ValueBool.GetValueOrDefault();
                                        label.SetTextColor(_colorCompiled);
                                    }

                                    checkbox.CheckedChange += (sender, e) =>
                                    {
                                        listModifiedControls[checkbox.Id] = true;
                                        if (checkbox.Checked)
                                        {
                                            label.SetTextColor(_colorCompiled);
                                        }
                                        else
                                        {
                                            label.SetTextColor(_color);
                                        }
                                    };
                                    parameters_bool_.AddView(checkbox);

                                    principalview.AddView(parameters_bool_, parameters__bool);
                                    checkbox.Enabled &= _enable;
                                }
                                //It is int or double
                                if (fieldDef.Type.Equals(TypeDef.Int32) || fieldDef.Type.Equals(TypeDef.Double))
                                {
                                    LinearLayout.LayoutParams parameters_int_double = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                    LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)parameters_int_double).LeftMargin = leftMargin;
                                    var label = new TextView(this)
                                    {
                                        Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper()
                                    };
                                    ApplyTextColor(fieldDef, label);

                                    label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                                    label.SetTypeface(null, TypefaceStyle.Bold);
                                    Grantland.Widget.AutofitHelper.Create(label);
                                    principalview.AddView(label, parameters_int_double);

                                    EditText editText = new EditText(this) { Focusable = true };
                                    if (fieldDef.Type.Equals(TypeDef.Int32))
                                    {
                                        editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                                    }
                                    editText.Enabled = !fieldDef.AtDesignTime;
                                    editText.Id = count++;

                                    listId.Add(editText.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(editText.Id, false);
                                    RequiredDic.Add(editText.Id, fieldDef.Required);

                                    var myl = await dbDataRepo.UpdateActivityDataControlId(editText.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    if (myl.Count > 0)
                                    {
                                        if (fieldDef.Type.Equals(TypeDef.Int32))
                                        {
                                            if (myl.FirstOrDefault().ValueInt32 != null)
                                            {
                                                editText.Text = myl.FirstOrDefault().ValueInt32.ToString();
                                                if (editText.Text.Length > 0)
                                                {
                                                    label.SetTextColor(_colorCompiled);
                                                }
                                            }
                                        }
                                        if (fieldDef.Type.Equals(TypeDef.Double))
                                        {
                                            if (myl.FirstOrDefault().ValueFloat != null)
                                            {
                                                editText.Text = myl.FirstOrDefault().ValueFloat.ToString();
                                                if (editText.Text.Length > 0)
                                                {
                                                    label.SetTextColor(_colorCompiled);
                                                }
                                            }
                                        }
                                    }
                                    editText.TextChanged += (sender, e) => {
                                        listModifiedControls[editText.Id] = true;
                                        var ctrl = editText;

                                        Drawable customBorder = ContextCompat.GetDrawable(this, Resource.Drawable.custom_edittext_async);

                                        customBorder.SetColorFilter(Android.Graphics.Color.Rgb(170, 180, 255), PorterDuff.Mode.SrcAtop);

                                        ctrl.Background = customBorder;
                                    };
                                    principalview.AddView(editText, parameters_int_double);
                                    editText.Enabled &= _enable;
                                }
                                //It is DateTime
                                if (fieldDef.Type.Equals(TypeDef.DateTime))
                                {
                                    LinearLayout.LayoutParams parameters_datetime = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                  LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)parameters_datetime).LeftMargin = leftMargin;

                                    var label = new TextView(this)
                                    {
                                        Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper()
                                    };
                                    ApplyTextColor(fieldDef, label);

                                    label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                                    label.SetTypeface(null, TypefaceStyle.Bold);
                                    Grantland.Widget.AutofitHelper.Create(label);
                                    principalview.AddView(label, parameters_datetime);

                                    //DATE
                                    if (fieldDef.Format.Equals(FormatDef.DateOnly))
                                    {
                                        EditText editText = new EditText(this)
                                        {
                                            Focusable = true,
                                            InputType = InputTypes.Null,
                                            Enabled = !fieldDef.AtDesignTime,
                                            Id = count++
                                        };

                                        listId.Add(editText.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                        listModifiedControls.Add(editText.Id, false);
                                        RequiredDic.Add(editText.Id, fieldDef.Required);

                                        var myl = await dbDataRepo.UpdateActivityDataControlId(editText.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                        if (myl.Count > 0)
                                        {
                                            if (myl.FirstOrDefault().ValueDateTime != null)
                                            {
                                                editText.Text = myl.FirstOrDefault().ValueDateTime.Value.Year < 2 ? "" : myl.FirstOrDefault().ValueDateTime.Value.ToShortDateString();
                                                if (editText.Text.Length > 0)
                                                {
                                                    label.SetTextColor(_colorCompiled);
                                                }
                                            }
                                        }
                                        principalview.AddView(editText, parameters_datetime);
                                        DatePicker date = new DatePicker(this)
                                        {
                                            Visibility = ViewStates.Gone,
                                            Enabled = false,
                                            CalendarViewShown = false,
                                            SpinnersShown = true
                                        };
                                        date.SetBackgroundColor(Android.Graphics.Color.LightGray);
                                        principalview.AddView(date, parameters_datetime);
                                        editText.Click += delegate
                                        {
                                            editText.Visibility = ViewStates.Invisible;
                                            date.Visibility = ViewStates.Visible;
                                            date.Enabled = true;
                                            date.CalendarViewShown = true;
                                            date.SpinnersShown = false;
                                            date.HeaderVisibility = ViewStates.Visible;
                                        };
                                        date.DateChanged += delegate
                                        {
                                            listModifiedControls[editText.Id] = true;
                                            editText.Text = date.DateTime.ToShortDateString();
                                            editText.Visibility = ViewStates.Visible;
                                            date.Enabled = false;
                                            date.Visibility = ViewStates.Gone;
                                            var control = editText;
                                            if (!editText.Text.Equals(TypeDefaultValues.DefaultDate.ToShortDateString()))
                                            {
                                                control.SetTextColor(_colorCompiled);
                                            }
                                        };
                                        editText.Enabled &= _enable;
                                    }
                                    //TIME
                                    if (fieldDef.Format.Equals(FormatDef.TimeOnly))
                                    {
                                        EditText editText = new EditText(this)
                                        {
                                            Focusable = true,
                                            InputType = InputTypes.Null,
                                            Enabled = !fieldDef.AtDesignTime,
                                            Id = count++
                                        };

                                        listId.Add(editText.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                        listModifiedControls.Add(editText.Id, false);
                                        if (fieldDef.Required)
                                        {
                                            RequiredDic.Add(editText.Id, true);
                                        }
                                        else
                                        {
                                            RequiredDic.Add(editText.Id, false);
                                        }
                                        var myl = await dbDataRepo.UpdateActivityDataControlId(editText.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                        if (myl.Count > 0)
                                        {
                                            if (myl.FirstOrDefault().ValueDateTime != null)
                                            {
                                                editText.Text = myl.FirstOrDefault().ValueDateTime.Value.Year < 2 ? "" : myl.FirstOrDefault().ValueDateTime.Value.ToShortTimeString();
                                                if (editText.Text.Length > 0)
                                                {
                                                    label.SetTextColor(_colorCompiled);
                                                }
                                            }
                                        }
                                        principalview.AddView(editText, parameters_datetime);

                                        TimePicker time = new TimePicker(this)
                                        {
                                            Visibility = ViewStates.Gone,
                                            Enabled = false
                                        };
                                        time.SetBackgroundColor(Android.Graphics.Color.LightGray);
                                        time.SetIs24HourView(Java.Lang.Boolean.True);
                                        principalview.AddView(time, parameters_datetime);
                                        editText.Click += delegate
                                        {
                                            editText.Visibility = ViewStates.Invisible;
                                            time.Visibility = ViewStates.Visible;
                                            time.Enabled = true;
                                        };
                                        time.Click += delegate
                                        {
                                            var newValue = time.Hour.ToString() + ":" + time.Minute.ToString();
                                            TimeSpan result;
                                            if (TimeSpan.TryParse(newValue, out result))
                                            {
                                                editText.Text = result.ToString(AppResources.Common_TimeFormat);
                                            }
                                            else
                                            {
                                                editText.Text = newValue;
                                            }
                                            editText.Visibility = ViewStates.Visible;
                                            time.Enabled = false;
                                            time.Visibility = ViewStates.Gone;
                                            var control = editText;
                                            if (!editText.Text.Equals(TypeDefaultValues.DefaultDate.ToShortTimeString()))
                                            {
                                                control.SetTextColor(_colorCompiled);
                                            }
                                        };
                                        editText.Enabled &= _enable;
                                    }
                                    //DATE & TIME
                                    if (fieldDef.Format.Equals(FormatDef.DateAndTime))
                                    {
                                        EditText editText = new EditText(this)
                                        {
                                            Focusable = true,
                                            InputType = InputTypes.Null,
                                            Enabled = !fieldDef.AtDesignTime,
                                            Id = count++
                                        };

                                        listId.Add(editText.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                        listModifiedControls.Add(editText.Id, false);
                                        RequiredDic.Add(editText.Id, fieldDef.Required);

                                        var myl = await dbDataRepo.UpdateActivityDataControlId(editText.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                        if (myl.Count > 0)
                                        {
                                            if (myl.FirstOrDefault().ValueDateTime != null)
                                            {
                                                editText.Text = myl.FirstOrDefault().ValueDateTime.Value.Year < 2 ? "" : myl.FirstOrDefault().ValueDateTime.ToString();
                                                if (editText.Text.Length > 0)
                                                {
                                                    label.SetTextColor(_colorCompiled);
                                                }
                                            }
                                        }
                                        principalview.AddView(editText, parameters_datetime);
                                        DatePicker date = new DatePicker(this)
                                        {
                                            Visibility = ViewStates.Gone,
                                            Enabled = false,
                                            CalendarViewShown = false,
                                            SpinnersShown = true
                                        };
                                        date.SetBackgroundColor(Android.Graphics.Color.LightGray);
                                        principalview.AddView(date, parameters_datetime);
                                        TimePicker time = new TimePicker(this)
                                        {
                                            Visibility = ViewStates.Gone,
                                            Enabled = false
                                        };
                                        time.SetBackgroundColor(Android.Graphics.Color.LightGray);
                                        time.SetIs24HourView(Java.Lang.Boolean.True);
                                        principalview.AddView(time, parameters_datetime);
                                        editText.Click += delegate
                                        {
                                            editText.Visibility = ViewStates.Invisible;
                                            date.Visibility = ViewStates.Visible;
                                            date.Enabled = true;
                                            date.CalendarViewShown = true;
                                            date.SpinnersShown = false;
                                            date.HeaderVisibility = ViewStates.Visible;
                                        };
                                        date.Click += delegate
                                        {
                                            editText.Text = date.DateTime.ToShortDateString();
                                            editText.Visibility = ViewStates.Visible;
                                            date.Enabled = false;
                                            date.Visibility = ViewStates.Gone;
                                            time.Visibility = ViewStates.Visible;
                                            time.Enabled = true;
                                        };
                                        time.Click += delegate
                                        {
                                            var newValue = editText.Text + " " + time.Hour.ToString() + ":" + time.Minute.ToString();
                                            DateTime result;
                                            if (DateTime.TryParse(newValue, out result))
                                            {
                                                editText.Text = result.ToString();
                                            }
                                            else
                                            {
                                                editText.Text = newValue;
                                            }
                                            editText.Visibility = ViewStates.Visible;
                                            time.Enabled = false;
                                            time.Visibility = ViewStates.Gone;
                                            var control = editText;
                                            if (!editText.Text.Equals(TypeDefaultValues.DefaultDate.ToShortDateString()))
                                            {
                                                control.SetTextColor(_colorCompiled);
                                            }
                                        };
                                        editText.Enabled &= _enable;
                                    }
                                }

                                //Is it a picture?
                                if (fieldDef.Type.Equals(TypeDef.Image))
                                {
                                    LinearLayout.LayoutParams linparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                        LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)linparams).LeftMargin = leftMargin;

                                    LayoutInflater _inflater = LayoutInflater.From(Android.App.Application.Context);
                                    View customImage = _inflater.Inflate(Resource.Layout.layout_image, null);

                                    principalview.AddView(customImage, linparams);

                                    TextView titleView = customImage.FindViewById<TextView>(Resource.Id.textview_image);
                                    ImageView imageView = customImage.FindViewById<ImageView>(Resource.Id.imageView_photo);
                                    titleView.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, titleView);
                                    if (titleView.Text.ToLower().Contains("signature"))
                                    {
                                        titleView.Id = 12000;
                                    }
                                    else
                                    {
                                        titleView.Id = -500;
                                    }

                                    imageView.Id = count++;

                                    listId.Add(imageView.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(imageView.Id, false);
                                    RequiredDic.Add(imageView.Id, fieldDef.Required);

                                    var imageState = new ImageState
                                    {
                                        ImageView = imageView,
                                        IsChanged = false,
                                        ShownImage = fieldDef.ShownImage
                                    };
                                    _toShowImage.Add(imageState);

                                    //Find datarow. Always one line.
                                    await dbDataRepo.UpdateActivityDataControlId(imageView.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    var refreshedImageData = await dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);
                                    var imagerow = refreshedImageData.FirstOrDefault(lol => string.Compare(lol.FieldName, fieldDef.Name, true) == 0);

                                    Briteria.Storage.Entities.DB_Attachment attr = null;

                                    if (imagerow != null)
                                    {
                                        attr = await dbAttachRepo.GetLocalAttachmentByAttachmentId(_stepName, fieldDef.Name, _stepIndex, _scheduledActivityId, imagerow.AttachmentId.GetValueOrDefault());
                                    }

                                    if (attr != null && !string.IsNullOrEmpty(attr.ThumbFilePath))
                                    {
                                        var file = new Java.IO.File(attr.ThumbFilePath);
                                        if (file.Exists())
                                        {
                                            var bmp = BitmapFactory.DecodeFile(file.AbsolutePath);
                                            var bmp_new = PlatformHelper.DecodeSampledBitmapFromFile(file.AbsolutePath, bmp.Width, bmp.Height);
                                            imageView.SetImageBitmap(bmp_new);
                                            imageState.Bitmap = bmp_new;
                                            if (!RequiredDic[imageView.Id])
                                            {
                                                titleView.SetTextColor(_colorCompiled);
                                            }

                                            if (fieldDef.ShownImage && _initialThumbnail == null)//1st of shown
                                            {
                                                _initialThumbnail = bmp_new;
                                            }
                                        }
                                        else
                                        {
                                            imageView.SetImageResource(Resource.Drawable.apk_trasparent_49x49_icon);
                                            imageState.Bitmap = null;
                                        }
                                    }
                                    else
                                    {
                                        imageView.SetImageResource(Resource.Drawable.apk_trasparent_49x49_icon);
                                        imageState.Bitmap = null;
                                    }

                                    imageView.SetAdjustViewBounds(true);

                                    string name = fieldDef.Name;
                                    bool fieldEnabled = !fieldDef.AtDesignTime;
                                    Button btnImage = customImage.FindViewById<Button>(Resource.Id.button_addPhoto);
                                    btnImage.SetBackgroundResource(Resource.Drawable.addphoto_icon_36_44_4x4grid);
                                    btnImage.Click += delegate
                                    {
                                        var siop = new Intent(this, typeof(MediaProvider));

                                        //Data
                                        siop.PutStringArrayListExtra("CustomStepDetailsPath", customStepDetailsPath);
                                        siop.PutExtra("User", _username);
                                        siop.PutExtra("AdditionalInfo", AdditionalInfo);
                                        siop.PutExtra("ScheduleActivityMobileID", _scheduledActivityId);
                                        siop.PutExtra("ActivityStepName", _stepName.ToString());
                                        siop.PutExtra("ActivityCustomStepIndex", _stepIndex);
                                        siop.PutExtra("FieldName", name);
                                        siop.PutExtra("FieldEnabled", fieldEnabled);
                                        //Just for attachment
                                        siop.PutExtra("ActivityId", -1);

                                        StartActivity(siop);
                                    };
                                    if (isReadonly && imageState.HasPhoto == false)
                                    {
                                        btnImage.Visibility = ViewStates.Invisible;
                                    }
                                }

                                //Is it a File?
                                if (fieldDef.Type.Equals(TypeDef.File))
                                {
                                    LinearLayout.LayoutParams linparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                        LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)linparams).LeftMargin = leftMargin;

                                    LayoutInflater _inflater = LayoutInflater.From(Android.App.Application.Context);
                                    View customImage = _inflater.Inflate(Resource.Layout.layout_file, null);

                                    principalview.AddView(customImage, linparams);

                                    TextView titleView = customImage.FindViewById<TextView>(Resource.Id.textview_file);
                                    titleView.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, titleView);
                                    EditText editView = customImage.FindViewById<EditText>(Resource.Id.editview_file);
                                    editView.Enabled = false;

                                    string fieldname = fieldDef.Name;
                                    bool fieldEnabled = !fieldDef.AtDesignTime;

                                    editView.Id = count++;

                                    listId.Add(editView.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(editView.Id, false);
                                    RequiredDic.Add(editView.Id, fieldDef.Required);

                                    //Find datarow. Always one line.
                                    await dbDataRepo.UpdateActivityDataControlId(editView.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    var refreshedFileData = await dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);
                                    var attrow = refreshedFileData.FirstOrDefault(lol => string.Compare(lol.FieldName, fieldDef.Name, true) == 0);

                                    Briteria.Storage.Entities.DB_Attachment att = null;

                                    if (attrow != null)
                                    {
                                        att = await dbAttachRepo.GetLocalAttachmentByAttachmentId(_stepName, fieldname, _stepIndex, _scheduledActivityId, attrow.AttachmentId.GetValueOrDefault());
                                    }

                                    if (att != null && !att.ToUpload)
                                    {
                                        var cryptoResult = CryptoHelper.DecryptAttachment(att);
                                        if (cryptoResult.Success)
                                        {
                                            att.FullFilePath = cryptoResult.DestinationFile;
                                        }
                                    }

                                    if (att != null && !string.IsNullOrEmpty(att.FullFilePath))
                                    {
                                        if (new Java.IO.File(att.FullFilePath).Exists())
                                        {
                                            editView.Text = System.IO.Path.GetFileName(att.FullFilePath);
                                            if (!RequiredDic[editView.Id])
                                            {
                                                titleView.SetTextColor(_colorCompiled);
                                            }
                                        }
                                        else
                                        {
                                            editView.Text = AppResources.AttachmentOperation_file_not_found;
                                        }
                                    }
                                    else
                                    {
                                        editView.Text = AppResources.AttachmentOperation_add_file;
                                    }
                                    Button btnFile = customImage.FindViewById<Button>(Resource.Id.button_addFile);
                                    btnFile.SetBackgroundResource(Resource.Drawable.addphoto_icon_36_44_4x4grid);
#if OTHER_PRODUCT_SCREENS // opens a screen of another product this code base does not have (see README)
                                    btnFile.Click += delegate
                                    {
                                        int numOfActivities = AttachmentHelper.NumberOfActivities;
                                        if (numOfActivities == 0)
                                        {
                                            var js = new Intent(this, typeof(SelectAttachmentActivity));

                                            //Data
                                            js.PutStringArrayListExtra("CustomStepDetailsPath", customStepDetailsPath);
                                            js.PutExtra("User", _username);
                                            js.PutExtra("AdditionalInfo", AdditionalInfo);
                                            js.PutExtra("ScheduleActivityMobileID", _scheduledActivityId);
                                            js.PutExtra("ActivityStepName", _stepName);
                                            js.PutExtra("ActivityCustomStepIndex", _stepIndex);
                                            js.PutExtra("FieldName", fieldname);
                                            js.PutExtra("FieldEnabled", fieldEnabled);
                                            js.PutExtra("AttachmentType", string.Empty);
                                            js.PutExtra("Mode", false);
                                            //Just for attachment
                                            js.PutExtra("ActivityId", -1);

                                            StartActivity(js);
                                        }
                                        else
                                        {
                                            string agent = WebView.GetDefaultUserAgent(this);
                                            CBSessionData cb = new CBSessionData(this, _username);
                                            APILoginResult resultToken = cb.ExpiredAPIToken(agent);
                                            if (resultToken.apiresult == APIResultEnum.OK)
                                            {
                                                var timeDuration = DateTime.UtcNow - App.ExpiringTimeToken;
                                                if (timeDuration.Minutes >= 0 && timeDuration.Minutes <= 10)
                                                {
                                                    AddNewReferenceStep(_stepName, this);
                                                }
                                                else //token expired
                                                {
                                                    AttachmentHelper.ShowAlertDialogRequestStop(this, true);
                                                }
                                            }
                                            else
                                            {
                                                string result = resultToken.apiresult.ToString() + " " + resultToken.message;
                                                Toast.MakeText(this, result, ToastLength.Long).Show();
                                            }
                                        }
                                    };
#else
                                    btnFile.Click += delegate { PickFieldFile(fieldname, editView); };
#endif
                                    bool hasFile = att != null && !string.IsNullOrEmpty(att.FullFilePath);
                                    if (isReadonly && !hasFile)
                                    {
                                        btnFile.Visibility = ViewStates.Invisible;
                                    }
                                }

                                //Is it a document?
                                if (fieldDef.Type.Equals(TypeDef.Pdf))
                                {
                                    LinearLayout.LayoutParams linparams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                        LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)linparams).LeftMargin = leftMargin;

                                    LayoutInflater _inflater = LayoutInflater.From(Android.App.Application.Context);
                                    View customImage = _inflater.Inflate(Resource.Layout.layout_file, null);

                                    principalview.AddView(customImage, linparams);

                                    TextView titleView = customImage.FindViewById<TextView>(Resource.Id.textview_file);
                                    EditText editView = customImage.FindViewById<EditText>(Resource.Id.editview_file);
                                    editView.Enabled = false;
                                    titleView.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, titleView);

                                    string fieldname = fieldDef.Name;
                                    bool fieldEnabled = !fieldDef.AtDesignTime;

                                    editView.Id = count++;

                                    listId.Add(editView.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(editView.Id, false);
                                    RequiredDic.Add(editView.Id, fieldDef.Required);

                                    //Find datarow. Always one line.
                                    await dbDataRepo.UpdateActivityDataControlId(editView.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    var refreshedDocData = await dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);
                                    var docrow = refreshedDocData.FirstOrDefault(lol => string.Compare(lol.FieldName, fieldDef.Name, true) == 0);

                                    Briteria.Storage.Entities.DB_Attachment att = null;

                                    if (docrow != null)
                                    {
                                        att = await dbAttachRepo.GetLocalAttachmentByAttachmentId(_stepName, fieldname, _stepIndex, _scheduledActivityId, docrow.AttachmentId.GetValueOrDefault());
                                    }

                                    if (att != null && !att.ToUpload)
                                    {
                                        var cryptoResult = CryptoHelper.DecryptAttachment(att);
                                        if (cryptoResult.Success)
                                        {
                                            att.FullFilePath = cryptoResult.DestinationFile;
                                        }
                                    }

                                    if (att != null && !string.IsNullOrEmpty(att.FullFilePath))
                                    {
                                        if (new Java.IO.File(att.FullFilePath).Exists())
                                        {
                                            editView.Text = System.IO.Path.GetFileName(att.FullFilePath);
                                            if (!RequiredDic[editView.Id])
                                            {
                                                titleView.SetTextColor(_colorCompiled);
                                            }
                                        }
                                        else
                                        {
                                            editView.Text = AppResources.AttachmentOperation_file_not_found;
                                        }
                                    }
                                    else
                                    {
                                        editView.Text = AppResources.AttachmentOperation_add_file;
                                    }
                                    Button btnDoc = customImage.FindViewById<Button>(Resource.Id.button_addFile);
                                    btnDoc.SetBackgroundResource(Resource.Drawable.addphoto_icon_36_44_4x4grid);
#if OTHER_PRODUCT_SCREENS // opens a screen of another product this code base does not have (see README)
                                    btnDoc.Click += delegate
                                    {
                                        int numOfActivities = AttachmentHelper.NumberOfActivities;
                                        if (numOfActivities == 0)
                                        {
                                            var js = new Intent(this, typeof(SelectAttachmentActivity));

                                            //Data
                                            js.PutStringArrayListExtra("CustomStepDetailsPath", customStepDetailsPath);
                                            js.PutExtra("User", _username);
                                            js.PutExtra("AdditionalInfo", AdditionalInfo);
                                            js.PutExtra("ScheduleActivityMobileID", _scheduledActivityId);
                                            js.PutExtra("ActivityStepName", _stepName);
                                            js.PutExtra("ActivityCustomStepIndex", _stepIndex);
                                            js.PutExtra("FieldName", fieldname);
                                            js.PutExtra("FieldEnabled", fieldEnabled);
                                            js.PutExtra("AttachmentType", string.Empty);
                                            js.PutExtra("Mode", false);
                                            //Just for attachment
                                            js.PutExtra("ActivityId", -1);

                                            StartActivity(js);
                                        }
                                        else
                                        {
                                            string agent = WebView.GetDefaultUserAgent(this);
                                            CBSessionData cb = new CBSessionData(this, _username);
                                            APILoginResult resultToken = cb.ExpiredAPIToken(agent);
                                            if (resultToken.apiresult == APIResultEnum.OK)
                                            {
                                                var timeDuration = DateTime.UtcNow - App.ExpiringTimeToken;
                                                if (timeDuration.Minutes >= 0 && timeDuration.Minutes <= 10)
                                                {
                                                    AddNewReferenceStep(_stepName, this);
                                                }
                                                else //token expired
                                                {
                                                    AttachmentHelper.ShowAlertDialogRequestStop(this, true);
                                                }
                                            }
                                            else
                                            {
                                                string result = resultToken.apiresult.ToString() + " " + resultToken.message;
                                                Toast.MakeText(this, result, ToastLength.Long).Show();
                                            }
                                        }
                                    };
#else
                                    btnDoc.Click += delegate { PickFieldFile(fieldname, editView); };
#endif
                                    bool hasDoc = att != null && !string.IsNullOrEmpty(att.FullFilePath);
                                    if (isReadonly && !hasDoc)
                                    {
                                        btnDoc.Visibility = ViewStates.Invisible;
                                    }
                                }

                                //A query link or a category: the Briteria piece's field (AddLinkedToReference)
                                if (fieldDef.Type.Equals(TypeDef.TableReference) || fieldDef.Type.Equals(TypeDef.Parent))
                                    await AddLinkedToField(fieldDef, count++, dbDataRepo, _activityDataList);

                                //It is a reference to a database value
                                if (fieldDef.Type.Equals(TypeDef.DbReferenceList))
                                {
                                    View customDbRef = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.dynamic_db_ref_control, null);

                                    LinearLayout.LayoutParams parameters_cdbref = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                           LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)parameters_cdbref).LeftMargin = leftMargin;
                                    principalview.AddView(customDbRef, parameters_cdbref);

                                    customDbRef.Id = count++;
                                    listId.Add(customDbRef.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(customDbRef.Id, false);
                                    RequiredDic.Add(customDbRef.Id, fieldDef.Required);

                                    TextView textRef = customDbRef.FindViewById<TextView>(Resource.Id.label_custom_db_ref_name);
                                    textRef.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, textRef);

                                    EditText editRef = customDbRef.FindViewById<EditText>(Resource.Id.editText_custom_db_ref_value);
                                    editRef.Enabled = false;

                                    var myl = await dbDataRepo.UpdateActivityDataControlId(customDbRef.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    DB_ActivityData dbRefRow = myl.FirstOrDefault();
                                    var fdb = new FieldDbEntity(dbRefRow);
                                    customDbRef.Tag = fdb;
                                    if (!fdb.IsEmpty)
                                    {
                                        editRef.Text = dbRefRow.ValueString;
                                        textRef.SetTextColor(_colorCompiled);
                                    }
                                    else
                                    {
                                        editRef.Text = string.Empty;
                                        textRef.SetTextColor(_color);
                                    }

                                    editRef.TextChanged += (sender, e) =>
                                    {
                                        listModifiedControls[customDbRef.Id] = true;
                                    };

                                    Button rowButton = customDbRef.FindViewById<Button>(Resource.Id.buttonRows);
                                    rowButton.SetBackgroundResource(Resource.Drawable.addphoto_icon_36_44_4x4grid);
#if OTHER_PRODUCT_SCREENS // opens a screen of another product this code base does not have (see README)
                                    rowButton.Click += (s, arg) =>
                                    {
                                        var intentUsersList = new Intent(this, typeof(ListOfStepBrowser));
                                        intentUsersList.PutExtra("User", _username);
                                        intentUsersList.PutExtra("Caller", AppResources.StepReferenceManager_step_mode_caller_custom_step);
                                        intentUsersList.PutExtra("ActivityId", _activityId);
                                        intentUsersList.PutExtra("ActivityStepName", _stepName);
                                        intentUsersList.PutExtra("ActivityCustomStepIndex", _stepIndex);
                                        intentUsersList.PutExtra("AdditionalInfo", AdditionalInfo);
                                        intentUsersList.PutExtra("knownStepId", fieldDef.CustomFormat);
                                        intentUsersList.PutExtra("StepForScroll", editRef.Text);
                                        intentUsersList.PutExtra("ScheduleActivityMobileID", _scheduledActivityId);
                                        intentUsersList.PutExtra("FieldName", fieldDef.Name);
                                        StartActivity(intentUsersList);
                                    };
#endif

                                    if (!_enable)
                                    {
                                        rowButton.Visibility = ViewStates.Gone;
                                    }
                                }

                                //It is an action button
                                if (fieldDef.Type.Equals(TypeDef.ActionButton))
                                {
                                    View viewActionButton = LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.dynamic_form_button, null);

                                    LinearLayout.LayoutParams layoutparams_actionbutton = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                        LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)layoutparams_actionbutton).LeftMargin = leftMargin;
                                    principalview.AddView(viewActionButton, layoutparams_actionbutton);

                                    viewActionButton.Id = count++;
                                    listId.Add(viewActionButton.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(viewActionButton.Id, false);
                                    RequiredDic.Add(viewActionButton.Id, fieldDef.Required);

                                    //Label
                                    TextView labelName = viewActionButton.FindViewById<TextView>(Resource.Id.label_form_button_name);
                                    labelName.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, labelName);

                                    //Javascript result
                                    TextView textResultRef = viewActionButton.FindViewById<TextView>(Resource.Id.label_form_button_result);
                                    ImageView imageResultRef = viewActionButton.FindViewById<ImageView>(Resource.Id.image_form_button_result);
                                    imageResultRef.Enabled = false;

                                    Button buttonRef = viewActionButton.FindViewById<Button>(Resource.Id.form_button);
                                    buttonRef.Text = AppResources.CustomStep_run_action;

                                    var myl = await dbDataRepo.UpdateActivityDataControlId(viewActionButton.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    DB_ActivityData valueDefault = myl.FirstOrDefault();
                                    if (valueDefault == null)
                                    {
                                        valueDefault = _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).FirstOrDefault();
                                    }
                                    var fab = new FieldActionButtonEntity(valueDefault);
                                    viewActionButton.Tag = fab;
                                    if (!fab.ActionButtonEntity.IsEmpty)
                                    {
                                        buttonRef.Enabled = !fab.ActionButtonEntity.Running;
                                        textResultRef.Text = fab.ActionButtonEntity.Result;
                                        var imageSatus = fab.ActionButtonEntity.Running ? Resource.Drawable.svg_sync : fab.ActionButtonEntity.IsCompleted ? fab.ActionButtonEntity.IsError ? Resource.Drawable.svg_sync_problem : Resource.Drawable.svg_sync_success : Resource.Drawable.svg_sync_error;
                                        imageResultRef.SetImageResource(imageSatus);
                                    }
                                    else
                                    {
                                        buttonRef.Enabled = false;
                                        textResultRef.Text = "--- NO ACTION SET ---";
                                        imageResultRef.SetImageResource(Resource.Drawable.svg_error);
                                    }

                                    buttonRef.Click += delegate
                                    {
                                        try
                                        {
                                            var timeDuration = DateTime.UtcNow - App.ExpiringTimeToken;
                                            if (timeDuration.Minutes >= 0 && timeDuration.Minutes <= 10)
                                            {
                                                if (App.CurrentUserCreds == null)
                                                {
                                                    App.CurrentUserCreds = new Utils.UserCreds();
                                                }
                                                App.CurrentUserCreds.User = _username;
                                                string agent = WebView.GetDefaultUserAgent(this);
                                                CBSessionData cb = new CBSessionData(this, _username);
                                                APILoginResult resultToken = cb.ExpiredAPIToken(agent);
                                                if (resultToken.apiresult == APIResultEnum.OK)
                                                {
                                                    var jsresult_new = new JavascriptResult(this);
                                                    string url = string.Empty;
                                                    jsresult_new.RunCustomJs(fab.ActionButtonEntity, imageResultRef, textResultRef, viewActionButton, url);
                                                }
                                                else
                                                {
                                                    Toast.MakeText(this, resultToken.apiresult.ToString() + " " + resultToken.message, ToastLength.Long).Show();
                                                }
                                            }
                                            else //token expired
                                            {
                                                AttachmentHelper.ShowAlertDialogRequestStop(this, true);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                                            Briteria.Logger.Logger.Default.Log(ex);
                                        }
                                    };

                                    buttonRef.Visibility = _isNewStep ? ViewStates.Invisible : ViewStates.Visible;
                                }

                                //It is linked to a step
                                if (fieldDef.Type.Equals(TypeDef.HyperLinkMaster))
                                {
                                    var activity = LayoutInflater.From(Android.App.Application.Context);
                                    var customMaster = activity.Inflate(Resource.Layout.layout_custom_multi_add_stepref, null);

                                    LinearLayout.LayoutParams mparam = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)mparam).LeftMargin = leftMargin;
                                    principalview.AddView(customMaster, mparam);

                                    customMaster.Id = count++;
                                    listId.Add(customMaster.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(customMaster.Id, false);
                                    RequiredDic.Add(customMaster.Id, fieldDef.Required);

                                    TextView titleMaster = customMaster.FindViewById<TextView>(Resource.Id.text_custom_slave_rows_name);
                                    titleMaster.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, titleMaster);

                                    ListView listView = customMaster.FindViewById<ListView>(Resource.Id.lvRef);

                                    int masterItemLayout = Android.Resource.Layout.SimpleListItemMultipleChoice;
                                    listView.ChoiceMode = ChoiceMode.Single;
                                    var my = await dbDataRepo.UpdateActivityDataControlId(customMaster.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    var activityData = my.FirstOrDefault();
                                    var fms = new FieldLinkMasterEntity(activityData);
                                    customMaster.Tag = fms;

                                    LinkedStepReferenceAdapter adapter = null;

                                    TextView lblMaster = customMaster.FindViewById<TextView>(Resource.Id.textViewInfoAddStepRef);
                                    lblMaster.Text = _userIsGuest ? AppResources.CustomStep_add_no_step_reference_message :
                                                                                         AppResources.CustomStep_add_new_step_reference_message;

                                    if (fms.LinkedSteps.Any())
                                    {
                                        lblMaster.Visibility = ViewStates.Gone;
                                        listView.Visibility = ViewStates.Visible;

                                        var filtDef = fieldDef.CustomFormat;
                                        var listsl = await dbStepListRepo.GetCustomStepList(_scheduledActivityId, new[] { filtDef });
                                        var sorted = listsl.OrderBy(o => o.StepIndex).ToList();

                                        foreach (var lsm in fms.LinkedSteps)
                                        {
                                            var matched = sorted.FirstOrDefault(f => f.Guid == lsm.LinkReference);
                                            if (matched != null)
                                            {
                                                lsm.StepTitle = matched.StepTitle;
                                            }
                                        }

                                        adapter = new LinkedStepReferenceAdapter(fms.LinkedSteps, this, masterItemLayout);
                                        listView.Adapter = adapter;
                                        listView.Enabled = true;
                                    }
                                    else
                                    {
                                        lblMaster.Visibility = ViewStates.Visible;
                                        listView.Visibility = ViewStates.Gone;

                                        adapter = new LinkedStepReferenceAdapter(new List<LinkedStepReference>(), this, masterItemLayout);
                                        listView.Adapter = adapter;
                                    }

                                    UpdateListViewSize(listView);

                                    Button btnAddStepRef = customMaster.FindViewById<Button>(Resource.Id.buttonAddReference);
                                    btnAddStepRef.SetBackgroundResource(Resource.Drawable.addphoto_icon_36_44_4x4grid);
                                    btnAddStepRef.Click += delegate
                                    {
                                        bool saveBeforeAdd = false;
                                        OpenReferenceEditor(fms.Recovery, saveBeforeAdd);
                                    };
                                }

                                //It is linked to a single step
                                if (fieldDef.Type.Equals(TypeDef.HyperLinkSlave))
                                {
                                    LinearLayout.LayoutParams layoutparams_step = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                                LinearLayout.LayoutParams.WrapContent);

                                    ((LinearLayout.LayoutParams)layoutparams_step).LeftMargin = leftMargin;

                                    LayoutInflater _inflater = LayoutInflater.From(Android.App.Application.Context);
                                    View viewStep = _inflater.Inflate(Resource.Layout.layout_custom_multi_add_stepref_edit, null);
                                    principalview.AddView(viewStep, layoutparams_step);

                                    viewStep.Id = count++;
                                    listId.Add(viewStep.Id, Tuple.Create(fieldDef.Name, fieldDef.Type));
                                    listModifiedControls.Add(viewStep.Id, false);
                                    RequiredDic.Add(viewStep.Id, fieldDef.Required);

                                    //Step value
                                    TextView titleStep = viewStep.FindViewById<TextView>(Resource.Id.text_custom_slave_step_name);
                                    titleStep.Text = string.IsNullOrEmpty(fieldDef.Description) ? fieldDef.Name.ToUpper() : fieldDef.Description.ToUpper();
                                    ApplyTextColor(fieldDef, titleStep);
                                    EditText editText = viewStep.FindViewById<EditText>(Resource.Id.editText_custom_slave_rows_value);
                                    editText.Enabled = false;
                                    //Add/Edit Button
                                    Button buttonAddEdit = viewStep.FindViewById<Button>(Resource.Id.buttonEditStep);
                                    buttonAddEdit.SetBackgroundResource(Resource.Drawable.editstep_icon_36_44_4x4grid);
                                    buttonAddEdit.Tag = false;
                                    //Find datarow. Always one line.
                                    var my = await dbDataRepo.UpdateActivityDataControlId(viewStep.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).ToList());
                                    DB_ActivityData activityData = my.FirstOrDefault();
                                    if (activityData == null)
                                    {
                                        activityData = _activityDataList.Where(p => p.FieldName.Equals(fieldDef.Name)).FirstOrDefault();
                                    }
                                    var fls = new FieldLinkSlaveEntity(activityData);
                                    viewStep.Tag = fls;
                                    if (_isNewStep && Intent.HasExtra("CustomStep_ParentControlId"))
                                    {
                                        listModifiedControls[viewStep.Id] = true;
                                    }
                                    if (!fls.LinkedStepReference.IsEmpty)
                                    {
                                        var filtDef = fls.LinkedStepReference.StepName;
                                        var listsl = await dbStepListRepo.GetCustomStepList(_scheduledActivityId, new[] { filtDef });
                                        var sorted = listsl.OrderBy(o => o.StepIndex).ToList();
                                        var matched = sorted.FirstOrDefault(f => f.Guid == fls.LinkedStepReference.LinkReference);
                                        if (matched != null)
                                        {
                                            fls.LinkedStepReference.StepTitle = matched.StepTitle;
                                        }
                                        editText.Text = fls.LinkedStepReference.StepTitle;
                                        titleStep.SetTextColor(_colorCompiled);
                                        buttonAddEdit.Enabled = true;
                                    }
                                    else
                                    {
                                        viewStep.Visibility = ViewStates.Gone;
                                    }
                                    buttonAddEdit.Click += delegate
                                    {
                                        bool saveBeforeAdd = _isModified;
                                        OpenReferenceEditor(fls.Recovery, saveBeforeAdd);
                                    };
                                    buttonAddEdit.Visibility = _isNewStep ? ViewStates.Invisible : ViewStates.Visible;
                                }

                                LinearLayout.LayoutParams fieldSpacerParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, PlatformHelper.ConvertDpToPixel(15f, this));
                                Space fieldSpacer = new Space(this);
                                principalview.AddView(fieldSpacer, fieldSpacerParams);
                            }
                        }

                        //Final Step State
                        LinearLayout.LayoutParams listLP_2 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        TextView buttonlistLP_2 = new TextView(this);
                        buttonlistLP_2.SetHeight(25);
                        buttonlistLP_2.SetBackgroundColor(Android.Graphics.Color.White);
                        principalview.AddView(buttonlistLP_2, listLP_2);

                        LinearLayout.LayoutParams parameters_listcheckboxs_final = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                        ((LinearLayout.LayoutParams)parameters_listcheckboxs_final).LeftMargin = leftMargin;

                        LinearLayout.LayoutParams layoutParamsTitle_1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent)
                        {
                            Gravity = GravityFlags.Right
                        };
                        LinearLayout newLinearLayoutTitle = new LinearLayout(this)
                        {
                            LayoutParameters = layoutParamsTitle_1
                        };
                        newLinearLayoutTitle.Orientation = Orientation.Horizontal;
                        var label_final = new TextView(this)
                        {
                            Text = AppResources.CustomStep_final_step_state
                        };
                        label_final.FocusableInTouchMode = true;
                        label_final.SetTextColor(_color);
                        label_final.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                        label_final.SetTypeface(null, TypefaceStyle.Bold);
                        label_final.SetWidth(600);
                        label_final.SetHeight(70);
                        Grantland.Widget.AutofitHelper.Create(label_final);
                        newLinearLayoutTitle.AddView(label_final);
                        principalview.AddView(newLinearLayoutTitle, parameters_listcheckboxs_final);

                        LinearLayout listcheckboxsLongLayout_final = new LinearLayout(this)
                        {
                            Orientation = Orientation.Vertical
                        };

                        ListView li_final = new ListView(this)
                        {
                            Tag = CustomStepData.KeyFinalStepState
                        };
                        li_final.SetOnTouchListener(this);

                        int choice1 = Android.Resource.Layout.SimpleListItemMultipleChoice;
                        li_final.ChoiceMode = ChoiceMode.Multiple;
                        var sfs = new FinalStepStateDbRepoAsync(db);
                        var sl = await sfs.GetFinalStepStateList(true);

                        li_final.Adapter = new FinalStepScreenAdapter(this, choice1, sl.ToArray());

                        var adapter1 = li_final.Adapter;
                        int height1 = 0;
                        for (int j = 0; j < adapter1.Count; j++)
                        {
                            View listItem = adapter1.GetView(j, null, li_final);
                            listItem.Measure(0, 0);
                            height1 += listItem.MeasuredHeight * 5 / 4;
                        }
                        li_final.DeferNotifyDataSetChanged();
                        li_final.Id = count++;
                        li_final.Enabled = true;

                        listId.Add(li_final.Id, Tuple.Create(CustomStepData.KeyFinalStepState, TypeDef.String));
                        listModifiedControls.Add(li_final.Id, false);
                        RequiredDic.Add(li_final.Id, false);

                        var myl_1 = await dbDataRepo.UpdateActivityDataControlId(li_final.Id, _scheduledActivityId, _activityDataList.Where(p => p.FieldName.Equals(CustomStepData.KeyFinalStepState)).ToList());
                        foreach (DB_ActivityData item1 in myl_1)
                        {
                            if (item1.ValueInt32 != null)
                            {
                                int index = item1.ValueInt32.GetValueOrDefault(0) - 1;
                                if (index >= 0 && index < li_final.Count)
                                {
                                    _finalStepState = item1.ValueInt32.GetValueOrDefault(0);
                                    li_final.SetItemChecked(index, true);
                                    label_final.SetTextColor(_colorCompiled);
                                    if (!string.IsNullOrEmpty(item1.ValueString))
                                    {
                                        _remarkText = item1.ValueString;
                                    }
                                }
                            }
                        }

                        var rl_parameters_final = li_final.LayoutParameters;
                        rl_parameters_final = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height1 + li_final.DividerHeight * adapter1.Count);
                        li_final.LayoutParameters = rl_parameters_final;
                        li_final.RequestLayout();
                        li_final.Visibility = ViewStates.Visible;

                        li_final.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                        {
                            listModifiedControls[li_final.Id] = true;
                            CloseKeyboardIfOpen();
                        };

                        listcheckboxsLongLayout_final.AddView(li_final);
                        principalview.AddView(listcheckboxsLongLayout_final, parameters_listcheckboxs_final);

                        //Final Step State REMARK
                        LinearLayout.LayoutParams remark_params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                                                                                                LinearLayout.LayoutParams.WrapContent);

                        ((LinearLayout.LayoutParams)remark_params).LeftMargin = leftMargin;
                        var remarktext_label = new TextView(this)
                        {
                            Text = AppResources.CustomStep_remark_text
                        };
                        remarktext_label.SetTextColor(_color);
                        remarktext_label.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
                        remarktext_label.SetTypeface(null, TypefaceStyle.Bold);
                        Grantland.Widget.AutofitHelper.Create(remarktext_label);

                        principalview.AddView(remarktext_label, remark_params);

                        var remarktext = new EditText(this)
                        {
                            Focusable = true,
                            Id = 99999
                        };
                        remarktext.Text = _remarkText;
                        remarktext.Enabled = !string.IsNullOrEmpty(_remarkText) ? true : false;
                        remarktext.SetTextColor(Android.Graphics.Color.Red);
                        principalview.AddView(remarktext, remark_params);


                        //Last Spacer
                        LinearLayout.LayoutParams lastspacerparameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                        TextView lastspacer = new TextView(this);
                        lastspacer.SetHeight(25);
                        lastspacer.SetBackgroundColor(Android.Graphics.Color.White);
                        principalview.AddView(lastspacer, lastspacerparameters);


                        li_final.Enabled &= _enable;
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    Briteria.Logger.Logger.Default.Log(ex);
                }
            }

            Button btnsave = new Button(this)
            {
                Text = _enable ? AppResources.ButtonGeneric_save : AppResources.ButtonGeneric_back
            };

            btnsave.SetTextAppearance(Resource.Style.TextAppearance_AppCompat_Body2);
            btnsave.SetTextColor(Android.Graphics.Color.White);

            btnsave.Click += async delegate
            {
                try
                {
                    CloseKeyboardIfOpen();
                    if (!_enable)//going back
                    {
                        await SaveTableFre();
                        back = false;
                        Finish();
                        return;
                    }
                    bool required_action_showed_message = false;
                    foreach (LinearLayout llb in principalview)
                    {
                        var children = llb.GetChildAt(0);
                        if (children is ListView)
                        {
                            var lv = llb.GetChildAt(0) as ListView;
                            var tag = llb.GetChildAt(0).Tag != null ? llb.GetChildAt(0).Tag.ToString() : "";
                            if (tag.Contains(CustomStepData.KeyFinalStepState) == false)
                            {
                                if (RequiredDic[((View)children).Id] && (lv.CheckedItemIds.Length == 0))
                                {
                                    CustomAlertDialog customAlertDialog = new CustomAlertDialog(this, "", AppResources.CustomStep_control_list_at_least_one_message);
                                    customAlertDialog.SetButtons(new Button[] { customAlertDialog.NewButton(ModalResult.OK, "OK", async delegate
                                    {
                                        customAlertDialog.Dismiss();
                                    }) });
                                    customAlertDialog.ShowDialog(this);
                                    required_action_showed_message = true;
                                    break;
                                }
                            }
                            if (lv.Enabled == false)
                            {
                                continue;
                            }
                        }
                        if (children is TextView)
                        {
                            var tv = llb.GetChildAt(1) as TextView;
                            if (tv != null && RequiredDic[tv.Id])
                            {
                                if (string.IsNullOrEmpty(tv.Text))
                                {
                                    if (required_action_showed_message == false)
                                    {
                                        CustomAlertDialog customAlertDialog = new CustomAlertDialog(this, AppResources.Common_Error, AppResources.CustomStep_control_required_message + " " + _stepName);
                                        customAlertDialog.SetButtons(new Button[] { customAlertDialog.NewButton(ModalResult.OK, AppResources.EditPropertiesDialog_Ok, async delegate
                                        {
                                            customAlertDialog.Dismiss();
                                        }) });
                                        customAlertDialog.ShowDialog(this);
                                        required_action_showed_message = true;
                                    }
                                    listModifiedControls.Remove(tv.Id);
                                    break;
                                }
                            }
                        }
                        if (children is LinearLayout)
                        {
                            var l = children as LinearLayout;
                            var gl = (from LinkedControlsDatastore c in LinkedControlReferences
                                     where c.layoutParent == l
                                     select c.layoutParent);
                            if (gl == null || gl.Count() == 0)
                            {
                                continue;
                            }
                            Boolean ok = false;
                            foreach (var c in l.GetAllChildren())
                            {
                                if (c is Button && ((Button)c).Visibility == ViewStates.Gone)
                                {
                                    ok = true;
                                    break;
                                }
                            }
                            if (ok)
                            {
                                continue;
                            }
                            if (required_action_showed_message == false)
                            {
                                CustomAlertDialog customAlertDialog = new CustomAlertDialog(this, AppResources.Common_Error, AppResources.CustomStep_control_required_message + " " + _stepName);
                                customAlertDialog.SetButtons(new Button[] { customAlertDialog.NewButton(ModalResult.OK, AppResources.EditPropertiesDialog_Ok, async delegate
                                {
                                    customAlertDialog.Dismiss();
                                }) });
                                customAlertDialog.ShowDialog(this);
                                required_action_showed_message = true;
                            }
                            var tag = llb.Tag != null ? llb.Tag.ToString() : "";
                            if (tag.Contains(CustomStepData.KeyFieldLinkManager))
                            {
                                FieldLinkMasterEntity lsmLstTag = llb.Tag as FieldLinkMasterEntity;
                                listModifiedControls[llb.Id] = new FieldLinkMasterEntity(lsmLstTag);
                            }
                            else
                            {
                                FieldLinkSlaveEntity fle = llb.Tag as FieldLinkSlaveEntity;
                                listModifiedControls[llb.Id] = new FieldLinkSlaveEntity(fle);
                            }
                            break;
                        }
                        if (children is RelativeLayout)
                        {
                            var r = children as RelativeLayout;
                            var children1 = r.GetChildAt(0);
                            var cb = new View[] { children1 as CheckBox, children1 as ImageView, children1 as LinearLayout };
                            View child = GetChildFromList(ref cb);
                            if (child is ImageView)
                            {
                                var ib = child as ImageView;
                                if (ib != null && RequiredDic[ib.Id])
                                {
                                    var isst = _toShowImage.FirstOrDefault(p => p.ImageView.Id == ib.Id);
                                    if (isst != null)
                                    {
                                        if (isst.Bitmap == null)
                                        {
                                            if (required_action_showed_message == false)
                                            {
                                                CustomAlertDialog customAlertDialog = new CustomAlertDialog(this, AppResources.Common_Error, AppResources.CustomStep_control_image_required_message + " " + _stepName);
                                                customAlertDialog.SetButtons(new Button[] { customAlertDialog.NewButton(ModalResult.OK, AppResources.EditPropertiesDialog_Ok, async delegate
                                                {
                                                    customAlertDialog.Dismiss();
                                                }) });
                                                customAlertDialog.ShowDialog(this);
                                                required_action_showed_message = true;
                                            }

                                            listModifiedControls.Remove(ib.Id);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (child is LinearLayout)
                            {
                                var b = child as LinearLayout;
                                if (b != null)
                                {
                                    var tag = b.Tag != null ? b.Tag.ToString() : "";
                                    if (RequiredDic[b.Id])
                                    {
                                        var vbr = b.GetAllChildren();
                                        var litms = (from ListView l in vbr
                                                     select l.CheckedItemCount <= 0);
                                        var edts = (from EditText e in vbr
                                                    select string.IsNullOrEmpty(e.Text));
                                        if (((litms != null) && litms.Contains(true)) || (edts != null && edts.Contains(true)))
                                        {
                                            if (required_action_showed_message == false)
                                            {
                                                CustomAlertDialog customAlertDialog = new CustomAlertDialog(this, AppResources.Common_Error, AppResources.CustomStep_control_required_message + " " + _stepName);
                                                customAlertDialog.SetButtons(new Button[] { customAlertDialog.NewButton(ModalResult.OK, AppResources.EditPropertiesDialog_Ok, async delegate
                                                {
                                                    customAlertDialog.Dismiss();
                                                }) });
                                                customAlertDialog.ShowDialog(this);
                                                required_action_showed_message = true;
                                            }
                                            listModifiedControls.Remove(b.Id);
                                            break;
                                        }
                                    }
                                    if (tag.Contains(CustomStepData.KeyFieldLinkManager))
                                    {
                                        FieldLinkMasterEntity lsmLstTag = b.Tag as FieldLinkMasterEntity;
                                        listModifiedControls[b.Id] = new FieldLinkMasterEntity(lsmLstTag);
                                    }
                                    else
                                    {
                                        FieldLinkSlaveEntity fle = b.Tag as FieldLinkSlaveEntity;
                                        listModifiedControls[b.Id] = new FieldLinkSlaveEntity(fle);
                                    }
                                }
                            }
                            continue;
                        }
                    }

                    if (required_action_showed_message)
                    {
                        return;
                    }

                    var find = listId.Where(p => p.Value.Item2.Equals(TypeDef.DateTime)).Select(p => p.Key).ToArray();
                    if (find.Length == 0)
                    {
                        var kbm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                        kbm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
                    }

                    jarray = new JsonPersistence().Export<List<StepDef>>(_activityDef.StepList);

                    //Save all photos, signature and files and set managed flag
                    string message = await Attachment.SaveTmpFilesToDbFilesAsync(this, _scheduledActivityId);
                    if (!string.IsNullOrEmpty(message))
                    {
                        throw new Exception(message);
                    }

                    //Ok update activity
                    string connString = GlobalData.DbPath;
                    SQLiteConnection conn = new SQLiteConnection(connString);
                    var activityCustomStepIndex = -_stepIndex;
                    var mm = new ActivityDataDbRepo(conn);
                    mm.Update(_username, _scheduledActivityId, _stepName, activityCustomStepIndex, listId, listModifiedControls);

                    var skipCallback = SyncHelper.IsLinkSteppingCapableFromCustomSteps(this, _scheduledActivityId);
                    var res = await dbDataRepo.UploadActivityCustomStep(_username, _scheduledActivityId, _activityDef.StepList.First(s => s.Name == _stepName), ListActivityDataId, activityCustomStepIndex);

                    if (res == rides.protocol.CommunicationResult.OK)
                    {
                        SynchronizingSteps.EventStepSaved(this, _scheduledActivityId, _stepIndex, _isNewStep);
                        if (skipCallback)//Drilldown from CustomSteps is not applicable
                        {
                            if (_isLinkedStep && back)
                            {
                                back = false;
                                Finish();
                            }
                        }
                        else
                        {
                            string timeout = Constants.Network.QUICK_CALLBACK_TIMEOUT_MS.ToString();
                            SyncHelper.BackSynchroniseData(this, _stepName, _stepIndex, _username, _scheduledActivityId, ActivityID, timeout, _isNewStep, _isLinkedStep);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                    Briteria.Logger.Logger.Default.Log(ex);
                    CustomAlertDialog alert = new CustomAlertDialog(this, "Mobile", ex.Message, ModalResult.OK);
                    alert.ShowDialog(this);
                }
            };
            UGen_GroupButtons gr = new UGen_GroupButtons(ApplicationContext);
            gr.Init(FindViewById<LinearLayout>(Resource.Id.lv_steps), true);
            gr.SetNumberCols(1);
            gr.Set(btnsave);

            back = false;
            pb.Indeterminate = false;
            ((View)pb).Visibility = ViewStates.Invisible;
        }
    }
}
