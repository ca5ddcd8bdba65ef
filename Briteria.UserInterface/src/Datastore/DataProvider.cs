/*
 * Holds user-interface data as lazily built, process-wide static objects: pending activities,
 * activity and alarm attachments, a new-activity form, its subject groups, a taken activity, a
 * folder tree and a parts gallery tree. Each public static property checks its private backing
 * field on get. On the first get it fills that field with fixed, hardcoded contents, and it
 * returns that same cached instance on every later get. Six properties have setters; five of them
 * keep the existing cached object and overwrite its members, while the take-activity setter swaps
 * in a new object. The two navigation properties have no setter, so their trees can only change
 * through edits on the object a get returns.
 */
using System;
using System.Collections.Generic;

namespace Briteria.UserInterface.Datastore
{
    /// <summary>
    /// Every member is static, so all callers in the process share one copy of each cache and an
    /// instance of the class carries no state. For each property a null backing field is the only
    /// trigger for building the hardcoded contents. Once a setter has created an instance, those
    /// contents are never built for that property.
    /// </summary>
    internal class DataProvider
    {
        // segnalazioni in pending
        private static ActivitiesFoundData _currentActivitiesFoundData;

        // activity data
        private static ActivityAttachmentsData _currentActivityAttachmentsData;

		// allarm data
		private static ActivityAttachmentsData _currentAlarmAttachmentsData;

		// new activity data
		private static NewActivityData _currentNewActivityData;

		// new activity's subject data
		private static NewActivitySubjectData _currentNewActivitySubjectData;

		// take activity data
		private static TakeActivityData _currentTakeActivityData;

		// navigation in folder
		private static NavigationInFolderData _currentNavigationInFolderData;

        // navigation in parts gallery
        private static NavigationInPartsGalleryData _currentNavigationInPartsGalleryData;

        /// <summary>
        /// Exposes the pending activities cached in _currentActivitiesFoundData; the property name
        /// and the field name differ but refer to the same cache. Callers that keep the returned
        /// object see later sets, because the setter writes into this same object instead of
        /// replacing it.
        /// </summary>
        public static ActivitiesFoundData currentActivitiesPendingData
        {
            get
            {
                // A null field means nothing has been built or set yet. In that case seven
                // activities are created with Id 0 through 6, each equal to its position in
                // activitiesFound, so index and Id agree in this initial list.
                if (_currentActivitiesFoundData == null)
                {
                    // ActivitiesFoundData must supply a usable activitiesFound list on
                    // construction, since entries are added to it right after new without any
                    // check.
                    _currentActivitiesFoundData = new ActivitiesFoundData();

                    // Every entry is built the same way: a new ActivitiesFound is assigned to the
                    // reused local, its fields are set, then it is added. Pointing the local at
                    // the next new object afterwards does not alter entries already in the list.
                    ActivitiesFound activity = new ActivitiesFound();
                    activity.Id = 0;
                    activity.Status = 1;
                    // DateTime.Now is read separately for each entry at the moment of the first
                    // get. All seven therefore carry roughly the time the list was first requested
                    // rather than a fixed value, and they may differ from each other by a few
                    // ticks.
                    activity.Date = DateTime.Now;
                    // Priority takes one of three large integer constants across the seven
                    // entries; they are stored exactly as written and are not derived from any
                    // other field here.
                    activity.Priority = 2131230866;
                    activity.Group = "Blue Tornado";
                    // The two entries with Status 1 (Id 0 and Id 3) are the ones whose Name starts
                    // with a parenthesized prefix; the others use Status 0 (Id 1 and 2) or Status
                    // 2 (Id 4, 5 and 6).
                    activity.Name = "(Runnung) Attività di ispezione monorotaia";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 1;
                    activity.Status = 0;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230866;
                    activity.Group = "Space Vertigo";
                    activity.Name = "Scusa banale per fare un giro gratis!!!";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 2;
                    activity.Status = 0;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230866;
                    activity.Group = "SuperRoller 3000";
                    activity.Name = "Sostituzione motore freno vetture";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 3;
                    activity.Status = 1;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230868;
                    activity.Group = "RealFear Very Real Real";
                    activity.Name = "(Runnung) Ingrassaggio cuscinetti";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 4;
                    activity.Status = 2;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230867;
                    activity.Group = "Spaccabudelle";
                    activity.Name = "Ripulire i resti...";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 5;
                    activity.Status = 2;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230868;
                    activity.Group = "Allegra fattoria";
                    activity.Name = "Far scappare gli animali";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);

                    activity = new ActivitiesFound();
                    activity.Id = 6;
                    activity.Status = 2;
                    activity.Date = DateTime.Now;
                    activity.Priority = 2131230867;
                    activity.Group = "Thunder";
                    activity.Name = "Ispezione sovratensioni";
                    _currentActivitiesFoundData.activitiesFound.Add(activity);
                }
                // Every later get returns this same object, so changes callers make to its list
                // persist for the rest of the process and are visible to every other caller.
                return _currentActivitiesFoundData;
            }
            // value must not be null, because value.activitiesFound is read without a check. Only
            // the activitiesFound member is transferred, and any other member of value is ignored.
            set
            {
                // Setting before any get creates an empty ActivitiesFoundData here. The seven
                // hardcoded entries are then never built, because the getter sees a non-null field
                // and returns what was set.
                if (_currentActivitiesFoundData == null)
                    _currentActivitiesFoundData = new ActivitiesFoundData();
                // The cached object itself is kept and only its activitiesFound member is
                // replaced, so a reference obtained from an earlier get now exposes the new list.
                _currentActivitiesFoundData.activitiesFound = value.activitiesFound;
            }
        }

