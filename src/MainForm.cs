/*
 * Main window logic for editing, checking and saving gateway settings and for starting and
 * stopping the worker objects. The constructor loads defaults, then the saved settings, and fills
 * the controls. Edits turn the Apply button red. Apply validates the edits, copies them into
 * `settings` and writes them to disk. Start checks the saved settings, not the text boxes, then
 * sets `active` and creates the workers, each of which receives this form and reads settings and
 * its peer workers through the public getters. The Set…Active helpers marshal onto the UI thread,
 * so `SetActive` and `SetStatusLabelText` can be called from any thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
namespace DSTARAP
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Worker objects, all created together in StartThreads and handed out by the Get…
		/// accessors; they stay null until Start is first clicked.
		/// </summary>
		private ConnectTransceiver connecttransceiver;
		private FrameFromTransceiverManagement framefromtransceivermanagement;
		private DSTARNetwork dstarnetwork;
		private FrameFromNetworkManagement framefromnetworkmanagement;
		private GateWayDataManagement gatewaydatamanagement;
		private ServerInquiryManagement serverinquirymanagement;
		private TransceiverCallsignManagement transceivercallsignmanagement;
		/// <summary>
		/// Flag that other objects set and read through SetGWRegistNeed and GetGWRegistNeed; this
		/// form never reads it itself.
		/// </summary>
		private bool gwregistneed;
		/// <summary>
		/// True while running; only SetActive changes it, and the enabled state of the controls
		/// mirrors it.
		/// </summary>
		private bool active;
		/// <summary>
		/// Recomputed on every Start; false when the saved allowed list contains the exact entry
		/// "DONOTLOG".
		/// </summary>
		private bool sendlog;
		/// <summary>
		/// The persisted settings. ReadSettings replaces this whole object on success, so the
		/// defaults set in the constructor survive only when loading fails.
		/// </summary>
		private Settings settings = new Settings();
		//----------デリゲート----------
		private delegate void SetMenuItemActiveCallback(ToolStripMenuItem argmenuitem, bool argbool);
		/// <summary>
		/// Each delegate matches the signature of one Set… helper, so the helper can hand itself to
		/// Invoke with the same arguments when called off the UI thread.
		/// </summary>
		private delegate void SetButtonActiveCallback(Button argbutton, bool argbool);
		private delegate void SetRadioButtonActiveCallback(RadioButton argradiobutton, bool argbool);
		private delegate void SetLabelActiveCallback(Label arglabel, bool argbool);
		private delegate void SetTextBoxActiveCallback(TextBox argtextbox, bool argbool);
		private delegate void SetListBoxActiveCallback(ListBox arglistbox, bool argbool);
		private delegate void SetStatusLabelTextCallback(string argstr);
		//----------メソッド(コンストラクタ)----------
		public MainForm()
		{
			// Controls must exist before settings are copied into them.
			InitializeComponent();
			Application.ApplicationExit += new EventHandler(this.ApplicationExit);
			// Defaults are assigned first so that a missing or unreadable config file still leaves
			// usable values; ReadSettings then overwrites them all when it succeeds.
			settings.serveraddress = "trust.d-star.info";
			settings.mycallsign = "";
			settings.gwtype = 1;
			settings.comport = "";
			settings.checkcallsign = false;
			settings.allowedcallsign.Clear();
			ReadSettings();
			// Setting a radio button here can raise the CheckedChanged handlers, which turn Apply
			// red and overwrite the server address box. That is why the address box is filled
			// afterwards and Apply is reset to black at the end.
			if (settings.gwtype == 1)
			{
				rb_gw_jp.Checked = true;
			}
			else if (settings.gwtype == 2)
			{
				rb_gw_global.Checked = true;
			}
			else
			{
				// Any gwtype other than 1 or 2 falls back to the first type, the same default
				// Apply uses.
				rb_gw_jp.Checked = true;
			}
			// Stored values longer than the field limits (64 for the address, 8 for callsigns) are
			// not shown, and their boxes keep whatever the radio handlers put there.
			if (settings.serveraddress.Length <= 64)
			{
				tb_managementserveraddress.Text = settings.serveraddress;
			}
			if (settings.mycallsign.Length <= 8)
			{
				tb_gwcallsign.Text = settings.mycallsign;
			}
			if (settings.checkcallsign == true)
			{
				rb_allowedcallsign_enabled.Checked = true;
			}
			else
			{
				rb_allowedcallsign_enabled.Checked = false;
			}
			for (int i = 0; i < settings.allowedcallsign.Count; i++)
			{
				if (settings.allowedcallsign.ElementAt(i).Length <= 8)
				{
					lb_allowedcallsign.Items.Add(settings.allowedcallsign.ElementAt(i));
				}
			}
			// The allowed list is capped at 30 entries; Add is disabled at the cap here and in
			// every handler that changes the list.
			if (lb_allowedcallsign.Items.Count >= 30)
			{
				SetButtonActive(btn_add, false);
			}
			else 
			{
				SetButtonActive(btn_add, true);
			}
			SetLabelActive(lbl_start, true);
			SetLabelActive(lbl_stop, false);
			// Undo the red colour that the CheckedChanged handlers set while the constructor
			// loaded the controls.
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		}
		//----------イベントハンドラ----------
		private void lbl_start_Click(object sender, EventArgs e)
		{
			// Validation uses the saved `settings`, not the text boxes, so edits not yet applied
			// are ignored. The address check may do a blocking DNS lookup.
			if (CheckManagementServerAddress(settings.serveraddress) == false)
			{
				MessageBox.Show(Resources.Resources.MANAGEMENTSERVERADDRESS_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (CheckRepeaterCallsign(settings.mycallsign.ToUpper(), settings.gwtype) == false)
			{
				MessageBox.Show(Resources.Resources.GWCALLSIGN_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			sendlog = true;
			for (int i = 0; i < settings.allowedcallsign.Count; i++)
			{
				// SequenceEqual compares the two strings character by character, so only an exact
				// uppercase "DONOTLOG" matches. Entries are uppercased when added, and their eight
				// letters pass CheckCharacter.
				if (settings.allowedcallsign.ElementAt(i).SequenceEqual("DONOTLOG"))
				{
					sendlog = false;
				}
			}
			// Flags and locks the UI before the workers start, so they see `active` already true.
			if (active == false)
			{
				SetActive(true);
				StartThreads();
			}
		}
		/// <summary>
		/// Only clears `active` and restores the controls.
		/// </summary>
		private void lbl_stop_Click(object sender, EventArgs e)
		{
			if (active == true)
			{
				SetActive(false);
			}
		}
		private void tb_managementserveraddress_TextChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void tb_gwcallsign_TextChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void rb_gw_jp_CheckedChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
			// Choosing this gateway type fills in a fixed default server, while the other type
			// clears the box so the user must enter one.
			tb_managementserveraddress.Text = "trust.d-star.info";
		}
		private void rb_gw_global_CheckedChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
			tb_managementserveraddress.Text = "";
		}
		private void rb_allowedcallsign_disabled_CheckedChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void rb_allowedcallsign_enabled_CheckedChanged(object sender, EventArgs e)
		{
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void btn_add_Click(object sender, EventArgs e)
		{
			char[] allowedcallsignchars;
			byte[] allowedcallsignbytes = new byte[8];
			// The Add button is disabled at the cap, but the check is repeated here.
			if (lb_allowedcallsign.Items.Count >= 30)
			{
				return;
			}
			// Whitespace-only input is rejected before the character check, because CheckCharacter
			// accepts spaces.
			if (tb_allowedcallsign.Text.Trim().Length == 0)
			{
				MessageBox.Show(Resources.Resources.ALLOWEDCALLSIGN_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The text is uppercased before the check, so lowercase input is accepted.
			// CheckCharacter allows only A–Z, 0–9 and space.
			allowedcallsignchars = tb_allowedcallsign.Text.ToUpper().ToCharArray();
			if (CheckCharacter(allowedcallsignchars) == false)
			{
				MessageBox.Show(Resources.Resources.ALLOWEDCALLSIGN_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			for (int i = 0; i < allowedcallsignchars.Length; i++)
			{
				allowedcallsignbytes[i] = (byte)allowedcallsignchars[i];
			}
			for (int i = allowedcallsignchars.Length; i < 8; i++)
			{
				allowedcallsignbytes[i] = 0x20;
			}
			// FindStringExact ignores case, so an entry that is already listed is not added twice;
			// the box is cleared either way.
			if (lb_allowedcallsign.FindStringExact(tb_allowedcallsign.Text.ToUpper().Trim()) == -1)
			{
				lb_allowedcallsign.Items.Add(tb_allowedcallsign.Text.ToUpper().Trim());
			}
			if (lb_allowedcallsign.Items.Count >= 30)
			{
				SetButtonActive(btn_add, false);
			}
			else
			{
				SetButtonActive(btn_add, true);
			}
			tb_allowedcallsign.Text = "";
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void btn_del_Click(object sender, EventArgs e)
		{
			// FindString matches any item that starts with the text, while Items.Remove removes
			// only an item equal to it. A prefix match with no equal item removes nothing but
			// still clears the box.
			if (lb_allowedcallsign.FindString(tb_allowedcallsign.Text.ToUpper().Trim()) != -1)
			{
				lb_allowedcallsign.Items.Remove(tb_allowedcallsign.Text.ToUpper().Trim());
				tb_allowedcallsign.Text = "";
			}
			if (lb_allowedcallsign.Items.Count >= 30)
			{
				SetButtonActive(btn_add, false);
			}
			else
			{
				SetButtonActive(btn_add, true);
			}
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(255, 0, 0);
		}
		private void lb_allowedcallsign_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Selecting an entry copies it into the box, so Delete then targets that entry.
			tb_allowedcallsign.Text = lb_allowedcallsign.Text.Trim();
		}
		private void btn_apply_Click(object sender, EventArgs e)
		{
			int gwtype;
			string[] items;
			// Both checks run on the box contents before anything is copied, so a failed check
			// leaves `settings` untouched.
			if (CheckManagementServerAddress(tb_managementserveraddress.Text.Trim()) == false)
			{
				MessageBox.Show(Resources.Resources.MANAGEMENTSERVERADDRESS_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (rb_gw_jp.Checked == true)
			{
				gwtype = 1;
			}
			else if (rb_gw_global.Checked == true)
			{
				gwtype = 2;
			}
			else
			{
				// With neither button checked, the callsign is validated as the first type, but
				// settings.gwtype keeps its old value below.
				gwtype = 1;
			}
			if (CheckRepeaterCallsign(tb_gwcallsign.Text.ToUpper().Trim(), gwtype) == false)
			{
				MessageBox.Show(Resources.Resources.GWCALLSIGN_INCORRECT, "RS-MS3W", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			settings.serveraddress = tb_managementserveraddress.Text.Trim();
			settings.mycallsign = tb_gwcallsign.Text.ToUpper().Trim();
			if (rb_gw_jp.Checked == true)
			{
				settings.gwtype = 1;
			}
			else if (rb_gw_global.Checked == true)
			{
				settings.gwtype = 2;
			}
			if (rb_allowedcallsign_disabled.Checked == true)
			{
				settings.checkcallsign = false;
			}
			else if (rb_allowedcallsign_enabled.Checked == true)
			{
				settings.checkcallsign = true;
			}
			// The list box content replaces the saved list wholesale, keeping display order.
			items = lb_allowedcallsign.Items.Cast<string>().ToArray();
			settings.allowedcallsign.Clear();
			for (int i = 0; i < items.Length; i++)
			{
				settings.allowedcallsign.Add(items[i]);
			}
			SaveSettings();
			// Shows the stored, uppercased and trimmed form of the callsign.
			tb_gwcallsign.Text = settings.mycallsign;
			btn_apply.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		}
		//----------メソッド----------
		private void StartThreads()
		{
			// Every worker receives this form (except the callsign manager) and uses it to reach
			// settings and the other workers. All seven are built before any Run call, so a worker
			// that asks for a peer during Run gets an object rather than null.
			connecttransceiver = new ConnectTransceiver(this);
			framefromtransceivermanagement = new FrameFromTransceiverManagement(this);
			dstarnetwork = new DSTARNetwork(this);
			framefromnetworkmanagement = new FrameFromNetworkManagement(this);
			gatewaydatamanagement = new GateWayDataManagement(this);
			serverinquirymanagement = new ServerInquiryManagement(this);
			transceivercallsignmanagement = new TransceiverCallsignManagement();
			// Only these five are started here; the other two are only constructed.
			connecttransceiver.Run();
			framefromtransceivermanagement.Run();
			dstarnetwork.Run();
			framefromnetworkmanagement.Run();
			serverinquirymanagement.Run();
		}
		public bool GetActive()
		{
			return active;
		}
		public void SetActive(bool argactive)
		{
			// Repeating the current state does nothing, so Stop or exit when already idle has no
			// effect.
			if (argactive == active)
			{
				return;
			}
			if (argactive == true)
			{
				active = true;
				SetLabelActive(lbl_start, false);
				SetLabelActive(lbl_stop, true);
				SetMenuItemActive(comPortPToolStripMenuItem, false);
				SetTextBoxActive(tb_managementserveraddress, false);
				SetTextBoxActive(tb_gwcallsign, false);
				SetTextBoxActive(tb_allowedcallsign, false);
				SetRadioButtonActive(rb_gw_jp, false);
				SetRadioButtonActive(rb_gw_global, false);
				SetRadioButtonActive(rb_allowedcallsign_disabled, false);
				SetRadioButtonActive(rb_allowedcallsign_enabled, false);
				SetListBoxActive(lb_allowedcallsign, false);
				SetButtonActive(btn_add, false);
				SetButtonActive(btn_del, false);
				SetButtonActive(btn_apply, false);
			}
			else if (argactive == false)
			{
				active = false;
				SetLabelActive(lbl_start, true);
				SetLabelActive(lbl_stop, false);
				SetMenuItemActive(comPortPToolStripMenuItem, true);
				SetTextBoxActive(tb_managementserveraddress, true);
				SetTextBoxActive(tb_gwcallsign, true);
				SetTextBoxActive(tb_allowedcallsign, true);
				SetRadioButtonActive(rb_gw_jp, true);
				SetRadioButtonActive(rb_gw_global, true);
				SetRadioButtonActive(rb_allowedcallsign_disabled, true);
				SetRadioButtonActive(rb_allowedcallsign_enabled, true);
				SetListBoxActive(lb_allowedcallsign, true);
				// On stop, Add is re-enabled only while the list is under the 30-entry cap.
				if (lb_allowedcallsign.Items.Count >= 30)
				{
					SetButtonActive(btn_add, false);
				}
				else
				{
					SetButtonActive(btn_add, true);
				}
				SetButtonActive(btn_del, true);
				SetButtonActive(btn_apply, true);
			}
		}
		private void SetButtonActive(Button argbutton, bool argbool)
		{
			// InvokeRequired is true off the UI thread. The call is then re-sent through the
			// form's synchronous Invoke and the method runs again on the UI thread, where this
			// branch is skipped.
			if (argbutton.InvokeRequired == true)
			{
				SetButtonActiveCallback setbuttonactivecallback;
				setbuttonactivecallback = new SetButtonActiveCallback(SetButtonActive);
				Invoke(setbuttonactivecallback, new object[] { argbutton, argbool });
				return;
			}
			if (argbool == true)
			{
				argbutton.Enabled = true;
			}
			else
			{
				argbutton.Enabled = false;
			}
		}
		private void SetLabelActive(Label arglabel, bool argbool)
		{
			if (arglabel.InvokeRequired == true)
			{
				SetLabelActiveCallback setlabelactivecallback;
				setlabelactivecallback = new SetLabelActiveCallback(SetLabelActive);
				Invoke(setlabelactivecallback, new object[] { arglabel, argbool });
				return;
			}
			// Only lbl_start and lbl_stop change; their image and text colour switch between the
			// enabled and disabled looks. Any other label is left as it is.
			if (argbool == true)
			{
				if (arglabel == lbl_start)
				{
					arglabel.Image = Properties.Resources.start_enable;
					arglabel.ForeColor = System.Drawing.Color.FromArgb(243, 122, 5);
				}
				else if (arglabel == lbl_stop)
				{
					arglabel.Image = Properties.Resources.stop_enable;
					arglabel.ForeColor = System.Drawing.Color.FromArgb(243, 122, 5);
				}
			}
			else
			{
				if (arglabel == lbl_start)
				{
					arglabel.Image = Properties.Resources.start_disable;
					arglabel.ForeColor = System.Drawing.Color.FromArgb(134, 134, 134);
				}
				else if (arglabel == lbl_stop)
				{
					arglabel.Image = Properties.Resources.stop_disable;
					arglabel.ForeColor = System.Drawing.Color.FromArgb(134, 134, 134);
				}
			}
		}
		private void SetTextBoxActive(TextBox argtextbox, bool argbool)
		{
			if (argtextbox.InvokeRequired == true)
			{
				SetTextBoxActiveCallback settextboxactivecallback;
				settextboxactivecallback = new SetTextBoxActiveCallback(SetTextBoxActive);
				Invoke(settextboxactivecallback, new object[] { argtextbox, argbool });
				return;
			}
			if (argbool == true)
			{
				argtextbox.Enabled = true;
			}
			else
			{
				argtextbox.Enabled = false;
			}
		}
		private void SetRadioButtonActive(RadioButton argradiobutton, bool argbool)
		{
			if (argradiobutton.InvokeRequired == true)
			{
				SetRadioButtonActiveCallback setradiobuttonactivecallback;
				setradiobuttonactivecallback = new SetRadioButtonActiveCallback(SetRadioButtonActive);
				Invoke(setradiobuttonactivecallback, new object[] { argradiobutton, argbool });
				return;
			}
			if (argbool == true)
			{
				argradiobutton.Enabled = true;
			}
			else
			{
				argradiobutton.Enabled = false;
			}
		}
		private void SetListBoxActive(ListBox arglistbox, bool argbool)
		{
			if (arglistbox.InvokeRequired == true)
			{
				SetListBoxActiveCallback setlistboxactivecallback;
				setlistboxactivecallback = new SetListBoxActiveCallback(SetListBoxActive);
				Invoke(setlistboxactivecallback, new object[] { arglistbox, argbool });
				return;
			}
			if (argbool == true)
			{
				arglistbox.Enabled = true;
			}
			else
			{
				arglistbox.Enabled = false;
			}
		}
		private void SetMenuItemActive(ToolStripMenuItem argmenuitem, bool argbool)
		{
			ToolStrip toolstrip;
			// A ToolStripMenuItem is not a Control, so the thread check uses the ToolStrip that
			// currently hosts it. If the item has no current parent, the call changes nothing.
			toolstrip = argmenuitem.GetCurrentParent();
			if (toolstrip == null)
			{
				return;
			}
			if (toolstrip.InvokeRequired == true)
			{
				SetMenuItemActiveCallback setmenuitemactivecallback;
				setmenuitemactivecallback = new SetMenuItemActiveCallback(SetMenuItemActive);
				Invoke(setmenuitemactivecallback, new object[] { argmenuitem, argbool });
				return;
			}
			if (argbool == true)
			{
				argmenuitem.Enabled = true;
			}
			else
			{
				argmenuitem.Enabled = false;
			}
		}
		public void SetStatusLabelText(string argstr)
		{
			if (lbl_status.InvokeRequired == true)
			{
				SetStatusLabelTextCallback setstatuslabeltextcallback;
				setstatuslabeltextcallback = new SetStatusLabelTextCallback(SetStatusLabelText);
				Invoke(setstatuslabeltextcallback, new object[] { argstr });
				return;
			}
			lbl_status.Text = argstr;
		}
		public string GetNow()
		{
			// Local time with month and day but no year, e.g. 03/07 14:05:09.
			return DateTime.Now.ToString("MM/dd HH:mm:ss");
		}
		public ConnectTransceiver GetConnectTransceiver()
		{
			return connecttransceiver;
		}
		public FrameFromTransceiverManagement GetFrameFromTransceiverManagement()
		{
			return framefromtransceivermanagement;
		}
		public DSTARNetwork GetDSTARNetwork()
		{
			return dstarnetwork;
		}
		public FrameFromNetworkManagement GetFrameFromNetworkManagement()
		{
			return framefromnetworkmanagement;
		}
		public GateWayDataManagement GetGateWayDataManagement()
		{
			return gatewaydatamanagement;
		}
		public ServerInquiryManagement GetServerInquiryManagement()
		{
			return serverinquirymanagement;
		}
		public TransceiverCallsignManagement GetTransceiverCallsignManagement()
		{
			return transceivercallsignmanagement;
		}
		public string GetManagementServerAddress()
		{
			return settings.serveraddress;
		}
		public byte[] GetMyCallSign()
		{
			// Returns an 8-byte copy padded with spaces, so callers get a fixed width.
			return CallsignStringToByte(settings.mycallsign);
		}
		public int GetGWType()
		{
			return settings.gwtype;
		}
		public string GetCOMPort()
		{
			return settings.comport;
		}
		public bool GetCheckCallSign()
		{
			return settings.checkcallsign;
		}
		public int GetAllowedCallSignCount()
		{
			return settings.allowedcallsign.Count;
		}
		public byte[] GetAllowedCallSign(int argint)
		{
			// `argint` must be in 0..GetAllowedCallSignCount()-1; ElementAt throws outside that
			// range.
			return CallsignStringToByte(settings.allowedcallsign.ElementAt(argint));
		}
		public void SetGWRegistNeed(bool argbool)
		{
			gwregistneed = argbool;
		}
		public bool GetGWRegistNeed()
		{
			if (gwregistneed == true)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		public bool GetSendLog()
		{
			if (sendlog == true)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		public IPAddress[] StringToIPAddress(string argaddress)
		{
			IPAddress ipaddress;
			IPHostEntry iphostentry;
			IPAddress[] ipaddresses;
			try
			{
				// A literal address is used as is without a DNS lookup; otherwise the name is
				// resolved. A failed lookup or an empty result returns null, so callers must check
				// for null.
				ipaddress = IPAddress.Parse(argaddress);
				ipaddresses = new IPAddress[] { ipaddress };
			}
			catch (Exception)
			{
				try
				{
					iphostentry = Dns.GetHostEntry(argaddress);
					ipaddresses = iphostentry.AddressList;
					if (ipaddresses.Length == 0)
					{
						return null;
					}
				}
				catch (Exception)
				{
					return null;
				}
			}
			return ipaddresses;
		}
		private bool CheckManagementServerAddress(string argstr)
		{
			// An empty address is rejected. A dotted IPv4 form is checked first, and only if that
			// fails is the text treated as a host name that must resolve.
			if (argstr.Length == 0)
			{
				return false;
			}
			if ((CheckIPAddress(argstr) == false) && (CheckDomainAddress(argstr) == false))
			{
				return false;
			}
			return true;
		}
		private bool CheckRepeaterCallsign(string argstr, int arggwtype)
		{
			byte[] callsignbytes;
			// Requires exactly 8 characters; callers pass text already uppercased and trimmed, so
			// a trailing space cannot pad it.
			if (argstr.Length != 8)
			{
				return false;
			}
			if (CheckCharacter(argstr.ToCharArray()) == false)
			{
				return false;
			}
			callsignbytes = CallsignStringToByte(argstr.ToUpper());
			// Byte values are ASCII: the last character must be a letter A–Z (0x41–0x5A) other
			// than G (0x47) or S (0x53), and the seventh must be a space (0x20).
			if ((callsignbytes[7] < 0x41) || (callsignbytes[7] > 0x5A))
			{
				return false;
			}
			if (callsignbytes[7] == 0x47)
			{
				return false;
			}
			if (callsignbytes[7] == 0x53)
			{
				return false;
			}
			if (callsignbytes[6] != 0x20)
			{
				return false;
			}
			// These four blocks reject specific letter-and-digit patterns at the start: J P digit
			// Y letter letter; J R digit V or W, letter, space; J R 6 Y letter space; J Q 6 Y
			// letter letter.
			if ((callsignbytes[0] == 0x4A) && (callsignbytes[1] == 0x50) && (callsignbytes[2] >= 0x30) && (callsignbytes[2] <= 0x39) && (callsignbytes[3] == 0x59) && (callsignbytes[4] >= 0x41) && (callsignbytes[4] <= 0x5A) && (callsignbytes[5] >= 0x41) && (callsignbytes[5] <= 0x5A))
			{
				return false;
			}
			if ((callsignbytes[0] == 0x4A) && (callsignbytes[1] == 0x52) && (callsignbytes[2] >= 0x30) && (callsignbytes[2] <= 0x39))
			{
				if ((callsignbytes[3] == 0x56) || (callsignbytes[3] == 0x57))
				{
					if ((callsignbytes[4] >= 0x41) && (callsignbytes[4] <= 0x5A) && (callsignbytes[5] == 0x20))
					{
						return false;
					}
				}
			}
			if ((callsignbytes[0] == 0x4A) && (callsignbytes[1] == 0x52) && (callsignbytes[2] == 0x36) && (callsignbytes[3] == 0x59) && (callsignbytes[4] >= 0x41) && (callsignbytes[4] <= 0x5A) && (callsignbytes[5] == 0x20))
			{
				return false;
			}
			if ((callsignbytes[0] == 0x4A) && (callsignbytes[1] == 0x51) && (callsignbytes[2] == 0x36) && (callsignbytes[3] == 0x59) && (callsignbytes[4] >= 0x41) && (callsignbytes[4] <= 0x5A) && (callsignbytes[5] >= 0x41) && (callsignbytes[5] <= 0x5A))
			{
				return false;
			}
			// For type 1 the callsign must begin with J plus a letter A–S, or with 7 or 8 plus a
			// letter J–N. Example: an 8-character string starting "JA", with a space at index 6
			// and "A" at index 7, passes. Any other type accepts whatever survived the checks
			// above.
			if (arggwtype == 1)
			{
				if ((callsignbytes[0] == 0x4A) && (callsignbytes[1] >= 0x41) && (callsignbytes[1] <= 0x53))
				{
					return true;
				}
				if ((callsignbytes[0] == 0x37) && (callsignbytes[1] >= 0x4A) && (callsignbytes[1] <= 0x4E))
				{
					return true;
				}
				if ((callsignbytes[0] == 0x38) && (callsignbytes[1] >= 0x4A) && (callsignbytes[1] <= 0x4E))
				{
					return true;
				}
				return false;
			}
			return true;
		}
		private bool CheckCharacter(char[] argchars)
		{
			for (int i = 0; i < argchars.Length; i++)
			{
				// A character passes if it is an uppercase ASCII letter, a digit or a space. An
				// empty array returns true.
				if ((argchars[i] < 0x41) || (argchars[i] > 0x5A))
				{
					if ((argchars[i] < 0x30) || (argchars[i] > 0x39))
					{
						if (argchars[i] != 0x20)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		private bool CheckIPAddress(string argaddress)
		{
			string[] address;
			string dot = ".";
			int count = argaddress.Length - argaddress.Replace(dot, "").Length;
			if (count != 3)
			{
				return false;
			}
			address = argaddress.Split('.');
			foreach (string dig in address)
			{
				try
				{
					int.Parse(dig);
				}
				catch
				{
					return false;
				}
				if ((int.Parse(dig) < 0) || (int.Parse(dig) > 255))
				{
					return false;
				}
			}
			return true;
		}
		private bool CheckDomainAddress(string argaddress)
		{
			try
			{
				IPHostEntry iphostentry;
				IPAddress[] ipaddress;
				// Any resolver exception or an empty address list counts as invalid. This call
				// blocks the UI thread while the lookup runs.
				iphostentry = Dns.GetHostEntry(argaddress);
				ipaddress = iphostentry.AddressList;
				if (ipaddress.Length == 0)
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		public byte[] CallsignStringToByte(string argstring)
		{
			// Each char is cast to its low byte, and the tail is padded with spaces to 8 bytes.
			// Example: "AB" becomes A, B and six 0x20 bytes. The input must be at most 8
			// characters, or the first loop indexes past the array.
			byte[] callsignarray = new byte[8];
			char[] callsignchararray = argstring.ToCharArray();
			for (int i = 0; (i < callsignchararray.Length); i++)
			{
				callsignarray[i] = (byte)callsignchararray[i];
			}
			for (int i = callsignchararray.Length; (i < 8); i++)
			{
				callsignarray[i] = 0x20;
			}
			return callsignarray;
		}
		public string CallsignByteToString(byte[] argbyte)
		{
			string stringtmp;
			// Trim removes the space padding added by CallsignStringToByte, so "AB" followed by
			// six spaces comes back as "AB".
			stringtmp = Encoding.ASCII.GetString(argbyte);
			stringtmp = stringtmp.Trim();
			return stringtmp;
		}
		private void comPortPToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The dialog starts from the saved port, and the choice is written to disk at once
			// only on OK.
			SettingSerialPort settingserialport = new SettingSerialPort(settings.comport);
			if ((settingserialport.ShowDialog(this)) == DialogResult.OK)
			{
				settings.comport = settingserialport.GetCOMPort();
				SaveSettings();
			}
			return;
		}
		private void aboutAToolStripMenuItem_Click(object sender, EventArgs e)
		{
			About about = new About();
			about.ShowDialog(this);
			return;
		}
		private void exitEToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Application.Exit();
			return;
		}
		private void ApplicationExit(object sender, EventArgs e)
		{
			if (active == true)
			{
				SetActive(false);
			}
			// Unsubscribes so this handler does not keep the form referenced after exit.
			Application.ApplicationExit -= new EventHandler(this.ApplicationExit);
		}
		private bool ReadSettings()
		{
			try
			{
				// Reads the config from a fixed subfolder of the user's roaming application-data
				// folder.
				using (FileStream filestream = new FileStream(@Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Dalbeza\RS-MS3W.config", FileMode.Open, FileAccess.Read))
				{
					BinaryFormatter binaryformatter = new BinaryFormatter();
					// The binder limits what the stream may name to the Settings type and its list
					// type. Any other type throws, which the catch below turns into a false return
					// with the defaults kept.
					binaryformatter.Binder = new SettingsSerializationBinder();
					settings = (Settings)binaryformatter.Deserialize(filestream);
				}
			}
			catch (FileNotFoundException)
			{
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		private bool SaveSettings()
		{
			try
			{
				FileStream filestream;
				BinaryFormatter binaryformatter;
				// Creates the config folder on first save; FileMode.Create then replaces any
				// existing file.
				if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Dalbeza") == false)
				{
					DirectoryInfo directoryinfo = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Dalbeza");
					if (directoryinfo.Exists == false)
					{
						return false;
					}
				}
				filestream = new FileStream(@Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Dalbeza\RS-MS3W.config", FileMode.Create, FileAccess.Write);
				binaryformatter = new BinaryFormatter();
				binaryformatter.Serialize(filestream, settings);
				filestream.Close();
			}
			catch (Exception)
			{
				// Every failure, such as no write access or a serialization error, returns false.
				// The callers ignore the result, so the in-memory settings stay changed.
				return false;
			}
			return true;
		}
		private sealed class SettingsSerializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type settingstype = typeof(Settings);
				// The list type is taken from a fresh Settings instance, so the allowed name
				// follows whatever collection type that field has.
				Type allowedcallsigntype = new Settings().allowedcallsign.GetType();
				if (typeName == settingstype.FullName)
				{
					return settingstype;
				}
				if (typeName == allowedcallsigntype.FullName)
				{
					return allowedcallsigntype;
				}
				throw new SerializationException();
			}
		}
	}
}
