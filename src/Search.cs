namespace ConsentDb
{
	using System;
	using System.Windows.Forms;
	using System.Data.SqlClient;

	/// <summary>
	/// Finds subjects by name (Mode 0) or by comment or withdrawal reason text (Mode 1), and
	/// shows the chosen one in the main window.
	/// </summary>
	public class Search : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.ListView list;

		public Form1 main;
		public SqlCommand cmd;
		public int Mode;

		public Search()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.list = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.Text = "Find:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtSearch
			// 
			this.txtSearch.Location = new System.Drawing.Point(64, 8);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(320, 20);
			this.txtSearch.TabIndex = 0;
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(392, 8);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(75, 23);
			this.btnSearch.TabIndex = 1;
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// list
			// 
			this.list.Columns.Add("IRB", 80);
			this.list.Columns.Add("Name", 200);
			this.list.Columns.Add("Date", 80);
			this.list.Columns.Add("Status", 80);
			this.list.FullRowSelect = true;
			this.list.HideSelection = false;
			this.list.Location = new System.Drawing.Point(8, 40);
			this.list.MultiSelect = false;
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(464, 280);
			this.list.TabIndex = 2;
			this.list.View = System.Windows.Forms.View.Details;
			this.list.ItemActivate += new System.EventHandler(this.list_ItemActivate);
			// 
			// Search
			// 
			this.AcceptButton = this.btnSearch;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 328);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtSearch);
			this.Controls.Add(this.btnSearch);
			this.Controls.Add(this.list);
			this.Name = "Search";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public void Init()
		{
			if (Mode == 0)
			{
				this.Text = "Search Names";
			}
			else
			{
				this.Text = "Search Text";
			}
		}

		private void btnSearch_Click(object sender, EventArgs e)
		{
			list.Items.Clear();

			if (Mode == 0)
			{
				cmd.CommandText = "select irb, name, PDate, Status, id from consentsubjects where name like '%' + @p0 + '%' order by irb, name";
			}
			else
			{
				cmd.CommandText = "select irb, name, PDate, Status, id from consentsubjects where comment like '%' + @p0 + '%' or reason like '%' + @p0 + '%' order by irb, name";
			}
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@p0", txtSearch.Text);

			try
			{
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					ListViewItem myItem = new ListViewItem(reader.GetString(0));
					myItem.SubItems.Add(reader.GetString(1));
					myItem.SubItems.Add(reader.GetDateTime(2).ToShortDateString());
					myItem.SubItems.Add(reader.GetString(3));
					myItem.Tag = reader.GetInt32(4);
					list.Items.Add(myItem);
				}
				reader.Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				cmd.Cancel();
			}
		}

		private void list_ItemActivate(object sender, EventArgs e)
		{
			ListViewItem item = list.SelectedItems[0];
			main.Show(item.Text, (int) item.Tag);
			Close();
		}
	}
}
