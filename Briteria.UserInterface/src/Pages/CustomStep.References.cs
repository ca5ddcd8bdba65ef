using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Briteria.Storage.Entities;
using Briteria.UserInterface.Datastore;
using Briteria.BusinessLogic;
using Newtonsoft.Json;
using Briteria.Common;
using Briteria.Logger;
using Briteria.Storage;
using Briteria.Storage.Repositories;
using Briteria.UIEntities;
using Briteria.UserInterface.MiscUtils;
using Briteria.UserInterface.UserControls;
using Briteria.UserInterface.Utils;
using rides.protocol;
using rides.step.def;
using Xamarin.Essentials;

namespace Briteria.UserInterface.Pages
{
    public partial class CustomStep : UActivity, View.IOnTouchListener
    {
#if OTHER_PRODUCT_SCREENS // built on another product's attachment data (FieldProperty, _listAttachments, _mobileService, UCircleButton) (see README)
        void AddAttachment(FieldDef def, string fieldname, bool fieldEnabled)
        {
            TextView titleView;
            EditText editView;
            var lastTop = Common.DensityPixelsToPixels(UserCustomizations.DefaultMargin);
            var rLeft = Common.DensityPixelsToPixels(4);

            var containerLayout = new RelativeLayout(this)
            {
                Id = idCounter++,
            };
            dynamicContent.AddView(containerLayout);
            var containerRelativeParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            containerRelativeParams.SetMargins(0, lastTop, 0, 0);
            containerLayout.LayoutParameters = containerRelativeParams;

            titleView = CreateTitleView(def, fieldEnabled, containerLayout, lastTop, out lastTop);

            var lastHeight = Common.DensityPixelsToPixels(45);
            var horizontalLinearLayout = new LinearLayout(this)
            {
                Orientation = Orientation.Horizontal,
                Id = idCounter++,
            };
            containerLayout.AddView(horizontalLinearLayout);
            var horizontalLinearParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, lastHeight);
            horizontalLinearParams.SetMargins(0, lastTop, 0, 0);
            horizontalLinearParams.AddRule(LayoutRules.CenterHorizontal);
            horizontalLinearParams.AddRule(LayoutRules.AlignLeft, containerLayout.Id);
            horizontalLinearLayout.LayoutParameters = horizontalLinearParams;

            editView = null;
            if (_previousTask) isReadonly = true;

            LinearLayout buttonLayout;
            LinearLayout.LayoutParams buttonParams;
            UCircleButton attachImageBtn;

            editView = new EditText(this)
            {
                Id = idCounter++,
                Hint = AppResources.CustomOperation_tap_to_attach_file
            };
            editView.SetTextSize(Android.Util.ComplexUnitType.Sp, UserCustomizations.FontSizeSmall);
            editView.SetTextColor(_color);

            editView.Text = AppResources.AttachmentOperation_add_file;

            FieldProperty attProperty = null;
            string fieldValue = "";
            DB_Attachment att = null;
            List<FieldProperty> attachs = null;

            var activityDatas = dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex).Result;
            DB_ActivityData activityDataRow = activityDatas.FirstOrDefault(p => p.FieldName.Equals(def.Name));

            if (_listAttachments.Any())
            {
                attachs = _listAttachments.FindAll(a => int.Parse(a.FieldProperties.Find(p => p.FieldProperty.Equals(FieldProperty.ImageIdentification)).Value) == _imageViewId);
                if (attachs.Any())
                {
                    attProperty = attachs.LastOrDefault();
                    att = _mobileService.GetLocalAttachment(_stepName, fieldname, _stepIndex + 1, _scheduledActivityId);
                    if (att != null)
                        editView.Text = att.FileName;
                }
            }

            if (attachs == null || !attachs.Any() || att == null)
            {
                foreach (var key in _storedAttachmentIds.Keys)
                {
                    if (_storedAttachmentIds[key].Equals(fieldname))
                    {
                        var storedAtts = _listAttachments2.FindAll(a => a.FieldProperties.Exists(fp => fp.FieldProperty.Equals("AttachmentId") && fp.Value.Equals(key)));
                       
                        if (storedAtts.Any())
                        {
                            attProperty = storedAtts.LastOrDefault();
                        }
                    }
                }
            }

