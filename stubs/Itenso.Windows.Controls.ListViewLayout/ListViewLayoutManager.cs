// Stand-in for Itenso ListViewLayout: a layout manager that keeps the columns of a ListView's GridView fitted to the list's width.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
	/// <summary>
	/// Attaches itself to a list view (the caller need not keep the instance) and, whenever the list is loaded or resized,
	/// stretches the last column of its GridView so the columns fill the width that is left beside the vertical scroll bar.
	/// </summary>
	public class ListViewLayoutManager
	{
		private readonly ListView _listView;

		public ListViewLayoutManager(ListView listView)
		{
			if (listView == null)
			{
				throw new ArgumentNullException("listView");
			}

			_listView = listView;
			_listView.Loaded += (s, e) => Refresh();
			_listView.SizeChanged += (s, e) => Refresh();
		}

		/// <summary>
		/// Fits the columns to the list's current width; a list without a GridView or without columns is left alone.
		/// </summary>
		private void Refresh()
		{
			var gridView = _listView.View as GridView;
			if (gridView == null || gridView.Columns.Count == 0 || _listView.ActualWidth <= 0)
			{
				return;
			}

			double available = _listView.ActualWidth - SystemParameters.VerticalScrollBarWidth
				- _listView.BorderThickness.Left - _listView.BorderThickness.Right;
			double others = 0;
			for (int i = 0; i < gridView.Columns.Count - 1; i++)
			{
				GridViewColumn column = gridView.Columns[i];
				others += double.IsNaN(column.Width) ? column.ActualWidth : column.Width;
			}

			gridView.Columns[gridView.Columns.Count - 1].Width = Math.Max(0, available - others);
		}
	}
}