        /// <summary>
        /// Attachments of the current activity, split into documents and images on one
        /// ActivityAttachmentsData. It shares that type with currentAlarmAttachmentsData but has
        /// its own cache field, so the two are built and set independently.
        /// </summary>
        public static ActivityAttachmentsData currentActivityAttachmentsData
        {
            get
            {
                // On first get, seven entries go into documents with fileID 0 to 6 and type pdf or
                // doc. images then receives the seventh document plus three image entries, so
                // documents ends with 7 items and images with 4.
                if (_currentActivityAttachmentsData == null)
                {
                    // ActivityAttachmentsData must create both its documents and images lists on
                    // construction, since entries are added to them immediately after new.
                    _currentActivityAttachmentsData = new ActivityAttachmentsData();

                    AttachmentFile attachment = new AttachmentFile();
                    attachment.fileID = 0;
                    attachment.fileType = "pdf";
                    attachment.fileName = "Attachment 1";
                    // filePath is an empty string for all ten attachment objects built in this
                    // getter, so only fileID, fileType and fileName tell them apart.
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 1;
                    attachment.fileType = "pdf";
                    attachment.fileName = "Attachment 2";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 2;
                    attachment.fileType = "doc";
                    attachment.fileName = "Attachment 3";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 3;
                    attachment.fileType = "pdf";
                    attachment.fileName = "Attachment 4";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 4;
                    attachment.fileType = "doc";
                    attachment.fileName = "Attachment 5";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 5;
                    attachment.fileType = "doc";
                    attachment.fileName = "Attachment 6";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 6;
                    attachment.fileType = "doc";
                    attachment.fileName = "Attachment 7";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.documents.Add(attachment);
                    // The seventh attachment, of type doc, is added to images as well as to
                    // documents, so it is counted in both lists and shows up in either view.
                    _currentActivityAttachmentsData.images.Add(attachment);

                    attachment = new AttachmentFile();
                    // The three image-only entries use large integer fileIDs instead of continuing
                    // the 0-based sequence the documents use; these values are stored as written.
                    attachment.fileID = 2131230896;
                    attachment.fileType = "bmp";
                    attachment.fileName = "Image 4";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.images.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 2131231061;
                    attachment.fileType = "jpg";
                    attachment.fileName = "Image 5";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.images.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 2131231075;
                    attachment.fileType = "jpg";
                    attachment.fileName = "Image 6";
                    attachment.filePath = "";
                    _currentActivityAttachmentsData.images.Add(attachment);
                }
                // Later gets return the cached object with whatever lists it holds at that time,
                // including lists installed by the setter.
                return _currentActivityAttachmentsData;
            }
            // Both documents and images are taken from value, which must not be null. The cached
            // object is kept, so references from earlier gets see the new lists.
            set
            {
                // If nothing has been built yet, an empty instance is created first, which
                // suppresses the hardcoded attachments for the rest of the process.
                if (_currentActivityAttachmentsData == null)
                    _currentActivityAttachmentsData = new ActivityAttachmentsData();
                _currentActivityAttachmentsData.documents = value.documents;
                _currentActivityAttachmentsData.images = value.images;
            }
        }