            if (attProperty != null && !string.IsNullOrEmpty(attProperty.Value))
            {
                var foundFieldValue = attProperty.FieldProperties.Find(fp => fp.FieldProperty.Equals("Value"));
                if (foundFieldValue != null)
                    fieldValue = foundFieldValue.Value;

                if (string.IsNullOrEmpty(fieldValue))
                {
                    var foundFieldText = attProperty.FieldProperties.Find(fp => fp.FieldProperty.Equals("Text"));
                    if (foundFieldText != null)
                        fieldValue = foundFieldText.Value;
                }

                if (!string.IsNullOrEmpty(fieldValue))
                    editView.Text = fieldValue;
            }

            if (!editView.Text.Equals(AppResources.AttachmentOperation_add_file))
                titleView.SetTextColor(_colorCompiled);

            var rLayout = new RelativeLayout(this)
            {
                Id = idCounter++
            };
            horizontalLinearLayout.AddView(rLayout);

            var relativeParams = new RelativeLayout.LayoutParams
            (RelativeLayout.LayoutParams.MatchParent,
                RelativeLayout.LayoutParams.WrapContent)
            {
                LeftMargin = rLeft,
                RightMargin = rLeft
            };
            rLayout.LayoutParameters = relativeParams;

            horizontalLinearLayout.AddView(editView);
            LinearLayout.LayoutParams editParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, lastHeight)
            {
                Weight = 1,
                Gravity = GravityFlags.Center
            };
            editView.LayoutParameters = editParams;

            buttonLayout = new LinearLayout(this)
            {
                Orientation = Orientation.Horizontal,
                Id = idCounter++
            };
            horizontalLinearLayout.AddView(buttonLayout);
            buttonParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, lastHeight);
            buttonParams.Gravity = GravityFlags.Right | GravityFlags.Center;
            buttonLayout.LayoutParameters = buttonParams;
            attachImageBtn = new UCircleButton(this, 0.35f, UserCustomizations.BackgroundColor, 2130903068);
            LinearLayout.LayoutParams linearAddParams;
            linearAddParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, lastHeight);
            linearAddParams.Gravity = GravityFlags.Left | GravityFlags.Center;
            linearAddParams.LeftMargin = 10;
            attachImageBtn.LayoutParameters = linearAddParams;
            buttonLayout.AddView(attachImageBtn);
            attachImageBtn.Click += (s, o) =>
            {
                _fieldName = fieldname;
                List<OperationEnum> listOpEnum;
                bool attachmentFound = true;
                if (att == null || string.IsNullOrEmpty(att.FullFilePath))
                {
                    listOpEnum = new List<OperationEnum>() { OperationEnum.FileAdd };
                    attachmentFound = false;
                }
                else
                    listOpEnum = new List<OperationEnum>() { OperationEnum.FileOpen, OperationEnum.FileRemove };

                if (isReadonly)
                {
                    if (!attachmentFound)
                        return;
                    else
                        listOpEnum = new List<OperationEnum>() { OperationEnum.FileOpen };
                }

                _fileViewId = editView.Id;

                ListItemPopup.ShowListItemPopup(this, AppResources.CustomOperation_document_title, listOpEnum, op =>
                {
                    if (op.OperationType == OperationEnum.FileAdd)
                    {
                        var defFormat = def.CustomFormat;
                        var customFormat = defFormat.Split(new string[] { ";|;" }, StringSplitOptions.None);
                        string mimeType = "", fileDescription = "";

                        if (customFormat.Length > 0)
                            fileDescription = customFormat[0].Trim();

                        if (customFormat.Length == 2)
                            fileDescription += " (" + customFormat[1].Trim() + ")";
                        else if (customFormat.Length > 2)
                        {
                            for (int i = 2; i < customFormat.Length; i++)
                            {
                                if (i > 2)
                                    mimeType += "|";

                                mimeType += customFormat[i];
                            };
                        }

                        var mimeTypeArray = mimeType.Split('|');

                        Intent intent = new Intent();
                        intent.SetAction(Intent.ActionGetContent);
                        intent.AddCategory(Intent.CategoryOpenable);
                        intent.SetType(mimeTypeArray.Length == 1 ? mimeTypeArray[0] : "*/*");

                        if (mimeTypeArray.Length > 1)
                            intent.PutExtra(Intent.ExtraMimeTypes, mimeTypeArray);

                        StartActivityForResult(Intent.CreateChooser(intent, AppResources.AttachmentOperation_select_file), FILE_FROM_SELECTOR);
                    }
                    else if (op.OperationType == OperationEnum.FileOpen)
                    {
                        ((Activity)this).RunOnUiThread(async () =>
                        {
                            var actDatas = await dbDataRepo.GetActivityData(_scheduledActivityId, _stepName, _stepIndex);
                            var actData = actDatas.FirstOrDefault(p => p.FieldName.Equals(fieldname) && p.ControlId == editView.Id);
                            if (actData == null)
                                return;

                            var localAttachment = await dbAttachRepo.GetLocalAttachmentByAttachmentId(_stepName, fieldname, _stepIndex, _scheduledActivityId, actData.AttachmentId.GetValueOrDefault());
                            if (localAttachment == null)
                                return;
                            await FileManager.OpenFile(this, att);
                        });

                    }
                    else if (op.OperationType == OperationEnum.FileRemove)
                    {
                        if (!fieldEnabled)
                        {
                            Toast.MakeText(this, AppResources.Msg_CustomStep_cannot_work_on_file, ToastLength.Short).Show();
                        }
                        else
                        {
                            Button alertYesBtn = new Button(this);
                            alertYesBtn.Text = AppResources.ButtonGeneric_yes;

                            Button alertNoBtn = new Button(this);
                            alertNoBtn.Text = AppResources.ButtonGeneric_no;

                            var alert = new UAlertDialog(this,
                                Resource.Drawable.info,
                                AppResources.Msg_Generic_confirmation,
                                AppResources.Msg_Generic_sure_to_remove_file,
                                alertYesBtn,
                                alertNoBtn,
                                false);

                            alertYesBtn.Click += async (object sender, EventArgs e) =>
                            {
                                var localAttachment = await dbAttachRepo.GetLocalAttachment(_stepName, fieldname, _stepIndex, _scheduledActivityId);
                                if (localAttachment != null)
                                {
                                    if (localAttachment.ToUpload)
                                    {
                                        if (File.Exists(localAttachment.FullFilePath))
                                        {
                                            editView.Text = AppResources.AttachmentOperation_add_file;
                                            if (!RequiredDic[_imageViewId])
                                                titleView.SetTextColor(_color);
                                        }

                                        await dbAttachRepo.DeleteAttachmentsFromApp(new List<int>() { localAttachment.Id });

                                        if (activityDataRow == null)
                                            return;

                                        await dbDataRepo.UpdateActivityDataAttachmentId(activityDataRow.ActivityDataId.GetValueOrDefault(), null);
                                    }
                                    else
                                    {
                                        Toast.MakeText(this, AppResources.Msg_CustomStep_no_delete_downloaded_from_server, ToastLength.Short).Show();
                                        return;
                                    }
                                }
                                else
                                {
                                    var itemRemoved = _listActivityDataAttachment.FirstOrDefault(a => a.View.Id == editView.Id);
                                    if (itemRemoved != null)
                                    {
                                        if (File.Exists(itemRemoved.Filepath))
                                            File.Delete(itemRemoved.Filepath);

                                        _listActivityDataAttachment.Remove(itemRemoved);
                                    }

                                    editView.Text = AppResources.AttachmentOperation_add_file;
                                    if (!RequiredDic[_imageViewId])
                                        titleView.SetTextColor(_color);
                                }
                            };
                        }
                    }
                }, null);
            };
        }
