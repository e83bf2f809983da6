/*
 * Builds a consent enrollment report for one IRB protocol from the consentsubjects table and shows
 * it as rows in a details ListView; printing and emailing read those rows and nothing else. A
 * caller sets cmd, IrbId, the study strings and strFrom/strTo, then calls Init, which adds the
 * columns, loads the gender list and the dates, and calls FillList; Update reruns FillList with
 * the current pickers. FillList writes the header rows and the subject counts, then has DoAge,
 * DoEthnicity, DoRace, DoHispanicRace and DoWithdrawn each append their rows, all through the
 * shared cmd and one list of excluded names. Printing splits the rows across two pages at the
 * "Total Withdrawls: " row, and Email sends every row as an HTML table row.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Web.Mail;

namespace ConsentDb
{
    /// <summary>
    /// Summary description for IRBReport.
    /// </summary>
    public class IRBReport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Handed to the PrintDialog in btnPrint_Click; the constructor wires its PrintPage event,
        /// which fires once per page.
        /// </summary>
        System.Drawing.Printing.PrintDocument m_print = new System.Drawing.Printing.PrintDocument();

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Shared by every query in the form: each step overwrites CommandText, and each reader is
        /// closed before the next Execute call. It must have an open connection before Init runs.
        /// </summary>
        public SqlCommand cmd;
        public Form1 main;
        /// <summary>
        /// Added as an irbId filter to every count query; the category lists are read without it.
        /// </summary>
        public int IrbId = -1;
        public string strIrb;
        public string strStudy;
        /// <summary>
        /// The text "0" leaves the Enrollment Target row with no value.
        /// </summary>
        public string strEnrollment;

        DateTimePicker dtFrom;
        DateTimePicker dtTo;

        public string strGrant;
        /// <summary>
        /// Filled by Init with the distinct gender values in the whole table, sorted; the ethnicity
        /// and race rows get one column per entry, in this order. The fixed headings Female, Male,
        /// Unknown line up with those columns only when the table holds exactly those three values.
        /// </summary>
        public ArrayList listGender; // Male/Female/etc

        Button btnUpdate;
        Button btnPrint;

        /// <summary>
        /// Init reads Length on both, so neither may be null; an empty strTo means today, and an
        /// empty strFrom or "None" means the earliest date.
        /// </summary>
        public string strFrom;
        public string strTo;

        /// <summary>
        /// Page and JobStarted together track which of the two printed pages comes next;
        /// btnPrint_Click clears JobStarted so each job starts on page 1.
        /// </summary>
        int Page;
        Button btnEmail;
        int JobStarted;

        /// <summary>
        /// Pick the title line of the email; bIRB is checked first, and with both false the email
        /// has no title line.
        /// </summary>
        public bool bNIH;
        public bool bIRB;

        /// <summary>
        /// The PrintPage handler is attached once here, so repeated print jobs reuse it.
        /// </summary>
        public IRBReport()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            this.m_print.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.m_print_PrintPage);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.dtFrom = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.dtTo = new System.Windows.Forms.DateTimePicker();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnEmail = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.FullRowSelect = true;

            this.listView1.Location = new System.Drawing.Point(8, 72);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(776, 488);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.TabIndex = 1;
            this.label1.Text = "Date Range:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dtFrom
            // 
            this.dtFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtFrom.Location = new System.Drawing.Point(112, 8);
            this.dtFrom.Name = "dtFrom";
            this.dtFrom.Size = new System.Drawing.Size(96, 20);
            this.dtFrom.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(208, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(16, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "to";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dtTo
            // 
            this.dtTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtTo.Location = new System.Drawing.Point(232, 8);
            this.dtTo.Name = "dtTo";
            this.dtTo.Size = new System.Drawing.Size(96, 20);
            this.dtTo.TabIndex = 4;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(336, 7);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.TabIndex = 5;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new System.Drawing.Point(704, 8);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.TabIndex = 6;
            this.btnPrint.Text = "Print";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnEmail
            // 
            this.btnEmail.Location = new System.Drawing.Point(704, 40);
            this.btnEmail.Name = "btnEmail";
            this.btnEmail.TabIndex = 7;
            this.btnEmail.Text = "Email";
            this.btnEmail.Click += new System.EventHandler(this.btnEmail_Click);
            // 
            // IRBReport
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this.btnEmail);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.dtTo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dtFrom);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.Name = "IRBReport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IRBReport";
            this.ResumeLayout(false);

        }
        #endregion

        // Doubles single quotes so a value can sit inside a SQL string literal
        static string SqlQuote( string value )
        {
            // Example: a'b becomes a''b; null becomes the empty string, so callers never append a
            // null.
            return value == null ? string.Empty : value.Replace( "'", "''" );
        }

        public void Init()
        {
            string strTitle = string.Format( "Consent Database Report - {0}", strStudy );
            this.Text = strTitle;

            // Clear removes rows only; the five columns below are appended on every call, so Init
            // is meant to run once per form.
            listView1.Items.Clear();

            // Initialize the List View
            ColumnHeader header = new ColumnHeader();
            // The five columns have no titles: the 200-wide first column holds row labels and the
            // four 100-wide ones hold values, and each report section writes its own heading row.
            header.Text = string.Empty;
            header.Width = 200;
            listView1.Columns.Add( header );

            header = new ColumnHeader();
            header.Text = string.Empty;
            header.Width = 100;
            listView1.Columns.Add( header );

            header = new ColumnHeader();
            header.Text = string.Empty;
            header.Width = 100;
            listView1.Columns.Add( header );

            header = new ColumnHeader();
            header.Text = string.Empty;
            header.Width = 100;
            listView1.Columns.Add( header );

            header = new ColumnHeader();
            header.Text = string.Empty;
            header.Width = 100;
            listView1.Columns.Add( header );


            // Need the list of gender ( Male, Female, etc )
            listGender = new ArrayList();
            // Read from the whole table, not from this protocol or date range, so every protocol's
            // report gets the same gender columns.
            cmd.CommandText = "Select Distinct Gender from consentsubjects order by gender ";
            SqlDataReader rdr = cmd.ExecuteReader();
            while( rdr.Read() )
            {
                // A NULL gender would make GetString throw.
                listGender.Add( rdr.GetString( 0 ) );
            }
            rdr.Close();


            // Init Dates, if requested
            // A protocol never reported shows its last date as "None".
            if( strFrom.Length <= 0 || strFrom == "None" )
            {
                // Set From far into the past
                dtFrom.Value = DateTime.Parse( "1/1/1900 12:00 AM" );
            }
            else
            {
                // Parsed with the current culture; text that isn't a date throws FormatException.
                dtFrom.Value = DateTime.Parse( strFrom );
            }

            if( strTo.Length <= 0 )
            {
                dtTo.Value = DateTime.Today;
            }
            else
            {
                dtTo.Value = DateTime.Parse( strTo );
            }


            // THIS IS WHERE THE WORK GETS DONE
            FillList();
        }

        /// <summary>
        /// Rebuilds every row from the two pickers. Row order matters elsewhere: Email reads study,
        /// grant and IRB from row 0, and both print pages split the rows at the "Total Withdrawls:
        /// " label written last by DoWithdrawn.
        /// </summary>
        void FillList()
        {
            listView1.Items.Clear();

            // BETWEEN includes both ends, and the dates go in as short-date text for the server to
            // convert.
            string strDate = string.Format("PDate between '{0}' and '{1}' ", dtFrom.Value.ToShortDateString(), dtTo.Value.ToShortDateString() );
            // Runs from the From date to today, not to the To date: a name with any record before
            // From or after today is treated as seen outside this report.
            string NotDate = string.Format("PDate not between '{0}' and '{1}' ", dtFrom.Value.ToShortDateString(), DateTime.Today.ToShortDateString() );

            Font fontBold = new Font("Arial", 8.25f, FontStyle.Bold );


            // Get the list of subjects to exclude
            ArrayList listExclude = new ArrayList();
            // A name with several such records is read once per record; duplicates don't change
            // the NOT IN lists built from it.
            cmd.CommandText = string.Format("Select name from consentsubjects where {0} and irbid={1}", NotDate, IrbId );
            SqlDataReader rdr = cmd.ExecuteReader();
            while( rdr.Read() )
            {
                listExclude.Add( SqlQuote( rdr.GetString( 0 ) ) );
            }
            rdr.Close();

            // Example: names a and b give ('a','b'); with no names the result is (''), which keeps
            // the NOT IN clauses valid.
            string sExcludeName = string.Join( "','", (string[])listExclude.ToArray( typeof(string) ) );
            sExcludeName = "('" + sExcludeName + "')";

            // Special case for Study Name:
            ListViewItem item = new ListViewItem();
            // Row 0 holds study, grant and IRB in columns 0 to 2; btnEmail_Click reads these three
            // by index.
            item.Text = strStudy;
            item.SubItems.Add( strGrant );
            item.SubItems.Add(strIrb);
            item.Font = fontBold;
            listView1.Items.Add( item );

            // Special case for the date range
            item = new ListViewItem();
            item.Text = dtFrom.Value.ToShortDateString();
            item.SubItems.Add( "to" );
            item.SubItems.Add( dtTo.Value.ToShortDateString() );
            listView1.Items.Add( item );

            // Special case for Enrollment Target
            item = new ListViewItem();
            item.Text = "Enrollment Target";
            // Without a value the row still appears, holding only its label.
            if( strEnrollment != "0" )
            {
                item.SubItems.Add( strEnrollment );
            }
            listView1.Items.Add( item );

            // Blank line
            item = new ListViewItem();
            item.Text = string.Empty;
            listView1.Items.Add( item );


            //////////////////
            // Total Subjects query
            item = new ListViewItem();
            item.Text = "Total Subjects:";

            // Counts records, not people, and ignores the exclusion list; COUNT returns an int on
            // SQL Server, so the unboxing cast holds.
            cmd.CommandText = string.Format( "Select count (*) from consentsubjects where {0} and irbId = {1}", strDate, IrbId );
            int nTotal = (int)cmd.ExecuteScalar();
            item.SubItems.Add( nTotal.ToString() );
            item.Font = fontBold;
            listView1.Items.Add( item );


            //////////////////
            // Unique Subjects query
            item = new ListViewItem();
            item.Text = "Unique Subjects:";

            // Each in-range name is counted once, but only names with no record outside the
            // From-to-today span.
            cmd.CommandText = string.Format( "Select count (distinct name) from consentsubjects where {0} and irbId = {1} and name not in " + sExcludeName + " ", strDate, IrbId );
            nTotal = (int)cmd.ExecuteScalar();
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );

            // Repeat Subjects Query
            item = new ListViewItem();
            item.Text = "Repeat Subjects:";

            // First query is for a count of all
            cmd.CommandText = string.Format( "Select count (*) from consentsubjects where {0} and irbId = {1} and name in  " + sExcludeName, strDate, IrbId );
            // Every in-range record of an excluded name counts as a repeat, since that person
            // already had a record outside the span.
            nTotal = (int)cmd.ExecuteScalar();

            // Second query is to find repeats of people that ARE NOT in the excluded list
            cmd.CommandText = string.Format( "Select count (name) from consentsubjects where {0} and irbId = {1} and name not in " + sExcludeName + " group by name having count(name) > 1", strDate, IrbId );

            // One row per kept name with more than one record in range; the query's own count
            // starts on the line above.
            rdr = cmd.ExecuteReader();
            while( rdr.Read() )
            {
                int n = rdr.GetInt32( 0 );
                // A name with k records adds k-1 repeats. Example: 2 excluded records, then names
                // with 3 and 2 records, give 2 + 2 + 1 = 5; Total Subjects is 7 and Unique is 2,
                // so Total = Unique + Repeat.
                nTotal = n + nTotal - 1;
            }

            rdr.Close();
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );


            /// 
            // Now do the queries for the ages
            DoAge( strDate, sExcludeName );



            /// 
            // Blank line
            item = new ListViewItem();
            item.Text = string.Empty;
            listView1.Items.Add( item );


            /// 
            // Headings for Ethnic Category
            item = new ListViewItem();
            // Bold rows are printed and emailed in bold, since both test the row's font style.
            item.Text = "Ethnic Category";
            item.SubItems.Add( "Female" );
            item.SubItems.Add( "Male" );
            item.SubItems.Add( "Unknown" );
            item.SubItems.Add( "Total" );
            item.Font = fontBold;
            listView1.Items.Add( item );

            // Do Ethnicity
            DoEthnicity( strDate, sExcludeName );


            /// 
            // Blank line
            item = new ListViewItem();
            item.Text = string.Empty;
            listView1.Items.Add( item );


            /// 
            // Headings for Race
            item = new ListViewItem();
            item.Text = "Racial Category";
            item.SubItems.Add( "Female" );
            item.SubItems.Add( "Male" );
            item.SubItems.Add( "Unknown" );
            item.SubItems.Add( "Total" );
            item.Font = fontBold;
            listView1.Items.Add( item );

            // Do Race
            DoRace( strDate, sExcludeName );


            // Blank line
            item = new ListViewItem();
            item.Text = string.Empty;
            listView1.Items.Add( item );

            // Headings for HRace
            item = new ListViewItem();
            item.Text = "Hispanic Enrollment";
            item.SubItems.Add("Female");
            item.SubItems.Add( "Male" );
            item.SubItems.Add( "Unknown" );
            item.SubItems.Add("Total");
            item.Font = fontBold;
            listView1.Items.Add(item);

            // Do Hispanic Race
            DoHispanicRace( strDate, sExcludeName);


            // Blank line
            item = new ListViewItem();
            item.Text = string.Empty;
            listView1.Items.Add( item );



            // Withdrawn Data
            DoWithdrawn( strDate );
        }

        /// <summary>
        /// A name counts as an adult for a gender if any of its in-range records under that gender
        /// has age over 18; pediatric counts take only names of that gender not already counted as
        /// adults. An age of exactly 18 is pediatric; a name with records at 17 and 19 counts once,
        /// as an adult.
        /// </summary>
        void DoAge(string date, string sExcludeName )
        {
            // Generate a list of males/females that we don't want to count
            // again. We have to generate this list so that we
            // don't find anyone that is over 18 in the age column,
            // so we want to find everyone that has "any" age that
            // is over 18 in any column.
            ArrayList listMaleAdults;
            string sMaleAdults;
            string sFemaleAdults;

            ArrayList listFemaleAdults;

            listMaleAdults = new ArrayList();
            // Distinct names, so the list's Count is itself the adult count and no separate count
            // query is needed.
            cmd.CommandText = string.Format("Select distinct name from consentsubjects where {0} and irbId = {1} and gender='Male' and age > 18 and name not in " + sExcludeName + " ", date, IrbId );
            SqlDataReader rdr = cmd.ExecuteReader();
            while( rdr.Read() )
            {
                listMaleAdults.Add( SqlQuote( rdr.GetString( 0 ) ) );
            }
            rdr.Close();

            // Quoted names joined into a SQL list for the pediatric query below; an empty list
            // gives ('').
            sMaleAdults = "('" + string.Join( "','", (string[])listMaleAdults.ToArray( typeof(string) ) ) + "')";

            // Do Adult Males
            int nTotal = listMaleAdults.Count;
            ListViewItem item = new ListViewItem();
            item.Text = "Adult Males:";
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );


            listFemaleAdults = new ArrayList();
            cmd.CommandText = string.Format("Select distinct name from consentsubjects where {0} and irbId = {1} and gender='Female' and age > 18 and name not in " + sExcludeName + " ", date, IrbId );
            rdr = cmd.ExecuteReader();
            while( rdr.Read() )
            {
                listFemaleAdults.Add( SqlQuote( rdr.GetString( 0 ) ) );
            }
            rdr.Close();

            sFemaleAdults = "('" + string.Join( "','", (string[])listFemaleAdults.ToArray( typeof(string) ) ) + "')";

            // Do Adult Females
            nTotal = listFemaleAdults.Count;
            item = new ListViewItem();
            item.Text = "Adult Females:";
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );

            // Do Pediatric males
            cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='Male' and age <= 18 and name not in " + sExcludeName + " and name not in " + sMaleAdults + " ", date, IrbId );
            // Names outside the exclusion list and outside the adult list; with no adults the ('')
            // list drops nothing.
            nTotal = (int)cmd.ExecuteScalar();
            item = new ListViewItem();
            item.Text = "Pediatric Males:";
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );

            // Do Pediatric Females
            cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='Female' and age <= 18 and name not in " + sExcludeName + " and name not in " + sFemaleAdults + " ", date, IrbId );
            nTotal = (int)cmd.ExecuteScalar();
            item = new ListViewItem();
            item.Text = "Pediatric Females:";
            item.SubItems.Add( nTotal.ToString() );
            listView1.Items.Add( item );
        }

        /// <summary>
        /// Writes one row per ethnicity, one column per listGender entry plus a row total, then a
        /// Total row. The Total row counts distinct names per gender directly instead of adding the
        /// rows above, so a name recorded under two ethnicities shows in both rows but only once in
        /// the total.
        /// </summary>
        void DoEthnicity( string date, string sExcludeName )
        {
            // Get the list of Ethnic categories
            ArrayList listEthnic = new ArrayList();
            // Categories come from the whole table, so a category unused by this protocol or range
            // still gets a row of zeros.
            cmd.CommandText = "Select distinct ethnicity from consentsubjects order by ethnicity";
            SqlDataReader rdrEthnicity = cmd.ExecuteReader();
            while( rdrEthnicity.Read() )
            {
                listEthnic.Add( rdrEthnicity.GetString( 0 ) );
            }
            rdrEthnicity.Close();


            // Now run a query for the count of each sex for each ethnic category
            ListViewItem item;
            int Total = 0;
            foreach( string strEthnic in listEthnic )
            {
                item = new ListViewItem();
                item.Text = strEthnic;

                Total = 0;
                foreach( string strGender in listGender )
                {
                    // Both values pass through SqlQuote before they are placed in quotes.
                    cmd.CommandText = string.Format( "Select count (distinct name) from consentsubjects where {0} and irbId = {1} and ethnicity='{2}' and gender = '{3}' and name not in " + sExcludeName + " ",
                                       date, IrbId, SqlQuote( strEthnic ), SqlQuote( strGender ) );
                    int nCount = (int)cmd.ExecuteScalar();
                    item.SubItems.Add( nCount.ToString() );

                    // Adds across the gender columns of this row only; reset to zero for each
                    // category.
                    Total += nCount;
                }

                item.SubItems.Add( Total.ToString() );
                listView1.Items.Add( item );
            }

            // Now we need the total
            item = new ListViewItem();
            item.Text = "Total";

            Total = 0;
            foreach( string strGender in listGender )
            {
                cmd.CommandText = string.Format( "Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='{2}' and name not in " + sExcludeName + " ",
                                   date, IrbId, SqlQuote( strGender ) );
                int nCount = (int)cmd.ExecuteScalar();
                item.SubItems.Add( nCount.ToString() );

                Total += nCount;
            }

            item.SubItems.Add( Total.ToString() );
            listView1.Items.Add( item );
        }

        /// <summary>
        /// Same layout and totals as DoEthnicity, with race in place of ethnicity; the Total row
        /// ignores race, so it matches the sum of the race rows only when each name has a single
        /// race in range.
        /// </summary>
        void DoRace( string date, string sExcludeName )
        {
            // Get the list of racial categories
            ArrayList listRace = new ArrayList();
            cmd.CommandText = "Select distinct race from consentsubjects order by race";
            SqlDataReader rdrRace = cmd.ExecuteReader();
            while (rdrRace.Read())
            {
                listRace.Add(rdrRace.GetString(0));
            }
            rdrRace.Close();

            // Now run a query for the count of each sex for each racial category
            ListViewItem item;
            int Total = 0;

            foreach (string strRace in listRace)
            {
                item = new ListViewItem();
                item.Text = strRace;

                Total = 0;
                foreach (string strGender in listGender)
                {
                    cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='{2}' and race='{3}' and name not in " + sExcludeName + " ",
                                       date, IrbId, SqlQuote(strGender), SqlQuote(strRace));
                    int nCount = (int)cmd.ExecuteScalar();
                    item.SubItems.Add(nCount.ToString());

                    Total += nCount;
                }

                item.SubItems.Add(Total.ToString());
                listView1.Items.Add(item);
            }

            // Now we need the total
            item = new ListViewItem();
            item.Text = "Total";

            Total = 0;
            foreach (string strGender in listGender)
            {
                cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='{2}' and name not in " + sExcludeName + " ",
                                   date, IrbId, SqlQuote(strGender));
                int nCount = (int)cmd.ExecuteScalar();
                item.SubItems.Add(nCount.ToString());

                Total += nCount;
            }

            item.SubItems.Add(Total.ToString());
            listView1.Items.Add(item);

        }

        /// <summary>
        /// Same race rows as DoRace, limited to records whose ethnicity is exactly 'Hispanic or
        /// Latino'; any other spelling of that value is not counted.
        /// </summary>
        void DoHispanicRace(string date, string sExcludeName)
        {
            // Get the list of racial categories
            ArrayList listRace = new ArrayList();
            cmd.CommandText = "Select distinct race from consentsubjects order by race";
            SqlDataReader rdrRace = cmd.ExecuteReader();
            while (rdrRace.Read())
            {
                listRace.Add(rdrRace.GetString(0));
            }
            rdrRace.Close();

            // Now run a query for the count of each sex for each racial category
            ListViewItem item;
            int Total = 0;

            foreach (string strRace in listRace)
            {
                item = new ListViewItem();
                item.Text = strRace;

                Total = 0;
                foreach (string strGender in listGender)
                {
                    // The ethnicity test is a fixed text match; race and gender come from the
                    // lists above.
                    cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='{2}' and race = '{3}' and  ethnicity='Hispanic or Latino' and name not in " + sExcludeName + " ",
                                       date, IrbId, SqlQuote(strGender), SqlQuote(strRace));
                    int nCount = (int)cmd.ExecuteScalar();
                    item.SubItems.Add(nCount.ToString());

                    Total += nCount;
                }

                item.SubItems.Add(Total.ToString());
                listView1.Items.Add(item);
            }

            // Now we need the total
            item = new ListViewItem();
            item.Text = "Total";

            Total = 0;
            foreach (string strGender in listGender)
            {
                cmd.CommandText = string.Format("Select count (distinct name) from consentsubjects where {0} and irbId = {1} and gender='{2}' and ethnicity='Hispanic or Latino' and name not in " + sExcludeName + " ",
                                   date, IrbId, SqlQuote(strGender));
                int nCount = (int)cmd.ExecuteScalar();
                item.SubItems.Add(nCount.ToString());

                Total += nCount;
            }

            item.SubItems.Add(Total.ToString());
            listView1.Items.Add(item);

        }

        /// <summary>
        /// The label written here marks where print page 2 starts, so PrintPage1, PrintPage2 and
        /// m_print_PrintPage all depend on it staying the same text. The count covers withdrawn
        /// records, not distinct names, and the exclusion list is not applied.
        /// </summary>
        void DoWithdrawn( string date )
        {
            // Do Withdrawn Data
            ListViewItem item = new ListViewItem();
            item.Text = "Total Withdrawls: ";

            cmd.CommandText = string.Format( "Select count(*) from consentsubjects where status = 'Withdrawn' and IrbId = {0} and {1} ",
                IrbId, date );
            int nCount = (int)cmd.ExecuteScalar();
            item.SubItems.Add( nCount.ToString() );
            item.Font = new Font( "Arial", 8.25f, FontStyle.Bold );
            listView1.Items.Add( item );

            // Do reason for withdrawal
            cmd.CommandText = string.Format( "Select Reason from consentsubjects where status = 'Withdrawn' and IrbId = {0} and {1} ",
                                IrbId, date );
            // One plain row per withdrawn record, in the order the server returns them.
            SqlDataReader rdr = cmd.ExecuteReader();

            while( rdr.Read() )
            {
                item = new ListViewItem();
                // A withdrawn record with a null Reason lists an empty line.
                item.Text = rdr.IsDBNull( 0 ) ? string.Empty : rdr.GetString( 0 );
                listView1.Items.Add( item );
            }
            rdr.Close();
        }

        /// <summary>
        /// Only FillList reruns, so the gender list and the columns stay as Init set them.
        /// </summary>
        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            FillList();
        }

        private void btnPrint_Click(object sender, System.EventArgs e)
        {

            // Makes m_print_PrintPage start from page 1 even if an earlier job stopped part-way.
            JobStarted = 0;
            PrintDialog pd = new PrintDialog();
            pd.Document = m_print;

            if (pd.ShowDialog() == DialogResult.OK)
            {
                m_print.Print();
            }
        }

        /// <summary>
        /// With JobStarted at 0 the job starts at page 1. Page 1 prints the rows before the
        /// withdrawal label and sets HasMorePages, so the printer raises this event again for page
        /// 2, which prints from the label on and ends the job.
        /// </summary>
        private void m_print_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (JobStarted == 0)
            {
                Page = 1;
            }
            if (Page == 1)
            {
                JobStarted = 1;
                PrintPage1(e);
                e.HasMorePages = true;
                Page = 2;
            }
           else if (Page == 2)
            {
                int n = 0;
                // Leaves n at the label's index, or at Count when the label is missing.
                for (n = 0; n < listView1.Items.Count; n++)
                {
                    ListViewItem item = listView1.Items[n];
                    if (item.Text == "Total Withdrawls: ")
                        break;
                }
                // With no label row the second page comes out blank but still ends the job.
                if (listView1.Items.Count > n)
                    PrintPage2(e);
                e.HasMorePages = false;
                // Resetting Page to 0 ends the job; the next job sets it back to 1 through
                // JobStarted.
                Page = 0;
            }

        }

        /// <summary>
        /// Draws rows in points, 12 per row from y = 29, shading every odd row 570 wide, and stops
        /// at the withdrawal label without drawing it. Column 0 is at x = 10 and the next at 210,
        /// then every 100: 310, 410, 510.
        /// </summary>
        private void PrintPage1(System.Drawing.Printing.PrintPageEventArgs e)
        {
            e.Graphics.PageUnit = GraphicsUnit.Point;

            SolidBrush brushBlack = new SolidBrush(Color.Black);
            SolidBrush brushGray = new SolidBrush(Color.LightGray);
            Graphics gfx = e.Graphics;

            Font fontBold = new Font("Arial", 9, FontStyle.Bold );
            Font fontNormal = new Font("Arial", 9, FontStyle.Regular );

            // Starts at 5 and skips two row heights, so the first row sits at y = 29.
            int y = 5;
            int row = 12;
            int x = 10;
            y += row;
            y += row;

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                // Do grey line?
                if ((i % 2) == 1)
                    gfx.FillRectangle(brushGray, 5 ,y, 570, row);

                //Do data
                ListViewItem item = listView1.Items[i];
                x = 10;

                // Returns before the shading of a later row is drawn, so page 1 ends cleanly at
                // the label.
                if (item.Text == "Total Withdrawls: ")
                    return;
                // An exact match: only rows whose font is bold and nothing else use the bold font;
                // rows with no font of their own take the list's font.
                if (item.Font.Style == FontStyle.Bold)
                {

                    for (int j = 0; j < item.SubItems.Count; j++)
                    {
                        gfx.DrawString(item.SubItems[j].Text, fontBold, brushBlack, x, y);
                        x += 100;
                        // The first column gets an extra 100 points to match its double width on
                        // screen.
                        if (j == 0)
                            x += 100;
                    }

                }
                else
                {
                    for (int j = 0; j < item.SubItems.Count; j++)
                    {
                        gfx.DrawString(item.SubItems[j].Text, fontNormal, brushBlack, x, y);
                        x += 100;
                        if (j == 0)
                            x += 100;
                    }
                }

                y += row;
            }
        }


        /// <summary>
        /// Finds the withdrawal label, then draws it and every later row without shading, using the
        /// same column layout as PrintPage1.
        /// </summary>
        private void PrintPage2(System.Drawing.Printing.PrintPageEventArgs e)
        {
            e.Graphics.PageUnit = GraphicsUnit.Point;

            SolidBrush brushBlack = new SolidBrush(Color.Black);
            Graphics gfx = e.Graphics;

            Font fontBold = new Font("Arial", 9, FontStyle.Bold );
            Font fontNormal = new Font("Arial", 9, FontStyle.Regular );

            int y = 5;
            int row = 12;
            int x = 10;
            y += row;
            y += row;

            int i;
            ListViewItem item;

            for( i = 0; i < listView1.Items.Count; i++ )
            {
                item = listView1.Items[i];
                if (item.Text == "Total Withdrawls: ")
                    break;
            }


            // Continues from the label's index; if the label is missing, i equals Count and
            // nothing is drawn.
            for (; i < listView1.Items.Count; i++)
            {


                //Do data
                item = listView1.Items[i];
                x = 10;

                if (item.Font.Style == FontStyle.Bold)
                {

                    for (int j = 0; j < item.SubItems.Count; j++)
                    {
                        gfx.DrawString(item.SubItems[j].Text, fontBold, brushBlack, x, y);
                        x += 100;
                        if (j == 0)
                            x += 100;
                    }

                }
                else
                {
                    for (int j = 0; j < item.SubItems.Count; j++)
                    {
                        gfx.DrawString(item.SubItems[j].Text, fontNormal, brushBlack, x, y);
                        x += 100;
                        if (j == 0)
                            x += 100;
                    }
                }

                y += row;
            }

            // Clearing JobStarted here lets the next job restart at page 1.
            JobStarted = 0;
        }

        /// <summary>
        /// Sends the report rows as an HTML table to the recipient typed into EmailDlg; the study
        /// row is shown first as three bold lines, then every other row follows in list order.
        /// </summary>
        private void btnEmail_Click(object sender, System.EventArgs e)
        {
            MailMessage msg = new MailMessage();
            msg.From = "reports@mailhost.example";
            msg.Subject = "Consent Report";

            EmailDlg dlg = new EmailDlg();
            DialogResult result = dlg.ShowDialog();
            // Only Cancel stops the email; any other result goes on.
            if (result == DialogResult.Cancel)
                return;

            // The typed name gets a fixed mail domain appended, so only a mailbox name is typed in
            // the dialog.
            msg.To = dlg.textBox1.Text + "@mailhost.example";
            System.Text.StringBuilder body = new System.Text.StringBuilder();

            body.Append("<html><head></head><body><TABLE>");

            // Throws if the list has no rows, so FillList must have run first.
            ListViewItem item = listView1.Items[0];
            if (bIRB)
                body.Append("<TR><TD><B>IRB Consent Report</b></td><TR>");
            else if (bNIH)
                body.Append("<TR><TD><B>NIH Consent Report</b></td><TR>");

            body.Append("<TR><TD><B>Study: " + item.SubItems[0].Text + "</b></td><TR>");
            body.Append("<TR><TD><B>Grant: " + item.SubItems[1].Text + "</b></td><TR>");
            body.Append("<TR><TD><B>IRB: " + item.SubItems[2].Text + "</b></td><TR>");

            // Starts at 1 because row 0 was already written as the Study, Grant and IRB lines.
            for (int i = 1; i < listView1.Items.Count; i++)
            {
                body.Append("<TR>");
                item = listView1.Items[i];
                for (int j = 0; j < item.SubItems.Count; j++)
                {
                     // A bold row has every cell wrapped in B tags.
                     if (item.Font.Style == FontStyle.Bold)
                     {
                         body.Append("<TD><B>" + item.SubItems[j].Text + "</b></td>");
                     }
                     else
                     {
                         body.Append("<TD>" + item.SubItems[j].Text + "</td>");
                     }
                }

                // One row a line: SMTP servers refuse lines over 1000 characters.
                body.Append("</TR>\r\n");
            }

            body.Append("</table></body></html>");

            msg.Body = body.ToString();
            // Marks the body as HTML so the table markup is rendered, not shown as text.
            msg.BodyFormat = MailFormat.Html;

            // A static setting, so it applies to every SmtpMail.Send in the process.
            SmtpMail.SmtpServer = "smtp.mailhost.example";
            try
            {
                SmtpMail.Send(msg);
            }
            catch (Exception ex)
            {
                // A failed send is only reported; the message is not kept or retried.
                MessageBox.Show("Unable to send email. Error: " + ex.Message, "Email Error",MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }
    }
}
