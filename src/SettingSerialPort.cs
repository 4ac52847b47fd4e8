/*
 * A modal COM port picker. The constructor fills an editable combo box with the machine's serial
 * port names and shows the current setting. After the dialog closes, the caller reads the choice
 * with GetCOMPort. OK and Cancel end the dialog through their DialogResult, and Enter and Escape
 * map to them.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
namespace DSTARAP
{
	/// <summary>
	/// Settings > COM Port: lists the serial ports of this machine, and a port name may also be
	/// typed.
	/// </summary>
	public class SettingSerialPort : Form
	{
		/// <summary>
		/// Kept as a field, unlike the other controls, because GetCOMPort reads it after the
		/// constructor has finished.
		/// </summary>
		private ComboBox cb_comport = new ComboBox();
		public SettingSerialPort(string argcomport)
		{
			Label lbl_comport = new Label();
			Button btn_ok = new Button();
			Button btn_cancel = new Button();
			lbl_comport.Text = "COM port";
			lbl_comport.Location = new System.Drawing.Point(12, 15);
			lbl_comport.Size = new System.Drawing.Size(70, 20);
			cb_comport.Items.AddRange(SerialPort.GetPortNames());
			// Setting Text rather than SelectedItem keeps a saved port shown even when it is not
			// in the list now.
			cb_comport.Text = argcomport;
			cb_comport.Location = new System.Drawing.Point(88, 12);
			cb_comport.Size = new System.Drawing.Size(160, 21);
			btn_ok.Text = "OK";
			btn_ok.DialogResult = DialogResult.OK;
			btn_ok.Location = new System.Drawing.Point(92, 48);
			btn_cancel.Text = "Cancel";
			btn_cancel.DialogResult = DialogResult.Cancel;
			btn_cancel.Location = new System.Drawing.Point(173, 48);
			Controls.Add(lbl_comport);
			Controls.Add(cb_comport);
			Controls.Add(btn_ok);
			Controls.Add(btn_cancel);
			AcceptButton = btn_ok;
			CancelButton = btn_cancel;
			ClientSize = new System.Drawing.Size(260, 84);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "COM Port";
		}
		public string GetCOMPort()
		{
			// Surrounding spaces are dropped, so " COM3 " comes back as "COM3". An empty box gives
			// an empty string, which the dialog does not refuse.
			return cb_comport.Text.Trim();
		}
	}
}