#endif

        void AddLinkedToReference(FieldDef fieldDef, string fieldname, bool fieldEnabled)
        {
            View customDbRef;
            TextView textRef;
            EditText editRef;
            var lastTop = Common.DensityPixelsToPixels(24);
            var rLeft = Common.DensityPixelsToPixels(4);

            customDbRef = _layoutInflater.Inflate(Resource.Layout.linked_to_reference, dynamicContent, false);
            var customDbRefParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            customDbRefParams.SetMargins(0, lastTop, 0, 0);
            customDbRef.LayoutParameters = customDbRefParams;
            dynamicContent.AddView(customDbRef);

            customDbRef.Id = _imageViewId;
            customDbRef.Tag = new FieldDbEntity();

            textRef = customDbRef.FindViewById<TextView>(Resource.Id.CustomStep_TextView1);
            editRef = customDbRef.FindViewById<EditText>(Resource.Id.CustomStep_editText1);
            UImageButton btnRef = customDbRef.FindViewById<UImageButton>(Resource.Id.os_link_imgbtn);
#if OTHER_PRODUCT_SCREENS // the other product's QR reader (QrCodeImageView, QRCodeListener, DoReadQRCode) (see README)
            QrCodeImageView btnQR = customDbRef.FindViewById<QrCodeImageView>(Resource.Id.qr_code_btn);

            btnQR.SetQrCodeListener(value =>
            {
                DoReadQRCode(value, customDbRef, textRef, editRef);
            }, QRCodeListener.ExpectEnum.ExpectAny);
#endif

            if (!fieldEnabled)
            {
                editRef.Enabled = false;
                btnRef.Enabled = false;
                btnRef.Clickable = false;

#if OTHER_PRODUCT_SCREENS // the other product's QR reader (QrCodeImageView, DoReadQRCode) (see README)
                btnQR.Enabled = false;
                btnQR.Visibility = ViewStates.Gone;
                btnQR.Clickable = false;
#endif

                View dummy;
                dummy = customDbRef.FindViewById(Resource.Id.dummy_key);
                dummy.Clickable = false;
                dummy.FocusableInTouchMode = false;
                dummy.Focusable = false;
                dummy.SetOnTouchListener(this);
                dummy.RequestFocus();
            }

            textRef.Text = fieldDef.Title;

            editRef.TextChanged += (sender, e) =>
            {
                _isModified = true;
                listModifiedControls[customDbRef.Id] = true;
                if (!RequiredDic[customDbRef.Id])
                {
                    if (editRef.Length() > 0)
                    {
                        textRef.SetTextColor(_colorCompiled);
                    }
                    else
                    {
                        textRef.SetTextColor(_color);
                    }
                }
            };

            btnRef.Click += (s, o) =>
            {
                var dbSubFormRef = (FieldDbEntity)customDbRef.Tag;
                List<OperationEnum> listOpEnum;
                if (!dbSubFormRef.IsEmpty)
                {
                    listOpEnum = new List<OperationEnum>() { OperationEnum.DbReferenceRemove };
                }
                else
                    listOpEnum = new List<OperationEnum>() { OperationEnum.DbReferenceAdd };

                ListItemPopup.ShowListItemPopup(this, AppResources.CustomOperation_dbreference_title, listOpEnum, item =>
                {
                    if (item.OperationType == OperationEnum.DbReferenceAdd)
                    {
                        if (fieldDef.Type == TypeDef.Parent)
                        {
                            var intent = new Intent(this, typeof(SelectCategories));

                            intent.PutExtra("PreviousPage", "CustomStep");
                            intent.PutStringArrayListExtra("SelectSubject_Path", Intent.GetStringArrayListExtra("CustomStepDetailsPath"));

                            intent.PutExtra("SelectSubject_MinSelectedItems", 1);
                            intent.PutExtra("SelectSubject_MaxSelectedItems", 1);

                            intent.PutExtra("CustomStep_ControlId", customDbRef.Id);
                            StartActivityForResult(intent, SELECT_ASSET);
                            OverridePendingTransition(Resource.Animation.slide_from_left, Resource.Animation.slide_to_right);
                        }
                        else
                        {
                            var defFormat = fieldDef.CustomFormat;
                            var linkedToTask = linkedToRepo.GetQueryLinkedTo(defFormat);
                            linkedToTask.Wait(2000);
                            var queryList = linkedToTask.Result;
                            if (!queryList.Any())
                            {
                                Toast.MakeText(this, "Query not found", ToastLength.Short).Show();
                                return;
                            }

                            var query = queryList.First();

                            if (string.IsNullOrEmpty(query.Query))
                            {
                                Toast.MakeText(this, "Selection not allowed on mobile app", ToastLength.Short).Show();
                                return;
                            }

                            if (string.IsNullOrEmpty(query.Columns))
                            {
                                Toast.MakeText(this, "Query columns is empty", ToastLength.Short).Show();
                                return;
                            }
                            if (string.IsNullOrEmpty(query.OutputFormat))
                            {
                                Toast.MakeText(this, "Query format is empty", ToastLength.Short).Show();
                                return;
                            }

                            var intent = new Intent(this, typeof(SelectGenericQueryLink));

                            intent.PutExtra("PreviousPage", "CustomStep");
                            intent.PutStringArrayListExtra("SelectSubject_Path", Intent.GetStringArrayListExtra("CustomStepDetailsPath"));

                            intent.PutExtra("LinkedTo_Table", defFormat);
                            intent.PutExtra("LinkedTo_Query", query.Query);
                            intent.PutExtra("LinkedTo_Columns", query.Columns);
                            intent.PutExtra("LinkedTo_OutputFormat", query.OutputFormat);
                            intent.PutExtra("LinkedTo_ScheduledId", _scheduledActivityId);
                            intent.PutExtra("CustomStep_ControlId", customDbRef.Id);
                            StartActivityForResult(intent, SELECT_GENERIC);
                            OverridePendingTransition(Resource.Animation.slide_from_left, Resource.Animation.slide_to_right);
                        }
                    }
                    else if (item.OperationType == OperationEnum.DbReferenceRemove)
                    {
                        Button alertYesBtn = new Button(this);
                        alertYesBtn.Text = AppResources.ButtonGeneric_yes;
                        alertYesBtn.Click += (object a, EventArgs b) =>
                        {
                            listModifiedControls[customDbRef.Id] = true;

                            dbSubFormRef = new FieldDbEntity();
                            customDbRef.Tag = dbSubFormRef;
                            editRef.Text = string.Empty;
                            textRef.SetTextColor(_color);

                        };

                        Button alertNoBtn = new Button(this);
                        alertNoBtn.Text = AppResources.ButtonGeneric_quit;

                        var alert = new UAlertDialog(this,
                            Resource.Drawable.info,
                            AppResources.Msg_Generic_confirmation,
                            AppResources.Msg_CustomStep_confirm_remove_reference,
                            alertYesBtn,
                            alertNoBtn,
                            false);
                    }

                }, null);
            };
        }

