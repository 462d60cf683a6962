namespace GDF.Forms
{
    partial class Configuration
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.comboBox_resolutions = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox_fullScreen = new System.Windows.Forms.CheckBox();
            this.checkBox_lights = new System.Windows.Forms.CheckBox();
            this.checkBox_shadows = new System.Windows.Forms.CheckBox();
            this.comboBox_shadowQuality = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBox_antiAliasing = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_materialQuality = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.button_start = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox_resolutions
            // 
            this.comboBox_resolutions.FormattingEnabled = true;
            this.comboBox_resolutions.Location = new System.Drawing.Point(6, 48);
            this.comboBox_resolutions.Name = "comboBox_resolutions";
            this.comboBox_resolutions.Size = new System.Drawing.Size(146, 24);
            this.comboBox_resolutions.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Schermresolutie";
            // 
            // checkBox_fullScreen
            // 
            this.checkBox_fullScreen.AutoSize = true;
            this.checkBox_fullScreen.Location = new System.Drawing.Point(6, 78);
            this.checkBox_fullScreen.Name = "checkBox_fullScreen";
            this.checkBox_fullScreen.Size = new System.Drawing.Size(130, 21);
            this.checkBox_fullScreen.TabIndex = 2;
            this.checkBox_fullScreen.Text = "Volledig scherm";
            this.checkBox_fullScreen.UseVisualStyleBackColor = true;
            // 
            // checkBox_lights
            // 
            this.checkBox_lights.AutoSize = true;
            this.checkBox_lights.Location = new System.Drawing.Point(6, 28);
            this.checkBox_lights.Name = "checkBox_lights";
            this.checkBox_lights.Size = new System.Drawing.Size(111, 21);
            this.checkBox_lights.TabIndex = 3;
            this.checkBox_lights.Text = "Lichteffecten";
            this.checkBox_lights.UseVisualStyleBackColor = true;
            // 
            // checkBox_shadows
            // 
            this.checkBox_shadows.AutoSize = true;
            this.checkBox_shadows.Location = new System.Drawing.Point(6, 56);
            this.checkBox_shadows.Name = "checkBox_shadows";
            this.checkBox_shadows.Size = new System.Drawing.Size(103, 21);
            this.checkBox_shadows.TabIndex = 4;
            this.checkBox_shadows.Text = "Schaduwen";
            this.checkBox_shadows.UseVisualStyleBackColor = true;
            // 
            // comboBox_shadowQuality
            // 
            this.comboBox_shadowQuality.FormattingEnabled = true;
            this.comboBox_shadowQuality.Items.AddRange(new object[] {
            "Super",
            "Goed",
            "Gemiddeld",
            "Matig",
            "Slecht"});
            this.comboBox_shadowQuality.Location = new System.Drawing.Point(6, 111);
            this.comboBox_shadowQuality.Name = "comboBox_shadowQuality";
            this.comboBox_shadowQuality.Size = new System.Drawing.Size(146, 24);
            this.comboBox_shadowQuality.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(114, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "Schaduwkwaliteit";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 150);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(84, 17);
            this.label3.TabIndex = 8;
            this.label3.Text = "Anti aliasing";
            // 
            // comboBox_antiAliasing
            // 
            this.comboBox_antiAliasing.FormattingEnabled = true;
            this.comboBox_antiAliasing.Items.AddRange(new object[] {
            "Super",
            "Goed",
            "Gemiddeld",
            "Matig",
            "Slecht"});
            this.comboBox_antiAliasing.Location = new System.Drawing.Point(6, 170);
            this.comboBox_antiAliasing.Name = "comboBox_antiAliasing";
            this.comboBox_antiAliasing.Size = new System.Drawing.Size(146, 24);
            this.comboBox_antiAliasing.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 210);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(115, 17);
            this.label4.TabIndex = 10;
            this.label4.Text = "Materiaalkwaliteit";
            // 
            // comboBox_materialQuality
            // 
            this.comboBox_materialQuality.FormattingEnabled = true;
            this.comboBox_materialQuality.Items.AddRange(new object[] {
            "Super",
            "Goed",
            "Gemiddeld",
            "Matig",
            "Slecht"});
            this.comboBox_materialQuality.Location = new System.Drawing.Point(6, 230);
            this.comboBox_materialQuality.Name = "comboBox_materialQuality";
            this.comboBox_materialQuality.Size = new System.Drawing.Size(146, 24);
            this.comboBox_materialQuality.TabIndex = 9;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.comboBox_resolutions);
            this.groupBox1.Controls.Add(this.checkBox_fullScreen);
            this.groupBox1.Location = new System.Drawing.Point(41, 33);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(220, 282);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Beeld";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.checkBox_lights);
            this.groupBox2.Controls.Add(this.checkBox_shadows);
            this.groupBox2.Controls.Add(this.comboBox_materialQuality);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.comboBox_shadowQuality);
            this.groupBox2.Controls.Add(this.comboBox_antiAliasing);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Location = new System.Drawing.Point(299, 33);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(220, 282);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Kwaliteit";
            // 
            // button_start
            // 
            this.button_start.Location = new System.Drawing.Point(197, 346);
            this.button_start.Name = "button_start";
            this.button_start.Size = new System.Drawing.Size(168, 34);
            this.button_start.TabIndex = 13;
            this.button_start.Text = "Start";
            this.button_start.UseVisualStyleBackColor = true;
            this.button_start.Click += new System.EventHandler(this.buttonstart_Click);
            // 
            // Configuration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 415);
            this.Controls.Add(this.button_start);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "Configuration";
            this.Text = "Configuration";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBox_resolutions;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_fullScreen;
        private System.Windows.Forms.CheckBox checkBox_lights;
        private System.Windows.Forms.CheckBox checkBox_shadows;
        private System.Windows.Forms.ComboBox comboBox_shadowQuality;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBox_antiAliasing;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBox_materialQuality;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button_start;
    }
}
