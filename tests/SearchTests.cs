/*
 * Runs the search windows and the report-dates window from the toolbar and checks what they list
 * and what choosing a row does to the main window. Search fills in the text, presses search,
 * records the window title and the found rows, and then activates the first row, which loads that
 * subject's protocol and fields into the main window.
 */
namespace ConsentDb.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class SearchTests
	{
		// Searches from toolbar button 3 (names) or 4 (text) and double-clicks the first row found.
		static List<string> Search(Harness h, int nButton, string strText)
		{
			List<string> found = new List<string>();
			h.Dialogs.Enqueue(delegate(Form f)
			{
				// The title comes first in the result, followed by the found rows.
				found.Add(f.Text);
				Harness.Get<Control>(f, "txtSearch").Text = strText;
				Harness.Click(f, "btnSearch");
				ListView list = Harness.Get<ListView>(f, "list");
				found.AddRange(Harness.Rows(list));
				// The first row is selected before OnItemActivate is called, since activation
				// works on the selection.
				list.Items[0].Selected = true;
				Harness.Call(list, "OnItemActivate", EventArgs.Empty);
			});
			h.Toolbar(nButton);
			return found;
		}

		[Test]
		public void NameAndTextSearchesShowTheChosenSubject()
		{
			using (Harness h = new Harness())
			{
				// The name search ignores case, and choosing the row loads its protocol, so the
				// main list shows that protocol's five subjects.
				Assert.AreEqual(new string[] { "Search Names", "IRB-1|Di Park|1/5/2024|Active" }, Search(h, 2, "PARK").ToArray());
				Assert.AreEqual("IRB-1", Harness.Get<Control>(h.Main, "cmbIrb").Text);
				Assert.AreEqual("Di Park", Harness.Get<Control>(h.Main, "txtName").Text);
				Assert.AreEqual("8", Harness.Get<Control>(h.Main, "txtAge").Text);
				Assert.AreEqual(5, h.Rows().Count);

				// comments and withdrawal reasons
				Assert.AreEqual(new string[] { "Search Text", "IRB-1|Cy Ward|4/20/2024|Withdrawn" }, Search(h, 3, "moved").ToArray());
				Assert.AreEqual(new string[] { "Search Text", "IRB-5|Flo Ito|2/5/2024|Withdrawn" }, Search(h, 3, "declined").ToArray());
				Assert.AreEqual("IRB-5", Harness.Get<Control>(h.Main, "cmbIrb").Text);
				Assert.AreEqual("Flo Ito", Harness.Get<Control>(h.Main, "txtName").Text);
				Assert.IsEmpty(h.Messages);
			}
		}

		[Test]
		public void ReportDatesListsEveryProtocolWithTheCurrentOneSelected()
		{
			using (Harness h = new Harness())
			{
				// Typing a closed IRB makes it the current protocol for the report-dates window.
				h.Type("cmbIrb", "IRB-3");
				List<string> rows = null;
				string strSelected = null;
				h.Dialogs.Enqueue(delegate(Form f)
				{
					ListView list = Harness.Get<ListView>(f, "list");
					rows = Harness.Rows(list);
					strSelected = list.SelectedItems[0].Text;
					f.Close();
				});
				h.Toolbar(4);
				// Every protocol that has a consent row is listed, closed ones included, with
				// 1/1/1900 dates shown as None, and the current protocol is selected.
				Assert.AreEqual(new string[] { "IRB-1|Heart Study|None|3/1/2024", "IRB-3|Old Study|6/1/2020|6/1/2020", "IRB-5|Lung Study|None|None" }, rows.ToArray());
				Assert.AreEqual("IRB-3", strSelected);
			}
		}
	}
}