#if OTHER_PRODUCT_SCREENS // built on another product's linked-step screens and data (LinkedStepsFragment, ScheduleDetailsBag, FieldPropertyObject, _mobileService) (see README)
        void AddMasterReference(FieldDef def, bool fieldEnabled, LinkedStepReference lsrRecursive = null)
        {
            View customMaster;
            LinkedStepReference lsrMaster = lsrRecursive ?? GetLinkedStepMaster(def);

            if (lsrMaster == null)
            {
                customMaster = _layoutInflater.Inflate(Resource.Layout.linked_step_master, dynamicContent, false);
                var customParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                customParams.SetMargins(0, 0, 0, 0);
                customMaster.LayoutParameters = customParams;
                dynamicContent.AddView(customMaster);

                var hyperlink = "#HYPERLINK:" + def.StepName + def.Name + "#";
                var hyperlinkFields = new List<FieldPropertyObject>().Make
                (
                    new FieldPropertyObject("Value", hyperlink),
                    new FieldPropertyObject("Text", hyperlink),
                    new FieldPropertyObject("LinkType", "0"),
                    new FieldPropertyObject("StepNames", def.Name)
                );

                var hyperlinkSteps = new List<FieldStepLinkingMobileEntity>().Make
                (
                    new FieldStepLinkingMobileEntity()
                    {
                        Fields = hyperlinkFields
                    }
                );

                lsrMaster = new LinkedStepReference(def.StepName, def.CustomFormat, hyperlinkSteps);
            }
            else
            {
                customMaster = _layoutInflater.Inflate(Resource.Layout.custom_list_item_2, dynamicContent, false);
                RelativeLayout.LayoutParams customParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                customParams.SetMargins(0, 0, 0, 0);
                customMaster.LayoutParameters = customParams;
                dynamicContent.AddView(customMaster);

                var templateLabel = GetLabelFieldsFromTemplate(lsrMaster);
                var sortedLabel = "";
                foreach (var field in templateLabel)
                    sortedLabel += $"* {field}{System.Environment.NewLine}";

                if (!string.IsNullOrEmpty(sortedLabel))
                {
                    sortedLabel = sortedLabel.Substring(0, sortedLabel.Length - System.Environment.NewLine.Length);

                    TextView value1 = customMaster.FindViewById<TextView>(Resource.Id.list_item_2_value1);
                    value1.TextSize = UserCustomizations.FontSizeMedium;
                    value1.Text = sortedLabel;
                }
            }

            customMaster.Id = _imageViewId;
            customMaster.Tag = lsrMaster;

            TextView value2 = customMaster.FindViewById<TextView>(Resource.Id.list_item_2_value2);
            if (fieldEnabled)
            {
                value2.SetTextSize(Android.Util.ComplexUnitType.Sp, UserCustomizations.FontSizeSmall);
                value2.Text = string.IsNullOrEmpty(def.Title) ? def.Name : def.Title;

                customMaster.Click += (s, o) =>
                {
                    var masterEntity = (FieldLinkMasterEntity)customMaster.Tag;

                    bool showViewHyperlink = true;
                    bool showEditHyperlink = true;
                    bool showGoTo = true;

                    if (_userIsGuest || _isLinkedStep || isReadonly || _isNewStep)
                    {
                        showViewHyperlink = showEditHyperlink = false;
                    }

                    if (masterEntity.LinkedSteps.Any())
                    {
                        showGoTo = true;
                    }
                    else
                    {
                        showEditHyperlink = showGoTo = false;
                    }

                    List<OperationEnum> listOpEnum = new List<OperationEnum>();

                    if (showViewHyperlink)
                        listOpEnum.Add(OperationEnum.HyperlinkAdd);
                    if (showEditHyperlink)
                        listOpEnum.Add(OperationEnum.HyperlinkEdit);
                    if (showGoTo)
                        listOpEnum.Add(OperationEnum.HyperlinkGotoChild);

                    if (!listOpEnum.Any())
                        return;

                    ListItemPopup.ShowListItemPopup(this, AppResources.CustomOperation_dbreference_title, listOpEnum, async op =>
                    {
                        if (op.OperationType == OperationEnum.HyperlinkAdd || op.OperationType == OperationEnum.HyperlinkEdit)
                        {
                            if (!NetworkUtil.IsNetworkConnected())
                            {
                                Toast.MakeText(this, AppResources.Msg_Common_not_connected, ToastLength.Short).Show();
                                return;
                            }

                            if (_that.firstTimeRunning)
                            {                                
                                await FirstTimeRunningTask();

                                var messageError = _that.GetErrorMsgFirstTimeRunningTask(true);

                                _that.firstTimeRunning = false;

                                if (!string.IsNullOrEmpty(messageError))
                                {
                                    Toast.MakeText(_that, messageError, ToastLength.Long).Show();
                                    return;
                                }
                            }

                            var intent = new Intent(this, typeof(CustomStep));

                            intent.PutExtra(ScheduledIdKey, _scheduledActivityId);
                            intent.PutExtra(StepNameKey, _stepList.Name);
                            intent.PutExtra(StepIndexKey, _stepIndex);
                            intent.PutExtra(LinkIndexKey, 10);
                            intent.PutExtra("isLinkedStep", true);

                            if (op.OperationType == OperationEnum.HyperlinkEdit)
                                intent.PutExtra("useDefaultvalues", "true");

                            var lsr = lsrMaster;

                            var stepLists = await _mobileService.GetSimpleStepLists();
                            _mobileService.SetLocalStepLists(stepLists);
                            var stepList = stepLists.Where(sl => sl.Name.Equals(lsr.StepName)).SingleOrDefault();
                            if (stepList != null)
                            {
                                var stepdef = _mobileService.GetStepDef2(stepList.Id);

                                var stepdefText = JsonConvert.SerializeObject(stepdef, new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });

                                intent.PutExtra("StepDefinition", stepdefText);
                            }

                            if (lsr.LinkedSteps.Any())
                            {
                                for (var i = 0; i < lsr.LinkedSteps.Count; i++)
                                {
                                    var lts = lsr.LinkedSteps[i];

                                    var fieldValues = lts.Fields.Find(f => f.FieldProperty.Equals("Value"));
                                    if (!fieldValues.Value.StartsWith("#GO#"))
                                    {
                                        fieldValues.Value = "#GO#" + fieldValues.Value;
                                    }

                                    string serial;

                                    using (var stream = new MemoryStream())
                                    {
                                        var serializer = new DataContractJsonSerializer(typeof(List<FieldValue>),
                                                                new DataContractJsonSerializerSettings()
                                                                {
                                                                    UseSimpleDictionaryFormat = true
                                                                });
                                        serializer.WriteObject(stream, lts.Fields);
                                        serial = Encoding.UTF8.GetString(stream.ToArray());

                                        if (i == 0)
                                        {
                                            intent.PutExtra("PopulateFieldValues", "true");
                                            intent.PutExtra("FieldValues", serial);
                                        }

                                        intent.PutExtra($"FieldValues{i}", serial);
                                    }
                                }

                            }
                            StartActivityForResult(intent, LINK_ADD_EDIT);
                            OverridePendingTransition(Resource.Animation.slide_from_left, Resource.Animation.slide_to_right);
                        }
                        else if (op.OperationType == OperationEnum.HyperlinkGotoChild)
                        {
                            if (!NetworkUtil.IsNetworkConnected())
                            {
                                Toast.MakeText(this, AppResources.Msg_Common_not_connected, ToastLength.Short).Show();
                                return;
                            }

                            if (firstTimeRunning)
                            {
                                await FirstTimeRunningTask();

                                var messageError = _that.GetErrorMsgFirstTimeRunningTask(true);

                                _that.firstTimeRunning = false;

                                if (!string.IsNullOrEmpty(messageError))
                                {
                                    Toast.MakeText(_that, messageError, ToastLength.Long).Show();
                                    return;
                                }
                            }

                            var fragment = (LinkedStepsFragment)SupportFragmentManager.FindFragmentById(Resource.Id.Sf_fragment);

                            fragment._disableBack = true;

                            var intent = new Intent(this, typeof(LinkedStepsFragment));
                            intent.PutExtra(ScheduledIdKey, _scheduledActivityId);
                            intent.PutExtra(StepNameKey, _stepList.Name);
                            intent.PutExtra(StepIndexKey, _stepIndex);
                            intent.PutExtra(LinkIndexKey, 10);
                            intent.PutExtra("MasterCustomViewId", customMaster.Id);
                            intent.PutExtra("MasterCustomStepReference", new LinkedStepReference(lsrMaster.StepName)
                            {
                                LinkedSteps = lsrMaster.LinkedSteps.ToList()
                            });

                            intent.PutExtra(Intent.ExtraUser, JsonConvert.SerializeObject(_user));

                            var activityDatas = _dbLogicManager.GetActivityDataAsync(_scheduledActivityId).Result;
                            foreach (var activityData in activityDatas)
                            {
                                activityData.HasFile = false;
                                var atts = _dbLogicManager.GetActivityDataAttachmentAsync(activityData.ActivityDataId).Result;
                                if (atts != null && atts.Any())
                                    activityData.HasFile = true;
                            }

                            intent.PutExtra(Intent.ExtraText, JsonConvert.SerializeObject(new ScheduleDetailsBag()
                            {
                                Activities = activityDatas,
                                Schedule = _scheduledActivityView
                            }));

                            if (lsrMaster.LinkedSteps.Any() && lsrMaster.LinkedSteps.Count > 1)
                            {
                                SupportFragmentManager.BeginTransaction()
                                    .Add(Resource.Id.Sf_fragment, fragment, "LINKEDSTEP_SFRAGMENT")
                                    .AddToBackStack(null)
                                    .Commit();
                            }

                            StartActivityForResult(intent, LINK_SELECT_ADDON);

                            OverridePendingTransition(Resource.Animation.slide_from_left, Resource.Animation.slide_to_right);
                        }
                    }, null);
                };
            }
            else
            {
                customMaster.Enabled = false;
                value2.SetTextSize(Android.Util.ComplexUnitType.Sp, UserCustomizations.FontSizeSmall);
                value2.Text = string.IsNullOrEmpty(def.Title) ? def.Name : def.Title;
            }
        }
#endif
    }
}
