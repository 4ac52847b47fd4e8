/*
 * Builds a fixed-size About dialog in code, with one label and an OK button. The label shows the
 * assembly's name and version. The OK button closes the dialog with DialogResult.OK, and Enter
 * does the same through AcceptButton.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
namespace DSTARAP
{
	/// <summary>
	/// Help > About: the program's name and version, read from the assembly.
	/// </summary>
	public class About : Form
	{
		public About()
		{
			AssemblyName assemblyname = typeof(About).Assembly.GetName();
			Label lbl_name = new Label();
			Button btn_ok = new Button();
			lbl_name.Text = assemblyname.Name + " " + assemblyname.Version.ToString();
			lbl_name.Location = new System.Drawing.Point(12, 12);
			lbl_name.Size = new System.Drawing.Size(236, 40);
			btn_ok.Text = "OK";
			btn_ok.DialogResult = DialogResult.OK;
			btn_ok.Location = new System.Drawing.Point(173, 60);
			Controls.Add(lbl_name);
			Controls.Add(btn_ok);
			AcceptButton = btn_ok;
			ClientSize = new System.Drawing.Size(260, 96);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "About";
		}
	}
}
