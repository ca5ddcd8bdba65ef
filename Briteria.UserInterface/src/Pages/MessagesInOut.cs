/*
 * An Android screen that lists the user's mail discussions and forum topics in one ListView,
 * switching between two UGen_Message adapters with a two-tab button. OnCreate downloads the first
 * page of each kind into dscList and frmList, wraps them in adapters together with the stored
 * total counts, and wires the tab, item, subject-filter, load-older and new-message handlers.
 * Guests and users who arrive through a QR code see only the forum tab. Child pages are all
 * started with request code 0, so OnActivityResult tells them apart by their "PreviousPage" extra.
 * IsDiscussion, the tab button state and _MessageList.Adapter together record which list is on
 * screen, and each tab handler updates all three.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Briteria.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Briteria.UserInterface.UserControls;
using UI_Data = Briteria.DataBuffer;
using Android.Runtime;
using rides.protocol;
using Briteria.UIEntities.Entities;
using Briteria.Storage.Repositories;
using Briteria.Logger;
using Android.Views;
using System.Threading.Tasks;
using Briteria.BusinessLogic;
using rides.step.def;
using DatabaseManager;
using Java.Lang;
using Briteria.Storage;
using Java.Util;
using Briteria.UserInterface.Utils;

namespace Briteria.UserInterface.Pages
{
	[Activity(Label = "MessagesInOut", Icon = "@drawable/BriteriaLogo_ind", Theme = "@style/Theme.NoTitle")]

	class MessagesInOut : UActivity
	{
		private UGen_TabButton _TabButton;
		private UGen_Search _SearchLayout;
		private UGen_ListItemButton _SelectSubject;
		private ListView _MessageList;
		/// <summary>
		/// Positions chosen on the SelectSubject page; they are sent back to that page so it
		/// reopens with the same selection, and are replaced by each result it returns.
		/// </summary>
		private List<Java.Lang.Integer> _SelectSubjects = new List<Java.Lang.Integer>();
		/// <summary>
		/// Start empty and are replaced by the arrays SelectSubject returns; they are only passed
		/// back to that page.
		/// </summary>
		private int[] _SelectSubject_SelectedCategoryIds = new int[] { };
		private int[] _SelectSubject_SelectedRideIds = new int[] { };
		/// <summary>
		/// True while the mail tab is shown. It picks the "load older" label, which repository
		/// LoadOlderMessages pages through, the flag sent to MessageNew, and where LoadDiscussions
		/// places each entry.
		/// </summary>
		private bool IsDiscussion = true;
		/// <summary>
		/// Java Integers so each list can go straight into PutIntegerArrayListExtra for swiping in
		/// MessageView; entries are added in the same order as the first page's adapter rows.
		/// </summary>
		private IList<Java.Lang.Integer> ForumIds;
		private IList<Java.Lang.Integer> DiscussionIds;
		/// <summary>
		/// Row position and discussion id saved on item click, read back when MessageView returns
		/// to refresh that row's read status.
		/// </summary>
		private int itemClicked;
		private int DiscussionId;
		private LinearLayout Layout_LoadOlderMess;
		private TextView LoadOlderMess;
		/// <summary>
		/// Adapter for the mail tab; forumUGenMessage below is the one for the forum tab. Both are
		/// built once in OnCreate and swapped into _MessageList.
		/// </summary>
		private UGen_Message discussUGenMessage;
		private UGen_Message forumUGenMessage;
		/// <summary>
		/// Backing lists filled by downloadMessageFromServer before the adapters are built around
		/// them.
		/// </summary>
		private List<UIMessages> dscList;
		private List<UIMessages> frmList;

		protected override int TopLayoutResourceId()
		{
			return Resource.Id.MessagesInOut;
		}

		/// <summary>
		/// Returns Canceled with a left-to-right transition. The previous page passed in wins;
		/// otherwise the one this page was started with is echoed back.
		/// </summary>
		public override void OnBack(string previousPage = null)
		{
			Intent exchangeData = new Intent();
			exchangeData.PutExtra("PreviousPage", previousPage ?? Intent.GetStringExtra("PreviousPage"));
			exchangeData.PutExtra("Transition", (int)RRConstants.Transition.LeftToRight);
			SetResult(Result.Canceled, exchangeData);
			Finish();
		}

		/// <summary>
		/// For each id, fetches the discussion details and builds a row: mails without category and
		/// ride, topics with their descriptions. A row whose type matches the visible tab goes
		/// through SetReadStatusAndMoveToTop on the current adapter; any other row is added to the
		/// top of the hidden tab's adapter. Ids with no stored discussion are skipped. Only the
		/// visible adapter is notified, once after the loop.
		/// </summary>
		public async void LoadDiscussions(List<Java.Lang.Integer> discussionId)
		{
			for (int i = 0; i < discussionId.Count; i++)
			{
				Java.Lang.Thread.Sleep(1);

				Discussion discussion = await UILockManager.Execute(RepoManager.MessageRepository.GetMessageDetails(Convert.ToInt32(discussionId[i]), false));

				string attachmentPath = null;
				if (discussion != null)
				{
					// Without a creator photo the row keeps a null image path.
					if (discussion != null && discussion.DiscussionCreator != null && discussion.DiscussionCreator.Photo != null)
					{
						attachmentPath = await UILockManager.Execute(RepoManager.ActivityAttachmentRepository.GetThumbnail(discussion.DiscussionCreator.Photo.AttachmentId));
					}
					UIMessages element = null;
					if (discussion.DiscussionType == DiscussionType.Mail)
					{
						element = new UIMessages(
							attachmentPath,
							discussion.DiscussionCreator != null ? discussion.DiscussionCreator.Username : "null",
							discussion.DiscussionObject,
							discussion.DiscussionId,
							discussion.StartDate.ToString(),
							discussion.AreThereAnyMessageNotRead
						);
					}
					if (discussion.DiscussionType == DiscussionType.Topic)
					{
						element = new UIMessages(
							attachmentPath,
							discussion.DiscussionCreator != null ? discussion.DiscussionCreator.Username : "null",
							discussion.DiscussionObject,
							discussion.DiscussionId,
							discussion.StartDate.ToString(),
							discussion.AreThereAnyMessageNotRead,
							discussion.Category?.Description,
							discussion.Ride?.Description
						);
					}
					if (IsDiscussion)
					{
						if (discussion.DiscussionType == DiscussionType.Mail)
						{
							((UGen_Message)_MessageList.Adapter).SetReadStatusAndMoveToTop(element, discussion.AreThereAnyMessageNotRead);
						}
						else
						{
							forumUGenMessage.AddToTop(element);
						}
					}
					else
					{
						if (discussion.DiscussionType == DiscussionType.Topic)
						{
							((UGen_Message)_MessageList.Adapter).SetReadStatusAndMoveToTop(element, discussion.AreThereAnyMessageNotRead);
						}
						else
						{
							discussUGenMessage.AddToTop(element);
						}
					}
				}
			}
			((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
		}

		/// <summary>
		/// Points the broadcast receiver at this activity again each time it comes to the front,
		/// then refreshes the network status display.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			AppServices.Broadcast.UpdateReceiverContext(this);
			RefreshNetworkStatus();
		}

		protected async override void OnCreate(Bundle bundle)
		{
			((UnhandledExceptionApplication)this.Application).CurrentActivity = this;
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.MessagesInOut);
			// The wait dialog is hidden in the finally block, so it closes on both success and
			// failure.
			PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_please_wait, AppResources.Msg_AlertDialog_please_wait);
			try
			{
				ForumIds = new List<Java.Lang.Integer>();
				DiscussionIds = new List<Java.Lang.Integer>();
				bool isGuest = AppSettings.CurrentUser.IsGuest;
				// If the intent lacks "MessagesInOutPath", ToList throws and the catch below shows
				// the loading-error toast.
				Init(Intent.GetStringArrayListExtra("MessagesInOutPath").ToList());
				Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
				RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

				Layout_LoadOlderMess = FindViewById<LinearLayout>(Resource.Id.Layout_LoadOlderMessages);
				LoadOlderMess = FindViewById<TextView>(Resource.Id.txt_LoadOlderMessages);
				LinearLayout layoutNewMessage = FindViewById<LinearLayout>(Resource.Id.layoutNewMessage);

				ImageView statusImageView = FindViewById<ImageView>(Resource.Id.statusImageView);
				statusImageView.SetImageResource(Resource.Drawable.BriteriaStatusNewMessage_ind);

				TextView txtStatus = FindViewById<TextView>(Resource.Id.txtStatus);
				txtStatus.Text = AppResources.MessageView_add_new_message;

				dscList = new List<UIMessages>();
				frmList = new List<UIMessages>();

				_SelectSubject = new UGen_ListItemButton(this);
				_SelectSubject.Init(FindViewById<LinearLayout>(Resource.Id.Layout_SelectSubjectHome), true);
				_SelectSubject.SetImageArrow(Resource.Drawable.image_arrow_down_title);
				_SelectSubject.Set(AppResources.MessageCommon_select_all_subjects, AppResources.MessageCommon_select_subjects, true);
				_SelectSubject.SetSeparatorSize(0, 0);
				LinearLayout _SelectSubjectButton = (LinearLayout)_SelectSubject.View;
				// The subject selector is hidden at start because it only filters the forum tab.
				_SelectSubject.View.Visibility = ViewStates.Gone;

				IsDiscussion = true;

				_TabButton = new UGen_TabButton(this);
				_TabButton.Init(FindViewById<LinearLayout>(Resource.Id.Layout_TabButton), true);
				_TabButton.SetButton1(Resource.Drawable.selectchat, AppResources.MessagesInOut_button_discussions);
				_TabButton.SetButton2(Resource.Drawable.forum, AppResources.MessagesInOut_button_forum);
				_TabButton.MutualExclusionChecked = true;
				_TabButton.ShowButton3 = false;
				// The mail tab starts selected. For guests the mail tab is hidden and the forum
				// controls are shown; the actual switch to forum happens later through
				// PerformClick.
				_TabButton.SetButtonClicked(buttonNumber: 1);
				if (isGuest)
				{
					IsDiscussion = false;
					_TabButton.ShowButton1 = false;
					_SelectSubject.View.Visibility = ViewStates.Visible;
					layoutNewMessage.Visibility = ViewStates.Gone;
				}

				// Must finish before the adapters below are built, since they wrap the lists this
				// call fills.
				await UILockManager.Execute(downloadMessageFromServer(dscList, frmList));

				// A null count from the repository becomes 0 for the adapter.
				int? numDiscussions = await RepoManager.MessageRepository.GetMailCount(false);
				discussUGenMessage = new UGen_Message(this, dscList, numDiscussions == null ? 0 : (int)numDiscussions);
				int? numForums = await RepoManager.MessageRepository.GetTopicCount(false);
				forumUGenMessage = new UGen_Message(this, frmList, numForums == null ? 0 : (int)numForums);

				_MessageList = FindViewById<ListView>(Resource.Id.MessageList);
				// Guests get no adapter here; the forum adapter is attached when Button2 is
				// clicked programmatically further down.
				if (!isGuest)
				{
					_MessageList.Adapter = discussUGenMessage;
					ManageLoadOlderMess(discussUGenMessage.GetHiddenElements());
				}

				// Picks the list from the tab button's state as read when this handler runs: mail
				// if Button1 is selected, otherwise forum.
				_TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Click += (s, arg) =>
				{
					if (_TabButton.Button1IsClick)
					{
						_MessageList.Adapter = discussUGenMessage;
						_SelectSubject.View.Visibility = ViewStates.Gone;
						ManageLoadOlderMess(discussUGenMessage.GetHiddenElements());
						IsDiscussion = true;
						layoutNewMessage.Visibility = ViewStates.Visible;
					}
					else
					{
						_MessageList.Adapter = forumUGenMessage;
						_SelectSubject.View.Visibility = ViewStates.Visible;
						ManageLoadOlderMess(forumUGenMessage.GetHiddenElements());
						IsDiscussion = false;
						layoutNewMessage.Visibility = ViewStates.Gone;
					}
				};

				// Selecting the forum tab also applies the QR-code context. Otherwise it falls
				// back to the mail list, mirroring the Button1 handler.
				_TabButton.View.FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).Click += (s, arg) =>
				{
					if (_TabButton.Button2IsClick)
					{
						_MessageList.Adapter = forumUGenMessage;
						_SelectSubject.View.Visibility = ViewStates.Visible;
						ManageLoadOlderMess(forumUGenMessage.GetHiddenElements());
						IsDiscussion = false;
						layoutNewMessage.Visibility = ViewStates.Gone;
						QrCodeEntity qrCode = QrCodeHelper.CurrentQrCode;
						// For a ride or category QR code, the first child of the category tree
						// becomes the shown subject and the list is filtered to that description.
						// An empty tree leaves the list unfiltered.
						if (qrCode.EntityCodeType == QrCodeEntityType.Ride || qrCode.EntityCodeType == QrCodeEntityType.Category)
						{
							UtilDbRepo utilDbRepo = new UtilDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
							CategoryNode tree = utilDbRepo.GetCategoryTree();
							if (tree.ChildNodes != null && tree.ChildNodes.Count > 0)
							{
								_SelectSubject.Set(tree.ChildNodes[0].Description, AppResources.MessageCommon_select_subjects, true);
								UGen_Message test = (UGen_Message)_MessageList.Adapter;
								List<string> alist = new List<string>();
								alist.Add(tree.ChildNodes[0].Description);
								test.ApplyFilterCategory(alist);
								((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
							}
						}
						// A category QR code then filters again, this time by the ride
						// descriptions carried in the QR filter.
						if (qrCode.EntityCodeType == QrCodeEntityType.Category)
						{
							UtilDbRepo utilDbRepo = new UtilDbRepo(App.Storage.NewDbConnection(AppSettings.CurrentUser.UserId));
							CategoryNode tree = utilDbRepo.GetCategoryTree();
							_SelectSubject.Set(tree.ChildNodes[0].Description, AppResources.MessageCommon_select_subjects, true);
							((UGen_Message)_MessageList.Adapter).ApplyFilterCategory(qrCode.Filter.RideDescriptions);
							((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
						}
					}
					else
					{
						_MessageList.Adapter = discussUGenMessage;
						_SelectSubject.View.Visibility = ViewStates.Gone;
						ManageLoadOlderMess(discussUGenMessage.GetHiddenElements());
						IsDiscussion = true;
						layoutNewMessage.Visibility = ViewStates.Visible;
					}
				};

				// The clicked position indexes the adapter of the active tab, and that tab's id
				// list goes along for swiping. The position and id are saved before starting
				// MessageView so OnActivityResult can update the same row.
				_MessageList.ItemClick += (s1, arg1) =>
				{
					Intent exchangeData = new Intent(this, typeof(MessageView));
					var path = new List<string>();
					path.Add(AppResources.MainMenu_Messages);
					exchangeData.PutStringArrayListExtra("MessageViewPath", path);
					exchangeData.PutIntegerArrayListExtra("MessageIdListForSwipe", _TabButton.Button1IsClick ? DiscussionIds : ForumIds);
					exchangeData.PutExtra("PreviousPage", "MessagesInOut");
					exchangeData.PutExtra("MessageId", _TabButton.Button1IsClick ? discussUGenMessage[arg1.Position].MessageId : forumUGenMessage[arg1.Position].MessageId);
					exchangeData.PutExtra("MessageType", _TabButton.Button1IsClick ? AppResources.MessagesInOut_button_discussions : AppResources.MessagesInOut_button_forum);
					exchangeData.PutExtra("CreatorName", _TabButton.Button1IsClick ? discussUGenMessage[arg1.Position].Sender : forumUGenMessage[arg1.Position].Sender);
					exchangeData.PutExtra("CreatorPhotoAttachPath", _TabButton.Button1IsClick ? discussUGenMessage[arg1.Position].Image : forumUGenMessage[arg1.Position].Image);
					this.itemClicked = arg1.Position;
					this.DiscussionId = _TabButton.Button1IsClick ? discussUGenMessage[arg1.Position].MessageId : forumUGenMessage[arg1.Position].MessageId;
					StartActivityForResult(exchangeData, 0);
					this.OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_left_out);
				};

				_SelectSubjectButton.Click += async (s, arg) =>
				{
					// In a ride or category QR context the subject filter stays fixed, so the
					// picker is not opened.
					if (QrCodeHelper.CurrentQrCode.EntityCodeType == QrCodeEntityType.Ride || QrCodeHelper.CurrentQrCode.EntityCodeType == QrCodeEntityType.Category)
					{
						//If the context has been entered from a specific QR code (ride/action) , the subject filter must not be changed.
						return;
					}
					else
					{
						List<string> subjects = new List<string>();
						Intent exchangeData = new Intent(this, typeof(SelectSubject));
						List<string> path = new List<string>();
						path.Add(AppResources.MainMenu_Messages);
						exchangeData.PutStringArrayListExtra("SelectSubject_Path", path);
						exchangeData.PutExtra("PreviousPage", "MessagesInOut");
						// The category-ride list is fetched once and then served from
						// UI_Data.Storage.
						if (!UI_Data.Storage.IsCategoryRideListPresent())
						{
							UI_Data.Storage.SetCategoryRideList(await UILockManager.Execute(RepoManager.CategoryRepository.GetCategoryRideList()));
						}
						var list = UI_Data.Storage.GetCategoryRideList();
						foreach (UIEntities.Entities.CategoryRide obj in list)
						{
							subjects.Add(obj.CategoryRideIndentedDescription);
						}
						if (list != null)
						{
							#region _Val_
							// The picker must keep at least one subject, allows all of them, and
							// offers an "all" option. The previous selections are sent along.
							exchangeData.PutStringArrayListExtra("SelectSubjectSubjects", subjects);
							exchangeData.PutExtra("SelectSubject_MinSelectedItems", 1);
							exchangeData.PutExtra("SelectSubject_MaxSelectedItems", subjects.Count);
							exchangeData.PutExtra("SelectSubjectUseAll", true);
							exchangeData.PutIntegerArrayListExtra("SelectSubject_SelectedPositions", _SelectSubjects);
							exchangeData.PutExtra("SelectSubject_SelectedRideIds", _SelectSubject_SelectedRideIds);
							exchangeData.PutExtra("SelectSubject_SelectedCategoryIds", _SelectSubject_SelectedCategoryIds);
							StartActivityForResult(exchangeData, 0);
							OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_left_out);
							#endregion
						}
					}
				};
				// Loading older entries runs under UILockManager, so Activity_OnBusy shows the
				// busy dialog meanwhile.
				Layout_LoadOlderMess.Click += async (s, arg) =>
				{
					await UILockManager.Execute(LoadOlderMessages());
				};

				layoutNewMessage.Clickable = true;
				layoutNewMessage.Click += (s, arg) =>
				{
					Intent exchangeData = new Intent(this, typeof(MessageNew));
					List<string> path = new List<string>();
					path.Add(AppResources.MainMenu_Messages);
					exchangeData.PutStringArrayListExtra("MessageNewPath", path);
					exchangeData.PutExtra("PreviousPage", "MessagesInOut");
					// Tells MessageNew which kind of discussion to create, based on the tab shown
					// when the button is pressed.
					exchangeData.PutExtra("IsDiscussion", IsDiscussion);
					StartActivityForResult(exchangeData, 0);
					this.OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_left_out);
				};

				// Any QR context hides the mail tab and clicks the forum tab, which runs the
				// Button2 handler and its QR filter.
				if (QrCodeHelper.CurrentQrCode.EntityCodeType != QrCodeEntityType.None)
				{
					FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button1).Visibility = ViewStates.Gone;
					FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).PerformClick();
				}
				else
				{
					if (isGuest)
					{
						// Guests start on forum. This click attaches the forum adapter they were
						// not given earlier.
						FindViewById<LinearLayout>(Resource.Id.UGen_TabButton_Button2).PerformClick();
					}
				}
			}
			catch (System.Exception)
			{
				// Any failure while building the page is reported with a single generic toast; the
				// page stays open.
				Toast.MakeText(this, AppResources.Msg_MessagesInOut_error_loading_messages, ToastLength.Long).Show();
			}
			finally
			{
				PresentationManager.HideWaitDialog();
			}
		}

		/// <summary>
		/// numElem is the adapter's hidden-element count. If it is above zero, the row is shown and
		/// clickable with a label built from the tab name and the count, e.g. 12 gives the
		/// load-older text formatted with the tab name and 12. At zero or below, the row is hidden
		/// and no longer clickable. The label uses IsDiscussion as it stands at the call.
		/// </summary>
		private void ManageLoadOlderMess(int numElem)
		{
			string messType = IsDiscussion ? AppResources.MessagesInOut_button_discussions : AppResources.MessagesInOut_button_forum;
			if (numElem > 0)
			{
				Layout_LoadOlderMess.Visibility = ViewStates.Visible;
				Layout_LoadOlderMess.Clickable = true;
				LoadOlderMess.Visibility = ViewStates.Visible;
				LoadOlderMess.SetText(string.Format(AppResources.Msg_MessagesInOut_load_older, messType, numElem), TextView.BufferType.Normal);
			}
			else
			{
				Layout_LoadOlderMess.Visibility = ViewStates.Gone;
				Layout_LoadOlderMess.Clickable = false;
				LoadOlderMess.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Requests the page given by the active adapter's ActualPage(), with
		/// RRConstants.MaxDiscussionsPerPage entries over the whole date range. It turns each entry
		/// into a row, appends the rows with AddNextPage, and refreshes the load-older row from the
		/// new hidden count. Always returns true.
		/// </summary>
		private async Task<bool> LoadOlderMessages()
		{
			List<UIMessages> pages = new List<UIMessages>();
			if (IsDiscussion)
			{
				List<Discussion> mailList = await RepoManager.MessageRepository.GetMailList(fromDate: DateTime.MinValue, toDate: DateTime.MaxValue, discussPerPage: RRConstants.MaxDiscussionsPerPage, pageNumber: discussUGenMessage.ActualPage());
				pages = new List<UIMessages>();
				foreach (Discussion discussion in mailList)
				{
					// A thumbnail is fetched only when the creator has a photo; otherwise the
					// image path is null.
					string attachmentPath = discussion.DiscussionCreator.Photo != null ? await RepoManager.ActivityAttachmentRepository.GetThumbnail(discussion.DiscussionCreator.Photo.AttachmentId) : null;
					pages.Add(new UIMessages(
						attachmentPath,
						discussion.DiscussionCreator.Username,
						discussion.DiscussionObject,
						discussion.DiscussionId,
						discussion.StartDate.ToString(),
						discussion.AreThereAnyMessageNotRead
					));
				}
				discussUGenMessage.AddNextPage(pages);
				ManageLoadOlderMess(discussUGenMessage.GetHiddenElements());
			}
			else
			{
				List<Discussion> topicList = await RepoManager.MessageRepository.GetTopicList(fromDate: DateTime.MinValue, toDate: DateTime.MaxValue, discussPerPage: RRConstants.MaxDiscussionsPerPage, pageNumber: forumUGenMessage.ActualPage());
				pages = new List<UIMessages>();
				foreach (Discussion discussion in topicList)
				{
					string attachmentPath = discussion.DiscussionCreator.Photo != null ? await RepoManager.ActivityAttachmentRepository.GetThumbnail(discussion.DiscussionCreator.Photo.AttachmentId) : null;
					pages.Add(new UIMessages(
						attachmentPath,
						discussion.DiscussionCreator.Username,
						discussion.DiscussionObject,
						discussion.DiscussionId,
						discussion.StartDate.ToString(),
						discussion.AreThereAnyMessageNotRead
					));
				}
				forumUGenMessage.AddNextPage(pages);
				ManageLoadOlderMess(forumUGenMessage.GetHiddenElements());
			}
			return true;
		}

		/// <summary>
		/// Fills the two lists with page 0 of mails and of topics, and records each id in
		/// DiscussionIds or ForumIds in the same order as the rows. Guests get no mails. Start
		/// dates are shown in local time. Always returns true.
		/// </summary>
		private async Task<bool> downloadMessageFromServer(List<UIMessages> dscList, List<UIMessages> frmList)
		{
			#region MailList
			if (!AppSettings.CurrentUser.IsGuest)//check if user is not theguest
			{
				List<Discussion> MailList = await RepoManager.MessageRepository.GetMailList(DateTime.MinValue, DateTime.MaxValue, RRConstants.MaxDiscussionsPerPage, 0); //get the messages from the db
				for (int i = 0; i < MailList.Count; i++)                      //populate the listview
				{
					string attachmentPath = null;
					if (MailList[i].DiscussionCreator.Photo != null)
					{
						attachmentPath = await RepoManager.ActivityAttachmentRepository.GetThumbnail(MailList[i].DiscussionCreator.Photo.AttachmentId);
					}
					dscList.Add(new UIMessages(
						attachmentPath,
						MailList[i].DiscussionCreator.Username,
						MailList[i].DiscussionObject,
						MailList[i].DiscussionId,
						MailList[i].StartDate.ToLocalTime().ToString(),
						MailList[i].AreThereAnyMessageNotRead
					));
					DiscussionIds.Add(new Java.Lang.Integer(MailList[i].DiscussionId));
				}
			}
			#endregion

			#region TopicList
			List<Discussion> TopicList = await RepoManager.MessageRepository.GetTopicList(DateTime.MinValue, DateTime.MaxValue, RRConstants.MaxDiscussionsPerPage, 0);
			for (int i = 0; i < TopicList.Count; i++)									 //populate the listview
			{
				// Topic rows get an empty image path, so no thumbnail is fetched for the forum
				// list.
				frmList.Add(new UIMessages(
					string.Empty,
					TopicList[i].DiscussionCreator.Username,
					TopicList[i].DiscussionObject,
					TopicList[i].DiscussionId,
					TopicList[i].StartDate.ToLocalTime().ToString(),
					TopicList[i].AreThereAnyMessageNotRead,
					TopicList[i].Category?.Description,
					TopicList[i].Ride?.Name
				));
				ForumIds.Add(new Java.Lang.Integer(TopicList[i].DiscussionId));
			}
			#endregion
			return true;
		}

		protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// The result branches below apply only on Ok; the transition handling after them runs
			// for any result with data.
			if ((int)resultCode == (int)Result.Ok)
			{
				// A missing RefreshMessageList extra counts as true. A created id of -1 means the
				// message was not created.
				if (data.GetStringExtra("PreviousPage").Equals("MessageNew") && data.GetBooleanExtra("RefreshMessageList", true))
				{
					if (data.GetIntExtra("DiscussionCreatedId", 0) == -1)
					{
						Toast.MakeText(this, AppResources.Msg_MessagesInOut_error_message_not_created, ToastLength.Short).Show();
					}
					else 
					{
						Toast.MakeText(this, AppResources.Msg_MessagesInOut_message_sent, ToastLength.Short).Show();
						// The new discussion is added to the top of the mail adapter with the
						// current user as sender, and its id is appended to DiscussionIds.
						Discussion discussion = await UILockManager.Execute(RepoManager.MessageRepository.GetMessageDetails(data.GetIntExtra("DiscussionCreatedId", 0), false));
						discussUGenMessage.AddToTop(new UIMessages(
							string.Empty, AppSettings.CurrentUser.Username,
							discussion.DiscussionObject,
							discussion.DiscussionId,
							discussion.StartDate.ToString(),
							discussion.AreThereAnyMessageNotRead
						));
						DiscussionIds.Add(new Java.Lang.Integer(discussion.DiscussionId));
					}
				}
				if (data.GetStringExtra("PreviousPage").Equals("SelectSubject"))
				{
					_SelectSubjects.Clear();
					// The stored selection is replaced wholesale by what SelectSubject returns.
					_SelectSubjects = data.GetIntegerArrayListExtra("SelectSubject_SelectedPositions").ToList();
					_SelectSubject_SelectedRideIds = data.GetIntArrayExtra("SelectSubject_SelectedRideIds");
					_SelectSubject_SelectedCategoryIds = data.GetIntArrayExtra("SelectSubject_SelectedCategoryIds");

					List<string> _SelectSubject_SelectedDescriptions = data.GetStringArrayListExtra("SelectSubject_SelectedDescriptions").ToList();
					// If the first description is the "all subjects" text, every row of the
					// current adapter is unhidden. Otherwise the descriptions are trimmed and
					// joined with ";" for the label, e.g. "Bikes" and " Tours " give
					// "Bikes;Tours;", and the adapter is filtered by the untrimmed list.
					if (_SelectSubject_SelectedDescriptions.Count > 0 && _SelectSubject_SelectedDescriptions[0].Equals(AppResources.MessageCommon_select_all_subjects))
					{
						_SelectSubject.Set(AppResources.MessageCommon_select_all_subjects, AppResources.MessageCommon_select_subjects, true);
						for (int i = 0; i < ((UGen_Message)_MessageList.Adapter).Count; i++)
							((UGen_Message)_MessageList.Adapter)[i].Show = true;
						((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
					}
					else if (_SelectSubject_SelectedDescriptions != null && _SelectSubject_SelectedDescriptions.Count > 0)
					{
						string subjects = string.Empty;
						foreach (string sss in _SelectSubject_SelectedDescriptions)
						{
							subjects = subjects + sss.Trim() + ";";
						}
						_SelectSubject.Set(subjects, AppResources.MessageCommon_select_subjects, true);
						((UGen_Message)_MessageList.Adapter).ApplyFilterCategory(_SelectSubject_SelectedDescriptions);
						((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
					}
				}
				if (data.GetStringExtra("PreviousPage").Equals("MessageView"))
				{
					// Re-reads the discussion opened from the list and updates the read flag of
					// the saved row; if the discussion is not found, the row is marked as read.
					Discussion discussion = await UILockManager.Execute(RepoManager.MessageRepository.GetMessageDetails(this.DiscussionId, false));
					((UGen_Message)_MessageList.Adapter).SetReadStatus(itemClicked, discussion != null ? discussion.AreThereAnyMessageNotRead : false);
					((UGen_Message)_MessageList.Adapter).NotifyDataSetChanged();
				}

			}
			// Any returned data drives the page transition. A child returning to MainMenu makes
			// this page close as well, passing MainMenu back to its own caller.
			if (data != null)
			{
				GuiHelper.ExecuteTransition(this, data);

				if (data.GetStringExtra("PreviousPage") == "MainMenu")
				{
					this.OnBack("MainMenu");
				}
			}
		}

		/// <summary>
		/// Back calls OnBack, which sets the Canceled result and finishes the activity before the
		/// base handler runs.
		/// </summary>
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				OnBack();
			}
			return base.OnKeyDown(keyCode, e);
		}

		#region GestureDetector
		/// <summary>
		/// Touch and gesture callbacks do nothing; the bool ones report each event as handled.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			return true;
		}

		public bool OnDown(MotionEvent e)
		{
			return true;
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return true;
		}

		public void OnLongPress(MotionEvent e)
		{
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return true;
		}

		public void OnShowPress(MotionEvent e)
		{
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Reacts only to changes of UILockManager.IsBusy. While busy it shows the retrieving
		/// dialog, otherwise it hides the dialog. Any non-empty ErrorMessage from the sender is
		/// shown as a short toast.
		/// </summary>
		public override void Activity_OnBusy(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			UILockManager stub = null;
			if (args.PropertyName == UI_Data.Common.GetPropertyName(() => stub.IsBusy))
			{
				UILockManager data = sender as UILockManager;
				if (data != null && data.IsBusy)
				{
					PresentationManager.ShowWaitDialog(this, AppResources.Msg_Generic_busy, AppResources.Msg_Generic_retrieving);
				}
				else
				{
					PresentationManager.HideWaitDialog();
				}
				if (data != null)
				{
					string errMsg = data.ErrorMessage;
					if (!string.IsNullOrEmpty(errMsg))
					{
						Toast.MakeText(this, errMsg, ToastLength.Short).Show();
					}
				}
			}
		}
	}
}
