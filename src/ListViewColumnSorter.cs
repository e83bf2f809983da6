namespace ConsentDb
{
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Orders list rows by the text of the SortColumn cell, without regard to case.
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		public int SortColumn = 0;
		public SortOrder Order = SortOrder.None;

		public int Compare(object x, object y)
		{
			if (Order == SortOrder.None)
			{
				return 0;
			}

			int nResult = string.Compare(((ListViewItem) x).SubItems[SortColumn].Text, ((ListViewItem) y).SubItems[SortColumn].Text, true);
			if (Order == SortOrder.Descending)
			{
				return -nResult;
			}
			return nResult;
		}
	}
}
