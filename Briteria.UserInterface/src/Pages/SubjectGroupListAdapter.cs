/*
 * Shows the subject groups held in the data provider as an expandable list, where each group row
 * expands into its subjects and each subject can be ticked. The constructor copies the provider's
 * groups and subjects into a working list of fresh objects, and every getter and view builder
 * indexes into that list by position. Tapping a subject clears every tick in the working list,
 * sets the tapped one's new state, and writes the same single choice back to the provider before
 * redrawing. This keeps at most one subject ticked at a time.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.UserInterface.Datastore;
using Briteria.UserInterface.UserControls;
using System;
using System.Collections.Generic;

namespace Briteria.UserInterface.Pages
{
    class SubjectGroupListAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Working copy filled by FillSubjectGroup; group and child positions passed in by the list
        /// are indices into this list and its subjects lists.
        /// </summary>
        List<ActivitySubjectGroup> _subjectGroupList;
        UActivity _Activity;

        public SubjectGroupListAdapter(UActivity activity)
        {
            this._Activity = activity;
            // The list must exist before the ExpandableListView first asks for GroupCount or any
            // view.
            FillSubjectGroup();
        }

        public void FillSubjectGroup()
        {
            // Replacing the list throws away any ticks made only on the copy, so a refill reflects
            // just what the provider holds.
            this._subjectGroupList = new List<ActivitySubjectGroup>();
            for (int i = 0; i < DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data.Count; i++)
            {
                ActivitySubjectGroup _ActivitySubjectGroup = new ActivitySubjectGroup();
                _ActivitySubjectGroup.groupName = DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].groupName;

                for (int j = 0; j < DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].subjects.Count; j++)
                {
                    ActivitySubject _ActivitySubject = new ActivitySubject();
                    _ActivitySubject.name = DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].subjects[j].name;
                    _ActivitySubject.isChecked = DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].subjects[j].isChecked;
                    for (int h = 0; h < DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].subjects[j].images.Count; h++)
                    {
                        // Image entries are added one by one into the new subject's own list, so
                        // the copy's list can change without touching the provider's list.
                        _ActivitySubject.images.Add(DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data[i].subjects[j].images[h]);
                    }

                    _ActivitySubjectGroup.subjects.Add(_ActivitySubject);
                }
                this._subjectGroupList.Add(_ActivitySubjectGroup);
            }
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return _subjectGroupList[groupPosition].subjects[childPosition];
        }

        /// <summary>
        /// Changes only the adapter's copy; the click handler in GetChildView updates the provider
        /// separately.
        /// </summary>
        internal void SetChildIsChecked(int groupPosition, int childPosition, bool check)
        {
            this._subjectGroupList[groupPosition].subjects[childPosition].isChecked = check;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _subjectGroupList[groupPosition];
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Ids are plain positions, matching GetGroupId.
            return childPosition;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _subjectGroupList[groupPosition].subjects.Count;
        }

        public override int GroupCount
        {
            get
            {
                return _subjectGroupList.Count;
            }
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // A new item is built on every call and convertView is not used, so each child view
            // reflects the current isChecked.
            UGen_ListItemButton _ItemButton = new UGen_ListItemButton(this._Activity);
            _ItemButton.Init(parent, false);
            _ItemButton.ShowBorder(false);
            _ItemButton.ShowCheckBox_RL(true);
            _ItemButton.SetListImages(((ActivitySubject)GetChild(groupPosition, childPosition)).images);
            _ItemButton.SetBody(((ActivitySubject)GetChild(groupPosition, childPosition)).name, null);
            _ItemButton.SetCheckBox_RL(((ActivitySubject)GetChild(groupPosition, childPosition)).isChecked);
            // With the checkbox not clickable, the tap is left to the row's click handler below,
            // which decides the new state.
            _ItemButton._View.FindViewById<CheckBox>(Resource.Id.CheckBox_RL).Clickable = false;

            //chaining padding and onclick
            View wholeGroup = _ItemButton._View.FindViewById<LinearLayout>(Resource.Id.ButtonAdapter_MainLL);
            // Indents children under their group; at density 2.0, 30 dp gives 60 pixels.
            int leftPadding = this.ConvertDpToPixels(30);
            wholeGroup.SetPadding(leftPadding, 0, 0, 0);
            wholeGroup.Clickable=true;
            // The handler captures this call's groupPosition and childPosition, so it always acts
            // on the child it was built for.
            wholeGroup.Click += (o, e) =>
            {
                for (int i = 0; i < this._subjectGroupList.Count; i++) //groups
                {
                    for (int j = 0; j < this._subjectGroupList[i].subjects.Count; j++) //childs
                    {
                        SetChildIsChecked(i, j, false);
                    }
                }
                // The new state is the opposite of the checkbox as drawn: tapping a ticked subject
                // leaves nothing ticked, tapping an unticked one leaves it as the only tick.
                SetChildIsChecked(groupPosition, childPosition, !_ItemButton._View.FindViewById<CheckBox>(Resource.Id.CheckBox_RL).Checked);
                //the data provider keeps the choice, as a search fills the list again from it
                ActivitySubject chosen = (ActivitySubject)GetChild(groupPosition, childPosition);
                // Provider subjects are matched by group name and subject name; if the chosen
                // subject ended up unticked, every provider subject is set false.
                foreach (ActivitySubjectGroup group in DataProvider.currentNewActivitySubjectData.activitySubjectGroup_data)
                    foreach (ActivitySubject subject in group.subjects)
                        subject.isChecked = chosen.isChecked && group.groupName == this._subjectGroupList[groupPosition].groupName && subject.name == chosen.name;
                // Redraws all rows so the cleared ticks disappear from the other children.
                NotifyDataSetChanged();
            };

            return _ItemButton._View;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            UGen_ListItemButton _ItemButton = new UGen_ListItemButton(this._Activity);
            _ItemButton.Init(parent, false);

            // An arrow appears only for groups with subjects, pointing up when expanded; groups
            // without subjects pass -1 to SetImageArrow.
            if (GetChildrenCount(groupPosition) > 0)
            {
                if (isExpanded)
                    _ItemButton.SetImageArrow(Resource.Drawable.ArrowUp);
                else
                    _ItemButton.SetImageArrow(Resource.Drawable.ArrowDown);
            }
            else
                _ItemButton.SetImageArrow(-1);            
            
            _ItemButton.ShowBorder(false);
            _ItemButton.SetBody(((ActivitySubjectGroup)GetGroup(groupPosition)).groupName, null);

            return _ItemButton._View;
        }

        int ConvertDpToPixels(int dpValue)
        {
            // The cast truncates: 30 dp at density 1.33 is 39.9, which becomes 39 pixels.
            return (int)(dpValue * _Activity.Resources.DisplayMetrics.Density);
        }

        
        
        public override bool  HasStableIds
        {
            // Ids come straight from positions, as GetGroupId and GetChildId return them.
            get { return true; }
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>
        /// Sets isVisible on every subject of every group; it does not call NotifyDataSetChanged,
        /// so a redraw is left to the caller.
        /// </summary>
        internal void ShowAllChild()
        {
            for (int i = 0; i < this._subjectGroupList.Count; i++) //groups
            {
                for (int j = 0; j < this._subjectGroupList[i].subjects.Count; j++) //childs
                {
                    this._subjectGroupList[i].subjects[j].isVisible = true;
                }
            }
        }
    }
}
