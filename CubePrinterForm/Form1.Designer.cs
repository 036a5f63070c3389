namespace CubePrinterForm
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.PrintButton = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.adhocButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.absButton = new System.Windows.Forms.RadioButton();
            this.plaButton = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cube2Button = new System.Windows.Forms.RadioButton();
            this.cubeButton = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.LabelEdit = true;
            this.listView1.LargeImageList = this.imageList1;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(435, 144);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "PrintLarge-no-text-2.png");
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(33, 19);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(162, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // PrintButton
            // 
            this.PrintButton.Location = new System.Drawing.Point(176, 61);
            this.PrintButton.Name = "PrintButton";
            this.PrintButton.Size = new System.Drawing.Size(75, 23);
            this.PrintButton.TabIndex = 2;
            this.PrintButton.Text = "Print";
            this.PrintButton.UseVisualStyleBackColor = true;
            this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(240, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Not Connected         ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(39, 282);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(337, 18);
            this.label2.TabIndex = 4;
            this.label2.Text = "Connect to Cube ad hoc network or Save to disk?";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(39, 353);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(125, 56);
            this.label3.TabIndex = 5;
            this.label3.Text = "Be sure to connect PC to wireless cube before clicking on Ad hoc";
            // 
            // adhocButton
            // 
            this.adhocButton.Location = new System.Drawing.Point(42, 314);
            this.adhocButton.Name = "adhocButton";
            this.adhocButton.Size = new System.Drawing.Size(100, 23);
            this.adhocButton.TabIndex = 6;
            this.adhocButton.Text = "Ad hoc Connect";
            this.adhocButton.UseVisualStyleBackColor = true;
            this.adhocButton.Click += new System.EventHandler(this.adhocButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(233, 314);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(98, 23);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Save Cube File";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // absButton
            // 
            this.absButton.AutoSize = true;
            this.absButton.Location = new System.Drawing.Point(320, 405);
            this.absButton.Name = "absButton";
            this.absButton.Size = new System.Drawing.Size(46, 17);
            this.absButton.TabIndex = 11;
            this.absButton.TabStop = true;
            this.absButton.Text = "ABS";
            this.absButton.UseVisualStyleBackColor = true;
            this.absButton.CheckedChanged += new System.EventHandler(this.absButton_CheckedChanged);
            // 
            // plaButton
            // 
            this.plaButton.AutoSize = true;
            this.plaButton.Location = new System.Drawing.Point(321, 381);
            this.plaButton.Name = "plaButton";
            this.plaButton.Size = new System.Drawing.Size(45, 17);
            this.plaButton.TabIndex = 10;
            this.plaButton.TabStop = true;
            this.plaButton.Text = "PLA";
            this.plaButton.UseVisualStyleBackColor = true;
            this.plaButton.CheckedChanged += new System.EventHandler(this.plaButton_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Location = new System.Drawing.Point(311, 359);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(78, 75);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Material";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cube2Button);
            this.groupBox1.Controls.Add(this.cubeButton);
            this.groupBox1.Location = new System.Drawing.Point(192, 359);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(113, 75);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Cube Model";
            // 
            // cube2Button
            // 
            this.cube2Button.AutoSize = true;
            this.cube2Button.Font = new System.Drawing.Font("Arial Narrow", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cube2Button.Location = new System.Drawing.Point(9, 21);
            this.cube2Button.Name = "cube2Button";
            this.cube2Button.Size = new System.Drawing.Size(82, 19);
            this.cube2Button.TabIndex = 1;
            this.cube2Button.TabStop = true;
            this.cube2Button.Text = "2ⁿᵈ Gen Cube";
            this.cube2Button.UseVisualStyleBackColor = true;
            this.cube2Button.CheckedChanged += new System.EventHandler(this.cube2Button_CheckedChanged);
            // 
            // cubeButton
            // 
            this.cubeButton.AutoSize = true;
            this.cubeButton.Location = new System.Drawing.Point(9, 45);
            this.cubeButton.Name = "cubeButton";
            this.cubeButton.Size = new System.Drawing.Size(50, 17);
            this.cubeButton.TabIndex = 0;
            this.cubeButton.TabStop = true;
            this.cubeButton.Text = "Cube";
            this.cubeButton.UseVisualStyleBackColor = true;
            this.cubeButton.CheckedChanged += new System.EventHandler(this.cubeButton_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox3.Controls.Add(this.progressBar1);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.PrintButton);
            this.groupBox3.Location = new System.Drawing.Point(0, 162);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(435, 100);
            this.groupBox3.TabIndex = 12;
            this.groupBox3.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(436, 447);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.absButton);
            this.Controls.Add(this.plaButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.adhocButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Select Cube Printer";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button PrintButton;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button adhocButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.RadioButton absButton;
        private System.Windows.Forms.RadioButton plaButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton cube2Button;
        private System.Windows.Forms.RadioButton cubeButton;
        private System.Windows.Forms.GroupBox groupBox3;
    }
}
