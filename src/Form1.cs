/*
 * Runs a Windows Forms front end over a SQL Server database of IRB protocols (the consent table)
 * and the subjects consented under them (consentsubjects). The constructor shows a Login dialog,
 * then opens one connection and one shared SqlCommand. Every later query reuses that command by
 * resetting CommandText and calling SetParameters. If login is cancelled or fails, cmd stays null
 * and the handlers that check it do nothing. The list view switches between a protocol list (nMode
 * 0) and a subject list (nMode 1) for the protocol whose id is in nIrbId. Changing the IRB combo
 * text drives loading: cmbIrb_TextChanged resolves the protocol, fills its fields and lists its
 * subjects, after which Submit, Update and Delete act on subject rows.
 */
namespace ConsentDb
{
	using System;
	using System.IO;
	using System.Text;
	using System.Drawing;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;
	using System.Data.SqlClient;
  
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabEdit;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cmbIrb;
		private System.Windows.Forms.ComboBox cmbInvestigator;
		private System.Windows.Forms.ComboBox cmbGrant;
		private System.Windows.Forms.ComboBox cmbStudy;
		private System.Windows.Forms.TextBox txtIrbDate;
		private System.Windows.Forms.TextBox txtNih;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Button btnSubmit;
		private System.Windows.Forms.TextBox txtAge;
		private System.Windows.Forms.TextBox txtDate;
		private System.Windows.Forms.ComboBox cmbEthnicity;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.ComboBox cmbGender;
		private System.Windows.Forms.Button btnIRBReport;
		private System.Windows.Forms.Button btnNIHReport;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TextBox txtMaxDate;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ComboBox cmbStatus;
		private System.Windows.Forms.ComboBox cmbSample;
		private System.Windows.Forms.Button btnComment;
		private System.Windows.Forms.CheckBox checkAll;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Opened in TryConnect from the login values; stays null when the login dialog is
		/// cancelled.
		/// </summary>
		public  SqlConnection connSql;
		/// <summary>
		/// The single command every query in this form uses. Because the connection string does not
		/// enable multiple active result sets, each SqlDataReader must be closed before the next
		/// command executes on it.
		/// </summary>
		public  SqlCommand cmd;
		private System.Windows.Forms.Button btnIrb;
		private System.Windows.Forms.ListView list;
		
		/// <summary>
		/// Comment text for the subject being entered or edited. It is set through dlgComments and
		/// stored by Write and btnUpdate_Click.
		/// </summary>
		public  string m_strComment = string.Empty;
		/// <summary>
		/// Id of the subject row loaded for editing, or -1 when none. Update and Delete act only
		/// when it is greater than zero.
		/// </summary>
		private int nId = -1;
		/// <summary>
		/// Id of the current consent (protocol) row, or -1 when none. Subject inserts, updates and
		/// listings all key on it.
		/// </summary>
		private int nIrbId  = -1;
		/// <summary>
		/// IRB and study text of the current protocol, used to re-resolve nIrbId and to refresh the
		/// subject list after edits.
		/// </summary>
		public string strGIrb;
		public string strGStudy;
		/// <summary>
		/// 1 lists protocols whose Status is 'Open'; any other value lists 'Closed' ones.
		/// </summary>
		private int nOpen = 1;
		/// <summary>
		/// 0 while the list shows protocols, 1 while it shows subjects. It decides how row
		/// activation and column clicks are interpreted.
		/// </summary>
		private int nMode;
		/// <summary>
		/// Mirrors the Show All checkbox and is handed to DlgReport.
		/// </summary>
		private bool bShowAll;
		private Label label14;
		private ComboBox cmbRace;
		private ToolBar toolBar1;
		private ToolBarButton toolBarOpen;
		private ToolBarButton toolBarClosed;
		private ToolBarButton toolBarSearchName;
		/// <summary>
		/// Status text of the protocol last loaded by cmbIrb_TextChanged.
		/// </summary>
		private string strStatus = "Open";
		private ToolBarButton toolBarSearchText;
		private ImageList imageList1;
		private Label label15;
		private ComboBox cmbIrbStatus;
		private TextBox txtDateClosed;
		private Label label16;
		private ToolBarButton toolBarDates;
		private Label label18;
		private TextBox txtEnrollment;
		private Button btnExport;
		/// <summary>
		/// Created only after a successful login, so handlers that touch it check cmd first.
		/// </summary>
		private ListViewColumnSorter lvwColumnSorter;
		private TextBox txtReasonWithdraw;
		private Label lblReasonWithdrawal;
		/// <summary>
		/// Name suggestions for txtName. SuggestNames fills it, and it is cleared whenever the IRB
		/// text changes so that names from another protocol are not offered.
		/// </summary>
		private AutoCompleteStringCollection autoCompleteCollection = new AutoCompleteStringCollection();
		public delegate void SuggestNamesCallback(string sName);
		private ToolBarButton toolBarAbout;
		private ToolBarButton toolBarIrbReport;
		private ToolBarButton toolBarNihReport;
		private Login login;

