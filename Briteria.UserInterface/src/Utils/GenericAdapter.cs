using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Briteria.UserInterface.Utils
{
    public class GenericAdapter<T> : ArrayAdapter<T>
    {
        /// <summary>
        /// Items come first here, unlike ArrayAdapter's own constructor order.
        /// </summary>
        public GenericAdapter(IList<T> items, Context context, int resource) : base(context, resource, items)
        {
        }
    }
}