        /// <summary>
        /// Uses the same ActivityAttachmentsData shape as the activity attachments, but only its
        /// documents list is filled; images keeps whatever the constructor gives it.
        /// </summary>
        public static ActivityAttachmentsData currentAlarmAttachmentsData
        {
            get
            {
                // On first get, four html documents are added. Each has an alarm label in fileName
                // and a local filePath whose part after '#' selects a section of the file. All
                // four share fileID 0, so only fileName and filePath distinguish them.
                if (_currentAlarmAttachmentsData == null)
                {
                    _currentAlarmAttachmentsData = new ActivityAttachmentsData();

                    AttachmentFile attachment = new AttachmentFile();
                    attachment.fileID = 0;
                    attachment.fileType = "html";
                    attachment.fileName = "ALARM 21 - FR8";
                    // Spaces in these paths are written as %20, whereas the paths in the folder
                    // tree further down keep literal spaces.
                    attachment.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop%20395%20IEP/Manuals/LOOP395-eng-c09a.htm#_Toc372729883";
                    _currentAlarmAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 0;
                    attachment.fileType = "html";
                    attachment.fileName = "ALARM 38 - KS1 JAMMED";
                    attachment.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop%20395%20IEP/Manuals/LOOP395-eng-c09a.htm#_Toc372729900";
                    _currentAlarmAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 0;
                    attachment.fileType = "html";
                    attachment.fileName = "ALARM 44 - SQ6A";
                    attachment.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop%20395%20IEP/Manuals/LOOP395-eng-c09a.htm#_Toc372729906";
                    _currentAlarmAttachmentsData.documents.Add(attachment);

                    attachment = new AttachmentFile();
                    attachment.fileID = 0;
                    attachment.fileType = "html";
                    attachment.fileName = "ALARM 127 - KM11 - KM12 JAMMED";
                    attachment.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop%20395%20IEP/Manuals/LOOP395-eng-c09a.htm#_Toc372729983";
                    _currentAlarmAttachmentsData.documents.Add(attachment);
                }
                // Every later get returns this same cached object.
                return _currentAlarmAttachmentsData;
            }
            // Works like the activity attachments setter. value must not be null, both lists are
            // written onto the existing cache, and setting before the first get means the four
            // alarm entries are never built.
            set
            {
                if (_currentAlarmAttachmentsData == null)
                    _currentAlarmAttachmentsData = new ActivityAttachmentsData();
                _currentAlarmAttachmentsData.documents = value.documents;
                _currentAlarmAttachmentsData.images = value.images;
            }
        }

        /// <summary>
        /// Form state for creating an activity: a title, a comment and a map from activity type
        /// name to a selected flag.
        /// </summary>
        public static NewActivityData currentNewActivityData
        {
            get
            {
                // Initial state is a title_body of "a", an empty comment_body and five type keys,
                // of which Carousel and Electrical start as true and the other three as false.
                if (_currentNewActivityData == null)
                {
                    _currentNewActivityData = new NewActivityData();
                    _currentNewActivityData.title_body = "a";
                    _currentNewActivityData.comment_body = "";
                    // A fresh Dictionary is built whenever this branch runs. Dictionary.Add throws
                    // ArgumentException on a repeated key, so the five names must stay distinct.
                    _currentNewActivityData.activityType_data = new Dictionary<string, bool>();
                    _currentNewActivityData.activityType_data.Add("Tool", false);
                    _currentNewActivityData.activityType_data.Add("Parts", false);
                    _currentNewActivityData.activityType_data.Add("Carousel", true);
                    _currentNewActivityData.activityType_data.Add("Mechanical", false);
                    _currentNewActivityData.activityType_data.Add("Electrical", true);
                }
                // Later gets return the same cached form object, including any edits callers made
                // to it.
                return _currentNewActivityData;
            }
            // value must not be null. Its three members are written onto the cached object, so a
            // holder of an earlier get result sees the new title, comment and type map.
            set
            {
                // Created empty if unset, so a set before the first get means the five default
                // type entries are never built.
                if (_currentNewActivityData == null)
                    _currentNewActivityData = new NewActivityData();
                _currentNewActivityData.title_body = value.title_body;
                _currentNewActivityData.comment_body = value.comment_body;
                _currentNewActivityData.activityType_data = value.activityType_data;
            }
        }

