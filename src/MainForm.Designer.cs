namespace DSTARAP
{
	partial class MainForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.menu = new System.Windows.Forms.MenuStrip();
			this.fileFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.comPortPToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.lbl_empty1 = new System.Windows.Forms.Label();
			this.lbl_empty2 = new System.Windows.Forms.Label();
			this.lbl_empty3 = new System.Windows.Forms.Label();
			this.lbl_managementserveraddress = new System.Windows.Forms.Label();
			this.tb_managementserveraddress = new System.Windows.Forms.TextBox();
			this.lbl_gwcallsign = new System.Windows.Forms.Label();
			this.tb_gwcallsign = new System.Windows.Forms.TextBox();
			this.lbl_gwtype = new System.Windows.Forms.Label();
			this.panel_gwtype = new System.Windows.Forms.Panel();
			this.rb_gw_global = new System.Windows.Forms.RadioButton();
			this.rb_gw_jp = new System.Windows.Forms.RadioButton();
			this.lbl_allowedcallsign = new System.Windows.Forms.Label();
			this.panel_allowedcallsign = new System.Windows.Forms.Panel();
			this.rb_allowedcallsign_enabled = new System.Windows.Forms.RadioButton();
			this.rb_allowedcallsign_disabled = new System.Windows.Forms.RadioButton();
			this.lbl_allowedcallsignlist = new System.Windows.Forms.Label();
			this.lb_allowedcallsign = new System.Windows.Forms.ListBox();
			this.btn_apply = new System.Windows.Forms.Button();
			this.tb_allowedcallsign = new System.Windows.Forms.TextBox();
			this.btn_add = new System.Windows.Forms.Button();
			this.btn_del = new System.Windows.Forms.Button();
			this.lbl_stop = new System.Windows.Forms.Label();
			this.lbl_start = new System.Windows.Forms.Label();
			this.lbl_status = new System.Windows.Forms.Label();
			this.menu.SuspendLayout();
			this.panel_gwtype.SuspendLayout();
			this.panel_allowedcallsign.SuspendLayout();
			this.SuspendLayout();
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileFToolStripMenuItem,
            this.settingsSToolStripMenuItem,
            this.helpHToolStripMenuItem});
			resources.ApplyResources(this.menu, "menu");
			this.menu.Name = "menu";
			// 
			// fileFToolStripMenuItem
			// 
			this.fileFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitEToolStripMenuItem});
			this.fileFToolStripMenuItem.Name = "fileFToolStripMenuItem";
			resources.ApplyResources(this.fileFToolStripMenuItem, "fileFToolStripMenuItem");
			// 
			// exitEToolStripMenuItem
			// 
			this.exitEToolStripMenuItem.Name = "exitEToolStripMenuItem";
			resources.ApplyResources(this.exitEToolStripMenuItem, "exitEToolStripMenuItem");
			this.exitEToolStripMenuItem.Click += new System.EventHandler(this.exitEToolStripMenuItem_Click);
			// 
			// settingsSToolStripMenuItem
			// 
			this.settingsSToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.comPortPToolStripMenuItem});
			this.settingsSToolStripMenuItem.Name = "settingsSToolStripMenuItem";
			resources.ApplyResources(this.settingsSToolStripMenuItem, "settingsSToolStripMenuItem");
			// 
			// comPortPToolStripMenuItem
			// 
			this.comPortPToolStripMenuItem.Name = "comPortPToolStripMenuItem";
			resources.ApplyResources(this.comPortPToolStripMenuItem, "comPortPToolStripMenuItem");
			this.comPortPToolStripMenuItem.Click += new System.EventHandler(this.comPortPToolStripMenuItem_Click);
			// 
			// helpHToolStripMenuItem
			// 
			this.helpHToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutAToolStripMenuItem});
			this.helpHToolStripMenuItem.Name = "helpHToolStripMenuItem";
			resources.ApplyResources(this.helpHToolStripMenuItem, "helpHToolStripMenuItem");
			// 
			// aboutAToolStripMenuItem
			// 
			this.aboutAToolStripMenuItem.Name = "aboutAToolStripMenuItem";
			resources.ApplyResources(this.aboutAToolStripMenuItem, "aboutAToolStripMenuItem");
			this.aboutAToolStripMenuItem.Click += new System.EventHandler(this.aboutAToolStripMenuItem_Click);
			// 
			// lbl_empty1
			// 
			this.lbl_empty1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
			resources.ApplyResources(this.lbl_empty1, "lbl_empty1");
			this.lbl_empty1.Name = "lbl_empty1";
			// 
			// lbl_empty2
			// 
			this.lbl_empty2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
			resources.ApplyResources(this.lbl_empty2, "lbl_empty2");
			this.lbl_empty2.Name = "lbl_empty2";
			// 
			// lbl_empty3
			// 
			this.lbl_empty3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
			resources.ApplyResources(this.lbl_empty3, "lbl_empty3");
			this.lbl_empty3.Name = "lbl_empty3";
			// 
			// lbl_managementserveraddress
			// 
			resources.ApplyResources(this.lbl_managementserveraddress, "lbl_managementserveraddress");
			this.lbl_managementserveraddress.ForeColor = System.Drawing.Color.Black;
			this.lbl_managementserveraddress.Name = "lbl_managementserveraddress";
			// 
			// tb_managementserveraddress
			// 
			resources.ApplyResources(this.tb_managementserveraddress, "tb_managementserveraddress");
			this.tb_managementserveraddress.Name = "tb_managementserveraddress";
			this.tb_managementserveraddress.TextChanged += new System.EventHandler(this.tb_managementserveraddress_TextChanged);
			// 
			// lbl_gwcallsign
			// 
			resources.ApplyResources(this.lbl_gwcallsign, "lbl_gwcallsign");
			this.lbl_gwcallsign.ForeColor = System.Drawing.Color.Black;
			this.lbl_gwcallsign.Name = "lbl_gwcallsign";
			// 
			// tb_gwcallsign
			// 
			resources.ApplyResources(this.tb_gwcallsign, "tb_gwcallsign");
			this.tb_gwcallsign.Name = "tb_gwcallsign";
			this.tb_gwcallsign.TextChanged += new System.EventHandler(this.tb_gwcallsign_TextChanged);
			// 
			// lbl_gwtype
			// 
			resources.ApplyResources(this.lbl_gwtype, "lbl_gwtype");
			this.lbl_gwtype.ForeColor = System.Drawing.Color.Black;
			this.lbl_gwtype.Name = "lbl_gwtype";
			// 
			// panel_gwtype
			// 
			this.panel_gwtype.Controls.Add(this.rb_gw_global);
			this.panel_gwtype.Controls.Add(this.rb_gw_jp);
			resources.ApplyResources(this.panel_gwtype, "panel_gwtype");
			this.panel_gwtype.Name = "panel_gwtype";
			// 
			// rb_gw_global
			// 
			this.rb_gw_global.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.rb_gw_global, "rb_gw_global");
			this.rb_gw_global.Name = "rb_gw_global";
			this.rb_gw_global.UseVisualStyleBackColor = true;
			this.rb_gw_global.CheckedChanged += new System.EventHandler(this.rb_gw_global_CheckedChanged);
			// 
			// rb_gw_jp
			// 
			this.rb_gw_jp.Checked = true;
			this.rb_gw_jp.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.rb_gw_jp, "rb_gw_jp");
			this.rb_gw_jp.Name = "rb_gw_jp";
			this.rb_gw_jp.TabStop = true;
			this.rb_gw_jp.UseVisualStyleBackColor = true;
			this.rb_gw_jp.CheckedChanged += new System.EventHandler(this.rb_gw_jp_CheckedChanged);
			// 
			// lbl_allowedcallsign
			// 
			resources.ApplyResources(this.lbl_allowedcallsign, "lbl_allowedcallsign");
			this.lbl_allowedcallsign.ForeColor = System.Drawing.Color.Black;
			this.lbl_allowedcallsign.Name = "lbl_allowedcallsign";
			// 
			// panel_allowedcallsign
			// 
			this.panel_allowedcallsign.Controls.Add(this.rb_allowedcallsign_enabled);
			this.panel_allowedcallsign.Controls.Add(this.rb_allowedcallsign_disabled);
			resources.ApplyResources(this.panel_allowedcallsign, "panel_allowedcallsign");
			this.panel_allowedcallsign.Name = "panel_allowedcallsign";
			// 
			// rb_allowedcallsign_enabled
			// 
			this.rb_allowedcallsign_enabled.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.rb_allowedcallsign_enabled, "rb_allowedcallsign_enabled");
			this.rb_allowedcallsign_enabled.Name = "rb_allowedcallsign_enabled";
			this.rb_allowedcallsign_enabled.UseVisualStyleBackColor = true;
			this.rb_allowedcallsign_enabled.CheckedChanged += new System.EventHandler(this.rb_allowedcallsign_enabled_CheckedChanged);
			// 
			// rb_allowedcallsign_disabled
			// 
			this.rb_allowedcallsign_disabled.Checked = true;
			this.rb_allowedcallsign_disabled.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.rb_allowedcallsign_disabled, "rb_allowedcallsign_disabled");
			this.rb_allowedcallsign_disabled.Name = "rb_allowedcallsign_disabled";
			this.rb_allowedcallsign_disabled.TabStop = true;
			this.rb_allowedcallsign_disabled.UseVisualStyleBackColor = true;
			this.rb_allowedcallsign_disabled.CheckedChanged += new System.EventHandler(this.rb_allowedcallsign_disabled_CheckedChanged);
			// 
			// lbl_allowedcallsignlist
			// 
			resources.ApplyResources(this.lbl_allowedcallsignlist, "lbl_allowedcallsignlist");
			this.lbl_allowedcallsignlist.ForeColor = System.Drawing.Color.Black;
			this.lbl_allowedcallsignlist.Name = "lbl_allowedcallsignlist";
			// 
			// lb_allowedcallsign
			// 
			this.lb_allowedcallsign.ForeColor = System.Drawing.Color.Black;
			this.lb_allowedcallsign.FormattingEnabled = true;
			resources.ApplyResources(this.lb_allowedcallsign, "lb_allowedcallsign");
			this.lb_allowedcallsign.Name = "lb_allowedcallsign";
			this.lb_allowedcallsign.SelectedIndexChanged += new System.EventHandler(this.lb_allowedcallsign_SelectedIndexChanged);
			// 
			// btn_apply
			// 
			this.btn_apply.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.btn_apply, "btn_apply");
			this.btn_apply.Name = "btn_apply";
			this.btn_apply.UseVisualStyleBackColor = true;
			this.btn_apply.Click += new System.EventHandler(this.btn_apply_Click);
			// 
			// tb_allowedcallsign
			// 
			resources.ApplyResources(this.tb_allowedcallsign, "tb_allowedcallsign");
			this.tb_allowedcallsign.Name = "tb_allowedcallsign";
			// 
			// btn_add
			// 
			this.btn_add.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.btn_add, "btn_add");
			this.btn_add.Name = "btn_add";
			this.btn_add.UseVisualStyleBackColor = true;
			this.btn_add.Click += new System.EventHandler(this.btn_add_Click);
			// 
			// btn_del
			// 
			this.btn_del.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.btn_del, "btn_del");
			this.btn_del.Name = "btn_del";
			this.btn_del.UseVisualStyleBackColor = true;
			this.btn_del.Click += new System.EventHandler(this.btn_del_Click);
			// 
			// lbl_stop
			// 
			this.lbl_stop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
			this.lbl_stop.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(122)))), ((int)(((byte)(5)))));
			this.lbl_stop.Image = global::DSTARAP.Properties.Resources.stop_enable;
			resources.ApplyResources(this.lbl_stop, "lbl_stop");
			this.lbl_stop.Name = "lbl_stop";
			this.lbl_stop.Click += new System.EventHandler(this.lbl_stop_Click);
			// 
			// lbl_start
			// 
			this.lbl_start.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
			this.lbl_start.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(122)))), ((int)(((byte)(5)))));
			this.lbl_start.Image = global::DSTARAP.Properties.Resources.start_enable;
			resources.ApplyResources(this.lbl_start, "lbl_start");
			this.lbl_start.Name = "lbl_start";
			this.lbl_start.Click += new System.EventHandler(this.lbl_start_Click);
			// 
			// lbl_status
			// 
			resources.ApplyResources(this.lbl_status, "lbl_status");
			this.lbl_status.Name = "lbl_status";
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(241)))));
			this.Controls.Add(this.lbl_status);
			this.Controls.Add(this.btn_del);
			this.Controls.Add(this.btn_add);
			this.Controls.Add(this.tb_allowedcallsign);
			this.Controls.Add(this.btn_apply);
			this.Controls.Add(this.lb_allowedcallsign);
			this.Controls.Add(this.lbl_allowedcallsignlist);
			this.Controls.Add(this.panel_allowedcallsign);
			this.Controls.Add(this.lbl_allowedcallsign);
			this.Controls.Add(this.panel_gwtype);
			this.Controls.Add(this.lbl_gwtype);
			this.Controls.Add(this.tb_gwcallsign);
			this.Controls.Add(this.lbl_gwcallsign);
			this.Controls.Add(this.tb_managementserveraddress);
			this.Controls.Add(this.lbl_managementserveraddress);
			this.Controls.Add(this.lbl_empty3);
			this.Controls.Add(this.lbl_empty2);
			this.Controls.Add(this.lbl_stop);
			this.Controls.Add(this.lbl_start);
			this.Controls.Add(this.lbl_empty1);
			this.Controls.Add(this.menu);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.menu;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.menu.ResumeLayout(false);
			this.menu.PerformLayout();
			this.panel_gwtype.ResumeLayout(false);
			this.panel_allowedcallsign.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		private System.Windows.Forms.MenuStrip menu;
		private System.Windows.Forms.ToolStripMenuItem fileFToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpHToolStripMenuItem;
		private System.Windows.Forms.Label lbl_empty1;
		private System.Windows.Forms.Label lbl_start;
		private System.Windows.Forms.Label lbl_stop;
		private System.Windows.Forms.Label lbl_empty2;
		private System.Windows.Forms.Label lbl_empty3;
		private System.Windows.Forms.Label lbl_managementserveraddress;
		private System.Windows.Forms.TextBox tb_managementserveraddress;
		private System.Windows.Forms.ToolStripMenuItem exitEToolStripMenuItem;
		private System.Windows.Forms.Label lbl_gwcallsign;
		private System.Windows.Forms.TextBox tb_gwcallsign;
		private System.Windows.Forms.Label lbl_gwtype;
		private System.Windows.Forms.Panel panel_gwtype;
		private System.Windows.Forms.RadioButton rb_gw_global;
		private System.Windows.Forms.RadioButton rb_gw_jp;
		private System.Windows.Forms.Label lbl_allowedcallsign;
		private System.Windows.Forms.Panel panel_allowedcallsign;
		private System.Windows.Forms.RadioButton rb_allowedcallsign_enabled;
		private System.Windows.Forms.RadioButton rb_allowedcallsign_disabled;
		private System.Windows.Forms.Label lbl_allowedcallsignlist;
		private System.Windows.Forms.ListBox lb_allowedcallsign;
		private System.Windows.Forms.Button btn_apply;
		private System.Windows.Forms.TextBox tb_allowedcallsign;
		private System.Windows.Forms.Button btn_add;
		private System.Windows.Forms.Button btn_del;
		private System.Windows.Forms.ToolStripMenuItem aboutAToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem settingsSToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem comPortPToolStripMenuItem;
		private System.Windows.Forms.Label lbl_status;
	}
}
