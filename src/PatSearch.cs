/*
 * A Windows Forms dialog that searches an Oracle patient table and passes the chosen patient to a
 * host program that must already be running. The constructor builds a connection string from a
 * chain of ini files, and Load opens one shared OracleConnection that every later query uses and
 * that Dispose closes. Search_Click turns the filled-in criteria into a SELECT and fills the
 * result grid. OK or a double-click fetches the full row, writes it as an encrypted fixed-width
 * record to skpats.txt and posts WM_PATSELECTED to the host window. If the connection fails or
 * nothing matches, the criteria go to skinput.txt and WM_DBNORESPONSE is posted instead, so the
 * host can run the search itself.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Runtime.InteropServices;
using System.IO;
using Org.Mentalis.Files;

namespace PatSrch
{
	/// <summary>
	/// Form for searching patients.
	/// </summary>
	public class PatSearch : System.Windows.Forms.Form
	{
		/// <summary>
		/// FindWindow returns the handle of a top-level window with the given class name, or 0 when
		/// there is none; Main and SendMsgToPowerPractice treat 0 as "host not running".
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int FindWindow (String lpClassName,String lpWindowName);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(System.Windows.Forms.Message msg);

		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage (int hWnd, uint Msg, int wParam, int lParam);

		/// <summary>
		/// PostMessage queues the message on the host window's thread and returns without waiting,
		/// which lets this form close straight after posting.
		/// </summary>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern int PostMessage (int hWnd, uint Msg, int wParam, int lParam);

		/// <summary>
		/// The same key is used by Decript.decrypt for the stored password and by Encript.encrypt
		/// for the selected-patient file, so the reader of that file must decrypt with it too.
		/// </summary>
		const string KEY_VALUE = "ENCRYPTION_KEY_PLACEHOLDER";
		/// <summary>
		/// Window class names of the host program; either one present counts as the host running,
		/// and SendMsgToPowerPractice tries the frend32class name first.
		/// </summary>
		const string PPTPX_FREND_CLASS = "frendclass";
		const string PPTPX_FREND32_CLASS = "frend32class";
		const string SKIDS_NAMSEL_EXE = "patsrch.exe";
        /// <summary>
        /// Both files are opened by relative name, so they are created in the process's current
        /// directory, where the host has to look for them.
        /// </summary>
        const string INTERFACE_FILE = "skpats.txt"; 
        const string USERCRITERIA_FILE = "skinput.txt"; 
        /// <summary>
        /// Column names of the patient table; the queries below spell these names out as literals
        /// instead of using the constants.
        /// </summary>
        const string KIDCOM_LASTNAME = "LNAME";
        const string KIDCOM_FIRSTNAME = "FNAME";
        const string KIDCOM_SEX = "SEX";
        const string KIDCOM_BIRTHDATE = "BIRTHDTE";
        const string KIDCOM_HISTORY_NUM = "HSCNUM";
        const string KIDCOM_ADDRESS = "STREET";
        const string KIDCOM_CITY = "CITY";
        const string KIDCOM_GRNDOB = "GRNDOB";
        const string KIDCOM_IDOB = "IDOB";
        const string KIDCOM_LASTUPDT = "LASTUPDT";
        const string KIDCOM_OLDHISTORY_NUM = "OLDHSCNUM";
        /// <summary>
        /// Width for left-padding history numbers with zeros, so 1234 becomes 00001234, both in the
        /// grid and in the criteria file.
        /// </summary>
        const int HSCNUM_SIZE = 8;
        

        /// <summary>
        /// Custom message IDs posted with zero wParam and lParam; WM_PATSELECTED means skpats.txt
        /// holds the chosen record, and WM_DBNORESPONSE means skinput.txt holds criteria for the
        /// host to search.
        /// </summary>
        const int WM_DBINTERFACE_ID = 4500;
        const int WM_PATSELECTED = 4501;
        const int WM_USERCANCELLED = 4502;
        const int WM_DBNORESPONSE = 4503;
        const int SK_ADD = 0; 
        const int SK_UPDATE = 1;
        const int SK_PATIENT = 0;
        const int SK_NEXTOFKIN1 = 1;
        const int SK_NEXTOFKIN2 = 2;
        const int SK_NEXTOFKIN3 = 3;
        const int SK_GUARDIAN = 4;
        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Criteria inputs; Search_Click turns each non-empty one into a WHERE condition, and
        /// WriteCriteriaToFile serializes most of them for the host.
        /// </summary>
        private System.Windows.Forms.TextBox HistoryNumber;
        private System.Windows.Forms.TextBox LastName;
        private System.Windows.Forms.TextBox FirstName;
		private System.Windows.Forms.RadioButton Male;
		private System.Windows.Forms.RadioButton Female;
		private System.Windows.Forms.Button Search;
		private System.Windows.Forms.Button Clear;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Sub-item 5 of each row holds the zero-padded history number, with a trailing '*' when
        /// the record has an old history number; OK_Click and ResultsList_DoubleClick strip the '*'
        /// before fetching.
        /// </summary>
        private System.Windows.Forms.ListView ResultsList;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.DateTimePicker ToBirthDate;
        private System.Windows.Forms.DateTimePicker FromBirthDate;
        private System.Windows.Forms.ProgressBar progressBar1;
        private IniReader pIniFile;
        private TextBox BirthYear;
        private Label Year;
        private Label label4;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Filled by the constructor and opened in PatSearch_Load; the resulting myConnection is
		/// shared by Search_Click and GetHSCPatient.
		/// </summary>
		string strMyConnection = string.Empty;
        string strTableName = string.Empty;
		OracleConnection myConnection = null;
		/// <summary>
		/// Set by the KeyDown handler and read by the KeyPress handler that follows for the same
		/// keystroke, so that non-digit characters never reach the history number box.
		/// </summary>
		bool nonNumPressed = false;

		
		/// <summary>
		/// Looks in station.ini beside the executable for the database directory, and reads that
		/// directory's windent.ini for the data source alias, user, encrypted password and table
		/// name.
		/// </summary>
		public PatSearch()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            string strStationIni = Application.StartupPath + "\\station.ini"; 
            string strWinDentIni = string.Empty;                        
            pIniFile = new IniReader(Application.StartupPath + "\\PatSrch.ini");
        
            IniReader iniStation = new IniReader(strStationIni);
            iniStation.Section = "STATIONINFO";
            // The windent.ini path is built from the station entry, so station.ini has to be read
            // before the database settings can be found.
            strWinDentIni = iniStation.ReadString("DBDirectory") + "\\windent.ini";

            IniReader iniWinDent = new IniReader(strWinDentIni);
            iniWinDent.Section = "DATABASE MANAGER";
            string strDataSource  = iniWinDent.ReadString("OthDbAlias");
            string strOtherUser = iniWinDent.ReadString("OthDbUser");
            string strOtherPassword = iniWinDent.ReadString("OthDbPassword");
            // The table name is inserted directly into the text of every query, so it has to be a
            // plain Oracle table identifier.
            strTableName = iniWinDent.ReadString("OthKidComTableName");
            string strDecOtherPassword = null;
           
            // A non-empty stored password is decrypted with KEY_VALUE; an empty entry skips
            // decryption and uses a fixed fallback value instead.
            if (strOtherPassword.Length > 0)
            {
                strDecOtherPassword = Decript.decrypt(strOtherPassword, KEY_VALUE);
            }
            else
            {
                strDecOtherPassword = "DEFAULT_PASSWORD_PLACEHOLDER";
            }

            // Uses the Oracle client's Data Source / User Id / Password form, with the ini values
            // inserted as they were read.
            strMyConnection = "Data Source=" + strDataSource + ";User Id=" + strOtherUser + ";Password=" + strDecOtherPassword;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
			// Runs after base disposal; the null check covers a form whose Load never created the
			// connection.
			if (myConnection != null)
			{
				myConnection.Close();
			}
		}


        /// <summary>
        /// Designer layout; it also wires the button clicks, the history box key events, the list
        /// double-click and the Load event to the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PatSearch));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ToBirthDate = new System.Windows.Forms.DateTimePicker();
            this.FromBirthDate = new System.Windows.Forms.DateTimePicker();
            this.Clear = new System.Windows.Forms.Button();
            this.Search = new System.Windows.Forms.Button();
            this.LastName = new System.Windows.Forms.TextBox();
            this.FirstName = new System.Windows.Forms.TextBox();
            this.HistoryNumber = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.Female = new System.Windows.Forms.RadioButton();
            this.Male = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.Year = new System.Windows.Forms.Label();
            this.BirthYear = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.ResultsList = new System.Windows.Forms.ListView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "History Number :";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(152, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Last Name :";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(312, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "First Name :";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ToBirthDate);
            this.groupBox1.Controls.Add(this.FromBirthDate);
            this.groupBox1.Controls.Add(this.Clear);
            this.groupBox1.Controls.Add(this.Search);
            this.groupBox1.Controls.Add(this.LastName);
            this.groupBox1.Controls.Add(this.FirstName);
            this.groupBox1.Controls.Add(this.HistoryNumber);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(528, 130);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Search Critera";
            // 
            // ToBirthDate
            // 
            this.ToBirthDate.Checked = false;
            this.ToBirthDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ToBirthDate.Location = new System.Drawing.Point(176, 96);
            this.ToBirthDate.Name = "ToBirthDate";
            this.ToBirthDate.ShowCheckBox = true;
            this.ToBirthDate.Size = new System.Drawing.Size(112, 20);
            this.ToBirthDate.TabIndex = 13;
            // 
            // FromBirthDate
            // 
            this.FromBirthDate.Checked = false;
            this.FromBirthDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.FromBirthDate.Location = new System.Drawing.Point(176, 68);
            this.FromBirthDate.Name = "FromBirthDate";
            this.FromBirthDate.ShowCheckBox = true;
            this.FromBirthDate.Size = new System.Drawing.Size(112, 20);
            this.FromBirthDate.TabIndex = 12;
            // 
            // Clear
            // 
            this.Clear.Location = new System.Drawing.Point(440, 48);
            this.Clear.Name = "Clear";
            this.Clear.Size = new System.Drawing.Size(65, 23);
            this.Clear.TabIndex = 5;
            this.Clear.Text = "C&lear";
            this.Clear.Click += new System.EventHandler(this.Clear_Click);
            // 
            // Search
            // 
            this.Search.Location = new System.Drawing.Point(440, 16);
            this.Search.Name = "Search";
            this.Search.Size = new System.Drawing.Size(65, 23);
            this.Search.TabIndex = 4;
            this.Search.Text = "&Search";
            this.Search.Click += new System.EventHandler(this.Search_Click);
            // 
            // LastName
            // 
            this.LastName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.LastName.Location = new System.Drawing.Point(144, 32);
            this.LastName.Name = "LastName";
            this.LastName.Size = new System.Drawing.Size(144, 20);
            this.LastName.TabIndex = 1;
            this.LastName.Text = "";
            // 
            // FirstName
            // 
            this.FirstName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.FirstName.Location = new System.Drawing.Point(312, 32);
            this.FirstName.Name = "FirstName";
            this.FirstName.Size = new System.Drawing.Size(112, 20);
            this.FirstName.TabIndex = 2;
            this.FirstName.Text = "";
            // 
            // HistoryNumber
            // 
            this.HistoryNumber.Location = new System.Drawing.Point(16, 32);
            this.HistoryNumber.MaxLength = 10;
            this.HistoryNumber.Name = "HistoryNumber";
            this.HistoryNumber.Size = new System.Drawing.Size(104, 20);
            this.HistoryNumber.TabIndex = 0;
            this.HistoryNumber.Text = "";
            this.HistoryNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HistoryNum_OnKeyDown);
            this.HistoryNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HistoryNum_OnKeyPressed);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.Female);
            this.groupBox2.Controls.Add(this.Male);
            this.groupBox2.Location = new System.Drawing.Point(304, 56);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(112, 67);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Sex";
            // 
            // Female
            // 
            this.Female.Location = new System.Drawing.Point(16, 32);
            this.Female.Name = "Female";
            this.Female.Size = new System.Drawing.Size(72, 24);
            this.Female.TabIndex = 9;
            this.Female.Text = "Female";
            // 
            // Male
            // 
            this.Male.Location = new System.Drawing.Point(16, 16);
            this.Male.Name = "Male";
            this.Male.Size = new System.Drawing.Size(56, 16);
            this.Male.TabIndex = 8;
            this.Male.Text = "Male";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.Year);
            this.groupBox3.Controls.Add(this.BirthYear);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Location = new System.Drawing.Point(8, 56);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(288, 67);
            this.groupBox3.TabIndex = 14;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Birth Date";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(96, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(24, 16);
            this.label4.TabIndex = 4;
            this.label4.Text = "OR";
            // 
            // Year
            // 
            this.Year.Location = new System.Drawing.Point(16, 16);
            this.Year.Name = "Year";
            this.Year.Size = new System.Drawing.Size(48, 16);
            this.Year.TabIndex = 3;
            this.Year.Text = "Year";
            // 
            // BirthYear
            // 
            this.BirthYear.Location = new System.Drawing.Point(16, 32);
            this.BirthYear.Name = "BirthYear";
            this.BirthYear.Size = new System.Drawing.Size(64, 20);
            this.BirthYear.TabIndex = 2;
            this.BirthYear.Text = "";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(128, 40);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(24, 16);
            this.label6.TabIndex = 1;
            this.label6.Text = "To :";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(128, 16);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(32, 16);
            this.label5.TabIndex = 0;
            this.label5.Text = "From :";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(448, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 40);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Location = new System.Drawing.Point(552, 8);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(70, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "&OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(552, 40);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(70, 23);
            this.Cancel.TabIndex = 2;
            this.Cancel.Text = "&Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 304);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(632, 8);
            this.statusBar.TabIndex = 1;
            // 
            // ResultsList
            // 
            this.ResultsList.AllowColumnReorder = true;
            this.ResultsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultsList.GridLines = true;
            this.ResultsList.Location = new System.Drawing.Point(0, 0);
            this.ResultsList.MultiSelect = false;
            this.ResultsList.Name = "ResultsList";
            this.ResultsList.Size = new System.Drawing.Size(632, 312);
            this.ResultsList.TabIndex = 0;
            this.ResultsList.DoubleClick += new System.EventHandler(this.ResultsList_DoubleClick);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.statusBar);
            this.panel1.Controls.Add(this.ResultsList);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Location = new System.Drawing.Point(0, 136);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(632, 312);
            this.panel1.TabIndex = 4;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(80, 56);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.TabIndex = 7;
            // 
            // PatSearch
            // 
            this.AcceptButton = this.Search;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(632, 413);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PatSearch";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Kidcom Patient Search";
            this.Load += new System.EventHandler(this.PatSearch_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{

			// The dialog starts only when a host window of either class exists, because each way
			// of finishing it reports to that window by a posted message.
			if ( (FindWindow(PPTPX_FREND32_CLASS,null) == 0) && (FindWindow(PPTPX_FREND_CLASS,null) == 0) )
			{
				
				MessageBox.Show( "Power Practice Professional must be running", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Power Practice is NOT running - cannot do anything
				return;
			}
			
			// Run returns when the form closes, which it does itself after cancelling or after
			// posting a result.
			Application.Run(new PatSearch());

		}
		/// <summary>
		/// Opens the shared connection before the form is first shown, so a failure can hand the
		/// search to the host before any criteria are typed.
		/// </summary>
		private void PatSearch_Load(object sender, System.EventArgs e)
		{
			// Open connection to the KIDCOM database
			try
			{
				myConnection = new OracleConnection(strMyConnection);
				myConnection.Open();
			}
			catch(Exception ex)
			{
				DisplayError(ex);
                // At this point the criteria boxes are still empty, so the file holds blank names,
                // a space for sex and a history number of 00000000.
                if (MessageBox.Show("KIDCOM connection may be offline - search Power Practice?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    WriteCriteriaToFile();
                    SendMsgToPowerPractice(WM_DBNORESPONSE);
				}
				// Close does not stop this handler, so the grid setup below still runs before the
				// form goes away.
				Close();
			}

			// Columns only appear in Details view; FullRowSelect lets a click anywhere on a row
			// select the patient.
			ResultsList.View = View.Details;
			ResultsList.LabelEdit =false;
			ResultsList.AllowColumnReorder = true;
			ResultsList.FullRowSelect = true;
			ResultsList.GridLines = true;
			// The columns have to be added after every ResultsList.Clear, because Clear removes
			// the columns as well as the items.
			AddListViewColumns();



		}

		/// <summary>
		/// The order of the columns fixes the sub-item indexes: 0 last name, 1 first name, 2 year,
		/// 3 month/day, 4 address, 5 history number.
		/// </summary>
		private void AddListViewColumns()
		{
			ResultsList.Columns.Add("Last Name",110,HorizontalAlignment.Left);
			ResultsList.Columns.Add("First Name",100,HorizontalAlignment.Left);
			ResultsList.Columns.Add("Year",70,HorizontalAlignment.Left);
			ResultsList.Columns.Add("Month/Day",70,HorizontalAlignment.Left);
			ResultsList.Columns.Add("Address",180,HorizontalAlignment.Left);
			ResultsList.Columns.Add("History No.",80,HorizontalAlignment.Left);
		}
		
		/// <summary>
		/// Shows the exception's type name above its message, so a connection failure can be told
		/// apart from a query error.
		/// </summary>
		private void DisplayError(System.Exception ex)
		{
			MessageBox.Show(ex.GetType() + "\n\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// With a selected row, the full record is fetched and the host is notified; with none, the
		/// form just closes and no message is posted.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs e)
		{
			// Get the selected item
			
			if ( ResultsList.SelectedItems.Count > 0 )
			{
                // TrimEnd removes the old-number marker, so "00001234*" is looked up as
                // "00001234".
                string strHSCNUM = ResultsList.SelectedItems[0].SubItems[5].Text.TrimEnd('*');
                GetHSCPatient(strHSCNUM);
			}
			
			Close();
		}

		/// <summary>
		/// Resets the names, the history number and both date checkboxes, then empties the grid and
		/// restores its columns; the sex buttons and the year box keep their values.
		/// </summary>
		private void Clear_Click(object sender, System.EventArgs e)
		{
            FirstName.Clear();
            LastName.Clear();
            HistoryNumber.Clear();
			ToBirthDate.Checked = false;
			FromBirthDate.Checked = false;

            ResultsList.Clear();
            AddListViewColumns();
            LastName.Focus();

		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void Search_Click(object sender, System.EventArgs e)
		{
			// The sex buttons are not part of this test, so choosing only a sex still counts as
			// having no criteria.
			if ( ( FirstName.TextLength == 0 ) && ( LastName.TextLength == 0 ) && ( HistoryNumber.TextLength == 0 ) && 
				( FromBirthDate.Checked == false ) && ( ToBirthDate.Checked == false ) && ( BirthYear.TextLength == 0 ) )
			{
				MessageBox.Show("Please enter a search criteria","", MessageBoxButtons.OK, MessageBoxIcon.Information );
			}
			else if (FromBirthDate.Checked && ToBirthDate.Checked && (FromBirthDate.Value > ToBirthDate.Value))
			{
				MessageBox.Show("Invalid Date Range entered. From-Date must be less than To-Date", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else if ((BirthYear.TextLength > 0) && !System.Text.RegularExpressions.Regex.IsMatch(BirthYear.Text.Trim(), "^[0-9]{4}$"))
			{
				// The Year is compared as text with four-digit dates, so it must have four digits.
				MessageBox.Show("Invalid Year entered. Year must have four digits", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				OracleCommand command = myConnection.CreateCommand();
                OracleDataReader myReader = null;
                
                try
				{
					ResultsList.Clear();
					AddListViewColumns();
					
	                string strTxtFirstName = FirstName.Text.Trim();
                    string strTxtLastName = LastName.Text.Trim();
					// The first condition added opens the clause with WHERE and each later one is
					// joined with AND; for example, Female plus last name "SMI" gives " WHERE SEX=
					// 'F'  AND LNAME LIKE :lname".
					bool bNeedToAddAND = false;
			
					command.CommandText = "SELECT LNAME,FNAME,BIRTHDTE,STREET,CITY,HSCNUM,OLDHSCNUM ";
					command.CommandText = command.CommandText + "FROM " + strTableName;
        	            
					
					if (HistoryNumber.TextLength > 0)
					{
						if (bNeedToAddAND == false)
						{
							command.CommandText = command.CommandText + " WHERE ";
							bNeedToAddAND = true;
						}
						else
						{
							command.CommandText = command.CommandText + " AND ";
						}
                        command.CommandText = command.CommandText + "HSCNUM = :hscnum";
                        // Markers in the text carry a colon (:hscnum), while the parameter names
                        // have none; each one is bound by name.
                        command.Parameters.Add(new OracleParameter("hscnum", HistoryNumber.Text.Trim()));
					}
					
					if (Female.Checked == true)
					{
						if (bNeedToAddAND == false)
						{
							command.CommandText = command.CommandText + " WHERE ";
							bNeedToAddAND = true;
						}
						else
						{
							command.CommandText = command.CommandText + " AND ";
						}
						command.CommandText = command.CommandText + "SEX= 'F' ";
					}
					else if (Male.Checked == true)
					{
						if (bNeedToAddAND == false)
						{
							command.CommandText = command.CommandText + " WHERE ";
							bNeedToAddAND = true;
						}
						else
						{
							command.CommandText = command.CommandText + " AND ";
						}
						command.CommandText = command.CommandText + "SEX= 'M' ";
					}
					
					if (strTxtLastName.Length > 0)
					{
						if (bNeedToAddAND == false)
						{
							command.CommandText = command.CommandText + " WHERE ";
							bNeedToAddAND = true;
						}
						else
						{
							command.CommandText = command.CommandText + " AND ";
						}
						command.CommandText = command.CommandText + "LNAME LIKE :lname";
						// The trailing % makes this a prefix match, e.g. "SMI" finds SMITH; the
						// name boxes upper-case input as it is typed.
						command.Parameters.Add(new OracleParameter("lname", strTxtLastName + "%"));
					}
					
					if (strTxtFirstName.Length > 0)
					{
						if (bNeedToAddAND == false)
						{
							command.CommandText = command.CommandText + " WHERE ";
							bNeedToAddAND = true;
						}
						else
						{
							command.CommandText = command.CommandText + " AND ";
						}
						command.CommandText = command.CommandText + "FNAME LIKE :fname";
						command.Parameters.Add(new OracleParameter("fname", strTxtFirstName + "%"));
				}
					            


                    // A year takes precedence: when one is given, the From and To pickers are
                    // ignored completely.
                    if (BirthYear.TextLength > 0)
                    {
                        if (bNeedToAddAND == false)
                        {
                            command.CommandText = command.CommandText + " WHERE ";
                            bNeedToAddAND = true;
                        }
                        else
                        {
                            command.CommandText = command.CommandText + " AND ";
                        }
                        // Compares zero-padded 'YYYY-MM-DD' strings, which sort in date order;
                        // year 1985 gives the inclusive range '1985-01-01' to '1985-12-31'.
                        command.CommandText = command.CommandText + " to_char(BIRTHDTE,'YYYY-MM-DD') >= :yearstart"
                                                                + " AND  to_char(BIRTHDTE,'YYYY-MM-DD') <= :yearend";
                        command.Parameters.Add(new OracleParameter("yearstart", BirthYear.Text.Trim() + "-01-01"));
                        command.Parameters.Add(new OracleParameter("yearend", BirthYear.Text.Trim() + "-12-31"));
                    }

                    else
                    {
                        if (FromBirthDate.Checked == true)
                        {
                            if (bNeedToAddAND == false)
                            {
                                command.CommandText = command.CommandText + " WHERE ";
                                bNeedToAddAND = true;
                            }
                            else
                            {
                                command.CommandText = command.CommandText + " AND ";
                            }

                            command.CommandText = command.CommandText + " to_char(BIRTHDTE,'YYYY-MM-DD')";
                            // From alone is an exact match and From with To is a lower bound; e.g.
                            // From 1990-03-05 alone produces to_char(BIRTHDTE,'YYYY-MM-DD') =
                            // '1990-03-05'.
                            command.CommandText = command.CommandText + (ToBirthDate.Checked ? " >= " : " = ");
                            command.CommandText = command.CommandText + "'";
                            command.CommandText = command.CommandText + FromBirthDate.Value.Year.ToString() + "-";
                            // Month and day are padded to two digits so the literal matches the
                            // to_char format; March becomes "03".
                            command.CommandText = command.CommandText + FromBirthDate.Value.Month.ToString().PadLeft(2, '0') + "-";
                            command.CommandText = command.CommandText + FromBirthDate.Value.Day.ToString().PadLeft(2, '0');
                            command.CommandText = command.CommandText + "'";
                        }
                        if (ToBirthDate.Checked == true)
                        {
                            if (bNeedToAddAND == false)
                            {
                                command.CommandText = command.CommandText + " WHERE ";
                                bNeedToAddAND = true;
                            }
                            else
                            {
                                command.CommandText = command.CommandText + " AND ";
                            }
                            // To works as an inclusive upper bound, whether or not From is ticked.
                            command.CommandText = command.CommandText + " to_char(BIRTHDTE,'YYYY-MM-DD') <= '";
                            command.CommandText = command.CommandText + ToBirthDate.Value.Year.ToString() + "-";
                            command.CommandText = command.CommandText + ToBirthDate.Value.Month.ToString().PadLeft(2, '0') + "-";
                            command.CommandText = command.CommandText + ToBirthDate.Value.Day.ToString().PadLeft(2, '0') + "'";
                        }
                    }

					// Sorted by last name, then street and first name, so family members at the
					// same address end up next to each other.
					command.CommandText = command.CommandText + " ORDER BY LNAME,STREET,FNAME";

			

					Cursor.Current = Cursors.WaitCursor;
					myReader = command.ExecuteReader();
					
					// With no rows, the user may hand the same criteria over to the host's own
					// search.
					if (myReader.HasRows == true)
					{
						OracleString osLN;
						OracleString osFN;
						OracleDateTime odBD;
						OracleString osStreet;
						OracleString osCity;
						OracleNumber onHSCNum;
						OracleNumber onOldHSCNum;
						string strTemp;
						while ( myReader.Read() == true )
						{

							// The reader indexes follow the column order of the SELECT above: 0
							// LNAME, 1 FNAME, 2 BIRTHDTE, 3 STREET, 4 CITY, 5 HSCNUM, 6 OLDHSCNUM.
							osLN       = myReader.GetOracleString(0);
							osFN       = myReader.GetOracleString(1);
							odBD       = myReader.GetOracleDateTime(2);
							osStreet   = myReader.GetOracleString(3);
							osCity     = myReader.GetOracleString(4);
							onHSCNum   = myReader.GetOracleNumber(5);
							onOldHSCNum = myReader.GetOracleNumber(6);
							
							ListViewItem CurrentListViewItem = new ListViewItem(osLN.ToString().Trim(),0);
							CurrentListViewItem.SubItems.Add(osFN.ToString().Trim());
							if (odBD.IsNull == false)
							{
								// A birth date of 1990-03-05 is shown as "1990" and "MAR-05".
								CurrentListViewItem.SubItems.Add(odBD.Year.ToString());
								strTemp = GetMonthName(odBD.Month,(int)enumMonthFormat.MONTH_SHORT) + 
									"-" + odBD.Day.ToString().PadLeft(2,'0');
								CurrentListViewItem.SubItems.Add(strTemp);
							}
							else
							{
								// A null birth date still adds two empty sub-items, so the address
								// and history number keep indexes 4 and 5.
								CurrentListViewItem.SubItems.Add("");
								CurrentListViewItem.SubItems.Add("");
							}
							// Street and city are joined with ", " only when both are non-blank;
							// street "12 MAIN ST" with a blank city gives just "12 MAIN ST".
							if (osStreet.IsNull == false)
							{
								if (osStreet.ToString().Trim().Length > 0)
									strTemp = osStreet.ToString().Trim();
								else
									strTemp = "";
							}
							else
							{
								strTemp = "";
							}
							if (osCity.IsNull == false)
							{
								if (osCity.ToString().Trim().Length > 0)
								{
									if (strTemp.Length > 0)
									{
										strTemp = strTemp + ", ";
									}
									strTemp = strTemp + osCity.ToString().Trim();
								}
							}
							CurrentListViewItem.SubItems.Add(strTemp);
							// The number is padded to HSCNUM_SIZE, so 1234 shows as "00001234".
							strTemp = onHSCNum.ToString().Trim().PadLeft(HSCNUM_SIZE,'0');
					
							// A positive old history number adds a '*' marker, e.g. "00001234*",
							// which the selection handlers strip again.
							if ( (onOldHSCNum.IsNull == false) && ( onOldHSCNum.Value > 0 ) )
							{
								strTemp = strTemp + '*';
							}
							ListViewItem.ListViewSubItem subitem = CurrentListViewItem.SubItems.Add(strTemp);			

							// Without this, sub-items take the item's style and the blue ForeColor
							// below would not show.
							CurrentListViewItem.UseItemStyleForSubItems = false;
							if ( (onOldHSCNum.IsNull == false) && ( onOldHSCNum.Value > 0 ))
							{
								subitem.ForeColor = Color.Blue;
							}		                   
							ResultsList.Items.Add(CurrentListViewItem);
						}
						Cursor.Current = Cursors.Default;
						
					}
					else
					{
						Cursor.Current = Cursors.Default;
						// The reader is closed before the file write and the posted message, and
						// the form closes once the host has been told to search.
						if (MessageBox.Show("No matches found in KIDCOM - search Power Practice?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							// we need to do a Power Practice search instead
							if (myReader != null)
							{
								myReader.Close();
							}
							WriteCriteriaToFile();
                            SendMsgToPowerPractice(WM_DBNORESPONSE);
							Close();
						}
					}
				}
				catch (Exception ex)
				{
					DisplayError(ex);
				}
				finally
				{
					if ( myReader != null)
					{
						myReader.Close();
					}
				}
			}
		}


		private void DisplayError(string Error)
		{
			MessageBox.Show(Error,"", MessageBoxButtons.OK);
		}


		/// <summary>
		/// Mode 0 appends to the file, and any other value creates or overwrites it; WriteLine adds
		/// a line break after the text.
		/// </summary>
		private void ToInfoFile(string strString, string strFileName , int Mode)
		{
			// Add some text to the file.
	
            StreamWriter log;

            if (Mode == 0)
            {
                log = File.AppendText(strFileName);
            }
            else
            {
                log = File.CreateText(strFileName);
            }
            log.WriteLine(strString.ToCharArray());
			log.Flush() ;
			// Close the stream.
			
			log.Close() ;
		}

		/// <summary>
		/// Month must be 1 to 12 because it indexes the array at Month-1; any format other than
		/// MONTH_LONG returns the first three letters, e.g. 3 gives "MAR".
		/// </summary>
		public string GetMonthName(int Month, int MonthFormat) 
		{
			string [] strMonthName = { "JANUARY","FEBRUARY","MARCH","APRIL","MAY","JUNE",
										 "JULY","AUGUST","SEPTEMBER","OCTOBER","NOVEMBER","DECEMBER"};
			switch (MonthFormat) 
			{
				case (int)enumMonthFormat.MONTH_SHORT:
					return strMonthName[Month-1].Substring(0,3);	
				case (int)enumMonthFormat.MONTH_LONG:
					return strMonthName[Month-1];
				default:
					return strMonthName[Month-1].Substring(0,3);
			}

		}

		/// <summary>
		/// Posts Msg to the frend32class window if one exists, otherwise to a frendclass window;
		/// when neither exists, only an error box is shown.
		/// </summary>
		public void SendMsgToPowerPractice(uint Msg)
		{
			int intHandle;

			if ((intHandle = FindWindow(PPTPX_FREND32_CLASS, null)) == 0)
			{
				if ((intHandle = FindWindow(PPTPX_FREND_CLASS, null)) == 0)
				{
                    MessageBox.Show( "Power Practice is NOT running - cannot send message", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
                else
                {
                    PostMessage(intHandle, Msg, 0, 0);
                }
	
			}
            else
            {
                PostMessage(intHandle, Msg, 0, 0);
            }

			


		}

        /// <summary>
        /// Returns false only when an exception is caught; when no row matches, it returns true
        /// without writing the file or posting a message.
        /// </summary>
        private bool GetHSCPatient(string strHSCNUM)
        {
            OracleCommand command = myConnection.CreateCommand();
            OracleDataReader myReader = null;
            try
            {
                // The four to_char columns come after the table's own columns, so they are the
                // last fields of the record.
                command.CommandText = "SELECT " + strTableName + ".*, ";
                command.CommandText = command.CommandText + "to_char(" + strTableName + ".BIRTHDTE,'YYYYMMDD') as cbirthdate, ";
                command.CommandText = command.CommandText + "to_char(" + strTableName + ".GRNDOB,'YYYYMMDD') as cgrndob, ";
                command.CommandText = command.CommandText + "to_char(" + strTableName + ".IDOB,'YYYYMMDD') as cidob, ";
                command.CommandText = command.CommandText + "to_char(" + strTableName + ".LASTUPDT,'YYYYMMDD') as clastupdt ";                 
                command.CommandText = command.CommandText + "FROM " + strTableName + " WHERE HSCNUM = :hscnum";
                command.Parameters.Add(new OracleParameter("hscnum", strHSCNUM));

                myReader = command.ExecuteReader();
                DataTable dtSchema;
                DataRow dr;
                Type typ;
                string strColName;
                string strAltColName;
                int intSize;
                // The schema table has one row per result field in field order, so Rows[i]
                // describes field i.
                dtSchema = myReader.GetSchemaTable();
                if ( (myReader.HasRows == true) && (myReader.Read()== true) )
                {
                    string strHSCData;
                    strHSCData = string.Empty;
                    for (int i = 0; i < myReader.FieldCount; i++)
                    {
                        dr = dtSchema.Rows[i];
                        typ = (Type)dr["DataType"];
                        intSize = (int)dr["ColumnSize"];
                        strColName = (string)dr["ColumnName"];
                        strAltColName = myReader.GetName(i);

                        // Strings are padded with spaces to the reported ColumnSize and nulls
                        // become all spaces; "SMITH" in a size-30 column gives SMITH plus 25
                        // spaces.
                        if (typ == System.Type.GetType("System.String"))
                        {
                            OracleString oColData;
                            oColData = myReader.GetOracleString(i);
                            if (oColData.IsNull == true)
                            {
                                oColData = (OracleString)string.Empty;
                            }
                            strHSCData = strHSCData + oColData.ToString().PadRight(intSize,' ');

                        }
                        else if (typ == System.Type.GetType("System.Decimal"))
                        {
                            OracleNumber oColData;
                            oColData = myReader.GetOracleNumber(i);
                            // A field named PDFNUM, or the field at index 2, is always written as
                            // eight zeros; other numbers are zero-padded to 8, so 1234 becomes
                            // "00001234", and a null becomes eight zeros.
                            if (strColName == "PDFNUM" || strAltColName == "PDFNUM" || i == 2)
                            {
                                strHSCData = strHSCData + string.Empty.PadLeft(8, '0');
                            }
                            else
                            {
                                if (oColData.IsNull == false)
                                {
                                    strHSCData = strHSCData + oColData.ToString().PadLeft(8, '0');
                                }
                                else
                                {
                                    strHSCData = strHSCData + string.Empty.PadLeft(8, '0');
                                }
                            }
                        }
                        else if (typ == System.Type.GetType("System.DateTime"))
                        {
                            OracleDateTime oColData;
                            oColData = myReader.GetOracleDateTime(i);
                            if (oColData.IsNull == false)
                            {
                                // Native dates are written as YYYYMMDD and nulls as eight zeros,
                                // so every date takes exactly 8 characters; fields of any other
                                // type add nothing to the record.
                                strHSCData = strHSCData + oColData.Year.ToString() 
                                    + oColData.Month.ToString().PadLeft(2, '0')
                                    + oColData.Day.ToString().PadLeft(2, '0');
                            }
                            else
                            {
                                strHSCData = strHSCData + string.Empty.PadLeft(8, '0');
                            }
                        }
                      }
                    
                    // The file is written and closed before the message is posted, so the host can
                    // read it as soon as the message arrives.
                    WriteChosenPatientRecToFile(strHSCData);

                    SendMsgToPowerPractice(WM_PATSELECTED);
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
                return false;
            }
            finally
            {
                if (myReader != null)
                {
                    myReader.Close();
                }
            }
            return true;
        }


        private void WriteChosenPatientRecToFile(string strHSCData)
        {
            StreamWriter log;
            // CreateText overwrites any earlier skpats.txt, and the file holds one encrypted line.
            log = File.CreateText(INTERFACE_FILE);

            string encryptedString;
            encryptedString = Encript.encrypt(strHSCData, KEY_VALUE);
            log.WriteLine(encryptedString);
            log.Flush();

            // Close the stream.
            log.Close();

        }

        /// <summary>
        /// Layout: last name NUL-padded to 31, first name to 31, one sex character (F, M or space),
        /// history number zero-padded to 8 followed by a NUL, then, if ticked, the From date as
        /// year NUL month NUL day NUL.
        /// </summary>
        private void WriteCriteriaToFile()
        {
            string strHSCData;

            strHSCData = string.Empty;
            strHSCData = strHSCData + LastName.Text.Trim().PadRight(31, '\0');
            strHSCData = strHSCData + FirstName.Text.Trim().PadRight(31, '\0');
            if (Female.Checked == true)
            {
                strHSCData = strHSCData + "F";
            }
            else if (Male.Checked == true)
            {
                strHSCData = strHSCData + "M";
            }
            else
            {
                strHSCData = strHSCData + " ";
            }
            // An empty history number is written as "00000000".
            strHSCData = strHSCData + HistoryNumber.Text.Trim().PadLeft(HSCNUM_SIZE,'0') + '\0';
            
            if (FromBirthDate.Checked == true)
            {
                strHSCData = strHSCData + FromBirthDate.Value.Year.ToString() + '\0' +
                    FromBirthDate.Value.Month.ToString().PadLeft(2, '0') + '\0' +
                    FromBirthDate.Value.Day.ToString().PadLeft(2, '0') + '\0';

            }

            // Mode 1 overwrites the file, so it only ever holds the latest criteria.
            ToInfoFile(strHSCData, USERCRITERIA_FILE , 1);
        }

        /// <summary>
        /// MultiSelect is off, so the double-clicked row is the single selected item at index 0.
        /// </summary>
        private void ResultsList_DoubleClick(object sender, System.EventArgs e)
        {
            string strHSCNUM = ResultsList.SelectedItems[0].SubItems[5].Text.TrimEnd('*');
            GetHSCPatient(strHSCNUM);
            Close();
        }



        // ** Allow only numbers
        private void HistoryNum_OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyDown comes before KeyPress, so the flag is set in time; top-row digits, keypad
            // digits and Backspace pass, and any other key makes the KeyPress handler drop its
            // character.
            nonNumPressed = false;
            if ( e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9 )
				if ( e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9 )
					if( e.KeyCode != Keys.Back ) //backspace
						nonNumPressed = true;
		}
		private void HistoryNum_OnKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Keys such as the arrows or Delete raise no KeyPress, so they keep working even
			// though they set the flag.
			if (nonNumPressed)	
                e.Handled = true;
		}



    }
}
