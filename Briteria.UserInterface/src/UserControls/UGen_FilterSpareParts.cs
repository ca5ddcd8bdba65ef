using System.Collections.Generic;
using Android.Widget;
using Briteria.UIEntities.Enums;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
    // Filter header of the spare parts gallery: the activities filter showing one image per active filter.
    internal class UGen_FilterSpareParts : UGen_FilterActivities
    {
        private int[] _filtersImages = new int[0];

        public UGen_FilterSpareParts(UActivity activity) : base(activity)
        {
        }

        /// <summary>
        /// Images pair with filters by position: 0 AssetOnly, 1 GenericOnly, 2 SuggestedOnly, 3
        /// UsedOnly, 4 NameFilter. A shorter array leaves the later filters without an image.
        /// </summary>
        public void SetFiltersImages(int[] images)
        {
            _filtersImages = images;
        }

        public void SetActiveFilter(SparePartFilterType filterType)
        {
            // flags and names are parallel arrays, so their order must match the image array given
            // to SetFiltersImages.
            var flags = new[] { SparePartFilterType.AssetOnly, SparePartFilterType.GenericOnly, SparePartFilterType.SuggestedOnly, SparePartFilterType.UsedOnly, SparePartFilterType.NameFilter };
            var names = new[] { AppResources.SparePart_filter_asset, AppResources.SparePart_filter_generic, AppResources.SparePart_filter_suggested, AppResources.SparePart_filter_used, AppResources.CommonActivities_filter_by_word_title };
            var images = new List<int>();
            var active = new List<string>();
            for (int i = 0; i < flags.Length; i++)
            {
                if (!filterType.HasFlag(flags[i]))
                    continue;
                active.Add(names[i]);
                if (i < _filtersImages.Length)
                    images.Add(_filtersImages[i]);
            }
            // Emptied first so the container shows only the images of the filters active now.
            View.FindViewById<LinearLayout>(Resource.Id.Control_GenFilter_ImageContainer).RemoveAllViews();
            SetListImages(images);
            // the summary the activities' filter shows: title, the active filters, their number
            SetTitle(AppResources.CommonActivities_filter_title);
            SetBody(string.Join(", ", active));
            // With AssetOnly and UsedOnly set, the body lists their two names and the number is 2.
            // With no flag set, the body is empty and the number is 0.
            SetNumber_R(active.Count);
        }
    }
}