        /// <summary>
        /// Subject groups for creating an activity. Each ActivitySubjectGroup has a groupName and a
        /// subjects list, and each subject has a name, a list of integer image values and isChecked
        /// and isVisible flags.
        /// </summary>
        public static NewActivitySubjectData currentNewActivitySubjectData
        {
            get
            {
                // On first get, two groups are built, CAROUSEL with six subjects and ENTRANCE with
                // four, and they are added in that order at the end.
                if (_currentNewActivitySubjectData == null)
                {
                    _currentNewActivitySubjectData = new NewActivitySubjectData();

                    // ActivitySubjectGroup must create its subjects list on construction, and
                    // ActivitySubject must create its images list, since both are filled right
                    // after new.
                    ActivitySubjectGroup carouselGroup = new ActivitySubjectGroup();
                    carouselGroup.groupName = "CAROUSEL";
                    // Subject i gets i + 1 image entries because the inner loop runs j from 0 up
                    // to and including i: subject 0 has one, subject 5 has six, and the group
                    // holds 1+2+3+4+5+6 = 21 in total.
                    for (int i = 0; i < 6; i++)
                    {
                        ActivitySubject subject = new ActivitySubject();
                        subject.name = "Carousel " + i.ToString();
                        for (int j = 0; j <= i; j++)
                        {
                            // Every image entry in both groups is the same integer constant, so
                            // subjects differ only in how many entries they hold.
                            subject.images.Add(2131231035);
                        }
                        // Only the subject with i == 2, named "Carousel 2", starts checked; all
                        // six start visible.
                        subject.isChecked = i == 2;
                        subject.isVisible = true;
                        carouselGroup.subjects.Add(subject);
                    }

                    ActivitySubjectGroup entranceGroup = new ActivitySubjectGroup();
                    entranceGroup.groupName = "ENTRANCE";
                    // The ENTRANCE loop counts the other way: subject i gets 4 - i images, so
                    // subject 0 has four, subject 3 has one, and the group holds 4+3+2+1 = 10.
                    for (int i = 0; i < 4; i++)
                    {
                        ActivitySubject subject = new ActivitySubject();
                        // The name is the index, the text " lesuoraC ", then the index again, so i
                        // = 1 yields "1 lesuoraC 1".
                        subject.name = i.ToString() + " lesuoraC " + i.ToString();
                        for (int j = 0; j < 4 - i; j++)
                        {
                            subject.images.Add(2131231035);
                        }
                        // No ENTRANCE subject starts checked, and all four start visible.
                        subject.isChecked = false;
                        subject.isVisible = true;
                        entranceGroup.subjects.Add(subject);
                    }

                    // Each group is added only after it has been filled. CAROUSEL before ENTRANCE
                    // is the order callers see in activitySubjectGroup_data.
                    _currentNewActivitySubjectData.activitySubjectGroup_data.Add(carouselGroup);
                    _currentNewActivitySubjectData.activitySubjectGroup_data.Add(entranceGroup);
                }
                return _currentNewActivitySubjectData;
            }
            // value must not be null. Only the group list is moved onto the cached object, which
            // is kept, so earlier references see the new groups.
            set
            {
                if (_currentNewActivitySubjectData == null)
                    _currentNewActivitySubjectData = new NewActivitySubjectData();
                _currentNewActivitySubjectData.activitySubjectGroup_data = value.activitySubjectGroup_data;
            }
        }

