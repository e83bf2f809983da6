namespace ConsentDb
{
	using System;
	using System.Windows.Forms;
	using System.Data.SqlClient;

	/// <summary>
	/// Lists the last IRB and NIH report dates of every protocol.
	/// </summary>
	public class ShowDates : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView list;
		private System.Windows.Forms.Button btnClose;

		public Form1 main;
		public SqlCommand cmd;

		public ShowDates()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.list = new System.Windows.Forms.ListView();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// list
			// 
			this.list.Columns.Add("IRB", 80);
			this.list.Columns.Add("Study", 280);
			this.list.Columns.Add("Last IRB Date", 90);
			this.list.Columns.Add("Last NIH Date", 90);
			this.list.FullRowSelect = true;
			this.list.HideSelection = false;
			this.list.Location = new System.Drawing.Point(8, 8);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(560, 320);
			this.list.TabIndex = 0;
			this.list.View = System.Windows.Forms.View.Details;
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(493, 336);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			// 
			// ShowDates
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(576, 368);
			this.Controls.Add(this.list);
			this.Controls.Add(this.btnClose);
			this.Name = "ShowDates";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Report Dates";
			this.ResumeLayout(false);
		}

		public void Init(string strIrb)
		{
			cmd.CommandText = "select irb, study, irbdate, nihdate from consent order by irb";
			// 1/1/1900 marks a report date that was never set, as in Form1.
			DateTime dtTest = DateTime.Parse("1/1/1900");

			try
			{
				SqlDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					ListViewItem myItem = new ListViewItem(reader.GetString(0));
					myItem.SubItems.Add(reader.GetString(1));
					for (int i = 2; i < 4; i++)
					{
						DateTime dt = reader.GetDateTime(i);
						myItem.SubItems.Add(dt.Equals(dtTest) ? "None" : dt.ToShortDateString());
					}
					myItem.Selected = (myItem.Text == strIrb);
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
	}
}
