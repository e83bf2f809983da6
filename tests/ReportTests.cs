/*
 * Opens the report windows of the consent program and checks their rows, the effect of their
 * buttons, printing and email. Each report is a modal form, so its checks run in a handler queued
 * on h.Dialogs before the opening click, and the values captured there are asserted after the
 * click returns. Report rows are pipe-joined cells, and today's date is worked out once so that
 * the report's end date can be matched.
 */
namespace ConsentDb.Tests
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;
	using System.Drawing.Printing;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class ReportTests
	{
		/// <summary>
		/// Uses the current culture's short date form to match the date shown in the reports.
		/// </summary>
		static readonly string Today = DateTime.Today.ToShortDateString();

		// Opens the IRB report window of IRB-1 from its "R" button; the window is handed to onReport.
		static void IrbReport(Harness h, Action<Form> onReport)
		{
			// The report button acts on the opened protocol, so IRB-1 is activated first. The
			// handler closes the window after onReport so that the click returns.
			h.Activate("IRB-1");
			h.Dialogs.Enqueue(delegate(Form f)
			{
				onReport(f);
				f.Close();
			});
			h.Click("btnIRBReport");
		}

		[Test]
		public void IrbReportCountsTheProtocolsSubjectsFromANoneDate()
		{
			using (Harness h = new Harness())
			{
				List<string> rows = null, update = null;
				IrbReport(h, delegate(Form f)
				{
					ListView list = Harness.Get<ListView>(f, "listView1");
					rows = Harness.Rows(list);
					// Changing the start date and pressing Update rebuilds the same list, so the
					// rows read before and after differ.
					Harness.Get<DateTimePicker>(f, "dtFrom").Value = new DateTime(2024, 3, 1);
					Harness.Click(f, "btnUpdate");
					update = Harness.Rows(list);
				});
				// There are 5 records for 4 people, and 5 minus 4 gives the 1 repeat. The gender,
				// ethnicity and race tables count unique subjects, so their totals are 4. Ages 12
				// and 8 count as pediatric and 34 and 50 as adult, with the repeated person
				// counted once. The Hispanic table lists only Hispanic subjects by race, 2 in all.
				// The withdrawal reason closes the list.
				Assert.AreEqual(new string[] { "Heart Study|R01-100|IRB-1", "1/1/1900|to|" + Today, "Enrollment Target|20", "",
					"Total Subjects:|5", "Unique Subjects:|4", "Repeat Subjects:|1",
					"Adult Males:|1", "Adult Females:|1", "Pediatric Males:|1", "Pediatric Females:|1", "",
					"Ethnic Category|Female|Male|Unknown|Total",
					"Hispanic or Latino|0|2|0|2", "Not Hispanic or Latino|1|0|0|1", "Not Reported|1|0|0|1", "Total|2|2|0|4", "",
					"Racial Category|Female|Male|Unknown|Total",
					"Asian|1|0|0|1", "Black or African American|0|1|0|1", "White|1|1|0|2", "Total|2|2|0|4", "",
					"Hispanic Enrollment|Female|Male|Unknown|Total",
					"Asian|0|0|0|0", "Black or African American|0|1|0|1", "White|0|1|0|1", "Total|0|2|0|2", "",
					"Total Withdrawls: |1", "moved away" }, rows.ToArray());
				// From 3/1/2024 Ann Lee and Di Park have records outside the range: they are left
				// out of the unique subjects, and Ann Lee's record in range counts as a repeat.
				Assert.AreEqual(new string[] { "3/1/2024|to|" + Today, "Total Subjects:|3", "Unique Subjects:|2", "Repeat Subjects:|1" },
					new string[] { update[1], update[4], update[5], update[6] });

				// a withdrawal without a reason lists an empty line
				h.Scalar("update consentsubjects set reason = null where name = 'Cy Ward'");
				// Toolbar button 0 brings back the protocol list, where IrbReport activates the
				// IRB-1 row again.
				h.Toolbar(0);
				IrbReport(h, delegate(Form f) { rows = Harness.Rows(Harness.Get<ListView>(f, "listView1")); });
				Assert.AreEqual(new string[] { "Total Withdrawls: |1", "" }, rows.GetRange(rows.Count - 2, 2).ToArray());
				Assert.IsEmpty(h.Messages);
			}
		}

		[Test]
		public void BothReportWindowsPrintTwoPages()
		{
			using (Harness h = new Harness())
			{
				List<int> pages = new List<int>();
				// The print dialog is answered with OK; the pages go to a preview controller.
				Action<Form, string, string> print = delegate(Form f, string strDocument, string strButton)
				{
					// A preview controller keeps the printed pages in memory, so the number of
					// pages can be read afterwards instead of going to a printer.
					PreviewPrintController preview = new PreviewPrintController();
					Harness.Get<PrintDocument>(f, strDocument).PrintController = preview;
					h.Dialogs.Enqueue(delegate(Form dialog)
					{
						foreach (Control c in dialog.Controls)
						{
							if (c is Button && c.Text == "OK")
							{
								((Button) c).PerformClick();
							}
						}
					});
					// The OK handler is queued before the print button because the print dialog is
					// modal.
					Harness.Click(f, strButton);
					pages.Add(preview.GetPreviewPageInfo().Length);
				};
				// The IRB report prints through m_print; the consent report opened from toolbar
				// button 6 prints through printDocument1 and is then closed.
				IrbReport(h, delegate(Form f) { print(f, "m_print", "btnPrint"); });
				h.Dialogs.Enqueue(delegate(Form f)
				{
					print(f, "printDocument1", "btnPrint");
					f.Close();
				});
				h.Toolbar(6);
				// Both reports must print exactly two pages.
				Assert.AreEqual(new int[] { 2, 2 }, pages.ToArray());
			}
		}

		[Test]
		public void EmailSendsTheReportOnlyWhenConfirmed()
		{
			using (Harness h = new Harness())
			{
				// Starts a local SMTP debugging server that prints each received message to
				// standard output. The pause gives it time to start listening.
				ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Debugging");
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				Process smtp = Process.Start(info);
				System.Threading.Thread.Sleep(1500);
				Action<Form, string> email = delegate(Form f, string strButton)
				{
					h.Dialogs.Enqueue(delegate(Form dialog)
					{
						((EmailDlg) dialog).textBox1.Text = "user";
						Harness.Click(dialog, strButton);
					});
					Harness.Click(f, "btnEmail");
				};
				IrbReport(h, delegate(Form f)
				{
					// Cancel must send nothing and OK sends one mail. After the server is killed,
					// the third send fails and raises the only message.
					email(f, "btnCancel");
					email(f, "btnOK");
					// The pause lets the second mail arrive before the server is stopped.
					System.Threading.Thread.Sleep(500);
					smtp.Kill();
					email(f, "btnOK");
				});
				// Killing the server ends its output, so ReadToEnd returns.
				string strMail = smtp.StandardOutput.ReadToEnd();
				// The number of separator markers is the split count minus one, so this asserts
				// that exactly one mail arrived.
				Assert.AreEqual(1, strMail.Split(new string[] { "---------- MESSAGE FOLLOWS ----------" }, StringSplitOptions.None).Length - 1);
				// The user name typed into the dialog becomes the recipient's local part, and the
				// mail body carries the report as HTML table rows.
				StringAssert.Contains("To: <user@mailhost.example>", strMail);
				StringAssert.Contains("<TR><TD><B>IRB Consent Report</b></td><TR>", strMail);
				StringAssert.Contains("<TD><B>Total Subjects:</b></td><TD><B>5</b></td>", strMail);
				StringAssert.Contains("<TD>moved away</td>", strMail);
				Assert.AreEqual(1, h.Messages.Count);
				StringAssert.StartsWith("Unable to send email. Error: ", h.Messages[0]);
			}
		}

		// The totals label, the column headers and the rows of a consent report.
		static List<string> Report(Form f)
		{
			// Puts the totals label first, then the column headers as one pipe-joined line, then
			// the report rows.
			ListView list = Harness.Get<ListView>(f, "list");
			List<string> rows = new List<string>();
			foreach (ColumnHeader header in list.Columns)
			{
				rows.Add(header.Text);
			}
			rows = new List<string>(new string[] { Harness.Get<Label>(f, "label4").Text, string.Join("|", rows.ToArray()) });
			rows.AddRange(Harness.Rows(list));
			return rows;
		}

		// Opens the consent report of IRB-5 from toolbar button 6 (IRB) or 7 (NIH).
		static List<string> ConsentReport(Harness h, int nButton, Action<Form> onReport)
		{
			// The rows are read as soon as the window opens, before onReport clicks anything, so
			// the returned list shows the first report.
			List<string> rows = new List<string>();
			h.Dialogs.Enqueue(delegate(Form f)
			{
				rows.AddRange(Report(f));
				onReport(f);
				f.Close();
			});
			// Toolbar button 6 opens the IRB report and button 7 the NIH report.
			h.Toolbar(nButton);
			return rows;
		}

		[Test]
		public void ConsentReportCountsRowsForIrbAndNamesForNih()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-5");
				// The IRB report counts consent rows, 3 here, while the NIH report below counts
				// distinct names, 2, so a name repeated within this protocol counts once there.
				// Each block gives counts by gender and race for children, adults and both.
				List<string> rows = ConsentReport(h, 6, delegate(Form f) { Harness.Click(f, "btnDate"); });
				Assert.AreEqual(new string[] { "Last Report = 1/1/1900        Total Subjects: 3        Total Withdrawn: 1",
					" |Asian|White", "Children", "Female|1|0", "Male|0|0", "Other/Unknown|0|0", "Total|1|0", " ",
					"Adults", "Female|0|0", "Male|0|0", "Other/Unknown|0|2", "Total|0|2", " ",
					"TOTALS", "Female|1|0", "Male|0|0", "Other/Unknown|0|2", "Total|1|2", "", "", "Withdrawl Comments", "parents declined" }, rows.ToArray());
				// Set Date puts today into the last IRB date box
				Assert.AreEqual(Today, Harness.Get<Control>(h.Main, "txtIrbDate").Text);

				rows = ConsentReport(h, 7, delegate(Form f) { });
				Assert.AreEqual("Last Report = 1/1/1900        Total Subjects: 2        Total Withdrawn: 1", rows[0]);
				// Rows 9 to 12 are the adult block, in which the NIH count for Other/Unknown White
				// is 1 instead of the IRB report's 2.
				Assert.AreEqual(new string[] { "Female|0|0", "Male|0|0", "Other/Unknown|0|1", "Total|0|1" }, rows.GetRange(9, 4).ToArray());
				// Only the IRB report's Set Date fills a date box; the NIH date is still None.
				Assert.AreEqual("None", Harness.Get<Control>(h.Main, "txtNih").Text);

				// genders other than Female and Male count as Other/Unknown; a withdrawal without a
				// comment lists an empty line
				h.Type("txtIrbDate", "None");
				h.Scalar("update consentsubjects set comment = null where name = 'Flo Ito'");
				h.Scalar("insert into consentsubjects values ('IRB-5', 'Lung Study', 'Gil Roe', '2/2/2024', 60, 'Other', 'Not Reported', 'Active', 'Consented', '', 3, 'White', '')");
				h.Scalar("insert into consentsubjects values ('IRB-5', 'Lung Study', 'Hal Roe', '2/3/2024', 61, 'Unknown', 'Not Reported', 'Active', 'Consented', '', 3, 'White', '')");
				rows = ConsentReport(h, 6, delegate(Form f) { });
				// With two added adults whose genders are Other and Unknown, the IRB totals row
				// goes from 2 to 4 and the NIH adult row goes from 1 to 3. The last line is empty
				// because the withdrawal comment is null.
				Assert.AreEqual(new string[] { "Other/Unknown|0|4", "" }, new string[] { rows[17], rows[rows.Count - 1] });
				rows = ConsentReport(h, 7, delegate(Form f) { });
				Assert.AreEqual(new string[] { "Other/Unknown|0|3", "" }, new string[] { rows[11], rows[rows.Count - 1] });
			}
		}

		[Test]
		public void ConsentReportQueriesOneEthnicityAndShowsAllRaces()
		{
			using (Harness h = new Harness())
			{
				h.Activate("IRB-5");
				// With checkAll set, the race columns are no longer limited to this protocol.
				Harness.Get<CheckBox>(h.Main, "checkAll").Checked = true;
				List<string> query = new List<string>();
				ConsentReport(h, 6, delegate(Form f)
				{
					Harness.Get<ComboBox>(f, "cmbEthnicity").SelectedItem = "Hispanic or Latino";
					Harness.Click(f, "btnQuery");
					query.AddRange(Report(f));
				});
				// The Hispanic query leaves one subject of this protocol.
				Assert.AreEqual("Last Report = 1/1/1900        Total Subjects: 1        Total Withdrawn: 1", query[0]);
				// every race with a Hispanic subject in any protocol is a column; the counts are this protocol's
				Assert.AreEqual(new string[] { " |Asian|Black or African American|White", "Children", "Female|1|0|0" }, query.GetRange(1, 3).ToArray());
				Assert.AreEqual("Total|1|0|0", query[18]);

				// a null race: each report shows the error and the connection stays usable
				h.Scalar("update consentsubjects set race = null where name = 'Flo Ito'");
				ConsentReport(h, 6, delegate(Form f) { });
				Assert.AreEqual(1, h.Scalar("select count(*) from consentsubjects where race is null"));
				ConsentReport(h, 7, delegate(Form f) { });
				h.Toolbar(0);
				Assert.AreEqual(2, h.Messages.Count);
				// The second message comes from the NIH report and starts with the query error
				// prefix.
				StringAssert.StartsWith("Query error: ", h.Messages[1]);
				Assert.AreEqual(2, h.Rows().Count);
			}
		}
	}
}