        /// <summary>
        /// Details of the activity being taken: thirteen members, an images list of integers and
        /// twelve strings, including the dates.
        /// </summary>
        public static TakeActivityData currentTakeActivityData
        {
            get
            {
                // On first get all thirteen members are filled. periodicity and end_date are empty
                // strings and images is a new empty list, so they start blank rather than null.
                if (_currentTakeActivityData == null)
                {
                    _currentTakeActivityData = new TakeActivityData();
                    _currentTakeActivityData.state = "In scadenza";
                    _currentTakeActivityData.deadline_date = "11-17/May/2013";
                    _currentTakeActivityData.type_activity = "Inspection";
                    _currentTakeActivityData.type_scheduled_activity = "Maintenance";
                    _currentTakeActivityData.carousel = "Blue tornado";
                    _currentTakeActivityData.urgency_code = "768D";
                    _currentTakeActivityData.to_do = "Lorem ipsum dolor sit amet, consectetur adipisici elit, sed eiusmod tempor incidunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquid ex ea commodi consequat. Quis aute iure reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint obcaecat cupiditat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum";
                    // attention keeps its items in one string separated by newline characters,
                    // each starting with a dash, so displaying it produces one line per item.
                    _currentTakeActivityData.attention = "- Lorem ipsum dolor sit amet, consectetur\n- Lorem ipsum dolor sit\n- Lorem ipsum dolor sit amet";
                    _currentTakeActivityData.notice_period = "2 days";
                    _currentTakeActivityData.periodicity = "";
                    _currentTakeActivityData.images = new List<int>();
                    // start_date packs two parts into one string separated by a newline rather
                    // than using a date type, so any code reading it has to split on the newline
                    // first.
                    _currentTakeActivityData.start_date = "12.05.2013\n08.34";
                    _currentTakeActivityData.end_date = "";
                }
                return _currentTakeActivityData;
            }
            // Unlike the other setters, this one always builds a new TakeActivityData, copies all
            // thirteen members into it and replaces the cached object. A reference kept from an
            // earlier get still points at the old object and does not see the new values. value
            // must not be null.
            set
            {
                _currentTakeActivityData = new TakeActivityData();
                _currentTakeActivityData.state = value.state;
                _currentTakeActivityData.deadline_date = value.deadline_date;
                _currentTakeActivityData.type_activity = value.type_activity;
                _currentTakeActivityData.type_scheduled_activity = value.type_scheduled_activity;
                _currentTakeActivityData.carousel = value.carousel;
                _currentTakeActivityData.urgency_code = value.urgency_code;
                _currentTakeActivityData.to_do = value.to_do;
                _currentTakeActivityData.attention = value.attention;
                _currentTakeActivityData.notice_period = value.notice_period;
                _currentTakeActivityData.periodicity = value.periodicity;
                _currentTakeActivityData.images = value.images;
                _currentTakeActivityData.start_date = value.start_date;
                _currentTakeActivityData.end_date = value.end_date;
            }
        }

