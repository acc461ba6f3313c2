/*
 * Signs a user in against the dealer and security tables, then imports sales lines from a CSV or
 * Excel file into the database. Typing in the dealer, user and password boxes runs a chain of
 * lookups in which each step enables the next box, and the last step enables the Browse button
 * that puts a file path into label2. Save Configuration (button1) reads that file into the grid as
 * a preview and swaps the setup panel for the import panel. Import (button4) reads the same file
 * again, calls a stored procedure once per sold unit, and then exits. The dealer, user, protected
 * password and file path come from an INI file on load and are written back on close, and loading
 * them replays the sign-in chain.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Import_sales;
using Excel = Microsoft.Office.Interop.Excel;



namespace WindowsApplication3
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label PSID1;
        private System.Windows.Forms.Label USID1;
        private System.Windows.Forms.Label DID1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label id1;
        private System.Windows.Forms.Label id2;
        private System.Windows.Forms.Label id3;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label label2;

        public System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolTip toolTip1;

        private System.Windows.Forms.GroupBox import;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.GroupBox setup;
        private System.Windows.Forms.DataGridViewTextBoxColumn Dealer_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn Showroom_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn Emp_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn startdate;
        private System.Windows.Forms.DataGridViewTextBoxColumn Enddate;
        private System.Windows.Forms.DataGridViewTextBoxColumn Sales;
        private System.Windows.Forms.DataGridViewTextBoxColumn Invoice;
        /// <summary>
        /// The three lookup handlers share this field; each one replaces it with a new connection
        /// and closes that connection in its finally block.
        /// </summary>
        private SqlConnection con;
        /// <summary>
        /// Holds the reader of the latest lookup until the next lookup replaces it.
        /// </summary>
        private SqlDataReader reader;
        /// <summary>
        /// count holds the latest security-table row count from the textBox2 or textBox3 handler.
        /// extension is set by CSV() and later chooses the branch in button4_Click, so Import
        /// depends on Save Configuration having run first.
        /// </summary>
        private string count, extension;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
      
        /// <summary>
        /// Read when the form is constructed; if the "connect" entry is missing, the indexer
        /// returns null and construction fails.
        /// </summary>
        private string connect = ConfigurationManager.ConnectionStrings["connect"].ConnectionString;
        
        public Form1()
        {
           
            InitializeComponent();
        
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
       
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.PSID1 = new System.Windows.Forms.Label();
            this.USID1 = new System.Windows.Forms.Label();
            this.DID1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.id1 = new System.Windows.Forms.Label();
            this.id2 = new System.Windows.Forms.Label();
            this.id3 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.button3 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.import = new System.Windows.Forms.GroupBox();
            this.button4 = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Dealer_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Showroom_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Emp_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.startdate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Enddate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Sales = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Invoice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.setup = new System.Windows.Forms.GroupBox();
            this.import.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.setup.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(6, 370);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 35);
            this.button1.TabIndex = 0;
            this.button1.Text = "Save Configuration";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(141, 368);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 37);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(120, 40);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 2;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // textBox2
            // 
            this.textBox2.Enabled = false;
            this.textBox2.Location = new System.Drawing.Point(120, 96);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(100, 20);
            this.textBox2.TabIndex = 3;
            this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // textBox3
            // 
            this.textBox3.Enabled = false;
            this.textBox3.Location = new System.Drawing.Point(120, 144);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(100, 20);
            this.textBox3.TabIndex = 4;
            this.textBox3.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
            // 
            // comboBox1
            // 
            this.comboBox1.Enabled = false;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(120, 199);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 21);
            this.comboBox1.TabIndex = 5;
            this.comboBox1.Visible = false;
            // 
            // PSID1
            // 
            this.PSID1.AutoSize = true;
            this.PSID1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PSID1.Location = new System.Drawing.Point(1, 144);
            this.PSID1.Name = "PSID1";
            this.PSID1.Size = new System.Drawing.Size(96, 20);
            this.PSID1.TabIndex = 8;
            this.PSID1.Text = "Password :";
            // 
            // USID1
            // 
            this.USID1.AutoSize = true;
            this.USID1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.USID1.Location = new System.Drawing.Point(9, 94);
            this.USID1.Name = "USID1";
            this.USID1.Size = new System.Drawing.Size(108, 20);
            this.USID1.TabIndex = 7;
            this.USID1.Text = "User Name :";
            // 
            // DID1
            // 
            this.DID1.AutoSize = true;
            this.DID1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DID1.Location = new System.Drawing.Point(6, 38);
            this.DID1.Name = "DID1";
            this.DID1.Size = new System.Drawing.Size(96, 20);
            this.DID1.TabIndex = 6;
            this.DID1.Text = "Dealer ID :";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(5, 197);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(103, 20);
            this.label1.TabIndex = 9;
            this.label1.Text = "Showroom :";
            this.label1.Visible = false;
            // 
            // id1
            // 
            this.id1.AutoSize = true;
            this.id1.Location = new System.Drawing.Point(108, 73);
            this.id1.Name = "id1";
            this.id1.Size = new System.Drawing.Size(0, 13);
            this.id1.TabIndex = 10;
            // 
            // id2
            // 
            this.id2.AutoSize = true;
            this.id2.Location = new System.Drawing.Point(99, 131);
            this.id2.Name = "id2";
            this.id2.Size = new System.Drawing.Size(0, 13);
            this.id2.TabIndex = 11;
            // 
            // id3
            // 
            this.id3.AutoSize = true;
            this.id3.Location = new System.Drawing.Point(99, 174);
            this.id3.Name = "id3";
            this.id3.Size = new System.Drawing.Size(0, 13);
            this.id3.TabIndex = 13;
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.Personal;
            // 
            // button3
            // 
            this.button3.Enabled = false;
            this.button3.Location = new System.Drawing.Point(82, 339);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 2;
            this.button3.Text = "Browse ...";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 274);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 3;
            this.label2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label2_MouseMove);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(1, 241);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(142, 20);
            this.label3.TabIndex = 4;
            this.label3.Text = "File For Import : ";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Excel|*.xlsx|Excel97|*.xls|CSV|*.csv|All Fill|*.*";
            // 
            // import
            // 
            this.import.Controls.Add(this.button4);
            this.import.Controls.Add(this.dataGridView1);
            this.import.Location = new System.Drawing.Point(22, 12);
            this.import.Name = "import";
            this.import.Size = new System.Drawing.Size(762, 444);
            this.import.TabIndex = 15;
            this.import.TabStop = false;
            this.import.Text = "import";
            this.import.Visible = false;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(221, 393);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(100, 35);
            this.button4.TabIndex = 1;
            this.button4.Text = "Import";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Dealer_id,
            this.Showroom_id,
            this.Emp_id,
            this.startdate,
            this.Enddate,
            this.Sales,
            this.Invoice});
            this.dataGridView1.Location = new System.Drawing.Point(6, 25);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(742, 362);
            this.dataGridView1.TabIndex = 0;
            // 
            // Dealer_id
            // 
            this.Dealer_id.HeaderText = "Dealer_id";
            this.Dealer_id.Name = "Dealer_id";
            // 
            // Showroom_id
            // 
            this.Showroom_id.HeaderText = "Showroom_id";
            this.Showroom_id.Name = "Showroom_id";
            // 
            // Emp_id
            // 
            this.Emp_id.HeaderText = "Emp_id";
            this.Emp_id.Name = "Emp_id";
            // 
            // startdate
            // 
            this.startdate.HeaderText = "startdate";
            this.startdate.Name = "startdate";
            // 
            // Enddate
            // 
            this.Enddate.HeaderText = "Enddate";
            this.Enddate.Name = "Enddate";
            // 
            // Sales
            // 
            this.Sales.HeaderText = "Sales";
            this.Sales.Name = "Sales";
            // 
            // Invoice
            // 
            this.Invoice.HeaderText = "Invoice";
            this.Invoice.Name = "Invoice";
            // 
            // setup
            // 
            this.setup.Controls.Add(this.label2);
            this.setup.Controls.Add(this.id3);
            this.setup.Controls.Add(this.DID1);
            this.setup.Controls.Add(this.id2);
            this.setup.Controls.Add(this.label3);
            this.setup.Controls.Add(this.USID1);
            this.setup.Controls.Add(this.id1);
            this.setup.Controls.Add(this.label1);
            this.setup.Controls.Add(this.button1);
            this.setup.Controls.Add(this.button3);
            this.setup.Controls.Add(this.button2);
            this.setup.Controls.Add(this.textBox1);
            this.setup.Controls.Add(this.PSID1);
            this.setup.Controls.Add(this.textBox2);
            this.setup.Controls.Add(this.comboBox1);
            this.setup.Controls.Add(this.textBox3);
            this.setup.Location = new System.Drawing.Point(12, 12);
            this.setup.Name = "setup";
            this.setup.Size = new System.Drawing.Size(269, 444);
            this.setup.TabIndex = 16;
            this.setup.TabStop = false;
            this.setup.Text = "setup";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(793, 468);
            this.Controls.Add(this.setup);
            this.Controls.Add(this.import);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import RPU";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.import.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.setup.ResumeLayout(false);
            this.setup.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
  



         /// <summary>
         /// First step of the sign-in chain; it runs on every keystroke. An empty box skips the
         /// query and leaves id1 and textBox2 as they were.
         /// </summary>
         private void textBox1_TextChanged(object sender, System.EventArgs e)
         {
                if (textBox1.Text != "")
                {
                    string sql = " select dealer_name as name from dealer where dealer_id = @dealer_id";
                    con = new SqlConnection(connect);
                    SqlCommand cmdy = new SqlCommand(sql, con);
                    cmdy.Parameters.AddWithValue("@dealer_id", textBox1.Text);
                    try
                    {
                        con.Open();
                        reader = cmdy.ExecuteReader();
                        // Cleared before reading so that an unknown dealer leaves id1 empty, and
                        // the check below then disables textBox2.
                        id1.Text = "";
                        while (reader.Read())
                        {
                            
                            // The query aliases the column as "name"; the reader's indexer falls
                            // back to a case-insensitive match, so "Name" still finds it.
                            id1.Text = reader["Name"].ToString();
                        }
                        if (id1.Text != "")
                        {
                            textBox2.Enabled = true;
                            }
                        else
                        {
                            textBox2.Enabled = false;
                        }


                    }
                    catch (Exception ex)
                    {
                        // Any connection or query failure only shows this message; the enabled
                        // state of the boxes stays as it was.
                        MessageBox.Show("contact TaltaTor SQL ERROR.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
         }
        /// <summary>
        /// Second step: checks that the user exists for the dealer in textBox1. A zero count puts a
        /// message in id2 but does not disable textBox3 again.
        /// </summary>
        private void textBox2_TextChanged(object sender, System.EventArgs e)
        {

            if (textBox2.Text != "")
            {
                try
                {
                    string sql = "select count(*) as name from security  where dealer_id = @dealer_id and user_id = @user_id";
                                           con = new SqlConnection(connect);
                    SqlCommand cmdy = new SqlCommand(sql, con);
                    cmdy.Parameters.AddWithValue("@dealer_id", textBox1.Text);
                    cmdy.Parameters.AddWithValue("@user_id", textBox2.Text);
                    con.Open();
                    reader = cmdy.ExecuteReader();
                    while (reader.Read())
                    {
                        count = reader["Name"].ToString();
                    }
                    // count(*) always returns exactly one row, so count holds this query's result
                    // rather than a stale one.
                    if (count != "0")
                    {
                        // A single space in id2 is the marker textBox3_TextChanged checks to know
                        // the user step passed.
                        id2.Text = " ";
                        textBox3.Enabled = true;
                    }
                    else
                    {
                        id2.Text = "User ID does not exist";
                    }
                }   //END TRY
                catch (Exception ex)
                {
                    MessageBox.Show("SQL ERROR.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    con.Close();
                }
            }
        }
     /// <summary>
     /// Third step; unlike the first two, it also queries when the box is empty. Passing needs both
     /// a non-zero count and the user marker in id2. A later mismatch sets the message in id3 but
     /// leaves button3 as it was.
     /// </summary>
     private void textBox3_TextChanged(object sender, System.EventArgs e)
     {
     try
            {
                string sql = "select count(*) as name from security  where dealer_id = @dealer_id and user_id = @user_id and password = @password";
                con = new SqlConnection(connect);
                SqlCommand cmdy = new SqlCommand(sql, con);
                cmdy.Parameters.AddWithValue("@dealer_id", textBox1.Text);
                cmdy.Parameters.AddWithValue("@user_id", textBox2.Text);
                cmdy.Parameters.AddWithValue("@password", textBox3.Text);
                con.Open();
                reader = cmdy.ExecuteReader();
                while (reader.Read())
                {
                    count = reader["Name"].ToString();
                }
                if (count != "0")
                {
                    if (id2.Text == " ")
                    { 
                        id3.Text = "OK";
                        // Apart from the saved LOC value, Browse is the only way to put a file
                        // path into label2.
                        button3.Enabled = true;
                    
                    }


                }
                else
                {


                    id3.Text = "Password do not exist ";



                }
            }   //END TRY
            catch (Exception ex)
            {
                MessageBox.Show("SQL Error.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                con.Close();
            }

        }

        /// <summary>
        /// Setting each Text fires that box's TextChanged handler, so assigning dealer, then user,
        /// then password replays the sign-in chain in the order it needs; textBox2's handler reads
        /// textBox1.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            IniFile ini=new IniFile(@"C:\Program Files\importRallato\config.ini");
            textBox1.Text = ini.IniReadValue("Info", "Name");
            textBox2.Text=ini.IniReadValue("Info","UserName");
            try
            {
                // The password is saved protected for this user; none saved, or one saved unprotected, leaves the box empty.
                textBox3.Text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(ini.IniReadValue("Info", "Password")), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
            }
            // The close handler always saves an empty string under Showroom, so this reads back
            // that empty value.
            comboBox1.SelectedValue=ini.IniReadValue("Info","Showroom");
            // Restores the last import file path, so Save Configuration works without browsing
            // again.
            label2.Text=ini.IniReadValue("Info","LOC");
           
        }
        private void button3_Click(object sender, System.EventArgs e)
        {
            // Only a confirmed choice replaces the path; cancelling the dialog keeps the previous
            // one.
            if(openFileDialog1.ShowDialog()==DialogResult.OK)
            {
                label2.Text = openFileDialog1.FileName;
            }
            
        }

        private void label2_MouseMove(object sender, MouseEventArgs e)
        {
            
            // The label can hold a long path; the tooltip shows it in full while the pointer is
            // over it.
            toolTip1.SetToolTip(label2, label2.Text);

        }

        public void CSV(string path)
        {
               // Builds the preview grid from the file at path, parsing .csv here and handing
               // .xls/.xlsx to getexcel. The extension is compared case-sensitively, so ".CSV"
               // matches neither branch and nothing changes on screen.
               extension = System.IO.Path.GetExtension(path);
            try
            {
                if (extension == ".csv")
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
                    {
                        String line;
                        string[] words;
                        int j = 0;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Fields are split on commas with no quote handling: 0 showroom, 1
                            // employee (quotes are stripped below), 2 start date, 3 dollar total,
                            // 4 quantity.
                            words = line.Split(',');
                            DateTime date = Convert.ToDateTime(words[2]);
                            DateTime end = date.AddMinutes(10);
                            double dol = Convert.ToDouble(words[3]);
                            // ToInt16 rejects decimal text and values beyond 32767. The exception
                            // goes to the catch below, which keeps the rows already added and
                            // leaves the setup panel visible.
                            int qty = Convert.ToInt16(words[4]);
                            // Example: 100 dollars with quantity 4 gives 25 per row. Quantity 0
                            // yields infinity, or NaN for zero dollars, but the loop below then
                            // adds no rows.
                            double price = dol / qty;
                            string emp = words[1].Replace("\"", "");

                            // Adds one grid row per unit, each a 10-minute slot: with a 9:00
                            // start, rows run 9:00–9:10, 9:10–9:20, and so on.
                            for (int k = 0; k < qty; k++)
                            {
                                dataGridView1.Rows.Add();
                                // Indexing by k + j assumes the grid was empty before this call; j
                                // counts the rows added from earlier lines.
                                dataGridView1.Rows[k + j].Cells[0].Value = textBox1.Text;
                                dataGridView1.Rows[k + j].Cells[1].Value = words[0];
                                dataGridView1.Rows[k + j].Cells[2].Value = emp;
                                dataGridView1.Rows[k + j].Cells[3].Value = date.ToString();
                                dataGridView1.Rows[k + j].Cells[4].Value = end.ToString();
                                dataGridView1.Rows[k + j].Cells[5].Value = price.ToString();
                                // Invoice numbers restart at 1 on every line, unlike
                                // button4_Click, which numbers units across the whole file.
                                dataGridView1.Rows[k + j].Cells[6].Value = (k + 1).ToString();
                                date = date.AddMinutes(10);
                                end = end.AddMinutes(10);
                            }
                            j = j + qty;
                        }//END WHILE
                       
                        setup.Visible = false;
                        import.Visible = true;
                    }//END USING
                }//END IF
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message);
            }

            // This branch sits after the try, so exceptions from getexcel are not caught here.
            if (extension == ".xls" || extension == ".xlsx")
            {
                getexcel();
                setup.Visible = false;
                import.Visible = true;
            

            }

        }//END READ CSV      
        private void button1_Click(object sender, System.EventArgs e)
        {
            // An empty path does nothing; otherwise the file is previewed and the panels switch.
            if (label2.Text == "")
            {
            }
            else
            CSV(label2.Text);
        }

        
        private void getexcel()
        {
            // Reads the first worksheet's used range from row 2 on, treating row 1 as headers, and
            // adds one grid row per unit sold. Sheet columns: 1 showroom, 2 employee, 3 date, 4
            // dollar total, 5 quantity.
            Excel.Application excelapp;
            Excel.Workbook excelworkbook;
            Excel.Worksheet excelworksheet;
            Excel.Range excelrange;

            int j = 0;
            excelapp = new Excel.ApplicationClass();
            // The third argument opens the workbook read-only.
            excelworkbook = excelapp.Workbooks.Open(label2.Text, 0, true, 5, "", "", true, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true,1,0);
            excelworksheet = (Excel.Worksheet)excelworkbook.Worksheets.get_Item(1);
            excelrange = excelworksheet.UsedRange;
            try
            {
                //NEW ROWS//
                for (j = 2; j <= excelrange.Rows.Count; j++)
                {
                    // An empty cell's Value2 is null, which Convert.ToString turns into "", so
                    // rows with a blank first column are skipped.
                    if (Convert.ToString((excelrange.Cells[j, 1] as Excel.Range).Value2) != "")
                    {
                        // The start and end cells both get the sale date formatted by Excel's TEXT
                        // function as MM/DD/YY, with no time part.
                        string[] sales = { textBox1.Text,Convert.ToString((excelrange.Cells[j, 1] as Excel.Range).Value2) , Convert.ToString((excelrange.Cells[j, 2] as Excel.Range).Value2),
                                       excelapp.WorksheetFunction.Text((excelrange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY") ,excelapp.WorksheetFunction.Text((excelrange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY"),
                                       Convert.ToString((excelrange.Cells[j, 4] as Excel.Range).Value2),  Convert.ToString((excelrange.Cells[j, 5] as Excel.Range).Value2)};
                        double price = 0.0;
                        double dol = Convert.ToDouble((excelrange.Cells[j, 4] as Excel.Range).Value2);
                        int qty=Convert.ToInt16((excelrange.Cells[j,5] as Excel.Range).Value2);
                         // A zero quantity leaves price at 0, and the loop below then adds no
                         // rows.
                         if (qty == 0) { }
                          else { price = dol / qty; }  

                        for (int p = 1; p <= qty; p++)
                        {
                            // Overwrites the sheet's dollar total and quantity with the per-unit
                            // price and the unit number. Example: 90 dollars with quantity 3 gives
                            // three rows of 30, numbered 1, 2, 3.
                            sales[5] = price.ToString();
                            sales[6] = p.ToString();
                            dataGridView1.Rows.Add(sales);
                        }//END FOR P
                        
                    }//END IF
                }//END J
            }
            finally
            {
                // Runs on success or failure, so Excel is told to quit and its COM objects are
                // released either way.
                excelworkbook.Close(true, null, null);
                excelapp.Quit();
                releaseObject(excelworksheet);
                releaseObject(excelworkbook);
                releaseObject(excelapp);
            }
        }

//-------------------------------NEW XLS/XLSX--------------------------
            private void getexcel1()
            {
                // Same sheet layout and row filtering as getexcel, but each unit goes straight to
                // the database through UpdateData instead of into the grid.
                Excel.Application excelapp;
                Excel.Workbook excelworkbook;
                Excel.Worksheet excelworksheet;
                Excel.Range excelrange;
              

                int j = 0;
                excelapp = new Excel.ApplicationClass();
                excelworkbook = excelapp.Workbooks.Open(label2.Text, 0, true, 5, "", "", true, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);
                excelworksheet = (Excel.Worksheet)excelworkbook.Worksheets.get_Item(1);
                excelrange = excelworksheet.UsedRange;
             
              try
              {
                //NEW ROWS//
                for (j = 2; j <= excelrange.Rows.Count; j++)
                {
                    if (Convert.ToString((excelrange.Cells[j, 1] as Excel.Range).Value2) != "")
                    {
                        string[] sales = { textBox1.Text,Convert.ToString((excelrange.Cells[j, 1] as Excel.Range).Value2) , Convert.ToString((excelrange.Cells[j, 2] as Excel.Range).Value2),
                                       excelapp.WorksheetFunction.Text((excelrange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY") ,excelapp.WorksheetFunction.Text((excelrange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY"),
                                       Convert.ToString((excelrange.Cells[j, 4] as Excel.Range).Value2),  Convert.ToString((excelrange.Cells[j, 5] as Excel.Range).Value2)};
                        double price = 0.0;
                        double dol = Convert.ToDouble((excelrange.Cells[j, 4] as Excel.Range).Value2);
                        int qty = Convert.ToInt16((excelrange.Cells[j, 5] as Excel.Range).Value2);
                        // TEXT with MM/DD/YY drops the time, so parsing with the invariant culture
                        // gives midnight of the sale date.
                        DateTime opp_start = Convert.ToDateTime(excelapp.WorksheetFunction.Text((excelrange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY"), System.Globalization.CultureInfo.InvariantCulture);
                        DateTime opp_end = opp_start.AddMinutes(5);
                      
                        if (qty == 0) { }
                        else { price = dol / qty; }

                        for (int p = 1; p <= qty; p++)
                        {
                            sales[5] = price.ToString();
                            sales[6] = p.ToString();
                           
                            // Passes the computed times, formatted in the current culture, instead
                            // of the date-only text in sales[3] and sales[4].
                            UpdateData(sales[0], sales[1], sales[2],opp_start.ToString(), opp_end.ToString(), sales[5], sales[6]);
                            // Each unit gets a 5-minute slot followed by a 5-minute gap:
                            // 0:00–0:05, 0:10–0:15, 0:20–0:25.
                            opp_start = opp_end.AddMinutes(5);
                            opp_end = opp_start.AddMinutes(5);
                            
                        }//END FOR P

                    }//END IF
                }//END J
              }
              finally
              {
                excelworkbook.Close(true, null, null);
                excelapp.Quit();
                releaseObject(excelworksheet);
                releaseObject(excelworkbook);
                releaseObject(excelapp);
              }
        
        }
        private void releaseObject(object obj)
        {
            try
            {
                // Drops the COM reference behind an Excel object. A failure is shown in a message
                // box and not rethrown, and the finally block forces a garbage collection after
                // every call.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                MessageBox.Show("Unable to release the Object " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }

        private void button4_Click(object sender, System.EventArgs e)
        {
            // Import reads the source file again from label2 rather than the grid, so edits made
            // in the preview are not sent.
            if (extension == ".csv")
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(label2.Text))
                    {
                        String line;
                        string[] words;
                        int j = 0;
                        while ((line = sr.ReadLine()) != null)
                        {
                            words = line.Split(',');
                            DateTime date = Convert.ToDateTime(words[2]);
                            DateTime end = date.AddMinutes(10);
                            double dol = Convert.ToDouble(words[3]);
                            int qty = Convert.ToInt16(words[4]);
                            double price = dol / qty;
                            string emp = words[1].Replace("\"", "");

                            // Unit numbers run across the whole file: a first line with quantity 3
                            // gives 1, 2, 3, and a second line with quantity 2 gives 4, 5.
                            for (int k = 1; k <= qty; k++)
                            {
                                

                                UpdateData(textBox1.Text, words[0], emp, date.ToString(), end.ToString(), price.ToString(),(k + j).ToString());
                                date = date.AddMinutes(10);
                                end = end.AddMinutes(10);
                                   
                                
                            }
                            j = j + qty;
                        }//END WHILE
                       
                        setup.Visible = false;
                        import.Visible = true;
                    }//END USING
                }
                catch (Exception ex1)
                {
                    // A failure stops the import at the failing line; units already sent remain in
                    // the database.
                    MessageBox.Show(ex1.Message);
                }
            }

            if (extension == ".xls" || extension == ".xlsx")
            {
                getexcel1();


            }

              // Runs whether or not the import succeeded; exiting also raises FormClosed, which
              // saves the settings.
              Application.Exit();
           
        }
        
        //END IMPORT SALES
        private void UpdateData(string dealerid, string showroomid, string emp_id, string opp_start, string opp_end, string dollar_volume, string custid)
        {
            // Sends one unit per call over its own connection, with every value passed as text.
            SqlConnection cnn = new SqlConnection(connect);
            SqlCommand cmdy = new SqlCommand("Update_Opp_Auto", cnn);
            cmdy.CommandType = CommandType.StoredProcedure;

            cmdy.Parameters.Add("@dealer_id", SqlDbType.VarChar).Value = dealerid;
            cmdy.Parameters.Add("@showroom_id", SqlDbType.VarChar).Value = showroomid;
            cmdy.Parameters.Add("@emp_id", SqlDbType.VarChar).Value = emp_id;
            cmdy.Parameters.Add("@opp_start_datetime", SqlDbType.VarChar).Value = opp_start;
            cmdy.Parameters.Add("@opp_end_datetime", SqlDbType.VarChar).Value = opp_end;
            cmdy.Parameters.Add("@sale_amt", SqlDbType.VarChar).Value = dollar_volume;
            cmdy.Parameters.Add("@cust_id", SqlDbType.VarChar).Value = custid;
          

            // Opened before the try, so a failed open throws without reaching the close.
            cnn.Open();
            try
            {
                cmdy.ExecuteNonQuery();
            }
            finally
            {
                cnn.Close();
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Settings are saved only when a file path is set. The password is protected for the
            // current Windows user and stored as base64, which Form1_Load reverses.
            if (label2.Text == "")
            {
               ;
            }
            else
            {

           
            IniFile ini = new IniFile(@"C:\Program Files\importRallato\config.ini");
            string showid = "";
            ini.IniWriteValue("Info", "Name", textBox1.Text);
            ini.IniWriteValue("Info", "UserName", textBox2.Text);
            ini.IniWriteValue("Info", "Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(textBox3.Text), null, DataProtectionScope.CurrentUser)));
            // showid is never assigned anything else, so Showroom is always saved empty.
            ini.IniWriteValue("Info", "Showroom", showid);
            ini.IniWriteValue("Info", "LOC", label2.Text);
            }
        }

        private void button2_Click(object sender, System.EventArgs e)
        {
            // Like Import, exiting raises FormClosed and so runs its settings save.
            Application.Exit();
        }

     
     
    }
}
