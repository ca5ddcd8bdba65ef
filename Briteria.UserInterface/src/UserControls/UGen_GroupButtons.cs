using Android.Graphics;
using Android.Widget;
using Android.Views;
using Briteria.UserInterface.Pages;

namespace Briteria.UserInterface.UserControls
{
	/// <summary>
	/// Shows copies of the given buttons in a table, _numCols per row. Each copy forwards its click
	/// to the original.
	/// </summary>
	class UGen_GroupButtons : UserControl
	{
		private TableLayout _TableButtons;
		private TableRow _RowButtons;
		private int _numCols;
		private int _numElements;

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="activity"></param>
        public UGen_GroupButtons(UActivity activity) : base(activity)
		{
		}

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="context"></param>
        public UGen_GroupButtons(Android.Content.Context context) : base(context)
		{
		}


        /// <summary>
        /// This function returns the id of the layout
        /// </summary>
        /// <returns></returns>
        protected override int ClientResourceId()
		{
			// There is no layout resource, because the table is built in code in Init.
			return 0;
		}


        /// <summary>
        /// Initialization class. This function should be called first and before any other of this class
        /// </summary>
        /// <param name="layout">The layout to add this UserControl to</param>
        /// <param name="attachToRoot">Default value is true. Defines whether to attack or not this UserControl to the given layout</param>
        public void Init(LinearLayout layout, bool attachToRoot = true)
		{
			//The base class supplies the logic for obtaining the Android elements
			base.Init(layout, attachToRoot);

			_containerResourceId = 0;
			// Init must run before Set, because Set adds rows to this table.
			_TableButtons = new TableLayout(_context);

			var params1 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			layout.AddView(_TableButtons, params1);
		}



		/// <summary>
		/// Sets the number of elements per row
		/// </summary>
		/// <param name="numCols"></param>
		public void SetNumberCols(int numCols)
		{
            // Must be called before the first Set, because with _numCols at 0 the modulo in Set
            // throws DivideByZeroException. Resetting the count makes the next button open a new
            // row.
            _numCols = numCols;
            _numElements = 0;
		}


		/// <summary>
		/// Adds a new button
		/// </summary>
		/// <param name="button"></param>
        public void Set(Button button)
		{
            var buttonGroup = new Button(_context);

            // Width 0 with weight 1 shares the row width equally among the buttons of that row.
            var layoutParams = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1);
            layoutParams.SetMargins(ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4), ConvertDpToPixels(4));

            buttonGroup.SetBackgroundResource(Resource.Drawable.button_state);
            buttonGroup.SetTextAppearance(_context, Resource.Style.itemContentColored);
            buttonGroup.Text = button.Text;
            buttonGroup.SetSingleLine();
            buttonGroup.Click += (o, e) => 
            {
                // The original button supplies only its text and its click handler; it is never
                // added to the table.
                button.PerformClick();
            };

            // With 3 columns, elements 0, 3 and 6 open a new row, while 1, 2, 4 and 5 join the
            // current one.
            if (_numElements % _numCols == 0)
            {
                _RowButtons = new TableRow(_context);
                _RowButtons.LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                _RowButtons.AddView(buttonGroup, layoutParams);
                _TableButtons.AddView(_RowButtons);
            }
            else
            {
                _RowButtons.AddView(buttonGroup, layoutParams);
            }

            _numElements++;
		}
	}
}