        /// <summary>
        /// Read-only tree of folders and files made of NavigationInFolderData nodes. Each node has
        /// a fileName, a fileType, a filePath and a child list called folder, which is filled right
        /// after new.
        /// </summary>
        public static NavigationInFolderData currentNavigationInFolderData
        {
            get
            {
                // On first get, the root node is created with no name set. Its folder list
                // receives seven top-level nodes: RIDES first, then six area folders that have no
                // children.
                if (_currentNavigationInFolderData == null)
                {
                    _currentNavigationInFolderData = new NavigationInFolderData();

                    // Folder nodes in this tree get an empty-string fileType and no filePath,
                    // while file nodes get an extension-like type and a full filePath.
                    NavigationInFolderData ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "RIDES";
                    ridesFolder.fileType = "";

                    // The locals ridesFolder, rideFolder, categoryFolder, item and subItem are
                    // reused level by level. Each node is filled and added to its parent before
                    // the variable is pointed at a new node; reversing those two steps would
                    // attach the wrong node.
                    NavigationInFolderData rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Loop 395 IEP";
                    rideFolder.fileType = "";

                    NavigationInFolderData categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Manuals";
                    categoryFolder.fileType = "";

                    // The first ride's Manuals category receives nine html files, added one after
                    // another through the reused item variable.
                    NavigationInFolderData item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c01a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c01a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c02a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c02a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c03a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c03a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c04a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c04a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c05a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c05a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c06a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c06a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c08a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c08a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c09a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c09a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c10a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Manuals/LOOP395-eng-c10a.htm";
                    categoryFolder.folder.Add(item);

                    // categoryFolder is attached to rideFolder only after all its files are added.
                    // The first ride's categories are Manuals, Documents, Drawings, Files, Images,
                    // Spare Parts and Videos in that order, and the last four stay empty.
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Documents";
                    categoryFolder.fileType = "";

                    // The Documents category receives five files of types doc, xls and pdf.
                    item = new NavigationInFolderData();
                    item.fileName = "Requisiti Amministratore RR_2";
                    item.fileType = "doc";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Documents/Requisiti Amministratore RR_2.doc";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Requisiti Tecnico-Tablet RR_1";
                    item.fileType = "doc";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Documents/Requisiti Tecnico-Tablet RR_1.doc";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Tabella requisiti RR revA1";
                    item.fileType = "xls";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Documents/Tabella requisiti RR revA1.xls";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Tabella requisiti RR revA2";
                    item.fileType = "xls";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Documents/Tabella requisiti RR revA2.xlsx";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "myFile";
                    item.fileType = "pdf";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Documents/myFile.pdf";
                    categoryFolder.folder.Add(item);

                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Drawings";
                    categoryFolder.fileType = "";

                    // This Drawings entry is itself a folder, with an empty fileType, no filePath
                    // and ten dwg subItems in its own folder list. Drawings is the only place in
                    // this tree that goes a level below ride, category and file.
                    item = new NavigationInFolderData();
                    item.fileName = "Montanti salita per mensola pedana";
                    item.fileType = "";

                    NavigationInFolderData subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020010 MONTANTE 1";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020010 MONTANTE 1.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020030 MONTANTE 3-28";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020030 MONTANTE 3-28.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020050 MONTANTE 5";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020050 MONTANTE 5.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020060 MONTANTE 6";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020060 MONTANTE 6.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020070 MONTANTE 7";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020070 MONTANTE 7.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020080 MONTANTE 8";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020080 MONTANTE 8.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020090 MONTANTE 9-18";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020090 MONTANTE 9-18.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020100 MONTANTE 10";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020100 MONTANTE 10.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020100 MONTANTE 11";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020100 MONTANTE 11.dwg";
                    item.folder.Add(subItem);

                    subItem = new NavigationInFolderData();
                    subItem.fileName = "1OBA1020100 MONTANTE 12";
                    subItem.fileType = "dwg";
                    subItem.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Montanti salita per mensola pedana/1OBA1020100 MONTANTE 12.dwg";
                    item.folder.Add(subItem);

                    // The subfolder is added to Drawings before the four plain dwg files that
                    // follow, so it is listed first.
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Dharan Plan + Loop395 17-4-12";
                    item.fileType = "dwg";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Dharan Plan + Loop395 17-4-12.dwg";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Dharhan_Rev19-7_STR_4+COMP COLONNE - TOP VIEW DRAFTER";
                    item.fileType = "dwg";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Dharhan_Rev19-7_STR_4+COMP COLONNE - TOP VIEW DRAFTER.dwg";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "Loop 395_ipotesi x cancelli della scala di emergenza in salita";
                    item.fileType = "dwg";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/Loop 395_ipotesi x cancelli della scala di emergenza in salita.dwg";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "TIMONE CON STAFFA DI SICUREZZA";
                    item.fileType = "dwg";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Loop 395 IEP/Drawings/TIMONE CON STAFFA DI SICUREZZA.dwg";
                    categoryFolder.folder.Add(item);

                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Files";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Images";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Spare Parts";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Videos";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    // The first ride is attached to RIDES only after all seven categories have
                    // been added to it.
                    ridesFolder.folder.Add(rideFolder);

                    // The second ride repeats the same seven category names, but only its Manuals
                    // category has content: twelve html files.
                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Sc 300 IEP";
                    rideFolder.fileType = "";

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Manuals";
                    categoryFolder.fileType = "";

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c00a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c00a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c01a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c01a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c02a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c02a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c03a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c03a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c05a rev";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c05a rev.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c06a rev";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c06a rev.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c06a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c06a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c07a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c07a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c08a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c08a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c09a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c09a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "1OAR-eng-c10a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/1OAR-eng-c10a.htm";
                    categoryFolder.folder.Add(item);

                    item = new NavigationInFolderData();
                    item.fileName = "LOOP395-eng-c10a";
                    item.fileType = "html";
                    item.filePath = "file:///storage/sdcard0/BRITERIA/RIDES/Sc 300 IEP/Manuals/LOOP395-eng-c10a.htm";
                    categoryFolder.folder.Add(item);

                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Documents";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Drawings";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Files";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Images";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Spare Parts";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    categoryFolder = new NavigationInFolderData();
                    categoryFolder.fileName = "Videos";
                    categoryFolder.fileType = "";
                    rideFolder.folder.Add(categoryFolder);

                    ridesFolder.folder.Add(rideFolder);

                    // Ride 3 through Ride 10 are bare folders with no categories. RIDES ends up
                    // with ten children, and only the first two have children of their own.
                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 3";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 4";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 5";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 6";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 7";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 8";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 9";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInFolderData();
                    rideFolder.fileName = "Ride 10";
                    rideFolder.fileType = "";
                    ridesFolder.folder.Add(rideFolder);

                    // RIDES becomes the first child of the root. ridesFolder is then reused for
                    // six sibling area folders, each added straight to the root with nothing
                    // inside.
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Entrance";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Parking";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Offices";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Restrooms";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Lighting";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);

                    ridesFolder = new NavigationInFolderData();
                    ridesFolder.fileName = "Warehouses";
                    ridesFolder.fileType = "";
                    _currentNavigationInFolderData.folder.Add(ridesFolder);
                }
                // With no setter, this tree changes after the first get only through edits on the
                // returned object, and every later caller sees those edits.
                return _currentNavigationInFolderData;
            }
        }

