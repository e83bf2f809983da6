/*
 * Builds a demographic report of consent subjects for one IRB over a date range and can print it.
 * The report counts female, male and other subjects per race for children, adults and all ages,
 * then lists withdrawal comments. The caller fills the public fields, including cmd, the IRB id,
 * the two dates and the report type, then calls RunReport; the Query button rebuilds the report
 * for the chosen ethnicity. RunReport or RunNIHReport runs queries through the one shared
 * SqlCommand, collects the races into lstRace and calls GetData or GetNIHData three times per race
 * to fill the ListView. Printing reads back from the ListView, putting the table on page one and
 * the comments on page two.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace ConsentDb {

	////////////////////////////////////////////////////////////
	// Report Form
	////////////////////////////////////////////////////////////
	public class DlgReport : System.Windows.Forms.Form {
		private System.Windows.Forms.Button btnDate;
		private System.Windows.Forms.Button btnPrint;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Label lbl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The only command used by every query here, so the caller must give it a connection
        /// before RunReport. Its parameters persist between queries and are updated in place by
        /// SetParam.
        /// </summary>
        public SqlCommand cmd;
		public bool bSetDate;
		public string m_strDate;
		public string m_strLastDate;
		public string m_strMaxDate;
		public string m_strIrb;
		public string m_strGrant;
		public string m_strStudy;
		public string m_strEnrollment;

		public int m_nId;
		/// <summary>
		/// Zero selects the IRB report. Any other value selects the NIH report, which counts
		/// distinct names rather than rows.
		/// </summary>
		public int m_nType;
		public int m_nTotal;
		public int m_nWithdraw;

		private System.Windows.Forms.ListView list;
		/// <summary>
		/// When true, the race columns come from every subject with a matching ethnicity,
		/// regardless of IRB and dates. Races with no subjects in range then still get a column,
		/// whose counts come out zero because GetData keeps the IRB and date filters.
		/// </summary>
		public bool bShowAll;
		private System.Windows.Forms.Button btnQuery;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cmbEthnicity;
		/// <summary>
		/// Print page counter. btnPrint_Click sets it to 1, pd_PrintPage advances it and EndPrint
		/// returns it to 0.
		/// </summary>
		private int nPage;

		public string strToday = DateTime.Now.ToShortDateString();
		/// <summary>
		/// LIKE pattern for the Ethnicity column. "%%" matches every non-NULL ethnicity, and
		/// btnQuery_Click replaces it with the combo box choice.
		/// </summary>
		private string strEthnicity = "%%";

		// race
		protected struct race {
			public string strName;
			public int nMale;
			public int nFemale;
			public int nOther;

			public race (string str) {
				strName = str;
				nMale = 0;
				nFemale = 0;
				nOther = 0;
			}
		}

		/// <summary>
		/// Boxed race values in the same order as the ListView columns after the blank first one.
		/// </summary>
		private ArrayList lstRace = new ArrayList();

		//  ctor
		public DlgReport() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The print handlers are attached here rather than in InitializeComponent.
			printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pd_PrintPage);
			printDocument1.EndPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_EndPrint);
			// Index 0 is "All", so the first Query run covers every ethnicity.
			cmbEthnicity.SelectedIndex = 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DlgReport));
			this.list = new System.Windows.Forms.ListView();
			this.btnDate = new System.Windows.Forms.Button();
			this.btnPrint = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.lbl = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
			this.btnQuery = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.cmbEthnicity = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// list
			// 
			this.list.Location = new System.Drawing.Point(0, 176);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(744, 328);
			this.list.TabIndex = 0;
			this.list.View = System.Windows.Forms.View.Details;
			// 
			// btnDate
			// 
			this.btnDate.Location = new System.Drawing.Point(664, 95);
			this.btnDate.Name = "btnDate";
			this.btnDate.TabIndex = 1;
			this.btnDate.Text = "Set Date";
			this.btnDate.Click += new System.EventHandler(this.btnDate_Click);
			// 
			// btnPrint
			// 
			this.btnPrint.Location = new System.Drawing.Point(664, 66);
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.TabIndex = 2;
			this.btnPrint.Text = "Print";
			this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(664, 37);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// lbl
			// 
			this.lbl.Location = new System.Drawing.Point(8, 40);
			this.lbl.Name = "lbl";
			this.lbl.Size = new System.Drawing.Size(616, 16);
			this.lbl.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(616, 16);
			this.label1.TabIndex = 5;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(616, 16);
			this.label2.TabIndex = 6;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 112);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(616, 16);
			this.label3.TabIndex = 7;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 136);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(616, 16);
			this.label4.TabIndex = 8;
			// 
			// printDialog1
			// 
			this.printDialog1.AllowPrintToFile = false;
			this.printDialog1.Document = this.printDocument1;
			// 
			// btnQuery
			// 
			this.btnQuery.Location = new System.Drawing.Point(664, 8);
			this.btnQuery.Name = "btnQuery";
			this.btnQuery.TabIndex = 9;
			this.btnQuery.Text = "Query";
			this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(56, 23);
			this.label5.TabIndex = 10;
			this.label5.Text = "Ethnicity:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbEthnicity
			// 
			this.cmbEthnicity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEthnicity.Items.AddRange(new object[] {
														 "All",
														 "Hispanic or Latino",
														 "Not Hispanic or Latino",
														 "Not Reported"});
			this.cmbEthnicity.Location = new System.Drawing.Point(80, 8);
			this.cmbEthnicity.Name = "cmbEthnicity";
			this.cmbEthnicity.Size = new System.Drawing.Size(121, 21);
			this.cmbEthnicity.TabIndex = 11;
			// 
			// DlgReport
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(744, 509);
			this.Controls.Add(this.cmbEthnicity);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.btnQuery);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbl);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnPrint);
			this.Controls.Add(this.btnDate);
			this.Controls.Add(this.list);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DlgReport";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Consent Report";
			this.ResumeLayout(false);
		}
		#endregion

		////////////////////////////////////////////////////////////
		// Query parameters
		////////////////////////////////////////////////////////////
		private void SetParam(string strName, string strValue) {
			// A null value is replaced by an empty string so that the parameter always carries a
			// value.
			object val = (strValue == null) ? string.Empty : strValue;
			// Reusing a parameter that already exists keeps the shared command from collecting
			// duplicates. For example, @name is overwritten for each race instead of being added
			// again.
			if (cmd.Parameters.Contains(strName)) cmd.Parameters[strName].Value = val;
			else cmd.Parameters.AddWithValue(strName, val);
		}

		/// <summary>
		/// Sets the four parameters that every report query needs. All four are sent as strings,
		/// e.g. an m_nId of 42 becomes "42".
		/// </summary>
		private void SetQueryParams() {
			SetParam("@ethnicity", strEthnicity);
			SetParam("@irb", m_nId.ToString());
			SetParam("@from", m_strDate);
			SetParam("@to", m_strMaxDate);
		}

		////////////////////////////////////////////////////////////
		// Run report (actual work of generating the view
		////////////////////////////////////////////////////////////
		public void RunReport () {
			// Fills the header labels, runs the summary counts, then builds three blocks of rows
			// (children, adults, totals) with one column per race. When m_nType is not 0, the NIH
			// variant takes over instead.
			label1.Text = "IRB = " + m_strIrb;
			label2.Text = "Grant = " + m_strGrant + "\t\tTarget Enrollment: " + m_strEnrollment;
			label3.Text = "Study = " + m_strStudy;
			label4.Text = "Last Report = " + m_strDate;

			// Emptied before either report branch so that a rerun does not repeat race columns.
			lstRace.Clear();

			if (m_nType == 0) lbl.Text = "IRB Report";
			else {
				lbl.Text = "NIH Report";
				RunNIHReport();
				return;
			}

			// Parameters are set before the first query, because the count queries below rely on
			// them.
			SetQueryParams();

			// run total number of subjects first
			cmd.CommandText = "Select count(*) from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
				+ " and IrbId = @irb"
				+ " and Pdate between @from and @to";
			try {
				SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read ()) {
					m_nTotal = reader.GetInt32(0);
					label4.Text = label4.Text + "        Total Subjects: " + m_nTotal.ToString();
				}
				reader.Close ();

				// get total of withdrawn
				cmd.CommandText = "Select count(distinct name) from consentsubjects where Status = 'Withdrawn' and " 
					+ " Ethnicity like @ethnicity "
					+ " and IrbId = @irb"
					+ " and Pdate between @from and @to";
				reader = cmd.ExecuteReader();
				if (reader.Read ()) {
					m_nWithdraw = reader.GetInt32(0);
					label4.Text = label4.Text + "        Total Withdrawn: " + m_nWithdraw.ToString();
				}
				reader.Close ();
			}
			catch (Exception e) {
				// On failure the method returns before the ListView is touched, so the previous
				// table stays on screen.
				MessageBox.Show("Query error: " + e.Message);
				cmd.Cancel();
				return;
			}

			// build list
			if (bShowAll)	{
				// run && just fill races
				cmd.CommandText = "Select Distinct race from consentsubjects where " 
					+ "   Ethnicity like @ethnicity order by race";

			}
			else  {
				// and cond && fill races
				cmd.CommandText = "Select Distinct race from consentsubjects " 
					+ " where " 
					+ " Ethnicity like @ethnicity "
					+ " and IrbId = @irb"
					+ " and Pdate between @from and @to order by race";
			}
			// Declared outside the try so that the catch block can close a reader that is still
			// open.
			SqlDataReader rdrRace = null;
			try {
				rdrRace = cmd.ExecuteReader();
				while (rdrRace.Read ()) {
					// Races arrive in sorted order, which fixes the left-to-right order of the
					// columns.
					race e = new race(rdrRace.GetString(0));
					lstRace.Add(e);
				}
				rdrRace.Close ();
			}
			catch (Exception e) {
				MessageBox.Show("Query error: " + e.Message);
				if (rdrRace != null && !rdrRace.IsClosed) rdrRace.Close();
				cmd.Cancel();
				return;
			}
			// Clearing the ListView removes its columns as well as its items, so the headers are
			// rebuilt from lstRace every time.
			list.Clear ();

			// build list from lstRace
			ColumnHeader h = new ColumnHeader();
			// The blank first column holds the row labels. The race columns start at index 1,
			// which the print code relies on.
			h.Text = " ";
			h.Width = 100;
			list.Columns.Add(h);

			int i;
			// First pass: for each race, add its column header, then load its children counts
			// (type 0) into lstRace.
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				h = new ColumnHeader();
				h.Text = e.strName;
				h.Width = 100;
				list.Columns.Add(h);
				// The race struct is a value type, and the ArrayList holds a boxed copy of
				// it. GetData fills the local copy, which must then be written back. Without the
				// remove-and-insert, the list would keep zero counts.
				GetData (ref e, 0);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}

			ListViewItem item;
			item = new ListViewItem ();
			// Heading rows such as "Children" have no sub-items, so their race cells stay empty.
			item.Text = "Children";
			list.Items.Add(item);
			item = new ListViewItem();
			ListViewItem item2 = new ListViewItem();
			ListViewItem item3 = new ListViewItem();
			ListViewItem item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";

			// Each row carries one sub-item per race, in lstRace order. This keeps the cells
			// aligned under the headers added earlier.
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				// The per-race total is the sum of the three gender counts just shown, e.g. 3 + 2
				// + 1 = 6.
				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
				
			}
			// Rows are added only after all their cells are filled. The print code walks them in
			// this order.
			list.Items.Add(item);
			list.Items.Add (item2);
			list.Items.Add (item3);
			list.Items.Add(item4);

			// adults
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				GetData (ref e, 1);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}
			item = new ListViewItem ();
			item.Text = " ";
			// A blank spacer row separates the blocks both on screen and in print.
			list.Items.Add(item);
			item = new ListViewItem ();
			item.Text = "Adults";
			list.Items.Add(item);
			item = new ListViewItem();
			item2 = new ListViewItem();
			item3 = new ListViewItem();
			item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
				
			}
			list.Items.Add(item);
			list.Items.Add (item2);
			list.Items.Add (item3);
			list.Items.Add (item4);


			// totals
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				GetData (ref e, 2);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}
			item = new ListViewItem ();
			item.Text = " ";
			list.Items.Add(item);
			item = new ListViewItem ();
			item.Text = "TOTALS";
			list.Items.Add(item);
			item = new ListViewItem();
			item2 = new ListViewItem();
			item3 = new ListViewItem();
			item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
			}
			list.Items.Add(item);
			list.Items.Add (item2);
			list.Items.Add (item3);
			list.Items.Add (item4);

			// withdrawal comments
			list.Items.Add(string.Empty);
			list.Items.Add(string.Empty);
			list.Items.Add("Withdrawl Comments");

			cmd.CommandText = "Select comment from consentsubjects where Status = 'Withdrawn' and " 
				+ " Ethnicity like @ethnicity "
				+ " and IrbId = @irb"
				+ " and Pdate between @from and @to";
			// This query uses the same filters as the withdrawn count, so each of those rows adds
			// one comment line.
			SqlDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read()) {
				// NULL comments become empty rows, so the row count still matches the number of
				// records.
				list.Items.Add(rdr.IsDBNull(0) ? string.Empty : rdr.GetString(0));
			}
			rdr.Close(); 

		}
		////////////////////////////////////////////////////////////
		// RunNIHReport
		////////////////////////////////////////////////////////////
		private void RunNIHReport () {
			// Builds the same layout as RunReport. Its subject total counts distinct names, and
			// its race cells come from GetNIHData, so a person with several rows counts once.
			SetQueryParams();

			// The distinct-name total differs from RunReport's count(*). For example, one name
			// with two rows in range counts 1 here and 2 there.
			cmd.CommandText = "Select count(distinct name) from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
                + " and IrbId = @irb"
                + " and Pdate between @from and @to";
			try {
				SqlDataReader reader = cmd.ExecuteReader();
				if (reader.Read ()) {
					m_nTotal = reader.GetInt32(0);
					label4.Text = label4.Text + "        Total Subjects: " + m_nTotal.ToString();
				}
				reader.Close ();

				// get total of withdrawn
				cmd.CommandText = "Select count(distinct name) from consentsubjects where Status = 'Withdrawn' and " 
					+ " Ethnicity like @ethnicity "
				    + " and IrbId = @irb"
				    + " and Pdate between @from and @to";
				reader = cmd.ExecuteReader();
				if (reader.Read ()) {
					m_nWithdraw = reader.GetInt32(0);
                    label4.Text = label4.Text + "        Total Withdrawn: " + m_nWithdraw.ToString();
				}
				reader.Close ();
			}
			catch (Exception e) {
				MessageBox.Show("Query error: " + e.Message);
				cmd.Cancel();
				return;
			}

			// build list
			if (bShowAll)	{
				// run && just fill races
					cmd.CommandText = "Select Distinct race from consentsubjects where " 
						+ " Ethnicity like @ethnicity order by race";

			}
			else  {
				// and cond && fill races
					cmd.CommandText = "Select Distinct race from consentsubjects " 
						+ " where" 
						+ " Ethnicity like @ethnicity"
                        + " and IrbId = @irb"
                        + " and Pdate between @from and @to order by race";
			}
			SqlDataReader rdrRace = null;
			try {
				rdrRace = cmd.ExecuteReader();
				while (rdrRace.Read ()) {
					race e = new race(rdrRace.GetString(0));
					lstRace.Add(e);
				}
				rdrRace.Close ();
			}
			catch (Exception e) {
				MessageBox.Show("Query error: " + e.Message);
				if (rdrRace != null && !rdrRace.IsClosed) rdrRace.Close();
				cmd.Cancel();
				return;
			}
			// Clearing removes the old columns as well, so the headers are rebuilt from lstRace
			// below.
			list.Clear ();

			// build list from lstRace
			ColumnHeader h = new ColumnHeader();
			h.Text = " ";
			h.Width = 100;
			list.Columns.Add(h);

			int i;
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				h = new ColumnHeader();
				h.Text = e.strName;
				h.Width = 100;
				list.Columns.Add(h);
				// The filled copy must be written back into the ArrayList, just as in RunReport.
				GetNIHData (ref e, 0);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}

			ListViewItem item;
			item = new ListViewItem ();
			item.Text = "Children";
			list.Items.Add(item);
			item = new ListViewItem();
			ListViewItem item2 = new ListViewItem();
			ListViewItem item3 = new ListViewItem();
			ListViewItem item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
				
			}
			list.Items.Add(item);
			list.Items.Add(item2);
			list.Items.Add(item3);
			list.Items.Add(item4);

			// adults
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				// The adults pass overwrites the children counts held in lstRace, because
				// GetNIHData zeroes them first.
				GetNIHData (ref e, 1);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}
			item = new ListViewItem ();
			item.Text = " ";
			list.Items.Add(item);
			item = new ListViewItem ();
			item.Text = "Adults";
			list.Items.Add(item);
			item = new ListViewItem();
			item2 = new ListViewItem();
			item3 = new ListViewItem();
			item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
				
			}
			list.Items.Add(item);
			list.Items.Add(item2);
			list.Items.Add(item3);
			list.Items.Add(item4);


			// totals
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				// Type 2 applies no age filter.
				GetNIHData (ref e, 2);
				lstRace.RemoveAt(i);
				lstRace.Insert(i,e);
			}
			item = new ListViewItem ();
			item.Text = " ";
			list.Items.Add(item);
			item = new ListViewItem ();
			item.Text = "TOTALS";
			list.Items.Add(item);
			item = new ListViewItem();
			item2 = new ListViewItem();
			item3 = new ListViewItem();
			item4 = new ListViewItem();
			item.Text = "Female";
			item2.Text = "Male";
			item3.Text = "Other/Unknown";
			item4.Text = "Total";
			for (i=0; i < lstRace.Count; i++) {
				race e = (race) lstRace[i];
				ListViewItem.ListViewSubItem sub;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nFemale.ToString();
				item.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nMale.ToString();
				item2.SubItems.Add(sub);

				sub = new ListViewItem.ListViewSubItem();
				sub.Text = e.nOther.ToString();
				item3.SubItems.Add(sub);

				int nTotal = e.nFemale + e.nMale + e.nOther;
				sub = new ListViewItem.ListViewSubItem();
				sub.Text = nTotal.ToString();
				item4.SubItems.Add(sub);
			}
			list.Items.Add(item);
			list.Items.Add(item2);
			list.Items.Add(item3);
			list.Items.Add(item4);

			// withdrawal comments
			list.Items.Add(string.Empty);
			list.Items.Add(string.Empty);
			// The marker text must match the one pd_PrintPage searches for.
			list.Items.Add("Withdrawl Comments");

			cmd.CommandText = "Select comment from consentsubjects where Status = 'Withdrawn' and " 
				+ " Ethnicity like @ethnicity "
                + " and IrbId = @irb"
                + " and Pdate between @from and @to";
			SqlDataReader rdr = cmd.ExecuteReader();
			while (rdr.Read()) {
				list.Items.Add(rdr.IsDBNull(0) ? string.Empty : rdr.GetString(0));
			}
			rdr.Close(); 

		}

		////////////////////////////////////////////////////////////
		// GetData
		////////////////////////////////////////////////////////////
		private void GetData(ref race e, int nType) {

			// set as 'dirty'
			e.nFemale = 0;
			// The counts are zeroed because the same race value is reused across the children,
			// adults and totals passes, and nOther is built with +=. Without the reset, a gender
			// missing from this pass would keep the previous pass's number.
			e.nMale = 0;
			e.nOther = 0;

			string strSql;
			int nCount;

			// The shared parameters are set again and @name is added for this race. The race name
			// is matched with LIKE, so it acts as a pattern rather than a literal comparison.
			SetQueryParams();
			SetParam("@name", e.strName);

			// open result for each male/femle
			string strWhere = "select gender,count(gender) as num from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
				+ "and (race like @name ";
            // The open parenthesis from the text above is closed in each branch below. For
            // example, nType 0 gives "(race like @name and IrbId = @irb ) and age < 19".
            strWhere = strWhere + "and IrbId = @irb ";
			// Children are under 19 and adults are 19 or older. Any other nType adds no age
			// condition.
			if (nType == 0) strWhere += ") and age < 19 ";
			else if (nType == 1) strWhere += ") and age >= 19";
			else strWhere +=") ";

			// grab the results from the report
			cmd.CommandText = strWhere + " and Pdate between @from and @to"
				+" group by gender order by gender ";
			// Rows are grouped by gender, so each gender value returns one row with its count.
			SqlDataReader reader = null;
			try {
				reader = cmd.ExecuteReader();
				while (reader.Read ()) {
					// For example, rows Female 3, Male 2, Unknown 1 and Other 4 give nFemale 3,
					// nMale 2 and nOther 5.
					strSql = reader.GetString(0);
					nCount = reader.GetInt32(1);
					// Gender values other than exactly "Female" or "Male" are all added into nOther.
					if (strSql == "Female") e.nFemale = nCount;
					else if (strSql == "Male") e.nMale = nCount;
					else e.nOther += nCount;
				
				}
				reader.Close ();
			}
			catch (Exception e1) {
				// After an error the counts keep whatever was set so far, at least the zeros from
				// the reset, and the caller still writes them back.
				MessageBox.Show ("Error: " + e1.Message);
				if (reader != null && !reader.IsClosed) reader.Close();
				cmd.Cancel();
			}

		}
		////////////////////////////////////////////////////////////
		// Get NIH Data
		////////////////////////////////////////////////////////////
		private void GetNIHData(ref race e, int nType) {

			// set as 'dirty'
			e.nFemale = 0;
			// Each pass starts from zero, because this value carries the previous pass's counts.
			e.nMale = 0;
			e.nOther = 0;

			// Parameters are set again, and @name is set for this race.
			SetQueryParams();
			SetParam("@name", e.strName);

			// open result for each male/femle
			string strWhere = "select count(distinct name) as num from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
				+ "and (race like @name and gender = 'Female' ";
            strWhere = strWhere + "and IrbId = @irb ";
			if (nType == 0) strWhere += ") and age < 19 ";
			else if (nType == 1) strWhere += ") and age >= 19";
			else strWhere +=") ";

			// grab the results from the report
			cmd.CommandText = strWhere + " and Pdate between @from and @to";
			// Three separate single-value queries fill female, male and other in that order, each
			// counting distinct names. The age rule matches GetData.
			try {
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read ()) {
					e.nFemale = reader.GetInt32(0);
				}
				reader.Close();
			}
			catch (Exception e1) {
				// Returning here skips the male and other queries, so those counts stay zero.
				MessageBox.Show ("Error: " + e1.Message);
				cmd.Cancel();
				return;
			}

			strWhere = "select count(distinct name) as num from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
				+ "and (race like @name and gender = 'Male' ";
            strWhere = strWhere + "and IrbId = @irb ";
			if (nType == 0) strWhere += ") and age < 19 ";
			else if (nType == 1) strWhere += ") and age >= 19";
			else strWhere +=") ";

			// grab the results from the report
			cmd.CommandText = strWhere + " and Pdate between @from and @to";
			try {
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read ()) {
					e.nMale = reader.GetInt32(0);
				}
				reader.Close();
			}
			catch (Exception e1) {
				MessageBox.Show ("Error: " + e1.Message);
				cmd.Cancel();
				return;
			}

			// NULL genders make "not in" unknown, so those rows fall into none of the three
			// counts.
			strWhere = "select count(distinct name) as num from consentsubjects where " 
				+ " Ethnicity like @ethnicity "
				+ "and (race like @name and gender not in ('Female', 'Male') ";
            strWhere = strWhere + "and IrbId = @irb ";
			if (nType == 0) strWhere += ") and age < 19 ";
			else if (nType == 1) strWhere += ") and age >= 19";
			else strWhere +=") ";

			// grab the results from the report
			cmd.CommandText = strWhere + " and Pdate between @from and @to";
			try {
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read ()) {
					e.nOther = reader.GetInt32(0);
				}
				reader.Close();
			}
			catch (Exception e1) {
				MessageBox.Show ("Error: " + e1.Message);
				cmd.Cancel();
			}

		}

		private void btnClose_Click(object sender, System.EventArgs e) {
			// Closing the form also disposes it, because it is shown modelessly or through Close.
			Close();
		}

		private void btnPrint_Click(object sender, System.EventArgs e)	{
			// Starts the job at page one. After EndPrint sets nPage to 0, skipping this reset
			// would print only the header block.
			nPage = 1;
			// Landscape is set before the dialog is shown so that the dialog reflects it.
			printDialog1.Document.DefaultPageSettings.Landscape = true;
			if (printDialog1.ShowDialog() == DialogResult.OK)	{
				// Print raises PrintPage once per page until a handler sets HasMorePages to false,
				// then raises EndPrint.
				printDocument1.Print();
			}
				
		}

		private void pd_PrintPage (object sender, System.Drawing.Printing.PrintPageEventArgs e) {
			// Every position below is in points, 1/72 inch. The line step is 6 points, so a y of
			// 16 × flineheight is 96 points.
			e.PageSettings.Landscape = true;

			e.Graphics.PageUnit = GraphicsUnit.Point;
			float foffset = 6;
			float flineheight = 6;
			Font fheader = new Font ("Arial", 16);
			Font fSubitem = new Font("Arial", 10);
			Font fTitle = new Font ("Arial", 10, FontStyle.Bold);
			Font fItem = new Font ("Arial", 10);
			Pen p = new Pen(Brushes.Black, 2);

			// The title names the report type taken from m_nType and is drawn at x = 250 points.
			if (m_nType == 0) e.Graphics.DrawString ("IRB Demographics Report", fheader, Brushes.Black, 250, flineheight);
			else e.Graphics.DrawString ("NIH Demographics Report", fheader, Brushes.Black, 250, flineheight);
			e.Graphics.DrawString ("IRB: " + m_strIrb, fSubitem, Brushes.Black, foffset, 4*flineheight);
			e.Graphics.DrawString ("Grant: " + m_strGrant, fSubitem, Brushes.Black, foffset, 8*flineheight);
			e.Graphics.DrawString ("Study: " + m_strStudy, fSubitem, Brushes.Black, foffset, 12*flineheight);
			e.Graphics.DrawString ("Report Date Range: " + m_strDate +
				"   to: " + m_strMaxDate, fSubitem, Brushes.Black, foffset, 16 * flineheight);

			e.Graphics.DrawString ("Total Subjects: " + m_nTotal.ToString(), fSubitem, Brushes.Black, foffset, 18 * flineheight);
			// fPos becomes 108 + 12 = 120 and is used only on page two, where the withdrawn total
			// starts.
			int fPos = (int)(18 * flineheight);	// start below total subjects
			int fAdd = 12;
			fPos +=fAdd;

			if (nPage == 1) { 

				// Page one redraws the on-screen table from the ListView and ignores the comment
				// rows.
				int nCount = list.Columns.Count;
				string str;
				int i=0, nSub = 0;

				// start with second column, first column never
				// has anything in it
				for (i=1; i < nCount; i++) {
					str = list.Columns[i].Text;
					// Names longer than 17 characters are cut to their first 16. A 17-character
					// name stays whole.
					if (str.Length > 17) str = str.Substring(0, 16);
					// Column i is drawn at x = i × 120 points, so column 1 is at 120 and column 2
					// at 240, and the headers are at y = 144.
					e.Graphics.DrawString (str, fItem, Brushes.Black, i * 20 * foffset, 24*flineheight);
				}

				// walk list box
				for (i=0; i < list.Items.Count; i++) {	
					// Stopping at the marker row keeps the comments out of the table.
					if (list.Items[i].Text == "Withdrawl Comments") break;
					// Row i is drawn at y = 168 + 18i, so row 0 is at 168 and row 3 at 222.
					e.Graphics.DrawString (list.Items[i].Text, fItem, 
						Brushes.Black, foffset, 28 * flineheight + (i*3*flineheight));

					// walk items in the columns
					for (nSub = 1; nSub < nCount; nSub++) {
						// Heading and spacer rows have only their label, so this test skips cells
						// they lack.
						if (list.Items[i].SubItems.Count > nSub) {
							e.Graphics.DrawString (list.Items[i].SubItems[nSub].Text, fItem, 
								Brushes.Black, nSub * 20 * foffset, 28 * flineheight + (i*3*flineheight));
						}
					}
				}

				// draw line
				e.Graphics.DrawLine (p, foffset, 27*flineheight, nSub * 20 * foffset, 27 * flineheight);
				// The rule drawn above ends at x = nSub × 120, with nSub equal to the column count
				// after the loops. Setting HasMorePages makes PrintPage fire again for page two.
				nPage++;
				e.HasMorePages = true;

			}
			else if (nPage == 2) {
				// finish by adding withdrawn comments
				e.Graphics.DrawString("Total Withdrawn: " + m_nWithdraw.ToString(), fSubitem, Brushes.Black, 
					foffset, fPos);
				// The withdrawn line is at 120, the "Comments" title at 144 and the first comment
				// at 156, with each further comment 12 points lower.
				fPos +=fAdd;
				fPos +=fAdd;
				e.Graphics.DrawString ("Comments", fTitle, Brushes.Black, foffset, fPos);
				fPos +=fAdd;
				// Only rows after the marker row are printed on this page.
				bool bMatch = false;

				for (int i=0; i < list.Items.Count; i++) {
					if (list.Items[i].Text == "Withdrawl Comments") bMatch = true;
					else if (bMatch) {
						e.Graphics.DrawString (list.Items[i].Text, fItem, 
							Brushes.Black, 10, fPos);
						fPos +=fAdd;
					}
				}
				nPage++;
				// Ending the job here raises EndPrint, which resets nPage.
				e.HasMorePages = false;
			}

           
		}

		private void printDocument1_EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e) {
			// Leaves the counter at zero until the next Print click sets it to 1.
			nPage = 0;
		}

		private void btnDate_Click(object sender, System.EventArgs e) {
			// Only records the request. No date is changed here.
			bSetDate = true;
		}

		private void btnQuery_Click(object sender, System.EventArgs e) {
			// Clears the view, the columns and the race list so that RunReport starts from an
			// empty state.
			list.Clear();
			list.Columns.Clear();
			lstRace.Clear();
			// A choice other than "All" is used as the LIKE pattern as it stands. With no
			// wildcards, it matches only that ethnicity text.
			strEthnicity = cmbEthnicity.Text;
			// reset total so value isn't messed up
			m_nTotal = 0;
			// "All" becomes the match-everything pattern used at startup.
			if (strEthnicity == "All") strEthnicity = "%%";
			RunReport();	

		}
	}
}
