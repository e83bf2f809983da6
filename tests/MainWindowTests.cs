/*
 * Drives the main consent window through a test harness and checks list rows, combo contents,
 * collected messages and database values after simulated typing, clicks and toolbar presses. List
 * rows are compared as the pipe-joined cells of each line, and every message the window raises is
 * read back from h.Messages, so a test checks both what the user sees and what was written. Many
 * tests set one column to null with h.Scalar and then assert a single message plus a later query
 * that still works, showing that a failed read leaves the connection usable for the next step.
 * Each scenario builds its own Harness inside a using block.
 */
namespace ConsentDb.Tests
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class MainWindowTests
	{
		/// <summary>
		/// Copies a combo's items into an array so NUnit can compare them with an expected array
		/// position by position; an empty combo gives a zero-length array, which Assert.IsEmpty
		/// accepts.
		/// </summary>
		static object[] Items(Harness h, string strCombo)
		{
			List<object> items = new List<object>();
			foreach (object o in Harness.Get<ComboBox>(h.Main, strCombo).Items)
			{
				items.Add(o);
			}
			return items.ToArray();
		}

		/// <summary>
		/// Works for any named control on the main window; for a combo it returns the shown value,
		/// not its item list.
		/// </summary>
		static string Text(Harness h, string strControl)
		{
			return Harness.Get<Control>(h.Main, strControl).Text;
		}

		// Fills "Subject Data" as a user does.
		static void Subject(Harness h, string strName, string strDate, string strAge, string strGender, string strEthnicity, string strRace)
		{
			h.Type("txtName", strName);
			h.Type("txtDate", strDate);
			h.Type("txtAge", strAge);
			// The combos are set through SelectedItem rather than typed, so the value passed must
			// be one of the combo's items.
			Harness.Get<ComboBox>(h.Main, "cmbGender").SelectedItem = strGender;
			Harness.Get<ComboBox>(h.Main, "cmbEthnicity").SelectedItem = strEthnicity;
			Harness.Get<ComboBox>(h.Main, "cmbRace").SelectedItem = strRace;
			// Status is always Active here, which is why the submitted rows expect Active in their
			// seventh cell.
			Harness.Get<ComboBox>(h.Main, "cmbStatus").SelectedItem = "Active";
		}

		[Test]
		public void LoginListsOpenProtocolsAndFillsCombos()
		{
			using (Harness h = new Harness())
			{
				// Only the two open protocols are listed. A 1/1/1900 IRB date appears as stored in
				// this list, while the opened protocol shows it as None.
				Assert.AreEqual(new string[] { "IRB-1|R01-100|1/1/1900|Smith|3/1/2024|Heart Study|20", "IRB-5|R01-200|1/1/1900|Jones|1/1/1900|Lung Study|0" }, h.Rows().ToArray());
				// The IRB combo holds IRB-2 and IRB-4, which have no consent row, and leaves out
				// IRB-5, which has one, so it is not filled from the listed protocols.
				Assert.AreEqual(new object[] { "IRB-1", "IRB-2", "IRB-4" }, Items(h, "cmbIrb"));
				Assert.AreEqual(new object[] { "Jones", "Smith" }, Items(h, "cmbInvestigator"));
				Assert.AreEqual(new object[] { "R01-100", "R01-200" }, Items(h, "cmbGrant"));
				Assert.AreEqual(3, Items(h, "cmbGender").Length);
				Assert.IsEmpty(h.Messages);
			}
			// a null in a lookup table: the error is shown and the protocols are still listed
			using (Harness h = new Harness("consent", "UPDATE projects SET piname = NULL WHERE projectid = 20"))
			{
				// The first constructor argument is the login password, as the "wrong" case below
				// shows; the statement in the second has taken effect by the time the combos are
				// filled.
				Assert.AreEqual(1, h.Messages.Count);
				// The message ends with the name of the step that failed.
				StringAssert.EndsWith("Combo box fill", h.Messages[0]);
				// The combo failure does not stop the protocol list from loading.
				Assert.AreEqual(2, h.Rows().Count);
			}
		}

		[Test]
		public void WrongPasswordShowsConnectionErrorAndEmptyWindow()
		{
			using (Harness h = new Harness("wrong"))
			{
				Assert.AreEqual(1, h.Messages.Count);
				// A failed login produces exactly one message and loads no rows and no combo
				// items.
				StringAssert.StartsWith("Connection Error: Login failed for user 'sa'.", h.Messages[0]);
				Assert.IsEmpty(h.Rows());
				Assert.IsEmpty(Items(h, "cmbIrb"));
			}
			// cancelled: typing an IRB or a name, the toolbar, Back, Submit and the report button do nothing
			using (Harness h = new Harness(null))
			{
				// A null password stands for a cancelled login: every handler tried afterwards
				// must return quietly, with no rows and no message about the missing connection.
				h.Type("cmbIrb", "IRB-1");
				h.Type("txtName", "Ann");
				h.Toolbar(0);
				h.Click("btnBack");
				h.Click("btnSubmit");
				h.Click("btnIRBReport");
				Assert.IsEmpty(h.Rows());
				Assert.IsEmpty(h.Messages);
			}
		}

		[Test]
		public void ToolbarListsClosedThenOpenProtocols()
		{
			using (Harness h = new Harness())
			{
				// Toolbar button 1 lists closed protocols and button 0 lists open ones; switching
				// back restores both open rows.
				h.Toolbar(1);
				Assert.AreEqual(new string[] { "IRB-3|K99-300|6/1/2020|Old|6/1/2020|Old Study|5" }, h.Rows().ToArray());
				h.Toolbar(0);
				Assert.AreEqual(2, h.Rows().Count);

				// a null column: the error is shown and the next list still loads
				h.Scalar("update consent set investigator = null where irb = 'IRB-5'");
				h.Toolbar(0);
				h.Toolbar(1);
				// The open list fails on the null column and raises the only message, yet the
				// closed list that follows still shows its single row.
				Assert.AreEqual(1, h.Messages.Count);
				Assert.AreEqual(1, h.Rows().Count);
			}
		}

		[Test]
		public void OpeningAProtocolLoadsItsFieldsAndSubjects()
		{
			using (Harness h = new Harness())
			{
				// Activating a protocol row fills the header fields from its consent row and
				// switches the list to that protocol's subjects.
				h.Activate("IRB-1");
				Assert.AreEqual("IRB-1", Text(h, "cmbIrb"));
				Assert.AreEqual("Smith", Text(h, "cmbInvestigator"));
				Assert.AreEqual("Heart Study", Text(h, "cmbStudy"));
				// A 1/1/1900 IRB date is shown as None.
				Assert.AreEqual("None", Text(h, "txtIrbDate"));
				Assert.AreEqual("3/1/2024", Text(h, "txtNih"));
				Assert.AreEqual("Open", Text(h, "cmbIrbStatus"));
				// newest first
				Assert.AreEqual(new string[] { "Ann Lee|5/10/2024|34|Female|Not Hispanic or Latino|Asian|Active|Consented||",
					"Cy Ward|4/20/2024|50|Male|Hispanic or Latino|Black or African American|Withdrawn|Anonymous|called twice|moved away",
					"Bo Diaz|3/15/2024|12|Male|Hispanic or Latino|White|Active|Consented||",
					"Ann Lee|2/10/2024|34|Female|Not Hispanic or Latino|Asian|Active|Consented|first visit|",
					"Di Park|1/5/2024|8|Female|Not Reported|White|Active|Consented||" }, h.Rows().ToArray());

				// a null column in the consent row: the error is shown and the subjects still load
				h.Scalar("update consent set status = null where irb = 'IRB-5'");
				// Typing the IRB loads the protocol in the same way as activating its row. The
				// null status raises one message, but the three subjects still load.
				h.Type("cmbIrb", "IRB-5");
				Assert.AreEqual(1, h.Messages.Count);
				Assert.AreEqual(3, h.Rows().Count);
			}
		}

		[Test]
		public void TypingAnIrbWithoutConsentRowPrefillsFromGrantTables()
		{
			using (Harness h = new Harness())
			{
				// This IRB has no consent row, so the investigator, grant and study are filled
				// without one, and no subjects are listed.
				h.Type("cmbIrb", "IRB-2");
				// certification.name is blank, so the investigator comes from projects
				Assert.AreEqual("Jones", Text(h, "cmbInvestigator"));
				Assert.AreEqual("R01-200", Text(h, "cmbGrant"));
				Assert.AreEqual("Lung Study", Text(h, "cmbStudy"));
				Assert.IsEmpty(h.Rows());

				// Leaving the grant combo refills the study choices with the titles of that grant.
				// AreEquivalent is used because their order is not checked.
				Harness.Call(Harness.Get<ComboBox>(h.Main, "cmbGrant"), "OnLeave", EventArgs.Empty);
				CollectionAssert.AreEquivalent(new object[] { "Lung Study", "Lung Followup" }, Items(h, "cmbStudy"));

				// null columns in the grant tables: each error is shown and the next query still runs
				h.Scalar("update certification set name = null where idno = 'IRB-4'");
				h.Type("cmbIrb", "IRB-4");
				h.Scalar("update projects set projecttitle = null where projectid = 21");
				Harness.Call(Harness.Get<ComboBox>(h.Main, "cmbGrant"), "OnLeave", EventArgs.Empty);
				// One message comes from each failing query, and simply typing an IRB never
				// creates a consent row for it.
				Assert.AreEqual(2, h.Messages.Count);
				Assert.AreEqual(0, h.Scalar("select count(*) from consent where irb = 'IRB-4'"));
			}
		}

		[Test]
		public void UpdatingAProtocolSavesItAndItsSubjects()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				// A renamed study is carried over to every subject row of the protocol: all five
				// take the new name.
				h.Type("cmbStudy", "Heart Study II");
				h.Type("txtIrbDate", "6/30/2024");
				h.Type("txtEnrollment", "25");
				h.Click("btnIrb");
				Assert.IsEmpty(h.Messages);
				Assert.AreEqual(5, h.Scalar("select count(*) from consentsubjects where study = 'Heart Study II'"));
				// Reloading the open list shows the stored date, study and enrollment target.
				h.Toolbar(0);
				Assert.AreEqual("IRB-1|R01-100|6/30/2024|Smith|3/1/2024|Heart Study II|25", h.Rows()[0]);
			}
		}

		[Test]
		public void UpdatingAProtocolRejectsEmptyFieldsAndBadDates()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				h.Type("cmbGrant", "");
				h.Click("btnIrb");
				h.Type("cmbGrant", "R01-200");
				h.Type("txtNih", "13/45/2024");
				h.Click("btnIrb");
				// Each rejected click raises its own message, in order: first the empty grant,
				// then the impossible date. The stored grant is unchanged, so neither click wrote
				// anything.
				Assert.AreEqual(new string[] { "Invalid data in one or more fields!", "Invalid Date!" }, h.Messages.ToArray());
				Assert.AreEqual("R01-100", h.Scalar("select GrantNo from consent where irb = 'IRB-1'"));
			}
		}

		[Test]
		public void SubmittingSubjectsWritesTheConsentRowFirstAndAgesFromBirthdates()
		{
			using (Harness h = new Harness())
			{
				// Submitting on an IRB with no consent row first creates that row with the
				// prefilled investigator and then links the subject to it through irbid.
				h.Type("cmbIrb", "IRB-2");
				Subject(h, "Eve Ray", "6/1/2024", "40", "Female", "Not Reported", "White");
				h.Click("btnSubmit");
				// a birthdate one day short of ten years before the consent date
				Subject(h, "Fay Kim", "6/1/2024", "6/2/2014", "Other/Unknown", "Not Reported", "Asian");
				h.Click("btnSubmit");
				Assert.IsEmpty(h.Messages);
				// The birthdate gives 9, not 10, so only completed years count. The sample type,
				// comment and reason cells stay empty.
				Assert.AreEqual(new string[] { "Eve Ray|6/1/2024|40|Female|Not Reported|White|Active|||",
					"Fay Kim|6/1/2024|9|Other/Unknown|Not Reported|Asian|Active|||" }, h.Rows().ToArray());
				Assert.AreEqual("Jones", h.Scalar("select investigator from consent where irb = 'IRB-2'"));
				Assert.AreEqual(2, h.Scalar("select count(*) from consentsubjects inner join consent on consent.id = consentsubjects.irbid where consent.irb = 'IRB-2'"));
				// A successful submit clears the name box for the next subject.
				Assert.AreEqual("", Text(h, "txtName"));
			}
		}

		[Test]
		public void SubmittingWithAnEmptyFieldWritesNothing()
		{
			using (Harness h = new Harness())
			{
				h.Type("cmbIrb", "IRB-2");
				// The age is empty, so the submit raises the all-fields message and writes neither
				// the consent row nor the subject.
				Subject(h, "Gus Oak", "6/1/2024", "", "Male", "Not Reported", "White");
				h.Click("btnSubmit");
				Assert.AreEqual(new string[] { "You must enter data in ALL fields before submitting!" }, h.Messages.ToArray());
				Assert.AreEqual(0, h.Scalar("select count(*) from consent where irb = 'IRB-2'"));
				// The form keeps the typed name so it can be corrected.
				Assert.AreEqual("Gus Oak", Text(h, "txtName"));
			}
		}

		[Test]
		public void SubmittingAKnownNameWithOtherDemographicsWarnsAndWrites()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				// The name is matched regardless of case against an earlier entry with another
				// ethnicity, so a note is raised, but the subject is still written and the list
				// grows to six.
				Subject(h, "ann lee", "7/1/2024", "35", "Female", "Hispanic or Latino", "Asian");
				h.Click("btnSubmit");
				Assert.AreEqual(1, h.Messages.Count);
				// Only the first half of the message is compared; that half ends with a newline.
				Assert.AreEqual("Note:  Subject ann lee has previously been entered with Ethnicity: Not Hispanic or Latino!\n", h.Messages[0].Substring(0, h.Messages[0].Length / 2));
				Assert.AreEqual(6, h.Rows().Count);
			}
		}

		[Test]
		public void EditingAndDeletingASubject()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				// Activating a subject row loads it into the form, and btnUpdate writes it back
				// and refreshes the list.
				h.Activate("Bo Diaz");
				Assert.AreEqual("12", Text(h, "txtAge"));
				h.Type("txtName", "Bo Diaz Jr");
				h.Type("txtAge", "13");
				h.Click("btnUpdate");
				CollectionAssert.Contains(h.Rows(), "Bo Diaz Jr|3/15/2024|13|Male|Hispanic or Latino|White|Active|Consented||");
				// a birthdate counts to the consent date: one day short of 13 years
				h.Activate("Bo Diaz Jr");
				h.Type("txtAge", "3/16/2011");
				h.Click("btnUpdate");
				CollectionAssert.Contains(h.Rows(), "Bo Diaz Jr|3/15/2024|12|Male|Hispanic or Latino|White|Active|Consented||");

				h.Activate("Di Park");
				// Delete removes only the activated subject, both from the list and from the
				// table.
				h.Click("btnDelete");
				Assert.AreEqual(4, h.Rows().Count);
				Assert.AreEqual(0, h.Scalar("select count(*) from consentsubjects where name = 'Di Park'"));
				Assert.IsEmpty(h.Messages);
			}
		}

		[Test]
		public void CommentFromTheDialogIsShownAndWrittenByUpdate()
		{
			using (Harness h = new Harness())
			{
				// in the protocol list a confirmed comment leaves the row as it is
				Harness.Get<ListView>(h.Main, "list").Items[0].Selected = true;
				Harness.Call(Harness.Get<Control>(h.Main, "txtName"), "OnLeave", EventArgs.Empty);
				// A handler for the next modal form must be queued before the click that opens it,
				// because the click returns only after the form closes.
				h.Dialogs.Enqueue(delegate(Form f) { Harness.Click(f, "btnOK"); });
				h.Click("btnComment");
				// Confirming a comment while the protocol list is showing leaves that row
				// unchanged.
				Assert.AreEqual("IRB-1|R01-100|1/1/1900|Smith|3/1/2024|Heart Study|20", h.Rows()[0]);

				h.Activate("IRB-1");
				h.Activate("Cy Ward");
				string strShown = null;
				// The dialog opens holding the subject's current comment. The new text shows in
				// the list at once, but it reaches the table only after btnUpdate.
				h.Dialogs.Enqueue(delegate(Form f)
				{
					strShown = Harness.Get<Control>(f, "txtComment").Text;
					Harness.Get<Control>(f, "txtComment").Text = "called three times";
					Harness.Click(f, "btnOK");
				});
				h.Click("btnComment");
				Assert.AreEqual("called twice", strShown);
				CollectionAssert.Contains(h.Rows(), "Cy Ward|4/20/2024|50|Male|Hispanic or Latino|Black or African American|Withdrawn|Anonymous|called three times|moved away");
				h.Click("btnUpdate");
				Assert.AreEqual("called three times", h.Scalar("select comment from consentsubjects where name = 'Cy Ward'"));
			}
		}

		[Test]
		public void WithdrawnStatusShowsTheReasonBox()
		{
			using (Harness h = new Harness())
			{
				Control reason = Harness.Get<Control>(h.Main, "txtReasonWithdraw");
				Control prompt = Harness.Get<Control>(h.Main, "lblReasonWithdrawal");
				ComboBox status = Harness.Get<ComboBox>(h.Main, "cmbStatus");
				status.SelectedItem = "Withdrawn";
				// Withdrawn shows both the reason box and its prompt. Typing a reason hides the
				// prompt but keeps the box, and Active hides both.
				Assert.IsTrue(reason.Visible && prompt.Visible);
				reason.Text = "moved";
				Assert.IsTrue(reason.Visible);
				Assert.IsFalse(prompt.Visible);
				status.SelectedItem = "Active";
				Assert.IsFalse(reason.Visible || prompt.Visible);
			}
		}

		[Test]
		public void NamesAreSuggestedAndEnterFillsDemographics()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				// A partial, lowercase fragment from inside the name is enough to offer the stored
				// full name in the suggestion list.
				h.Type("txtName", "war");
				CollectionAssert.AreEqual(new string[] { "Cy Ward" }, Harness.Get<AutoCompleteStringCollection>(h.Main, "autoCompleteCollection"));

				// On Enter the surrounding spaces are trimmed, and the gender, race and ethnicity
				// are filled from the earlier entry for that name.
				h.Type("txtName", " Cy Ward ");
				Harness.Call(Harness.Get<Control>(h.Main, "txtName"), "OnKeyDown", new KeyEventArgs(Keys.Enter));
				Assert.AreEqual("Cy Ward", Text(h, "txtName"));
				Assert.AreEqual("Male", Text(h, "cmbGender"));
				Assert.AreEqual("Black or African American", Text(h, "cmbRace"));
				Assert.AreEqual("Hispanic or Latino", Text(h, "cmbEthnicity"));

				// a failed lookup is shown and leaves the connection usable
				h.Scalar("update consentsubjects set race = null where name = 'Cy Ward'");
				// With the race null the lookup raises one message, and the count that follows
				// proves the connection still answers.
				Harness.Call(Harness.Get<Control>(h.Main, "txtName"), "OnKeyDown", new KeyEventArgs(Keys.Enter));
				Assert.AreEqual(1, h.Messages.Count);
				Assert.AreEqual(1, h.Scalar("select count(*) from consentsubjects where name = 'Cy Ward'"));
			}
		}

		[Test]
		public void HeaderClicksSortAndBackListsTheProtocols()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-1");
				ListView list = Harness.Get<ListView>(h.Main, "list");
				// The first click on a column sorts it ascending and a second click sorts it
				// descending.
				Harness.Call(list, "OnColumnClick", new ColumnClickEventArgs(5));
				Assert.AreEqual("Asian|Asian|Black or African American|White|White", Column(h, 5));
				Harness.Call(list, "OnColumnClick", new ColumnClickEventArgs(5));
				Assert.AreEqual("White|White|Black or African American|Asian|Asian", Column(h, 5));
				// the Date column reloads newest first
				Harness.Call(list, "OnColumnClick", new ColumnClickEventArgs(1));
				Assert.AreEqual("5/10/2024|4/20/2024|3/15/2024|2/10/2024|1/5/2024", Column(h, 1));

				// Back clears the IRB combo and returns to the open protocol list.
				h.Click("btnBack");
				Assert.AreEqual("", Text(h, "cmbIrb"));
				Assert.AreEqual(2, h.Rows().Count);
				StringAssert.StartsWith("IRB-1|", h.Rows()[0]);
			}
		}

		/// <summary>
		/// Takes one cell from every list row by splitting on '|', so it relies on no cell
		/// containing that character. The cells are joined again in list order.
		/// </summary>
		static string Column(Harness h, int nColumn)
		{
			List<string> cells = new List<string>();
			foreach (string strRow in h.Rows())
			{
				cells.Add(strRow.Split('|')[nColumn]);
			}
			return string.Join("|", cells.ToArray());
		}

		[Test]
		public void ExportWritesTheSubjectListToCsv()
		{
			using (Harness h = new Harness())
			{
				string strFile = Path.Combine(Path.GetTempPath(), "consentdb-export.csv");
				// Deleting the file first means a file left by an earlier run cannot pass the
				// checks.
				File.Delete(strFile);
				h.Activate("IRB-1");
				h.Dialogs.Enqueue(delegate(Form f)
				{
					// Mono's save dialog: the empty combo box is the file name
					foreach (Control c in f.Controls)
					{
						if (c is ComboBox && c.Text.Length == 0)
						{
							c.Text = strFile;
						}
					}
					// Save is clicked only after the name box has been filled by the first loop.
					foreach (Control c in f.Controls)
					{
						if (c is Button && c.Text == "Save")
						{
							((Button) c).PerformClick();
						}
					}
				});
				h.Click("btnExport");
				string[] lines = File.ReadAllLines(strFile);
				// The IRB is on the first line, the column header on the third, and the five
				// subjects end the file in list order, so the last line is the oldest subject.
				// Every value is quoted and every field, header included, is followed by a comma.
				Assert.AreEqual(8, lines.Length);
				Assert.AreEqual("IRB-1", lines[0]);
				Assert.AreEqual("Name,Date,Age,Gender,Ethnicity,Race,Status,Sample Type,Comments,Reason,", lines[2]);
				Assert.AreEqual("\"Di Park\",\"1/5/2024\",\"8\",\"Female\",\"Not Reported\",\"White\",\"Active\",\"Consented\",\"\",\"\",", lines[7]);
			}
		}

		[Test]
		public void AboutBoxOpensFromTheToolbar()
		{
			using (Harness h = new Harness())
			{
				string strTitle = null;
				h.Dialogs.Enqueue(delegate(Form f)
				{
					strTitle = f.Text;
					// Closing the form lets the toolbar call return so the captured title can be
					// checked.
					f.Close();
				});
				// Toolbar button 5 opens the About box.
				h.Toolbar(5);
				Assert.AreEqual("About Consent Database", strTitle);
			}
		}
	}
}