        /// <summary>
        /// Read-only tree for the parts gallery, nested the same way as the folder tree but built
        /// from NavigationInPartsGalleryData. Where a folder's fileType is set it is null rather
        /// than an empty string, and no node gets a filePath here.
        /// </summary>
        public static NavigationInPartsGalleryData currentNavigationInPartsGalleryData
        {
            get
            {
                // On first get, the root receives a single child, Rides, which holds ten ride
                // folders.
                if (_currentNavigationInPartsGalleryData == null)
                {
                    _currentNavigationInPartsGalleryData = new NavigationInPartsGalleryData();

                    NavigationInPartsGalleryData ridesFolder = new NavigationInPartsGalleryData();
                    ridesFolder.fileName = "Rides";
                    ridesFolder.fileType = null;

                    // Each ride is filled with jpg entries named "Drawing table 1" up to "Drawing
                    // table N" before being added to Rides. N is 4, 2, 3, 4, 5, 6 and 7 for Ride 1
                    // through Ride 7.
                    NavigationInPartsGalleryData rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 1";
                    // Entry names repeat across rides, so a name alone does not identify an entry;
                    // its parent ride does.
                    NavigationInPartsGalleryData item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 4";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 2";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 3";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 4";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 4";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 5";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 4";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 5";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 6";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 4";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 5";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 6";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 7";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 1";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 2";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 3";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 4";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 5";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 6";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Drawing table 7";
                    item.fileType = "jpg";
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    // Ride 8 and Ride 9 are added to Rides with no entries at all.
                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 8";
                    ridesFolder.folder.Add(rideFolder);

                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 9";
                    ridesFolder.folder.Add(rideFolder);

                    // Ride 10 holds two subfolders, Vehicle SX and Vehicle DX, each with a null
                    // fileType and a single jpg named "Drawing table 7". This ride is the only one
                    // that nests a level deeper.
                    rideFolder = new NavigationInPartsGalleryData();
                    rideFolder.fileName = "Ride 10";
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Vehicle SX";
                    item.fileType = null;
                    NavigationInPartsGalleryData subItem = new NavigationInPartsGalleryData();
                    subItem.fileName = "Drawing table 7";
                    subItem.fileType = "jpg";
                    item.folder.Add(subItem);
                    rideFolder.folder.Add(item);
                    item = new NavigationInPartsGalleryData();
                    item.fileName = "Vehicle DX";
                    item.fileType = null;
                    subItem = new NavigationInPartsGalleryData();
                    subItem.fileName = "Drawing table 7";
                    subItem.fileType = "jpg";
                    item.folder.Add(subItem);
                    rideFolder.folder.Add(item);
                    ridesFolder.folder.Add(rideFolder);

                    // Rides is attached to the root last, after all ten rides are in it.
                    _currentNavigationInPartsGalleryData.folder.Add(ridesFolder);
                }
                // Later gets return the same tree object; with no setter, only edits through this
                // reference can change it.
                return _currentNavigationInPartsGalleryData;
            }
        }
    }
}