		/// <summary>
		/// The designer layout must exist first, because TryConnect fills combos, hooks events and
		/// loads the list into those controls. The login prompt therefore appears before the main
		/// window is shown.
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			TryConnect();
		}

		 /// <summary>
		 /// Clean up any resources being used.
		 /// </summary>
		 protected override void Dispose( bool disposing )
		 {
			 // The connection is closed only on an explicit dispose, not from a finalizer.
			 if( disposing )
			 {
				 if (connSql != null)
				 {
					 connSql.Close();
				 }
				 if(components != null)
				 {
					 components.Dispose();
				 }
			 }
			 base.Dispose( disposing );
		 }

		/// <summary>
		/// Designer layout: protocol fields in the top group, the list in the middle, subject
		/// fields in the bottom group. The order of the toolbar buttons here matters, because
		/// toolBar1_ButtonClick dispatches on a button's index.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblReasonWithdrawal = new System.Windows.Forms.Label();
			this.cmbRace = new System.Windows.Forms.ComboBox();
			this.label14 = new System.Windows.Forms.Label();
			this.btnComment = new System.Windows.Forms.Button();
			this.cmbSample = new System.Windows.Forms.ComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.cmbStatus = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnSubmit = new System.Windows.Forms.Button();
			this.txtAge = new System.Windows.Forms.TextBox();
			this.txtDate = new System.Windows.Forms.TextBox();
			this.cmbEthnicity = new System.Windows.Forms.ComboBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.cmbGender = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.txtReasonWithdraw = new System.Windows.Forms.TextBox();
			this.list = new System.Windows.Forms.ListView();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnExport = new System.Windows.Forms.Button();
			this.txtEnrollment = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.txtDateClosed = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.cmbIrbStatus = new System.Windows.Forms.ComboBox();
			this.label15 = new System.Windows.Forms.Label();
			this.checkAll = new System.Windows.Forms.CheckBox();
			this.btnBack = new System.Windows.Forms.Button();
			this.txtMaxDate = new System.Windows.Forms.TextBox();
			this.label17 = new System.Windows.Forms.Label();
			this.btnNIHReport = new System.Windows.Forms.Button();
			this.btnIRBReport = new System.Windows.Forms.Button();
			this.btnIrb = new System.Windows.Forms.Button();
			this.txtNih = new System.Windows.Forms.TextBox();
			this.txtIrbDate = new System.Windows.Forms.TextBox();
			this.cmbStudy = new System.Windows.Forms.ComboBox();
			this.cmbGrant = new System.Windows.Forms.ComboBox();
			this.cmbInvestigator = new System.Windows.Forms.ComboBox();
			this.cmbIrb = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarOpen = new System.Windows.Forms.ToolBarButton();
			this.toolBarClosed = new System.Windows.Forms.ToolBarButton();
			this.toolBarSearchName = new System.Windows.Forms.ToolBarButton();
			this.toolBarSearchText = new System.Windows.Forms.ToolBarButton();
			this.toolBarDates = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.toolBarAbout = new System.Windows.Forms.ToolBarButton();
			this.toolBarIrbReport = new System.Windows.Forms.ToolBarButton();
			this.toolBarNihReport = new System.Windows.Forms.ToolBarButton();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.lblReasonWithdrawal);
			this.groupBox2.Controls.Add(this.cmbRace);
			this.groupBox2.Controls.Add(this.label14);
			this.groupBox2.Controls.Add(this.btnComment);
			this.groupBox2.Controls.Add(this.cmbSample);
			this.groupBox2.Controls.Add(this.label13);
			this.groupBox2.Controls.Add(this.cmbStatus);
			this.groupBox2.Controls.Add(this.label12);
			this.groupBox2.Controls.Add(this.btnDelete);
			this.groupBox2.Controls.Add(this.btnUpdate);
			this.groupBox2.Controls.Add(this.btnSubmit);
			this.groupBox2.Controls.Add(this.txtAge);
			this.groupBox2.Controls.Add(this.txtDate);
			this.groupBox2.Controls.Add(this.cmbEthnicity);
			this.groupBox2.Controls.Add(this.txtName);
			this.groupBox2.Controls.Add(this.cmbGender);
			this.groupBox2.Controls.Add(this.label11);
			this.groupBox2.Controls.Add(this.label10);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.txtReasonWithdraw);
			this.groupBox2.Location = new System.Drawing.Point(8, 424);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(776, 164);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Subject Data";
			// 
			// lblReasonWithdrawal
			// 
			this.lblReasonWithdrawal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblReasonWithdrawal.AutoSize = true;
			this.lblReasonWithdrawal.BackColor = System.Drawing.Color.White;
			this.lblReasonWithdrawal.ForeColor = System.Drawing.SystemColors.AppWorkspace;
			this.lblReasonWithdrawal.Location = new System.Drawing.Point(490, 132);
			this.lblReasonWithdrawal.Name = "lblReasonWithdrawal";
			this.lblReasonWithdrawal.Size = new System.Drawing.Size(115, 13);
			this.lblReasonWithdrawal.TabIndex = 18;
			this.lblReasonWithdrawal.Text = "Reason for Withdrawal";
			this.lblReasonWithdrawal.Visible = false;
			// 
			// cmbRace
			// 
			this.cmbRace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbRace.Location = new System.Drawing.Point(112, 88);
			this.cmbRace.Name = "cmbRace";
			this.cmbRace.Size = new System.Drawing.Size(184, 21);
			this.cmbRace.TabIndex = 8;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(56, 88);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(56, 23);
			this.label14.TabIndex = 16;
			this.label14.Text = "Race:";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnComment
			// 
			this.btnComment.Enabled = false;
			this.btnComment.Location = new System.Drawing.Point(582, 16);
			this.btnComment.Name = "btnComment";
			this.btnComment.Size = new System.Drawing.Size(75, 23);
			this.btnComment.TabIndex = 12;
			this.btnComment.Text = "Comments";
			this.btnComment.Click += new System.EventHandler(this.btnComment_Click);
			// 
			// cmbSample
			// 
			this.cmbSample.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSample.Items.AddRange(new object[] {
            "",
            "Anonymous",
            "Consented",
            "Foreign Anonymous",
            "Foreign with Consent"});
			this.cmbSample.Location = new System.Drawing.Point(392, 94);
			this.cmbSample.Name = "cmbSample";
			this.cmbSample.Size = new System.Drawing.Size(144, 21);
			this.cmbSample.Sorted = true;
			this.cmbSample.TabIndex = 12;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(312, 92);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(80, 23);
			this.label13.TabIndex = 15;
			this.label13.Text = "Sample Type:";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbStatus
			// 
			this.cmbStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbStatus.Items.AddRange(new object[] {
            "",
            "Active",
            "Withdrawn"});
			this.cmbStatus.Location = new System.Drawing.Point(112, 112);
			this.cmbStatus.Name = "cmbStatus";
			this.cmbStatus.Size = new System.Drawing.Size(184, 21);
			this.cmbStatus.Sorted = true;
			this.cmbStatus.TabIndex = 9;
			this.cmbStatus.SelectedIndexChanged += new System.EventHandler(this.cmbStatus_SelectedIndexChanged);
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(32, 112);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(80, 23);
			this.label12.TabIndex = 13;
			this.label12.Text = "Status:";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(680, 77);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(75, 23);
			this.btnDelete.TabIndex = 15;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnUpdate
			// 
			this.btnUpdate.Location = new System.Drawing.Point(680, 48);
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.Size = new System.Drawing.Size(75, 23);
			this.btnUpdate.TabIndex = 14;
			this.btnUpdate.Text = "Update";
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnSubmit
			// 
			this.btnSubmit.Location = new System.Drawing.Point(680, 16);
			this.btnSubmit.Name = "btnSubmit";
			this.btnSubmit.Size = new System.Drawing.Size(75, 23);
			this.btnSubmit.TabIndex = 13;
			this.btnSubmit.Text = "Submit";
			this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
			// 
			// txtAge
			// 
			this.txtAge.Location = new System.Drawing.Point(112, 64);
			this.txtAge.Name = "txtAge";
			this.txtAge.Size = new System.Drawing.Size(184, 20);
			this.txtAge.TabIndex = 7;
			// 
			// txtDate
			// 
			this.txtDate.Location = new System.Drawing.Point(112, 40);
			this.txtDate.Name = "txtDate";
			this.txtDate.Size = new System.Drawing.Size(184, 20);
			this.txtDate.TabIndex = 6;
			// 
			// cmbEthnicity
			// 
			this.cmbEthnicity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEthnicity.Location = new System.Drawing.Point(392, 67);
			this.cmbEthnicity.Name = "cmbEthnicity";
			this.cmbEthnicity.Size = new System.Drawing.Size(144, 21);
			this.cmbEthnicity.TabIndex = 11;
			// 
			// txtName
			// 
			this.txtName.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.txtName.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.txtName.Location = new System.Drawing.Point(112, 16);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(464, 20);
			this.txtName.TabIndex = 5;
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			this.txtName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtName_KeyDown);
			// 
			// cmbGender
			// 
			this.cmbGender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbGender.Location = new System.Drawing.Point(392, 40);
			this.cmbGender.Name = "cmbGender";
			this.cmbGender.Size = new System.Drawing.Size(144, 21);
			this.cmbGender.Sorted = true;
			this.cmbGender.TabIndex = 10;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(336, 63);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(56, 23);
			this.label11.TabIndex = 4;
			this.label11.Text = "Ethnicity:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(344, 40);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(48, 23);
			this.label10.TabIndex = 3;
			this.label10.Text = "Gender:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 64);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(104, 23);
			this.label9.TabIndex = 2;
			this.label9.Text = "Age or Birthdate:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 40);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(104, 23);
			this.label8.TabIndex = 1;
			this.label8.Text = "Consent Date:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 16);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(104, 23);
			this.label7.TabIndex = 0;
			this.label7.Text = "Participant\'s Name:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtReasonWithdraw
			// 
			this.txtReasonWithdraw.BackColor = System.Drawing.Color.White;
			this.txtReasonWithdraw.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtReasonWithdraw.Location = new System.Drawing.Point(301, 121);
			this.txtReasonWithdraw.Multiline = true;
			this.txtReasonWithdraw.Name = "txtReasonWithdraw";
			this.txtReasonWithdraw.Size = new System.Drawing.Size(454, 37);
			this.txtReasonWithdraw.TabIndex = 17;
			this.txtReasonWithdraw.Visible = false;
			this.txtReasonWithdraw.TextChanged += new System.EventHandler(this.txtReasonWithdraw_TextChanged);
			// 
			// list
			// 
			this.list.FullRowSelect = true;
			this.list.HideSelection = false;
			this.list.Location = new System.Drawing.Point(8, 160);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(776, 264);
			this.list.TabIndex = 0;
			this.list.UseCompatibleStateImageBehavior = false;
			this.list.View = System.Windows.Forms.View.Details;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnExport);
			this.groupBox1.Controls.Add(this.txtEnrollment);
			this.groupBox1.Controls.Add(this.label18);
			this.groupBox1.Controls.Add(this.txtDateClosed);
			this.groupBox1.Controls.Add(this.label16);
			this.groupBox1.Controls.Add(this.cmbIrbStatus);
			this.groupBox1.Controls.Add(this.label15);
			this.groupBox1.Controls.Add(this.checkAll);
			this.groupBox1.Controls.Add(this.btnBack);
			this.groupBox1.Controls.Add(this.txtMaxDate);
			this.groupBox1.Controls.Add(this.label17);
			this.groupBox1.Controls.Add(this.btnNIHReport);
			this.groupBox1.Controls.Add(this.btnIRBReport);
			this.groupBox1.Controls.Add(this.btnIrb);
			this.groupBox1.Controls.Add(this.txtNih);
			this.groupBox1.Controls.Add(this.txtIrbDate);
			this.groupBox1.Controls.Add(this.cmbStudy);
			this.groupBox1.Controls.Add(this.cmbGrant);
			this.groupBox1.Controls.Add(this.cmbInvestigator);
			this.groupBox1.Controls.Add(this.cmbIrb);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(776, 120);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "IRB Protocol Data";
			// 
			// btnExport
			// 
			this.btnExport.Location = new System.Drawing.Point(688, 85);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(75, 23);
			this.btnExport.TabIndex = 25;
			this.btnExport.Text = "Export";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// txtEnrollment
			// 
			this.txtEnrollment.Location = new System.Drawing.Point(520, 40);
			this.txtEnrollment.Name = "txtEnrollment";
			this.txtEnrollment.Size = new System.Drawing.Size(121, 20);
			this.txtEnrollment.TabIndex = 24;
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(408, 39);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(104, 23);
			this.label18.TabIndex = 23;
			this.label18.Text = "Enrollment Target:";
			this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtDateClosed
			// 
			this.txtDateClosed.Location = new System.Drawing.Point(520, 88);
			this.txtDateClosed.Name = "txtDateClosed";
			this.txtDateClosed.Size = new System.Drawing.Size(121, 20);
			this.txtDateClosed.TabIndex = 22;
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(436, 87);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(80, 23);
			this.label16.TabIndex = 21;
			this.label16.Text = "Date Closed:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbIrbStatus
			// 
			this.cmbIrbStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbIrbStatus.Items.AddRange(new object[] {
            "Open",
            "Closed"});
			this.cmbIrbStatus.Location = new System.Drawing.Point(520, 64);
			this.cmbIrbStatus.Name = "cmbIrbStatus";
			this.cmbIrbStatus.Size = new System.Drawing.Size(121, 21);
			this.cmbIrbStatus.TabIndex = 20;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(436, 63);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(80, 23);
			this.label15.TabIndex = 19;
			this.label15.Text = "Status:";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkAll
			// 
			this.checkAll.Location = new System.Drawing.Point(416, 16);
			this.checkAll.Name = "checkAll";
			this.checkAll.Size = new System.Drawing.Size(72, 24);
			this.checkAll.TabIndex = 18;
			this.checkAll.Text = "Show All";
			this.checkAll.CheckedChanged += new System.EventHandler(this.checkAll_CheckedChanged);
			// 
			// btnBack
			// 
			this.btnBack.Image = ((System.Drawing.Image)(resources.GetObject("btnBack.Image")));
			this.btnBack.Location = new System.Drawing.Point(8, 88);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(24, 23);
			this.btnBack.TabIndex = 17;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// txtMaxDate
			// 
			this.txtMaxDate.Location = new System.Drawing.Point(304, 64);
			this.txtMaxDate.Name = "txtMaxDate";
			this.txtMaxDate.Size = new System.Drawing.Size(72, 20);
			this.txtMaxDate.TabIndex = 16;
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(216, 64);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(80, 23);
			this.label17.TabIndex = 15;
			this.label17.Text = "Max Date:";
			this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnNIHReport
			// 
			this.btnNIHReport.Location = new System.Drawing.Point(384, 40);
			this.btnNIHReport.Name = "btnNIHReport";
			this.btnNIHReport.Size = new System.Drawing.Size(24, 23);
			this.btnNIHReport.TabIndex = 14;
			this.btnNIHReport.Text = "R";
			this.btnNIHReport.Click += new System.EventHandler(this.btnNIHReport_Click);
			// 
			// btnIRBReport
			// 
			this.btnIRBReport.Location = new System.Drawing.Point(384, 16);
			this.btnIRBReport.Name = "btnIRBReport";
			this.btnIRBReport.Size = new System.Drawing.Size(24, 23);
			this.btnIRBReport.TabIndex = 13;
			this.btnIRBReport.Text = "R";
			this.btnIRBReport.Click += new System.EventHandler(this.btnIRBReport_Click);
			// 
			// btnIrb
			// 
			this.btnIrb.Location = new System.Drawing.Point(688, 16);
			this.btnIrb.Name = "btnIrb";
			this.btnIrb.Size = new System.Drawing.Size(75, 23);
			this.btnIrb.TabIndex = 12;
			this.btnIrb.Text = "Update";
			this.btnIrb.Click += new System.EventHandler(this.btnIrb_Click);
			// 
			// txtNih
			// 
			this.txtNih.Location = new System.Drawing.Point(304, 40);
			this.txtNih.Name = "txtNih";
			this.txtNih.Size = new System.Drawing.Size(72, 20);
			this.txtNih.TabIndex = 11;
			// 
			// txtIrbDate
			// 
			this.txtIrbDate.Location = new System.Drawing.Point(304, 16);
			this.txtIrbDate.Name = "txtIrbDate";
			this.txtIrbDate.Size = new System.Drawing.Size(72, 20);
			this.txtIrbDate.TabIndex = 10;
			// 
			// cmbStudy
			// 
			this.cmbStudy.Location = new System.Drawing.Point(96, 88);
			this.cmbStudy.Name = "cmbStudy";
			this.cmbStudy.Size = new System.Drawing.Size(336, 21);
			this.cmbStudy.TabIndex = 4;
			// 
			// cmbGrant
			// 
			this.cmbGrant.Location = new System.Drawing.Point(96, 64);
			this.cmbGrant.Name = "cmbGrant";
			this.cmbGrant.Size = new System.Drawing.Size(121, 21);
			this.cmbGrant.TabIndex = 3;
			// 
			// cmbInvestigator
			// 
			this.cmbInvestigator.Location = new System.Drawing.Point(96, 40);
			this.cmbInvestigator.Name = "cmbInvestigator";
			this.cmbInvestigator.Size = new System.Drawing.Size(121, 21);
			this.cmbInvestigator.TabIndex = 2;
			// 
			// cmbIrb
			// 
			this.cmbIrb.Location = new System.Drawing.Point(96, 16);
			this.cmbIrb.Name = "cmbIrb";
			this.cmbIrb.Size = new System.Drawing.Size(121, 21);
			this.cmbIrb.TabIndex = 1;
			this.cmbIrb.SelectedIndexChanged += new System.EventHandler(this.cmbIrb_SelectedIndexChanged);
			this.cmbIrb.TextChanged += new System.EventHandler(this.cmbIrb_TextChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(216, 40);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 23);
			this.label6.TabIndex = 5;
			this.label6.Text = "Last NIH Date:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(216, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 23);
			this.label5.TabIndex = 4;
			this.label5.Text = "Last IRB Date:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 3;
			this.label4.Text = "Investigator:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(48, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(40, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "Study:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "Grant:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "IRB Protocol:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarOpen,
            this.toolBarClosed,
            this.toolBarSearchName,
            this.toolBarSearchText,
            this.toolBarDates,
            this.toolBarAbout,
            this.toolBarIrbReport,
            this.toolBarNihReport});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.toolBar1.Size = new System.Drawing.Size(784, 28);
			this.toolBar1.TabIndex = 2;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarOpen
			// 
			this.toolBarOpen.ImageIndex = 0;
			this.toolBarOpen.Name = "toolBarOpen";
			this.toolBarOpen.ToolTipText = "Open IRBs";
			// 
			// toolBarClosed
			// 
			this.toolBarClosed.ImageIndex = 1;
			this.toolBarClosed.Name = "toolBarClosed";
			this.toolBarClosed.ToolTipText = "Closed IRBs";
			// 
			// toolBarSearchName
			// 
			this.toolBarSearchName.ImageIndex = 2;
			this.toolBarSearchName.Name = "toolBarSearchName";
			this.toolBarSearchName.ToolTipText = "Search Names";
			// 
			// toolBarSearchText
			// 
			this.toolBarSearchText.ImageIndex = 3;
			this.toolBarSearchText.Name = "toolBarSearchText";
			this.toolBarSearchText.ToolTipText = "Search Text";
			// 
			// toolBarDates
			// 
			this.toolBarDates.ImageIndex = 4;
			this.toolBarDates.Name = "toolBarDates";
			this.toolBarDates.ToolTipText = "Report Dates";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "info.ico");
			// 
			// toolBarAbout
			// 
			this.toolBarAbout.ImageIndex = 5;
			this.toolBarAbout.Name = "toolBarAbout";
			this.toolBarAbout.ToolTipText = "About";
			// 
			// toolBarIrbReport
			// 
			this.toolBarIrbReport.Name = "toolBarIrbReport";
			this.toolBarIrbReport.Text = "IRB";
			this.toolBarIrbReport.ToolTipText = "IRB Consent Report";
			// 
			// toolBarNihReport
			// 
			this.toolBarNihReport.Name = "toolBarNihReport";
			this.toolBarNihReport.Text = "NIH";
			this.toolBarNihReport.ToolTipText = "NIH Consent Report";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(784, 619);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.list);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Consent Database";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.Form1_Load);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		

		/// <summary>
		/// Entry point. Any exception that escapes the message loop ends the application after a
		/// box shows its message and stack trace.
		/// </summary>
		[STAThread]
		private static void Main() 
		{
			try
			{
				System.Windows.Forms.Application.Run(new Form1());
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message + "       " + ex.StackTrace);
			}
		}

		/// <summary>
		/// If the user cancels, it returns before anything is created, so connSql, cmd and
		/// lvwColumnSorter stay null. A failed Open is caught below and also leaves cmd null, since
		/// cmd is assigned only after Open succeeds.
		/// </summary>
		private void TryConnect()
		{
			try
			{
				login = new Login();
				
				if (login.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
				
				// Catalog Core on the server named in the login's domain field, with a 30-second
				// connect timeout.
				connSql = new SqlConnection("user id="+ login.m_User + 
					";password=" + login.m_Password + ";initial catalog=Core;data source=" + login.m_Domain 
					+ ";Connect Timeout=30");

				
				connSql.Open();
				cmd = new SqlCommand();
				cmd.Connection = connSql;
				//fill combo boxes

				FillComboBoxes();

				//events
				cmbIrb.Leave += new System.EventHandler(cmbIrb_Leave);
				cmbIrb.SelectedIndexChanged += new System.EventHandler(cmbIrb_Leave);
				cmbGrant.Leave += new System.EventHandler(cmbGrant_Leave);
				// The sorter is attached here so that column clicks can sort the list in both
				// modes.
				lvwColumnSorter = new ListViewColumnSorter();
				this.list.ListViewItemSorter = lvwColumnSorter;
				this.list.ColumnClick += new ColumnClickEventHandler(list_ColumnClick);
				this.list.ItemActivate += new EventHandler(list_ItemActivate);

				//input
				txtMaxDate.Text = DateTime.Now.ToShortDateString();
				txtName.Leave += new EventHandler(txtName_Leave);

				// Starts in protocol mode with open protocols, because nOpen starts at 1.
				FillListWithIrb();
			}
			catch (System.Exception ex)
			{
				MessageBox.Show("Connection Error: " + ex.Message);
			}
        
		}

		/// <summary>
		/// The demographic lists are fixed text. The IRB, investigator and grant lists come from
		/// three queries run one after another on the shared command, each reader closed before the
		/// next query.
		/// </summary>
		private void FillComboBoxes()
		{
			//gender
			cmbGender.Items.Add("Female");
			cmbGender.Items.Add("Male");
			cmbGender.Items.Add("Other/Unknown");
            
			//Race
			cmbRace.Items.Add("American Indian or Native Alaskan");
			cmbRace.Items.Add("Asian");
			cmbRace.Items.Add("Black or African American");
			cmbRace.Items.Add("Native Hawaiian or other Pacific Islander");
			cmbRace.Items.Add("White");
			cmbRace.Items.Add("Other");
			cmbRace.Items.Add("Not Reported");
			cmbRace.Items.Add("More than one");

			//ethnicity
			cmbEthnicity.Items.Add("Hispanic or Latino");
			cmbEthnicity.Items.Add("Not Hispanic or Latino");
			cmbEthnicity.Items.Add("Not Reported");

			//irb in consent
			cmd.CommandText = "select distinct idno from certification where type = 0 order by idno ";
			SqlDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					cmbIrb.Items.Add(reader.GetString(0));
				}

				reader.Close();

				//investigator from PI table
				cmd.CommandText = "select distinct piname from projects where status = 0 or status = 1 order by piname";

				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					cmbInvestigator.Items.Add(reader.GetString(0));
				}

				reader.Close();

				//grants
				cmd.CommandText = "select distinct grantno from grants where status = 0 order by grantno";
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					cmbGrant.Items.Add(reader.GetString(0));
				}
				reader.Close();

			}
			catch (Exception exc)
			{
				// A failure stops the remaining queries, so later combos stay empty while earlier
				// ones keep their items.
				MessageBox.Show("Error: " + exc.Message + "Combo box fill");
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
				cmd.Cancel();
			}
		}

		/// <summary>
		/// Rebuilds the list as the protocol view and resets nIrbId, so no protocol is selected
		/// afterwards. list.Clear removes the columns as well as the rows, which is why all seven
		/// headers are added again.
		/// </summary>
		private void FillListWithIrb()
		{
			nIrbId = -1;
			nMode = 0;
			list.Clear();
			list.BeginUpdate();

			//columns
			System.Windows.Forms.ColumnHeader header = new ColumnHeader();

			header.Text = "IRB";
			header.Width = 80;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Grant";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "IRB Date";
			header.Width = 80;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Investigator";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "NIH Date";
			header.Width = 80;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Study";
			header.Width = 300;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Enrollment Target";
			header.Width = 80;
			list.Columns.Add(header);


			// nOpen is set by OpenRecs and ClosedRecs before they call here.
			if (nOpen == 1)
			{
				cmd.CommandText = "select * from consent where Status = 'Open' order by irb";
			}
			else
			{
				cmd.CommandText = "select * from consent where Status = 'Closed' order by irb";
			}

			SqlDataReader reader = null;
			try
			{
				// The consent row ordinals are 0 id, 1 irb, 2 study, 3 grant, 4 investigator, 5
				// IRB date, 6 NIH date, 7 status, 8 date closed, 9 enrollment. The cells are
				// placed in header order, not ordinal order.
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					ListViewItem myItem = new ListViewItem();
					myItem.Text = reader.GetString(1);

					ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = reader.GetString(3);
					myItem.SubItems.Add(subItem);

					subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = reader.GetDateTime(5).ToShortDateString();
					myItem.SubItems.Add(subItem);

					subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = reader.GetString(4);
					myItem.SubItems.Add(subItem);

					subItem = new ListViewItem.ListViewSubItem();
					subItem.Text = reader.GetDateTime(6).ToShortDateString();
					myItem.SubItems.Add(subItem);

					subItem = new ListViewItem.ListViewSubItem();
					// Study lands at sub-item 5 and enrollment at sub-item 6, the indexes
					// list_ItemActivate reads.
					subItem.Text = reader.GetString(2);
					myItem.SubItems.Add(subItem);

					myItem.SubItems.Add(reader.GetInt32(9).ToString());

					// The consent id is kept in Tag and becomes nIrbId when the row is activated.
					myItem.Tag = reader.GetInt32(0);

					list.Items.Add(myItem);
				}

				reader.Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
				cmd.Cancel();
				list.EndUpdate();
				return;
			}

			list.EndUpdate();
		}

		/// <summary>
		/// Switches the list to subject mode. Rows are selected by the current nIrbId, so nIrbId
		/// must be resolved before this is called; with -1 the list comes out empty.
		/// </summary>
		private void FillListWithSubjects(string strIrb, string strStudy)
		{
			nMode = 1;
			
			list.BeginUpdate();
			list.Clear();
			list.Items.Clear();

			System.Windows.Forms.ColumnHeader header = new System.Windows.Forms.ColumnHeader();
			
			header.Text = "Name";
			header.Width = 200;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Date";
			header.Width = 80;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Age";
			header.Width = 80;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Gender";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Ethnicity";
			header.Width = 150;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Race";
			header.Width = 150;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Status";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Sample Type";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Comments";
			header.Width = 100;
			list.Columns.Add(header);

			header = new ColumnHeader();
			header.Text = "Reason";
			header.Width = 100;
			list.Columns.Add(header);


			//list out subjects

			cmd.CommandText = string.Format("select * from consentsubjects where irbid = {0} order by PDate desc, name", nIrbId);
			SqlDataReader reader = cmd.ExecuteReader();
			// Rows are collected first and added in one AddRange call.
			List<ListViewItem> ltmp = new List<ListViewItem>();

			try
			{
				while (reader.Read())
				{
					// Subject row ordinals follow the insert in Write: 3 name, 4 consent date, 5
					// age, 6 gender, 7 ethnicity, 8 status, 9 sample, 10 comment, 12 race, 13
					// reason. Id is at ordinal 0.
					ListViewItem myItem = new ListViewItem();
					myItem.Text = reader.GetString(3);
					myItem.Tag = reader.GetInt32(0);

					myItem.SubItems.Add(reader.GetDateTime(4).ToShortDateString());
					myItem.SubItems.Add(reader.GetInt32(5).ToString());
					myItem.SubItems.Add(reader.GetString(6));
					myItem.SubItems.Add(reader.GetString(7));
					// Race comes from ordinal 12 but sits at sub-item 5, before status, matching
					// the header order. list_ItemActivate depends on these sub-item positions 0 to
					// 9.
					myItem.SubItems.Add(reader.GetString(12));
					myItem.SubItems.Add(reader.GetString(8));
					myItem.SubItems.Add(reader.GetString(9));
					myItem.SubItems.Add(reader.GetString(10));
					myItem.SubItems.Add(reader.GetString(13));
					ltmp.Add(myItem);
				}
				list.Items.AddRange(ltmp.ToArray());

				reader.Close();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				if (!reader.IsClosed)
				{
					reader.Close();
				}
				cmd.Cancel();
				list.EndUpdate();
				return;
			}

			foreach (ColumnHeader header2 in list.Columns)
			{
				// A width of -1 sizes each column to its longest item. Anything narrower than 50
				// pixels is widened to 50 so that short columns stay clickable.
				header2.Width = -1;
				if (header2.Width < 50)
				{
					header2.Width = 50;
				}
			}
			list.EndUpdate();
		}

		#region Event components

		private void cmbIrb_Leave(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Leaving the grant box reloads the study choices for whatever grant text is there.
		/// </summary>
		private void cmbGrant_Leave(object sender, EventArgs e)
		{
			FillStudy();
		}

		/// <summary>
		/// A blank grant returns before the study combo is cleared, so earlier choices remain.
		/// Otherwise it lists the trimmed project titles joined to that grant number.
		/// </summary>
		private void FillStudy()
		{
			string strGrant = cmbGrant.Text;

			if (strGrant.Length == 0)
			{
				return;
			}

			cmbStudy.Items.Clear();

			cmd.CommandText = "select projecttitle, grantno from grants inner join projects on grants.grantid = projects.grantid where grantno = @p0";
			SetParameters(strGrant);
			SqlDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string strTmp = reader.GetString(0);
					strTmp = strTmp.Trim();
					cmbStudy.Items.Add(strTmp);
				}
				reader.Close();
        
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
				cmd.Cancel();
			}
		}
		/// <summary>
		/// Submits a new subject for the current protocol. The subject list is refreshed from
		/// nIrbId, and only the subject fields are cleared, so the next entry goes to the same
		/// protocol.
		/// </summary>
		private void btnSubmit_Click(object sender, EventArgs e)
		{
			if (cmd == null)
				return;
            if (ValidateInput() == false)
				return;

            if (Write() == false)
				return;

            FillListWithSubjects(strGIrb, strGStudy);
            ClearSubjectBoxes();
		}

		/// <summary>
		/// Race, sample type and status are not required. An unparsable consent date shows "Invalid
		/// date!" and then the general message, because both checks run.
		/// </summary>
		private bool ValidateInput()
		{
			bool bValid = true;

			if (cmbIrb.Text.Length == 0)
				bValid = false;

			if (cmbInvestigator.Text.Length == 0)
				bValid = false;

			if (cmbGrant.Text.Length == 0)
				bValid = false;
        
			if (cmbStudy.Text.Length == 0)
				bValid = false;

			if (txtName.Text.Length==0)
				bValid = false;

			if (txtDate.Text.Length==0)
				bValid = false;

			if (txtAge.Text.Length==0)
				bValid = false;

			if (cmbGender.Text.Length==0)
				bValid = false;

			if (cmbEthnicity.Text.Length==0)
				bValid = false;

			try
			{
				DateTime.Parse(txtDate.Text);
			}
			catch (Exception)
			{
				MessageBox.Show("Invalid date!");
				bValid = false;
			}

			if (!bValid)
			{
				MessageBox.Show("You must enter data in ALL fields before submitting!");
			}

			// The comparison with earlier entries runs even when validation failed, so its notes
			// can follow the error boxes.
			CheckForPatient();

			return bValid;
        

		}

        /// <summary>
        /// Matches earlier rows by name and IRB text, and adds one note for each differing field on
        /// each matching row. Two earlier rows that both differ in gender give two gender notes. It
        /// only informs and never blocks the insert.
        /// </summary>
        private void CheckForPatient()
        {
            string strName = txtName.Text;
            string strIrb = cmbIrb.Text;
            string strGender;
            cmd.CommandText = "Select Gender, Ethnicity, Race from ConsentSubjects where Name = @p0 and IRB = @p1 ";
            SetParameters(strName, strIrb);
            SqlDataReader reader = cmd.ExecuteReader();
            string strE, strR;
            
            StringBuilder str = new StringBuilder(string.Empty);

            while(reader.Read())
            {
                strGender = reader.GetString(0);
                strE = reader.GetString(1);
				strR = reader.GetString(2);

				if (strGender != cmbGender.Text)
                    str.Append(string.Format("Note:  Subject {0} has previously been entered with Gender: {1}!\n", strName, strGender ));

                if (strE != cmbEthnicity.Text)
					str.Append(string.Format("Note:  Subject {0} has previously been entered with Ethnicity: {1}!\n", strName, strE ));

				if (strR != cmbRace.Text)
					str.Append(string.Format("Note:  Subject {0} has previously been entered with Race: {1}!\n", strName, strR));
            }
            reader.Close();

            if (str.Length > 0)
            {
                MessageBox.Show(str.ToString());                
            }
            return;
        }

        /// <summary>
        /// Returns false on bad age or enrollment input, or on a database error. Otherwise it
        /// inserts one consentsubjects row under nIrbId and returns true.
        /// </summary>
        private bool Write()
        {
			string strGrant = cmbGrant.Text;
			string strInvestigator = cmbInvestigator.Text;
			string strStudy = cmbStudy.Text;			

			string strIrb = cmbIrb.Text;
			string strName = txtName.Text;
			string strDate = txtDate.Text;
			string strAge = txtAge.Text;
			string strGender = cmbGender.Text;
			string strEthnicity = cmbEthnicity.Text;
			string strRace = cmbRace.Text;
			string strSample, strStatus;
			strSample = cmbSample.Text;
			strStatus = cmbStatus.Text;
			string strReason = txtReasonWithdraw.Text.Trim();
			string strAgeSql = "@p4";

            //if age, make it an integer field
            try
            {
                // An age that parses as an integer is sent as is through @p4.
                int.Parse(strAge);
            }
            catch(Exception)
            {
                try
                {
                    DateTime.Parse(strAge);
                }
                catch (Exception)
                {
                    MessageBox.Show("Age is not in a format I can handle!");
                    return false;
                }

                //its a date, use consent date to calculate age.
                strAgeSql = "CAST((datediff(dd,@p4,@p3) /365.25) as int)";
            }

			// A blank target stays 0, and a non-integer target aborts the write before any SQL
			// runs.
			int nTarget = 0;
			if (txtEnrollment.Text.Length > 0)
			{
				try
				{
					nTarget = int.Parse(txtEnrollment.Text);
				}
				catch (Exception exc)
				{
					MessageBox.Show("Enrollment must be an integer value!", "Invalid integer", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			cmd.CommandText = string.Format("Select * from consent where id = {0} ", nIrbId);
            SqlDataReader reader;

            try
            {
                reader = cmd.ExecuteReader();
                // When no consent row has the current nIrbId, one is created with 1/1/1900 as the
                // "none" date and status Open. The highest id is then taken as the new nIrbId.
                if (!reader.Read())
                {

					reader.Close();
                    
					//Irb is not in the system. this shouldn't happen anymore, since the consent table is updated when we updated the list. legacy code.
					cmd.CommandText = "Insert into consent values(@p0,@p1,@p2,@p3,'1/1/1900','1/1/1900','Open','1/1/1900',@p4)";
					SetParameters(strIrb, strStudy, strGrant, strInvestigator, nTarget);

					cmd.ExecuteNonQuery();

					reader.Close();

					//get the id of the row we just inserted.
					cmd.CommandText = "Select max(id)as num from consent";
					reader = cmd.ExecuteReader();
					if (reader.Read())
					{
						nIrbId = reader.GetInt32(0);
					}
				}                

				// The reader must be closed before the insert runs on the same command.
				reader.Close();

                //everything is cool. Write the Information
				//using variables.
                cmd.CommandText = "Insert into consentsubjects values" + 
						"(@p0,@p1,@p2,@p3," + strAgeSql + ",@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)";
                // The positions decide the names: @p4 is the age text, @p9 the comment, @p10 the
                // protocol id, @p11 race and @p12 the withdrawal reason.
                SetParameters(strIrb, strStudy, strName, strDate, strAge, strGender, strEthnicity, strStatus, strSample, m_strComment,
						nIrbId, strRace, strReason);
             
				cmd.ExecuteNonQuery();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error: " + exc.Message);
                cmd.Cancel();
                return false;
            }

            return true;
        }

		/// <summary>
		/// Saves the protocol fields to the consent row nIrbId. It then copies the IRB and study
		/// text onto every subject row with that irbid, so the subject rows keep matching
		/// CheckForPatient's IRB lookup.
		/// </summary>
		private void btnIrb_Click(object sender, EventArgs e)
		{
			if (cmd == null)
				return;
			//do a little validation

			bool bGood = true;
			if (cmbIrb.Text.Length == 0)
				bGood = false;

			if (cmbInvestigator.Text.Length == 0)
				bGood = false;

			if (cmbGrant.Text.Length == 0)
				bGood = false;
        
			if (cmbStudy.Text.Length == 0)
				bGood = false;
            
			if (!bGood)
			{
				MessageBox.Show("Invalid data in one or more fields!");
				return;
			}

			DateTime dtNih, dtIrb;
			string strNih = txtNih.Text;
			string strIrb = txtIrbDate.Text;
			// A blank date, or the "None" that cmbIrb_TextChanged displays, is stored as 1/1/1900,
			// the value that is read back as "None".
			if (strNih.Length == 0)
				strNih = "None";

			if (strIrb.Length == 0)
				strIrb = "None";

			try
			{
				if (!strNih.Equals("None"))
				{
					dtNih = DateTime.Parse(strNih);
				}
				else
				{
					dtNih = DateTime.Parse("1/1/1900");
				}

				if (!strIrb.Equals("None"))
				{
					dtIrb = DateTime.Parse(strIrb);
				}
				else
				{
					dtIrb = DateTime.Parse("1/1/1900");
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Invalid Date!");
				return;
			}


			int nTarget = 0;
			if (txtEnrollment.Text.Length > 0)
			{
				try
				{
					nTarget = int.Parse(txtEnrollment.Text);
					
				}
				catch (Exception exc)
				{
					MessageBox.Show("Invalid integer in Enrollment Target field!");
					return;
				}				
			}

			string cmbIrbText = cmbIrb.Text;
			string cmbStudyText = cmbStudy.Text;
			string cmbGrantText = cmbGrant.Text;

			cmd.CommandText = "Update consent set irbdate = @p0,nihdate = @p1, irb = @p2,GrantNo = @p3,study = @p4, Status = @p6, DateClosed = @p7, Enrollment = @p8 where id = @p5";
			// Parameter @p5 is the row id even though it appears last in the SQL; the index
			// follows position in this call. With nIrbId at -1 no row is updated.
			SetParameters(dtIrb.ToShortDateString(), dtNih.ToShortDateString(), cmbIrbText, cmbGrantText, cmbStudyText, nIrbId, cmbIrbStatus.Text, txtDateClosed.Text, nTarget);

			try
			{
				cmd.ExecuteNonQuery();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Update Error: " + exc.Message);
				cmd.Cancel();
				return;
			}

			cmd.CommandText = "Update consentsubjects set irb = @p0,study = @p1 where Irbid = @p2";
			SetParameters(cmbIrbText, cmbStudyText, nIrbId);
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch (Exception exc)
			{
				MessageBox.Show("Update Error: " + exc.Message);
				cmd.Cancel();
				return;
			}

	
		}

		/// <summary>
		/// Returns to the protocol view. Clearing cmbIrb inside ClearTextBoxes raises
		/// cmbIrb_TextChanged, which empties the name suggestions and stops at the blank IRB text.
		/// </summary>
		private void btnBack_Click(object sender, EventArgs e)
		{
			if (cmd == null)
				return;
			lvwColumnSorter.SortColumn = 0;
			lvwColumnSorter.Order = System.Windows.Forms.SortOrder.None;
			ClearTextBoxes();
			FillListWithIrb();
		}

		/// <summary>
		/// In protocol mode, activating a row records the protocol and sets the IRB combo text; its
		/// TextChanged handler then loads the details and switches the list to subjects. In subject
		/// mode, the row's cells are copied into the subject fields for editing.
		/// </summary>
		private void list_ItemActivate(object sender, EventArgs e)
		{
			int nItemId = (int) list.SelectedItems[0].Tag;
			if (nMode == 0)
			{
				nIrbId = nItemId;
				strGIrb = list.SelectedItems[0].Text;
				// Sub-items 5 and 6 are the Study and Enrollment Target cells laid out by
				// FillListWithIrb.
				strGStudy = list.SelectedItems[0].SubItems[5].Text;
				txtEnrollment.Text = list.SelectedItems[0].SubItems[6].Text;
				cmbIrb.Text = strGIrb;

				cmbIrb_Leave(list, e);
			}
			else
			{

				ListViewItem item = list.SelectedItems[0];
				//load subject into the screen for editing or deleting

				nId = (int) item.Tag;
				txtName.Text = item.Text;
				txtDate.Text = item.SubItems[1].Text;
				txtAge.Text = item.SubItems[2].Text;
				cmbGender.Text = item.SubItems[3].Text;
				cmbEthnicity.Text = item.SubItems[4].Text;
				cmbRace.Text = item.SubItems[5].Text;
				cmbStatus.Text = item.SubItems[6].Text;
				cmbSample.Text = item.SubItems[7].Text;
				// An empty sample cell is written out as empty text so the drop-down list shows no
				// choice.
				if (item.SubItems[7].Text.Length == 0)
				{
					cmbSample.Text = string.Empty;
				}
				m_strComment = item.SubItems[8].Text;
				txtReasonWithdraw.Text = item.SubItems[9].Text;
				
				//please edit the information below
				btnComment.Enabled = true;

				Update();
			}
			
		}
	
        /// <summary>
        /// Resets both groups and forgets the loaded subject. The enrollment box reads "0" and the
        /// max date reads today afterwards.
        /// </summary>
        private void ClearTextBoxes()
        {
            txtName.Text = "";
            txtDate.Text = "";
            txtAge.Text = "";
            cmbGender.Text = "";
            cmbEthnicity.Text = "";
            cmbGender.SelectedIndex = -1;
            cmbEthnicity.SelectedIndex = -1;
            cmbIrb.Text = "";
            cmbGrant.Text = "";
            cmbInvestigator.Text = "";
            cmbStudy.Text = "";
			txtEnrollment.Text = "0";
            cmbSample.Text = "";
            cmbSample.SelectedIndex = -1;
            cmbStatus.SelectedIndex = -1;
            cmbRace.SelectedIndex = -1;
            cmbStatus.Text = "";
            txtNih.Text = "";
            txtIrbDate.Text = "";
            txtMaxDate.Text = DateTime.Now.ToShortDateString();
            nId = -1;
            btnComment.Enabled = false;
            m_strComment = string.Empty;
			cmbIrbStatus.Text = string.Empty;
			cmbIrbStatus.SelectedIndex = -1;
			txtDateClosed.Text = string.Empty;
            Update();
        }

        /// <summary>
        /// Clears only subject fields; the protocol selection, nIrbId and nId are left as they are.
        /// </summary>
        private void ClearSubjectBoxes()
        {
            txtName.Text = "";
            txtDate.Text = "";
            txtAge.Text = "";
            cmbGender.Text = "";
            cmbEthnicity.Text = "";
            cmbGender.SelectedIndex = -1;
            cmbEthnicity.SelectedIndex = -1;
            cmbRace.SelectedIndex = -1;
            cmbSample.Text = "";
            cmbStatus.Text = "";
            cmbSample.SelectedIndex = -1;
            cmbStatus.SelectedIndex = -1;
            m_strComment = string.Empty;
            btnComment.Enabled = false;
            txtReasonWithdraw.Text = "";
        }

		/// <summary>
		/// Works only after a subject was loaded into the fields (nId &gt; 0). It checks the same
		/// required fields as a new entry, except IRB and study, which the row already has.
		/// </summary>
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			if (nId > 0)
			{
				string strName, strDate, strAge, strGender, strEthnicity, strStatus, strSample, strReason;
				string strRace = cmbRace.Text;

				strName = txtName.Text;
				strDate = txtDate.Text;
				strAge = txtAge.Text;
				strGender = cmbGender.Text;
				strEthnicity = cmbEthnicity.Text;
				strStatus = cmbStatus.Text;
				strSample = cmbSample.Text;
				strReason = txtReasonWithdraw.Text.Trim();
				string strAgeSql = "@p2";

				bool bGood = true;
				if (strName.Length == 0)
					bGood = false;

				if (strDate.Length == 0)
					bGood = false;

				if (strAge.Length == 0)
					bGood = false;

				if (strGender.Length == 0)
					bGood = false;
                
				if (strEthnicity.Length == 0)
					bGood = false;

				try
				{
					DateTime.Parse(strDate);
				}
				catch (Exception ex)
				{
					bGood = false;
				}
            
				if (bGood == false)
				{
					MessageBox.Show("Unable to Update!  One or more fields are invalid!");
					return;
				}

	            //if age, make it an integer field
				try
				{
					int.Parse(strAge);
				}
				catch(Exception)
				{
					try
					{
						DateTime.Parse(strAge);
					}
					catch (Exception)
					{
						MessageBox.Show("Age is not in a format I can handle!");
						return;
					}

	                //its a date, use consent date to calculate age.
					strAgeSql = "CAST((datediff(dd,@p2,@p1) /365.25) as int)";
				}

				cmd.CommandText = "Update ConsentSubjects set Name = @p0," +
					"Pdate = @p1,Age = " + strAgeSql + ",Gender = @p3,Ethnicity = @p4, Race = @p9, Status = @p5,Sample = @p6,Comment = @p7, Reason=@p10 where Id = @p8";
				// Parameter @p8 is the row id, @p9 the race and @p10 the withdrawal reason,
				// matching their positions in this call.
				SetParameters(strName, strDate, strAge, strGender, strEthnicity, strStatus, strSample, m_strComment, nId, strRace, strReason);
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch (Exception exc)
				{
					MessageBox.Show("Update error: " + exc.Message);
					cmd.Cancel();
					return;
				}

                FillListWithSubjects(strGIrb, strGStudy);
                ClearSubjectBoxes();            
            }
		}

		/// <summary>
		/// Deletes the loaded subject row at once, with no confirmation prompt, and then reloads
		/// the list.
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (nId > 0)
			{
				cmd.CommandText = string.Format("Delete from consentsubjects where id = {0}", nId);
				cmd.ExecuteNonQuery();
				FillListWithSubjects(strGIrb, strGStudy);
				ClearSubjectBoxes();
			}
		}

		/// <summary>
		/// Opens the IRB report for the current protocol from the last IRB date up to the max date.
		/// The dialog shares this form's command and must have Init called before it is shown.
		/// </summary>
		private void btnIRBReport_Click(object sender, EventArgs e)
		{
			if (cmd == null)
				return;
			IRBReport dlg = new IRBReport();

			dlg.IrbId = nIrbId;
			dlg.cmd = cmd;
			dlg.main = this;

			dlg.strIrb = cmbIrb.Text;
			dlg.strStudy = cmbStudy.Text;
			dlg.strGrant = cmbGrant.Text;
			dlg.strFrom = txtIrbDate.Text;
			dlg.strTo = txtMaxDate.Text;
			dlg.strEnrollment = txtEnrollment.Text;
			dlg.bIRB = true;

			dlg.Init();
			dlg.ShowDialog();
		}

		/// <summary>
		/// Same as the IRB report, but counts from the last NIH date and sets bNIH instead of bIRB.
		/// </summary>
		private void btnNIHReport_Click(object sender, EventArgs e)
		{
			if (cmd == null)
				return;
			IRBReport dlg = new IRBReport();
			dlg.IrbId = nIrbId;
			dlg.cmd = cmd;
			dlg.main = this;

			dlg.strIrb = cmbIrb.Text;
			dlg.strStudy = cmbStudy.Text;
			dlg.strGrant = cmbGrant.Text;
			dlg.strFrom = txtNih.Text;
			dlg.strTo = txtMaxDate.Text;
			dlg.strEnrollment = txtEnrollment.Text;
			dlg.bNIH = true;

			dlg.Init();
			dlg.ShowDialog();
		}

		/// <summary>
		/// The caller sets m_strDate before this call. A blank value or "None" becomes 1/1/1900, so
		/// the report starts from the earliest stored date.
		/// </summary>
		private void ShowReport(ref DlgReport dlg)
		{
			dlg.m_strIrb = cmbIrb.Text;
			dlg.m_strStudy = cmbStudy.Text;
			dlg.m_strGrant = cmbGrant.Text;
			dlg.m_strMaxDate = txtMaxDate.Text;
            dlg.bShowAll = bShowAll;
			dlg.m_nId = nIrbId;
			
			if (dlg.m_strDate.Equals("None") || dlg.m_strDate.Length == 0)
			{
				dlg.m_strDate = "1/1/1900";
			}

			dlg.RunReport();
			dlg.ShowDialog();
		}

		/// <summary>
		/// Edits the comment held in m_strComment; it reaches the database only through a later
		/// Submit or Update.
		/// </summary>
		private void btnComment_Click(object sender, EventArgs e)
		{
			dlgComments comment = new dlgComments();
			comment.SetText(m_strComment);

			if (comment.ShowDialog() == DialogResult.OK)
			{
				m_strComment = comment.m_strComment;
				// Protocol rows have no comment cell.
				if (nMode == 1 && list.SelectedItems.Count > 0)
				{
					//update list	
					int index = this.list.SelectedItems[0].Index;
					// Sub-item 8 is the Comments column. Removing and re-inserting the item at the
					// same index redraws the changed cell.
					ListViewItem myItem = list.SelectedItems[0];
					myItem.SubItems[8].Text = m_strComment;
					list.Items.RemoveAt(index);
					list.Items.Insert(index, myItem);	
				}
			}
		}

		/// <summary>
		/// Leaving the name box enables the comment button.
		/// </summary>
		private void txtName_Leave(object sender, EventArgs e)
		{
			btnComment.Enabled = true;
		}

		/// <summary>
		/// In subject mode, clicking Date reloads the list in server order, newest first. Any other
		/// click sorts locally: a new column sorts ascending, and a repeat click on the same column
		/// flips between ascending and descending. After Back sets the order to None, the first
		/// click on column 0 gives ascending.
		/// </summary>
		private void list_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (nMode == 1 && e.Column == 1)
			{
				lvwColumnSorter.SortColumn = 0;
				lvwColumnSorter.Order = System.Windows.Forms.SortOrder.None;
				FillListWithSubjects(strGIrb, strGStudy);
			}
			else
			{
				if (e.Column == lvwColumnSorter.SortColumn)
				{
					if (lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending)
					{
						lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
					}
					else
					{
						lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
					}
				}
				else
				{
					lvwColumnSorter.SortColumn = e.Column;
					lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
				}

				this.list.Sort();
			}
		}

		private void checkAll_CheckedChanged(object sender, EventArgs e)
		{
			if (checkAll.Checked)
			{
				bShowAll = true;
			}
			else
			{
				bShowAll = false;
			}
		}
        #endregion

		#region Support

		private void StartScan()
		{
		}

		private void SetParameters(params object[] values)
		{
			cmd.Parameters.Clear();
			for (int i = 0; i < values.Length; i++)
			{
				cmd.Parameters.AddWithValue("@p" + i, values[i] ?? string.Empty);
			}
		}

		/// <summary>
		/// Resolves the protocol by IRB and study. The first matching row wins, and -1 means no
		/// match.
		/// </summary>
		private void GetIrbId()
		{
			cmd.CommandText = "Select Id from consent where irb = @p0 and study = @p1";
			SetParameters(strGIrb, strGStudy);
			SqlDataReader reader = cmd.ExecuteReader();
			if (reader.Read())
			{
				nIrbId = reader.GetInt32(0);
			}
			else
			{
				nIrbId = -1;
			}
			reader.Close();
		}

		/// <summary>
		/// Resolves by IRB text alone. When several consent rows share an IRB, the first one
		/// returned wins.
		/// </summary>
		private void GetIrbId(string strIrb)
		{
			cmd.CommandText = "Select Id from consent where irb = @p0";
			SetParameters(strIrb);
			SqlDataReader reader = cmd.ExecuteReader();
			if (reader.Read())
			{
				nIrbId = reader.GetInt32(0);
			}
			else
			{
				nIrbId = -1;
			}
			reader.Close();
		}
		#endregion

		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Without a login only About works.
			if (cmd == null && e.Button != toolBarAbout)
				return;
			// The indexes follow the AddRange order in InitializeComponent, so reordering the
			// buttons changes what each one does.
			switch (toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0:
					OpenRecs();
					break;

				case 1:
					ClosedRecs();
					break;

				case 2:
					SearchName();
					break;
				
				case 3:
					SearchText();
					break;

				case 4:
					ShowDates();
					break;

				case 5:
					ShowAbout();
					break;

				case 6:
					ConsentReport(0);
					break;

				case 7:
					ConsentReport(1);
					break;
			}
		}

		private void OpenRecs()
		{
			nOpen = 1;
			FillListWithIrb();
		}

		private void ClosedRecs()
		{
			nOpen = 0;
			FillListWithIrb();
		}

		/// <summary>
		/// Opens the search dialog in its default mode, handing it this form and the shared
		/// command.
		/// </summary>
		private void SearchName()
		{
			Search dlg = new Search();
			dlg.main = this;
			dlg.cmd = cmd;

			dlg.Init();
			dlg.ShowDialog();
		}

		private void SearchText()
		{
			Search dlg = new Search();
			dlg.main = this;
			dlg.cmd = cmd;
			// Mode 1 selects the text search in the same Search dialog.
			dlg.Mode = 1;

			dlg.Init();
			dlg.ShowDialog();
		}

		private void ShowAbout()
		{
			AboutBox dlg = new AboutBox();


			dlg.ShowDialog();
		}

		/// <summary>
		/// Type 0 is the IRB report, which starts from the last IRB date; type 1 is the NIH report,
		/// which starts from the last NIH date.
		/// </summary>
		private void ConsentReport(int nType)
		{
			DlgReport dlg = new DlgReport();
			dlg.cmd = cmd;
			dlg.m_nType = nType;
			dlg.m_strEnrollment = txtEnrollment.Text;
			if (nType == 0)
			{
				dlg.m_strDate = txtIrbDate.Text;
			}
			else
			{
				dlg.m_strDate = txtNih.Text;
			}

			ShowReport(ref dlg);

			// Set Date in the report puts today into the matching last-date box; Update saves it.
			if (dlg.bSetDate)
			{
				if (nType == 0)
				{
					txtIrbDate.Text = dlg.strToday;
				}
				else
				{
					txtNih.Text = dlg.strToday;
				}
			}
		}

		/// <summary>
		/// Lets another dialog jump to a subject. Setting the IRB text loads that protocol and its
		/// subjects, and then the row with the given id is read into the subject fields.
		/// </summary>
		public void Show(string Irb, int SubjectId)
		{
			cmbIrb.Text = Irb;
			cmbIrb_Leave(list, EventArgs.Empty);


			cmd.CommandText = string.Format("Select * from consentsubjects where id = {0}", SubjectId);

			SqlDataReader reader = cmd.ExecuteReader();

			if (reader.Read())
			{
				nId = SubjectId;
				txtName.Text = reader.GetString(3);
				// Same ordinals as FillListWithSubjects: 3 name, 4 date, 5 age, 6 gender, 7
				// ethnicity, 12 race, 8 status, 9 sample, 10 comment.
				txtDate.Text = reader.GetDateTime(4).ToShortDateString();
				txtAge.Text = reader.GetInt32(5).ToString();
				cmbGender.Text = reader.GetString(6);
				cmbEthnicity.Text = reader.GetString(7);
				cmbRace.Text = reader.GetString(12);
				cmbStatus.Text = reader.GetString(8);
				cmbSample.Text = reader.GetString(9);
				if (reader.GetString(9).Length == 0)
				{
					cmbSample.Text = string.Empty;
				}
				m_strComment = reader.GetString(10);
				btnComment.Enabled = true;
			}

			reader.Close();
		}

		private void ShowDates()
		{
			ShowDates dlg = new ShowDates();
			dlg.main = this;
			dlg.cmd = cmd;

			dlg.Init(cmbIrb.Text);
			dlg.ShowDialog();
		}

		/// <summary>
		/// Adds the names under the current IRB that contain sName anywhere, so "ann" also matches
		/// "Joanne". Suggestions are switched off while the names are added and switched back on
		/// afterwards.
		/// </summary>
		private void SuggestNames(string sName)
		{
			if (cmd == null)
				return;
			SqlDataReader r = null;
			try
			{
				List<string> nameList = new List<string>();
				GetIrbId(cmbIrb.Text);
				cmd.CommandText = "select distinct name from consentsubjects where name like '%' + @p0 + '%' and irbid = @p1";
				SetParameters(sName, nIrbId);
				r = cmd.ExecuteReader();
				while (r.Read())
				{
					nameList.Add(r.GetString(0));
				}
				if (nameList.Count > 0)
				{
					lock (autoCompleteCollection.SyncRoot)
					{
						txtName.AutoCompleteMode = AutoCompleteMode.None;
						autoCompleteCollection.AddRange(nameList.ToArray());
						txtName.AutoCompleteMode = AutoCompleteMode.Suggest;
					}
					nameList.Clear();
				}
				r.Close();

			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				if (r != null && !r.IsClosed)
				{
					r.Close();
				}
			}
		}

		/// <summary>
		/// Writes the IRB text, a blank line and a header row, then one row per list item with
		/// every cell in double quotes and a trailing comma. For example, "Smith","1/2/2020",
		/// followed by the other cells.
		/// </summary>
		private void btnExport_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();

			dlg.Filter = "Comma Seperated Values (*.csv)|*.csv";
			dlg.InitialDirectory = @"H:\";
			
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				//write to file
				StreamWriter writer = new StreamWriter(dlg.FileName, false);
				
				writer.WriteLine(cmbIrb.Text);
				writer.WriteLine(string.Empty);

				//headers
				foreach (ColumnHeader item in list.Columns)
				{
					writer.Write(item.Text + ",");
				}
				writer.WriteLine(string.Empty);

				string sTmp = string.Empty;
				//items
				foreach (ListViewItem item in list.Items)
				{
					// When items have groups, a group's name line is written once, before its
					// first item.
					if (item.Group != null)
					{
						if (item.Group.Name != sTmp)
						{
							writer.WriteLine(@" ");
							writer.WriteLine(item.Group.Name);
							sTmp = item.Group.Name;
						}
					}
					for (int i = 0; i< item.SubItems.Count; i++)
					{

						writer.Write("\"" + item.SubItems[i].Text + "\",");
					}
					writer.WriteLine(string.Empty);
				}

				writer.Flush();
				writer.Close();
			}
		}

		private void cmbIrb_SelectedIndexChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The lookup fires only when the text is exactly three characters long. Typing "Smi"
		/// queries once, and "Smit" does not query again. Errors raised here are ignored.
		/// </summary>
		private void txtName_TextChanged(object sender, EventArgs e)
		{
			try
			{
				if (txtName.Text.Length == 3)
				{
					Invoke(new SuggestNamesCallback(SuggestNames), new object[] { txtName.Text });
				}
			}
			catch (Exception)
			{
			}	
		}

		/// <summary>
		/// The collection is attached at load, so the names SuggestNames adds later become
		/// suggestions.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			txtName.AutoCompleteCustomSource = autoCompleteCollection;
		}

		/// <summary>
		/// The reason box appears only for Withdrawn. Its prompt label shows only while the reason
		/// is empty, and typing hides it.
		/// </summary>
		private void cmbStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cmbStatus.Text.Equals("Withdrawn", StringComparison.CurrentCultureIgnoreCase))
			{
				txtReasonWithdraw.Visible = true;
				if (txtReasonWithdraw.Text.Trim().Equals(""))
				{
					lblReasonWithdrawal.Visible = true;
				}
				else
				{
					lblReasonWithdrawal.Visible = false;
				}
			}
			else
			{
				txtReasonWithdraw.Visible = false;
				lblReasonWithdrawal.Visible = false;
			}
		}

		private void txtReasonWithdraw_TextChanged(object sender, EventArgs e)
		{
			lblReasonWithdrawal.Visible = false;
		}

		/// <summary>
		/// Runs on every change to the IRB text, including each typed character, so typing "12"
		/// loads for "1" and then for "12". Known protocols are read from consent. Unknown ones are
		/// prefilled from the certification, project and grant tables; nIrbId then stays -1 and the
		/// subject list comes out empty.
		/// </summary>
		private void cmbIrb_TextChanged(object sender, EventArgs e)
		{
			//clear autocomplete stringcollection for previous IRB
			if (autoCompleteCollection.Count > 0)
			{
				lock (autoCompleteCollection.SyncRoot)
				{
					autoCompleteCollection.Clear();
				}
				GC.Collect();
			}

			// Without a login there is no command or sorter.
			if (cmd == null)
				return;

			//clear the col sort to col.0
			lvwColumnSorter.SortColumn = 0;
			// The sorter is reset so the new subject list keeps the server order.
			lvwColumnSorter.Order = System.Windows.Forms.SortOrder.None;
			
			//update name
			string strIrb = cmbIrb.Text;
			string strStudy = "";
			if (strIrb.Length == 0)
				return;

            GetIrbId(strIrb);

            if (nIrbId == -1)
            {
                //new record.  fill in info from grantdb
                cmd.CommandText = "select [name], [piname], grantno, projecttitle from certification inner join projects on certification.projectid = projects.projectid inner join grants on projects.grantid = grants.grantid where idno = @p0";
                SetParameters(strIrb);
                SqlDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        string strName = reader.GetString(0);
                        strName = strName.Trim();
                        // A name of one character or less falls back to the project's PI name.
                        if (strName.Length <= 1)
                            strName = reader.GetString(1);

                        cmbInvestigator.Text = strName;
                         
                        cmbGrant.Text = reader.GetString(2);
                        strStudy = reader.GetString(3);
                        cmbStudy.Text = strStudy;
                    }
                    reader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("error on grantdb read: " + ex.Message);
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }
            
			if (nIrbId > 0)
			{
				cmd.CommandText = string.Format("Select * from consent where Id = {0}", nIrbId);
				SqlDataReader reader0 = null;
				try
				{
					reader0 = cmd.ExecuteReader();
					if (reader0.Read())
					{
						nIrbId = reader0.GetInt32(0);
						cmbInvestigator.Text = reader0.GetString(4);
						cmbGrant.Text = reader0.GetString(3);
						strStudy = reader0.GetString(2);
						cmbStudy.Text = strStudy;

						DateTime dt1 = reader0.GetDateTime(6);
						DateTime dt2 = reader0.GetDateTime(5);
						DateTime dtTest = DateTime.Parse("1/1/1900");

						// Stored 1/1/1900 dates are displayed as "None", which btnIrb_Click turns
						// back into 1/1/1900.
						if (dt1.Equals(dtTest))
						{
							txtNih.Text = "None";
						}
						else
						{
							txtNih.Text = dt1.ToShortDateString();
						}

						if (dt2.Equals(dtTest))
						{
							txtIrbDate.Text = "None";
						}
						else
						{
							txtIrbDate.Text = dt2.ToShortDateString();
						}

						cmbIrbStatus.Text = reader0.GetString(7);
						strStatus = reader0.GetString(7);

						txtDateClosed.Text = reader0.GetDateTime(8).ToShortDateString();
					}
					else
					{
						txtIrbDate.Text = "";
						txtNih.Text = "";
					}
					reader0.Close();
				}
				catch (Exception exc)
				{
					MessageBox.Show("Error: " + exc.Message);
					if (reader0 != null && !reader0.IsClosed)
					{
						reader0.Close();
					}
				}

				Update();
			}

			strGIrb = strIrb;
			strGStudy = strStudy;

			// Resolves the id again by IRB and study before listing subjects, so the list follows
			// the study read above.
			GetIrbId();
			FillListWithSubjects(strGIrb, strGStudy);
			// Refreshes the study choices for the grant that was just filled in.
			FillStudy();

		}

		/// <summary>
		/// Pressing Enter on a non-blank name clears the subject fields and then copies gender,
		/// race and ethnicity from the first earlier entry of that name under this IRB. The trimmed
		/// name is put back into the box afterwards.
		/// </summary>
		private void txtName_KeyDown(object sender, KeyEventArgs e)
		{
			if (cmd == null)
				return;
			SqlDataReader r = null;
			try
			{
				if (e.KeyCode == Keys.Enter)
				{//enter key, check for already existing subject
					if (!txtName.Text.Trim().Equals(""))
					{
						string strIrb = cmbIrb.Text.Trim();
						string strName = txtName.Text.Trim();
						ClearSubjectBoxes();
						GetIrbId(strIrb);
						cmd.CommandText = "Select Gender,Race,Ethnicity from consentsubjects where name = @p0 and irbid = @p1";
						SetParameters(strName, nIrbId);
						r = cmd.ExecuteReader();
						if (r.Read())
						{
							cmbGender.Text = r.GetString(0);
							cmbRace.Text = r.GetString(1);
							cmbEthnicity.Text = r.GetString(2);
						}
						r.Close();
						txtName.Text = strName;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error: " + exc.Message);
				if (r != null && !r.IsClosed)
				{
					r.Close();
				}
			}
		}
	}
}
