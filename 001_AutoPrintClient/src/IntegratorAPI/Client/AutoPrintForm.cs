/*
 * Runs a tray-resident Windows Forms client that shows and edits the print settings held by the
 * AutoPrint service, and lets the user start a print or a client update. Main loads the remoting
 * configuration, stops if another AutoPrintClient process exists, and otherwise runs the form. The
 * Load handler checks the Windows service state and connectivity. LoadForm then fills the printer
 * list, copies, schedule and print times from AutoPrintMethods each time the form is activated.
 * Print Now saves the settings, asks for a print and starts a one-shot timer that polls until
 * printing ends, then re-enables the buttons on the UI thread. An inactive instance leads to the
 * modal ActivateInstance dialog, and a SocketException anywhere switches the tray icon to the
 * error icon.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Zennerel.AutoPrint.Library;

namespace Zennerel.AutoPrint.Client
{
    /// <summary>
    /// Main window and owner of the tray icon; it starts minimized and out of the taskbar, and is
    /// brought up by the tray icon or by the activation flow.
    /// </summary>
    public class AutoPrintForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created in the constructor; SetIcon swaps its Icon between this.Icon and err_icon, and
        /// LoadForm compares it with this.Icon to decide whether to clear an earlier error state.
        /// </summary>
        protected System.Windows.Forms.NotifyIcon systray_icon;
        /// <summary>
        /// Assigned in the constructor after InitializeComponent, not by the designer code; it owns
        /// the tray icon, so Dispose also disposes the NotifyIcon.
        /// </summary>
        private System.ComponentModel.Container components;
        private System.Windows.Forms.Panel Panel;
        private System.Windows.Forms.GroupBox grpPrinterSettings;
        private System.Windows.Forms.Label lblCopies;
        private System.Windows.Forms.GroupBox grpScheduleSettings;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnPrintNow;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Both custom controls are constructed in InitializeComponent with the brand's enabled
        /// button colour.
        /// </summary>
        private APComboBox cmbPrinters;
        private APNumberUpDown ctrlNumberOfCopies;
        /// <summary>
        /// Empty until ActivateInstance finishes with a non-Cancel result and copies the dialog's
        /// UserName here.
        /// </summary>
        private string m_ActiveUserName = "";
        /// <summary>
        /// Remembers whether Update was enabled before Print Now or activation changed it, so the
        /// timer handler, the error paths and ActivateInstance can put it back.
        /// </summary>
        private bool update_state;
        private System.Windows.Forms.Label lblDaily;
        private System.Windows.Forms.Label lblSunday4;
        private System.Windows.Forms.Label lblSunday3;
        private System.Windows.Forms.Label lblSunday2;
        private System.Windows.Forms.Label lblSunday1;
        private System.Windows.Forms.Label lblSaturday4;
        private System.Windows.Forms.Label lblSaturday3;
        private System.Windows.Forms.Label lblSaturday2;
        private System.Windows.Forms.Label lblSaturday1;
        private System.Windows.Forms.Label lblWeekdays4;
        private System.Windows.Forms.Label lblWeekdays3;
        private System.Windows.Forms.Label lblWeekdays2;
        private System.Windows.Forms.Label lblWeekdays1;
        private System.Windows.Forms.Label lblDaily4;
        private System.Windows.Forms.Label lblDaily3;
        private System.Windows.Forms.Label lblDaily2;
        private System.Windows.Forms.Label lblDaily1;
        private System.Windows.Forms.Label lblSunday;
        private System.Windows.Forms.Label lblWeekdays;
        private System.Windows.Forms.Label lblSaturday;
        /// <summary>
        /// One-shot timer (AutoReset false, 1000 ms) started by Print Now; its handler starts it
        /// again while the service still reports printing, so the status is polled about once a
        /// second until the print ends.
        /// </summary>
        private System.Timers.Timer t_print_status;
        /// <summary>
        /// True while ActivateInstance is running its modal dialog; the Activated handler checks it
        /// so focus changes during the dialog do not call LoadForm.
        /// </summary>
        private bool activating_instance = false;

        /// <summary>
        /// These Win32 imports are used only to find a top-level window titled AutoPrint that
        /// belongs to another running copy and bring it forward.
        /// </summary>
        [DllImport("User32.DLL")]
        static extern void SwitchToThisWindow(IntPtr hWnd ,bool fAltTab);

        [DllImport("User32.DLL")]
        static extern bool ShowWindowAsync(IntPtr hWnd ,int nCmdShow);

        /// <summary>
        /// ShowWindow command values; only SW_SHOWNORMAL, SW_SHOWMINIMIZED and SW_RESTORE are used
        /// in this class.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("User32.DLL")]
        static extern IntPtr GetTopWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

        [DllImport("User32.DLL")]
        static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        /// <summary>
        /// GetWindow relation codes; only GW_HWNDNEXT is used, to step from GetTopWindow's result
        /// through the top-level windows in z-order.
        /// </summary>
        private const int GW_Child            = 5;
        private const int GW_HWNDFIRST        = 0;
        private const int GW_HWNDLAST         = 1;
        private const int GW_HWNDNEXT         = 2;
        private const int GW_HWNDPREV         = 3;
        private const int GW_OWNER            = 4;
        private const int GW_ENABLEDPOPUP     = 6;

        private System.Windows.Forms.Label lblLastPrintedLabel;
        private System.Windows.Forms.Label lblLastPrinted;
        private System.Windows.Forms.Label lblNextPrintTimeLabel;
        private System.Windows.Forms.Label lblNextPrintTime;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblPrintSummary;
        /// <summary>
        /// Red tray icon shown while the service cannot be reached; if its resource fails to load
        /// it is set to the normal Icon, so errors are then not visible in the tray.
        /// </summary>
        private System.Drawing.Icon err_icon;

        /// <summary>
        /// Read-only; holds the user name from the last successful activation dialog, or empty.
        /// </summary>
        public string ActiveUserName
        {
            get { return m_ActiveUserName; }
        }

        /// <summary>
        /// Builds the form, applies the brand's icons and colours, creates the tray icon and the
        /// status timer, and wires Load and Activated; no service call happens here.
        /// </summary>
        public AutoPrintForm()
        {
            // Runs first so the controls exist before brand colours are applied; it also sets Icon
            // from the resx, which the branded resource below replaces when that loads.
            InitializeComponent();

			// The brand picks the embedded icon pair: eEvteBex uses its own files, and every other
			// brand uses the autoprint files. A failed normal icon keeps the resx icon and shows
			// the error text.
			if (AutoPrintBrand.Brand == AutoPrintBrandEnum.eEvteBex)
			{
				try
				{
					// GetManifestResourceStream returns null for a missing name; the Icon
					// constructor then throws and the catch shows the message.
					using (System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennerel.AutoPrint.Client.eevtebex.ico"))
					{
						this.Icon = new System.Drawing.Icon(iconStream);
					}
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
				try
				{
					using (System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennerel.AutoPrint.Client.eevtebex_red.ico"))
					{
						err_icon = new System.Drawing.Icon(iconStream);
					}
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message);
					err_icon = Icon;
				}
			}
			else
			{
				try
				{
					using (System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennerel.AutoPrint.Client.autoprint.ico"))
					{
						this.Icon = new System.Drawing.Icon(iconStream);
					}
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
				try
				{
					using (System.IO.Stream iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennerel.AutoPrint.Client.autoprint_red.ico"))
					{
						err_icon = new System.Drawing.Icon(iconStream);
					}
				}
				catch(System.Exception ex)
				{
					MessageBox.Show(ex.Message);
					err_icon = Icon;
				}
			}

			// Brand colours override the designer colours. All four buttons get the enabled colour
			// here, although the designer leaves btnUpdate disabled until LoadForm sets its real
			// state.
			this.UpdateBackgroundColor();
            this.UpdateButtonAppearance(this.btnClose, true);
            this.UpdateButtonAppearance(this.btnOk, true);
            this.UpdateButtonAppearance(this.btnPrintNow, true);
            this.UpdateButtonAppearance(this.btnUpdate, true);

            // Repeats the designer setting, so the form stays reachable only through the tray
            // icon.
            this.ShowInTaskbar = false;

            this.components = new System.ComponentModel.Container();
            this.systray_icon = new System.Windows.Forms.NotifyIcon(this.components);
            this.systray_icon.Icon = this.Icon;
            // With no context menu, the double-click handler is the only way the tray icon reopens
            // the form.
            this.systray_icon.ContextMenu = null;
            this.systray_icon.Text = "AutoPrint Client";
            this.systray_icon.Visible = true;
            this.systray_icon.DoubleClick += new EventHandler(systray_icon_DoubleClick);
            this.t_print_status = new System.Timers.Timer();
            this.t_print_status.Elapsed += new System.Timers.ElapsedEventHandler(t_print_status_Elapsed);
            // With AutoReset false, each Start gives exactly one Elapsed call, and
            // t_print_status_Elapsed decides whether to poll again.
            this.t_print_status.AutoReset = false;
            this.t_print_status.Interval = 1000;

            // These handlers are wired here rather than in InitializeComponent, after the icons
            // and tray icon they use already exist.
            this.Load += new EventHandler(AutoPrintForm_Load);
            this.Activated += new EventHandler(AutoPrintForm_Activated);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is null only if construction failed before it was created; disposing it
            // also removes the tray icon.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AutoPrintForm));
            this.Panel = new System.Windows.Forms.Panel();
            this.lblPrintSummary = new System.Windows.Forms.Label();
            this.grpScheduleSettings = new System.Windows.Forms.GroupBox();
            this.lblDaily = new System.Windows.Forms.Label();
            this.lblNextPrintTime = new System.Windows.Forms.Label();
            this.lblNextPrintTimeLabel = new System.Windows.Forms.Label();
            this.lblLastPrinted = new System.Windows.Forms.Label();
            this.lblLastPrintedLabel = new System.Windows.Forms.Label();
            this.lblSunday4 = new System.Windows.Forms.Label();
            this.lblSunday3 = new System.Windows.Forms.Label();
            this.lblSunday2 = new System.Windows.Forms.Label();
            this.lblSunday1 = new System.Windows.Forms.Label();
            this.lblSaturday4 = new System.Windows.Forms.Label();
            this.lblSaturday3 = new System.Windows.Forms.Label();
            this.lblSaturday2 = new System.Windows.Forms.Label();
            this.lblSaturday1 = new System.Windows.Forms.Label();
            this.lblWeekdays4 = new System.Windows.Forms.Label();
            this.lblWeekdays3 = new System.Windows.Forms.Label();
            this.lblWeekdays2 = new System.Windows.Forms.Label();
            this.lblWeekdays1 = new System.Windows.Forms.Label();
            this.lblDaily4 = new System.Windows.Forms.Label();
            this.lblDaily3 = new System.Windows.Forms.Label();
            this.lblDaily2 = new System.Windows.Forms.Label();
            this.lblDaily1 = new System.Windows.Forms.Label();
            this.lblSunday = new System.Windows.Forms.Label();
            this.lblWeekdays = new System.Windows.Forms.Label();
            this.lblSaturday = new System.Windows.Forms.Label();
            this.btnPrintNow = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.grpPrinterSettings = new System.Windows.Forms.GroupBox();
            this.cmbPrinters = new APComboBox(AutoPrintBrand.ButtonEnabledColor);
            this.ctrlNumberOfCopies = new APNumberUpDown(AutoPrintBrand.ButtonEnabledColor);
            this.lblCopies = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblVersion = new System.Windows.Forms.Label();
            this.Panel.SuspendLayout();
            this.grpScheduleSettings.SuspendLayout();
            this.grpPrinterSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ctrlNumberOfCopies)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel
            // 
            this.Panel.BackColor = System.Drawing.Color.White;
            this.Panel.Controls.Add(this.lblPrintSummary);
            this.Panel.Controls.Add(this.grpScheduleSettings);
            this.Panel.Controls.Add(this.btnPrintNow);
            this.Panel.Controls.Add(this.btnUpdate);
            this.Panel.Controls.Add(this.grpPrinterSettings);
            this.Panel.Location = new System.Drawing.Point(9, 19);
            this.Panel.Name = "Panel";
            this.Panel.Size = new System.Drawing.Size(433, 289);
            this.Panel.TabIndex = 0;
            // 
            // lblPrintSummary
            // 
            this.lblPrintSummary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblPrintSummary.Location = new System.Drawing.Point(155, 258);
            this.lblPrintSummary.Name = "lblPrintSummary";
            this.lblPrintSummary.Size = new System.Drawing.Size(121, 16);
            this.lblPrintSummary.TabIndex = 6;
            this.lblPrintSummary.Text = "Print Summary: Off";
            this.lblPrintSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // grpScheduleSettings
            // 
            this.grpScheduleSettings.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(239)), ((System.Byte)(239)), ((System.Byte)(255)));
            this.grpScheduleSettings.Controls.Add(this.lblDaily);
            this.grpScheduleSettings.Controls.Add(this.lblNextPrintTime);
            this.grpScheduleSettings.Controls.Add(this.lblNextPrintTimeLabel);
            this.grpScheduleSettings.Controls.Add(this.lblLastPrinted);
            this.grpScheduleSettings.Controls.Add(this.lblLastPrintedLabel);
            this.grpScheduleSettings.Controls.Add(this.lblSunday4);
            this.grpScheduleSettings.Controls.Add(this.lblSunday3);
            this.grpScheduleSettings.Controls.Add(this.lblSunday2);
            this.grpScheduleSettings.Controls.Add(this.lblSunday1);
            this.grpScheduleSettings.Controls.Add(this.lblSaturday4);
            this.grpScheduleSettings.Controls.Add(this.lblSaturday3);
            this.grpScheduleSettings.Controls.Add(this.lblSaturday2);
            this.grpScheduleSettings.Controls.Add(this.lblSaturday1);
            this.grpScheduleSettings.Controls.Add(this.lblWeekdays4);
            this.grpScheduleSettings.Controls.Add(this.lblWeekdays3);
            this.grpScheduleSettings.Controls.Add(this.lblWeekdays2);
            this.grpScheduleSettings.Controls.Add(this.lblWeekdays1);
            this.grpScheduleSettings.Controls.Add(this.lblDaily4);
            this.grpScheduleSettings.Controls.Add(this.lblDaily3);
            this.grpScheduleSettings.Controls.Add(this.lblDaily2);
            this.grpScheduleSettings.Controls.Add(this.lblDaily1);
            this.grpScheduleSettings.Controls.Add(this.lblSunday);
            this.grpScheduleSettings.Controls.Add(this.lblWeekdays);
            this.grpScheduleSettings.Controls.Add(this.lblSaturday);
            this.grpScheduleSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.grpScheduleSettings.Location = new System.Drawing.Point(11, 71);
            this.grpScheduleSettings.Name = "grpScheduleSettings";
            this.grpScheduleSettings.Size = new System.Drawing.Size(411, 171);
            this.grpScheduleSettings.TabIndex = 5;
            this.grpScheduleSettings.TabStop = false;
            this.grpScheduleSettings.Text = "Schedule";
            // 
            // lblDaily
            // 
            this.lblDaily.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDaily.Location = new System.Drawing.Point(8, 20);
            this.lblDaily.Name = "lblDaily";
            this.lblDaily.Size = new System.Drawing.Size(60, 16);
            this.lblDaily.TabIndex = 0;
            this.lblDaily.Text = "Daily";
            // 
            // lblNextPrintTime
            // 
            this.lblNextPrintTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblNextPrintTime.Location = new System.Drawing.Point(100, 145);
            this.lblNextPrintTime.Name = "lblNextPrintTime";
            this.lblNextPrintTime.Size = new System.Drawing.Size(181, 16);
            this.lblNextPrintTime.TabIndex = 23;
            // 
            // lblNextPrintTimeLabel
            // 
            this.lblNextPrintTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblNextPrintTimeLabel.Location = new System.Drawing.Point(8, 145);
            this.lblNextPrintTimeLabel.Name = "lblNextPrintTimeLabel";
            this.lblNextPrintTimeLabel.Size = new System.Drawing.Size(82, 16);
            this.lblNextPrintTimeLabel.TabIndex = 22;
            this.lblNextPrintTimeLabel.Text = "Next Print Time";
            // 
            // lblLastPrinted
            // 
            this.lblLastPrinted.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblLastPrinted.Location = new System.Drawing.Point(100, 125);
            this.lblLastPrinted.Name = "lblLastPrinted";
            this.lblLastPrinted.Size = new System.Drawing.Size(181, 16);
            this.lblLastPrinted.TabIndex = 21;
            // 
            // lblLastPrintedLabel
            // 
            this.lblLastPrintedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblLastPrintedLabel.Location = new System.Drawing.Point(8, 125);
            this.lblLastPrintedLabel.Name = "lblLastPrintedLabel";
            this.lblLastPrintedLabel.Size = new System.Drawing.Size(67, 16);
            this.lblLastPrintedLabel.TabIndex = 20;
            this.lblLastPrintedLabel.Text = "Last Printed";
            // 
            // lblSunday4
            // 
            this.lblSunday4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSunday4.Location = new System.Drawing.Point(325, 95);
            this.lblSunday4.Name = "lblSunday4";
            this.lblSunday4.Size = new System.Drawing.Size(60, 16);
            this.lblSunday4.TabIndex = 19;
            // 
            // lblSunday3
            // 
            this.lblSunday3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSunday3.Location = new System.Drawing.Point(245, 95);
            this.lblSunday3.Name = "lblSunday3";
            this.lblSunday3.Size = new System.Drawing.Size(60, 16);
            this.lblSunday3.TabIndex = 18;
            // 
            // lblSunday2
            // 
            this.lblSunday2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSunday2.Location = new System.Drawing.Point(165, 95);
            this.lblSunday2.Name = "lblSunday2";
            this.lblSunday2.Size = new System.Drawing.Size(60, 16);
            this.lblSunday2.TabIndex = 17;
            // 
            // lblSunday1
            // 
            this.lblSunday1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSunday1.Location = new System.Drawing.Point(85, 95);
            this.lblSunday1.Name = "lblSunday1";
            this.lblSunday1.Size = new System.Drawing.Size(60, 16);
            this.lblSunday1.TabIndex = 16;
            // 
            // lblSaturday4
            // 
            this.lblSaturday4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSaturday4.Location = new System.Drawing.Point(325, 70);
            this.lblSaturday4.Name = "lblSaturday4";
            this.lblSaturday4.Size = new System.Drawing.Size(60, 16);
            this.lblSaturday4.TabIndex = 15;
            // 
            // lblSaturday3
            // 
            this.lblSaturday3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSaturday3.Location = new System.Drawing.Point(245, 70);
            this.lblSaturday3.Name = "lblSaturday3";
            this.lblSaturday3.Size = new System.Drawing.Size(60, 16);
            this.lblSaturday3.TabIndex = 14;
            // 
            // lblSaturday2
            // 
            this.lblSaturday2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSaturday2.Location = new System.Drawing.Point(165, 70);
            this.lblSaturday2.Name = "lblSaturday2";
            this.lblSaturday2.Size = new System.Drawing.Size(60, 16);
            this.lblSaturday2.TabIndex = 13;
            // 
            // lblSaturday1
            // 
            this.lblSaturday1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSaturday1.Location = new System.Drawing.Point(85, 70);
            this.lblSaturday1.Name = "lblSaturday1";
            this.lblSaturday1.Size = new System.Drawing.Size(60, 16);
            this.lblSaturday1.TabIndex = 12;
            // 
            // lblWeekdays4
            // 
            this.lblWeekdays4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWeekdays4.Location = new System.Drawing.Point(325, 45);
            this.lblWeekdays4.Name = "lblWeekdays4";
            this.lblWeekdays4.Size = new System.Drawing.Size(60, 16);
            this.lblWeekdays4.TabIndex = 11;
            // 
            // lblWeekdays3
            // 
            this.lblWeekdays3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWeekdays3.Location = new System.Drawing.Point(245, 45);
            this.lblWeekdays3.Name = "lblWeekdays3";
            this.lblWeekdays3.Size = new System.Drawing.Size(60, 16);
            this.lblWeekdays3.TabIndex = 10;
            // 
            // lblWeekdays2
            // 
            this.lblWeekdays2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWeekdays2.Location = new System.Drawing.Point(165, 45);
            this.lblWeekdays2.Name = "lblWeekdays2";
            this.lblWeekdays2.Size = new System.Drawing.Size(60, 16);
            this.lblWeekdays2.TabIndex = 9;
            // 
            // lblWeekdays1
            // 
            this.lblWeekdays1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWeekdays1.Location = new System.Drawing.Point(85, 45);
            this.lblWeekdays1.Name = "lblWeekdays1";
            this.lblWeekdays1.Size = new System.Drawing.Size(60, 16);
            this.lblWeekdays1.TabIndex = 8;
            // 
            // lblDaily4
            // 
            this.lblDaily4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDaily4.Location = new System.Drawing.Point(325, 20);
            this.lblDaily4.Name = "lblDaily4";
            this.lblDaily4.Size = new System.Drawing.Size(60, 16);
            this.lblDaily4.TabIndex = 7;
            // 
            // lblDaily3
            // 
            this.lblDaily3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDaily3.Location = new System.Drawing.Point(245, 20);
            this.lblDaily3.Name = "lblDaily3";
            this.lblDaily3.Size = new System.Drawing.Size(60, 16);
            this.lblDaily3.TabIndex = 6;
            // 
            // lblDaily2
            // 
            this.lblDaily2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDaily2.Location = new System.Drawing.Point(165, 20);
            this.lblDaily2.Name = "lblDaily2";
            this.lblDaily2.Size = new System.Drawing.Size(60, 16);
            this.lblDaily2.TabIndex = 5;
            // 
            // lblDaily1
            // 
            this.lblDaily1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDaily1.Location = new System.Drawing.Point(85, 20);
            this.lblDaily1.Name = "lblDaily1";
            this.lblDaily1.Size = new System.Drawing.Size(60, 16);
            this.lblDaily1.TabIndex = 4;
            // 
            // lblSunday
            // 
            this.lblSunday.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSunday.Location = new System.Drawing.Point(8, 95);
            this.lblSunday.Name = "lblSunday";
            this.lblSunday.Size = new System.Drawing.Size(60, 16);
            this.lblSunday.TabIndex = 3;
            this.lblSunday.Text = "Sunday";
            // 
            // lblWeekdays
            // 
            this.lblWeekdays.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWeekdays.Location = new System.Drawing.Point(8, 45);
            this.lblWeekdays.Name = "lblWeekdays";
            this.lblWeekdays.Size = new System.Drawing.Size(60, 16);
            this.lblWeekdays.TabIndex = 2;
            this.lblWeekdays.Text = "Weekdays";
            // 
            // lblSaturday
            // 
            this.lblSaturday.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblSaturday.Location = new System.Drawing.Point(8, 70);
            this.lblSaturday.Name = "lblSaturday";
            this.lblSaturday.Size = new System.Drawing.Size(60, 16);
            this.lblSaturday.TabIndex = 1;
            this.lblSaturday.Text = "Saturday";
            // 
            // btnPrintNow
            // 
            this.btnPrintNow.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(221)), ((System.Byte)(247)));
            this.btnPrintNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnPrintNow.Location = new System.Drawing.Point(335, 255);
            this.btnPrintNow.Name = "btnPrintNow";
            this.btnPrintNow.Size = new System.Drawing.Size(86, 23);
            this.btnPrintNow.TabIndex = 5;
            this.btnPrintNow.Text = "Print Now";
            this.btnPrintNow.Click += new System.EventHandler(this.btnPrintNow_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(221)), ((System.Byte)(247)));
            this.btnUpdate.Enabled = false;
            this.btnUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.btnUpdate.ForeColor = System.Drawing.Color.Black;
            this.btnUpdate.Location = new System.Drawing.Point(11, 255);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // grpPrinterSettings
            // 
            this.grpPrinterSettings.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(239)), ((System.Byte)(239)), ((System.Byte)(255)));
            this.grpPrinterSettings.Controls.Add(this.cmbPrinters);
            this.grpPrinterSettings.Controls.Add(this.ctrlNumberOfCopies);
            this.grpPrinterSettings.Controls.Add(this.lblCopies);
            this.grpPrinterSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.grpPrinterSettings.ForeColor = System.Drawing.Color.Black;
            this.grpPrinterSettings.Location = new System.Drawing.Point(11, 13);
            this.grpPrinterSettings.Name = "grpPrinterSettings";
            this.grpPrinterSettings.Size = new System.Drawing.Size(411, 46);
            this.grpPrinterSettings.TabIndex = 0;
            this.grpPrinterSettings.TabStop = false;
            this.grpPrinterSettings.Text = "Printer";
            // 
            // cmbPrinters
            // 
            this.cmbPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPrinters.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.cmbPrinters.Location = new System.Drawing.Point(9, 19);
            this.cmbPrinters.Name = "cmbPrinters";
            this.cmbPrinters.Size = new System.Drawing.Size(296, 21);
            this.cmbPrinters.TabIndex = 1;
            // 
            // ctrlNumberOfCopies
            // 
            this.ctrlNumberOfCopies.BackColor = System.Drawing.Color.White;
            this.ctrlNumberOfCopies.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ctrlNumberOfCopies.ForeColor = System.Drawing.Color.Black;
            this.ctrlNumberOfCopies.Location = new System.Drawing.Point(358, 19);
            this.ctrlNumberOfCopies.Maximum = new System.Decimal(new int[] {
																			   20,
																			   0,
																			   0,
																			   0});
            this.ctrlNumberOfCopies.Minimum = new System.Decimal(new int[] {
																			   1,
																			   0,
																			   0,
																			   0});
            this.ctrlNumberOfCopies.Name = "ctrlNumberOfCopies";
            this.ctrlNumberOfCopies.Size = new System.Drawing.Size(44, 20);
            this.ctrlNumberOfCopies.TabIndex = 2;
            this.ctrlNumberOfCopies.Value = new System.Decimal(new int[] {
																			 1,
																			 0,
																			 0,
																			 0});
            // 
            // lblCopies
            // 
            this.lblCopies.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblCopies.ForeColor = System.Drawing.SystemColors.InfoText;
            this.lblCopies.Location = new System.Drawing.Point(313, 17);
            this.lblCopies.Name = "lblCopies";
            this.lblCopies.Size = new System.Drawing.Size(40, 23);
            this.lblCopies.TabIndex = 3;
            this.lblCopies.Text = "Copies";
            this.lblCopies.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(221)), ((System.Byte)(247)));
            this.btnOk.Location = new System.Drawing.Point(147, 320);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "Save";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(221)), ((System.Byte)(247)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.Location = new System.Drawing.Point(242, 320);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Cancel";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(376, 336);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(67, 16);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // AutoPrintForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(221)), ((System.Byte)(247)));
            this.ClientSize = new System.Drawing.Size(457, 355);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.Panel);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(463, 387);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(463, 387);
            this.Name = "AutoPrintForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "AutoPrint";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Panel.ResumeLayout(false);
            this.grpScheduleSettings.ResumeLayout(false);
            this.grpPrinterSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ctrlNumberOfCopies)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            // Registered before anything else, so exceptions on the UI thread go to
            // Application_ThreadException instead of the default exception dialog.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            // The config file is found beside the executable, not in the working directory, so the
            // remoting setup is the same however the program is started.
            string ThisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            ThisAssemblyPath = System.IO.Path.GetDirectoryName(ThisAssemblyPath);
            System.Runtime.Remoting.RemotingConfiguration.Configure(System.IO.Path.Combine(ThisAssemblyPath, "AutoPrintClient.exe.config"));

            // GetProcessesByName includes this process, so a count above 1 means another copy is
            // running. The loop shows every top-level window titled exactly AutoPrint, and this
            // process returns without creating a form.
            Process[] dup_processes = Process.GetProcessesByName("AutoPrintClient");
            if(dup_processes.Length > 1)
            {
                IntPtr hwCurr = GetTopWindow(IntPtr.Zero);
                System.Text.StringBuilder WindowText = new System.Text.StringBuilder(100);
                while (hwCurr != IntPtr.Zero)
                {
                    // GetWindowText returns the number of characters copied into the 100-character
                    // buffer, so untitled windows (0) are skipped.
                    if (GetWindowText(hwCurr, WindowText, 100) > 0)
                    {
                        string wndName = WindowText.ToString();
                        if (wndName == "AutoPrint")
                        {
                            ShowWindowAsync(hwCurr, SW_SHOWNORMAL);
                        }
                    }
                    hwCurr = GetWindow(hwCurr, GW_HWNDNEXT);
                }

                return;
            }

            // Closing this form ends Application.Run and with it the process.
            Application.Run(new AutoPrintForm());
        }

        /// <summary>
        /// Logs unhandled UI-thread exceptions through AutoPrintMethods.LogEvent, except
        /// SocketException, which is not logged; the empty catch keeps a failing log call from
        /// throwing out of the handler.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                AutoPrintMethods apm = new AutoPrintMethods();
                if(e.Exception.GetType() != typeof(System.Net.Sockets.SocketException))
                    apm.LogEvent("AutoPrintClient", "Error", "An unhandled exception occurred in the Auto Print Client UI.", "Error: " + e.Exception.ToString());
            }
            catch{}
        }

        /// <summary>
        /// Save and Cancel both minimize and hide the form, so both states are undone before
        /// Activate, which can raise Activated and reload the form.
        /// </summary>
        private void systray_icon_DoubleClick(object sender, EventArgs e)
        {
            if(this.WindowState == FormWindowState.Minimized || !this.Visible)
            {
                this.Visible = true;
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();
        }

        /// <summary>
        /// Saves the settings, asks the service to print, and disables Print Now and Update until
        /// the timer handler sees the print finish or an error path restores them.
        /// </summary>
        private void btnPrintNow_Click(object sender, System.EventArgs e)
        {
            // Save the printer settings
            if (!this.SaveSettings())
                return;

            // Captured before the buttons are disabled, so the timer handler and the error paths
            // below can give Update back its earlier state.
            update_state = btnUpdate.Enabled;

            btnPrintNow.Enabled = false;
            btnUpdate.Enabled = false;
            this.UpdateButtonAppearance(btnPrintNow, false);
            this.UpdateButtonAppearance(btnUpdate, false);

            AutoPrintMethods apm = new AutoPrintMethods();
            
            try
            {
                apm.LogEvent("UserInitiatedPrint", "Information", "User initiated a command to 'Print Now'.", "User initiated a command to 'Print Now'.");

                // If this throws, the timer is not started and the catch blocks handle the
                // buttons.
                apm.Print(true);

                // Starts polling; Print Now stays disabled until t_print_status_Elapsed finds that
                // printing has stopped.
                this.t_print_status.Start();
                // A connected call clears an error icon left from an earlier failure.
                if(apm.IsConnected)
                    SetIcon(false);
            }
            catch(InactiveInstanceException)
            {
                // When the service reports an inactive instance, the activation dialog runs and
                // Print Now comes back. Update is restored by ActivateInstance after a non-Cancel
                // result, from update_state as refreshed by LoadForm.
                this.ActivateInstance();
                
                btnPrintNow.Enabled = true;
                this.UpdateButtonAppearance(btnPrintNow, true);
            }
            catch(System.Net.Sockets.SocketException)
            {
                // The service could not be reached, so both buttons return to their earlier state
                // and the tray shows the error icon.
                System.Windows.Forms.MessageBox.Show("The AutoPrint Service could not be contacted.  Please ensure the service is installed and running and then try printing again.");
                btnPrintNow.Enabled = true;
                this.UpdateButtonAppearance(btnPrintNow, true);
                btnUpdate.Enabled = update_state;
                this.UpdateButtonAppearance(btnUpdate, update_state);
                this.SetIcon(true);
            }
            catch(Exception ex)
            {
                // For any other exception, the error is logged, shown to the user and the buttons
                // are restored. If the log call throws SocketException, the inner catch only sets
                // the error icon.
                try
                {
                    apm.LogEvent("UserInitiatedPrint", "Error", ex.Message, ex.ToString());

                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    btnPrintNow.Enabled = true;
                    this.UpdateButtonAppearance(btnPrintNow, true);
                    btnUpdate.Enabled = update_state;
                    this.UpdateButtonAppearance(btnUpdate, update_state);
                    // IsConnected decides whether this failure also switches the tray to the error
                    // icon.
                    if(!apm.IsConnected)
                        SetIcon(true);
                }
                catch(System.Net.Sockets.SocketException)
                {
                    SetIcon(true);
                }
            }
        }

        
        /// <summary>
        /// After confirmation, asks the service to update the client and then closes this form,
        /// which ends the application. On SocketException the form stays open with the error icon;
        /// other exceptions reach Application_ThreadException and the form is not closed.
        /// </summary>
        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            if(System.Windows.Forms.MessageBox.Show(this, "Updating the Client software will shut this application down.  Please wait a minute to restart the application.", "Update Confirmation", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                AutoPrintMethods import_api = new AutoPrintMethods();
                try
                {
                    import_api.UpdateClient();
                }
                catch(System.Net.Sockets.SocketException)
                {
                    System.Windows.Forms.MessageBox.Show("The AutoPrint Service could not be contacted.  Please ensure the service is installed and running and then try updating again.");
                    SetIcon(true);
                    return;
                }
                this.Close();
            }
        }

        /// <summary>
        /// Hides the form to the tray only when SaveSettings succeeds; on failure the window stays
        /// open and SaveSettings has already shown why.
        /// </summary>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // Save the printer settings
            if(this.SaveSettings())
            {
                this.WindowState = FormWindowState.Minimized;
                this.Visible = false;
            }
        }

        /// <summary>
        /// Hides the form without saving; unsaved combo or copies edits are replaced the next time
        /// LoadForm runs on activation.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            this.Visible = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread, because the timer has no SynchronizingObject, so control
        /// updates go through Invoke. While IsPrinting is true, it restarts the one-shot timer.
        /// Once printing stops, it restores the buttons and print times if the instance is active,
        /// or runs ActivateInstance on the UI thread if not.
        /// </summary>
        private void t_print_status_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            AutoPrintMethods apm = new AutoPrintMethods();
            try
            {
                if (!apm.IsPrinting)
                {
                    if (apm.IsActive)
                    {
                        MethodInvoker my_delegate =
                            delegate()
                            {
                                btnPrintNow.Enabled = true;
                                this.UpdateButtonAppearance(btnPrintNow, true);
                                btnUpdate.Enabled = update_state;
                                this.UpdateButtonAppearance(btnUpdate, update_state);
                                // apm is captured by the delegate, so LastPrinted and
                                // NextPrintTime are read during the UI-thread call.
                                lblLastPrinted.Text = apm.LastPrinted;
                                lblNextPrintTime.Text = apm.NextPrintTime;
                            };
                        Invoke(my_delegate);
                    }
                    else
                        Invoke(new MethodInvoker(this.ActivateInstance));
                }
                else
                    t_print_status.Start();
            }
            catch (System.Net.Sockets.SocketException)
            {
                // On SocketException the timer is not restarted, so polling stops here, and the
                // tray shows the error icon.
                SetIcon(true);
            }
        }

        /// <summary>
        /// Reloads the form from the service each time it is activated, except while
        /// ActivateInstance's dialog runs or while Print Now is disabled, as during a print.
        /// </summary>
        private void AutoPrintForm_Activated(object sender, EventArgs e)
        {
            if (!activating_instance)
            {
                if (btnPrintNow.Enabled)
                    LoadForm();
            }
        }

        /// <summary>
        /// Runs once before the form is first shown. It checks that the Windows service named
        /// AutoPrintService is running and handles another running copy. It then tests connectivity
        /// and starts activation when the instance is inactive but connected.
        /// </summary>
        private void AutoPrintForm_Load(object sender, EventArgs e)
        {
            ServiceController sc = new ServiceController("AutoPrintService");
            try
            {
                // A service in StartPending gets up to 60 seconds to reach Running. Any other
                // non-running state, or a timeout, shows a message and closes the form, which ends
                // the application.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    bool service_started = false;
                    if(sc.Status == ServiceControllerStatus.StartPending)
                    {
                        try
                        {
                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                            service_started = true;
                        }
                        catch(System.ServiceProcess.TimeoutException)
                        {
                        }
                    }
                    if (!service_started)
                    {
                        MessageBox.Show("The AutoPrint Service is not running.  Please start the service and then try running the application again.");
                        Close();
                        return;
                    }
                }
            }
            catch
            {
                // The bare catch covers ServiceController failures, such as reading Status for a
                // service that is not installed.
                MessageBox.Show("The AutoPrint Service could not be contacted.  Please ensure the service is installed and running and then try running the application again.");
                Close();
                return;
            }
            finally
            {
                // Runs on every path, including the early returns above.
                sc.Close();
            }

            ShowInTaskbar = false;
            Update();

            // Repeats Main's process count check. Each window titled AutoPrint is restored first
            // if it is minimized, then brought to the top and switched to, and this form is
            // closed.
            Process[] dup_processes = Process.GetProcessesByName("AutoPrintClient");
            if (dup_processes.Length > 1)
            {
                IntPtr hwCurr = GetTopWindow(IntPtr.Zero);
                System.Text.StringBuilder WindowText = new System.Text.StringBuilder(100);
                while (hwCurr != IntPtr.Zero)
                {
                    if (GetWindowText(hwCurr, WindowText, 100) > 0)
                    {
                        string wndName = WindowText.ToString();
                        if (wndName == "AutoPrint")
                        {
                            if (IsIconic(hwCurr))
                            {
                                ShowWindowAsync(hwCurr, SW_SHOWMINIMIZED);
                                ShowWindowAsync(hwCurr, SW_SHOWNORMAL);
                                ShowWindowAsync(hwCurr, SW_RESTORE);
                                MessageBox.Show("is iconic");
                            }
                            BringWindowToTop(hwCurr);
                            SwitchToThisWindow(hwCurr, false);
                        }
                    }
                    hwCurr = GetWindow(hwCurr, GW_HWNDNEXT);
                }
                this.Close();
            }

            // When the service reports no connection, TestConnectivity is tried once and the icon
            // follows its result. When it is already connected, an error icon from earlier is
            // cleared.
            AutoPrintMethods apm = new AutoPrintMethods();
            try
            {
                if (!apm.IsConnected)
                {
                    apm.TestConnectivity();
                    if (!apm.IsConnected)
                        SetIcon(true);
                    else
                        SetIcon(false);
                }
                else if (!systray_icon.Icon.Equals(Icon))
                    SetIcon(false);

                // The activation dialog is offered only when connected; an unreachable service
                // just leaves the error icon.
                if (!apm.IsActive)
                {
                    if (apm.IsConnected)
                        this.ActivateInstance();
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                SetIcon(true);
            }
        }

        /// <summary>
        /// Returns true only when both PRINTER and COPIES were written. Null SelectedItem and the
        /// blank first entry that LoadForm adds both count as no printer.
        /// </summary>
        private bool SaveSettings()
        {
            if(string.IsNullOrEmpty((string)cmbPrinters.SelectedItem))
            {
                System.Windows.Forms.MessageBox.Show("A printer must be selected before you can print.");
                return false;
            }

            AutoPrintMethods import_api = new AutoPrintMethods();

            try
            {
                // PRINTER is written before COPIES, so if the second call fails, the printer
                // change is already stored. COPIES is the decimal's string, e.g. 3 gives "3",
                // which LoadForm parses back with Int32.Parse.
                import_api.SetConfigurationValue("PRINTER", (string)cmbPrinters.SelectedItem);
                import_api.SetConfigurationValue("COPIES", ctrlNumberOfCopies.Value.ToString());
            }
            catch(System.Net.Sockets.SocketException)
            {
                System.Windows.Forms.MessageBox.Show("The AutoPrint Service could not be contacted.  Please ensure the service is installed and running and then try running the application again.");
                SetIcon(true);
                return false;
            }
            catch(Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the form from the service: connection state and tray icon first. For an active
        /// instance it then loads the Update button, schedule, print times, printer list, copies
        /// and version. An inactive, connected instance goes to ActivateInstance, which calls
        /// LoadForm again after a non-Cancel result.
        /// </summary>
        public void LoadForm()
        {
            AutoPrintMethods apm = new AutoPrintMethods();
            
            try
            {
                if (!apm.IsConnected)
                {
                    apm.TestConnectivity();
                    if (!apm.IsConnected)
                        SetIcon(true);
                    else
                        SetIcon(false);
                }
                else if (!systray_icon.Icon.Equals(Icon))
                    SetIcon(false);

                if (!apm.IsActive)
                {
                    // Kept so ActivateInstance can restore Update if its dialog ends without
                    // LoadForm reaching the active branch.
                    update_state = btnUpdate.Enabled;
                    if (apm.IsConnected)
                        this.ActivateInstance();
                }
                else
                {
                    // Update is enabled only when the service reports updates, and update_state
                    // follows it so later restores use the new value.
                    btnUpdate.Enabled = apm.HaveUpdates;
                    update_state = btnUpdate.Enabled;
                    this.UpdateButtonAppearance(btnUpdate, update_state);
                    // Load the schedule
                    this.LoadSchedule();
                    lblLastPrinted.Text = apm.LastPrinted;
                    lblNextPrintTime.Text = apm.NextPrintTime;
                    

                    // The stored printer name is read before the list is rebuilt. The list holds a
                    // blank entry plus every installed printer, and the stored name is selected
                    // only on an exact match.
                    string printer = apm.GetConfigurationValue("PRINTER");

                    cmbPrinters.Items.Clear();
                    cmbPrinters.Items.Add(string.Empty);

                    foreach (string installedPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        cmbPrinters.Items.Add(installedPrinter);
                    }

                    // A stored printer no longer installed gives -1; since Clear reset the
                    // selection, nothing is selected, and SaveSettings then rejects a save.
                    int print_idx = cmbPrinters.FindStringExact(printer);
                    if (print_idx >= 0)
                        cmbPrinters.SelectedIndex = print_idx;


                    string copies = apm.GetConfigurationValue("COPIES");
                    try
                    {
                        // A missing or non-numeric value, or any exception from setting Value (the
                        // designer range is 1 to 20), falls back to 1 copy.
                        ctrlNumberOfCopies.Value = Int32.Parse(copies);
                    }
                    catch
                    {
                        ctrlNumberOfCopies.Value = 1;
                    }

                    try
                    {
                        string client_version = apm.GetConfigurationValue("ClientVersion");
                        if (client_version != string.Empty)
                            lblVersion.Text = string.Format("v{0}.{1}", client_version.Split(new char[] { '.' })[0], client_version.Split(new char[] { '.' })[1]);
                    }
                    catch
                    {
                    }
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                SetIcon(true);
            }
        }

        /// <summary>
        /// Sets activating_instance for its duration, so Activated events caused by the modal
        /// dialog do not call LoadForm. Credentials are reset first, and an unreachable service
        /// closes the form. Cancel closes the form, and so the application. Any other result
        /// reloads the form, records the user name and re-enables the buttons.
        /// </summary>
        private void ActivateInstance()
        {
            activating_instance = true;
            AutoPrintMethods import_api;

            try
            {
                import_api = new AutoPrintMethods();
                import_api.ResetCredentials();
            }
            catch (System.Net.Sockets.SocketException)
            {
                System.Windows.Forms.MessageBox.Show("The AutoPrint Service could not be contacted.  Please ensure the service is installed and running and then try running the application again.");
                this.Close();
                return;
            }

            // A minimized form is made visible and normal first, so the modal dialog has a shown
            // owner.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.Visible = true;
                this.WindowState = FormWindowState.Normal;
            }

            ActivateInstance dlg = new ActivateInstance();
            DialogResult retval = dlg.ShowDialog(this);
            if (retval == DialogResult.Cancel)
                this.Close();
            else
            {
                // LoadForm runs before the buttons are set. For an active instance it has just set
                // update_state from HaveUpdates, which btnUpdate then takes.
                this.LoadForm();
                m_ActiveUserName = dlg.UserName;
                btnPrintNow.Enabled = true;
                btnUpdate.Enabled = update_state;
            }
            // The dialog is disposed after UserName is read, and the flag is cleared only at the
            // end of this path.
            dlg.Dispose();
            activating_instance = false;
        }

        /// <summary>
        /// Resets the schedule grid, then fills it from the PrintSchedule rows. DayGroupID 0 means
        /// Daily, 1 Weekdays and 2 Saturday, and each group has up to four time labels. The code
        /// reads the rows in order and relies on them being grouped: Weekdays, then Saturday, then
        /// Sunday.
        /// </summary>
        private void LoadSchedule()
        {
            AutoPrintMethods import_api = new AutoPrintMethods();

            // Width and headings are reset each time, because an earlier interval schedule widens
            // lblDaily and blanks the other headings.
            lblDaily.Width = 60;
            lblDaily.Text = "Daily";
            lblWeekdays.Text = "Weekdays";
            lblSaturday.Text = "Saturday";
            lblSunday.Text = "Sunday";

            lblPrintSummary.Text = "Print Summary: Off";

            // All sixteen time labels start empty, so a schedule with fewer times leaves no stale
            // values.
            lblDaily1.Text = string.Empty;
            lblDaily2.Text = string.Empty;
            lblDaily3.Text = string.Empty;
            lblDaily4.Text = string.Empty;

            lblWeekdays1.Text = string.Empty;
            lblWeekdays2.Text = string.Empty;
            lblWeekdays3.Text = string.Empty;
            lblWeekdays4.Text = string.Empty;

            lblSaturday1.Text = string.Empty;
            lblSaturday2.Text = string.Empty;
            lblSaturday3.Text = string.Empty;
            lblSaturday4.Text = string.Empty;

            lblSunday1.Text= string.Empty;
            lblSunday2.Text = string.Empty;
            lblSunday3.Text = string.Empty;
            lblSunday4.Text = string.Empty;

            try
            {
                // PrintSummary and IntervalPrintMinutes are read from the first row only.
                if(import_api.PrintSchedule != null && import_api.PrintSchedule.Rows.Count > 0)
                {
                    if(Convert.ToBoolean(import_api.PrintSchedule.Rows[0]["PrintSummary"]))
                        lblPrintSummary.Text = "Print Summary: On";
                    else
                        lblPrintSummary.Text = "Print Summary: Off";

                    int IntervalPrintMinutes = Convert.ToInt32(import_api.PrintSchedule.Rows[0]["IntervalPrintMinutes"]);
                    // An interval replaces the grid with one wide line. For example, 30 shows
                    // "Interval: Every 30 minutes" across 180 pixels, and every time label stays
                    // blank.
                    if(IntervalPrintMinutes > 0)
                    {
                        lblDaily.Text = string.Format("Interval: Every {0} minutes", IntervalPrintMinutes);
                        lblDaily.Width = 180;
                        lblWeekdays.Text = string.Empty;
                        lblSaturday.Text = string.Empty;
                        lblSunday.Text = string.Empty;
                    }
                    else if ((!import_api.PrintSchedule.Rows[0].IsNull("DayGroupID")))
                    {
                        // "Daily"
                        if (Convert.ToInt32(import_api.PrintSchedule.Rows[0]["DayGroupID"]) == 0)
                        {
                            // A first row with group 0 fills Daily1..Daily4 from rows 0 to 3
                            // without checking their groups, and the other three rows show None.
                            // StartTime is parsed with DateTime.Parse and shown in 12-hour form;
                            // e.g. "14:30" becomes 02:30 PM under an English culture.
                            lblDaily1.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[0]["StartTime"]).ToString("hh:mm tt");

                            if (import_api.PrintSchedule.Rows.Count > 1)
                            {
                                lblDaily2.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[1]["StartTime"]).ToString("hh:mm tt");
                                if (import_api.PrintSchedule.Rows.Count > 2)
                                {
                                    lblDaily3.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[2]["StartTime"]).ToString("hh:mm tt");
                                    if (import_api.PrintSchedule.Rows.Count > 3)
                                    {
                                        lblDaily4.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[3]["StartTime"]).ToString("hh:mm tt");
                                    }
                                }
                            }
                            lblWeekdays1.Text = "None";
                            lblSaturday1.Text = "None";
                            lblSunday1.Text = "None";
                        }
                        else
                        {
                            // Daily shows None. num_weekdays_processed counts the rows consumed so
                            // far and serves as the index of the next row for Saturday and Sunday.
                            lblDaily1.Text = "None";

                            int num_weekdays_processed = 0;
                            // "Weekdays"
                            if (Convert.ToInt32(import_api.PrintSchedule.Rows[0]["DayGroupID"]) == 1)
                            {
                                lblWeekdays1.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[0]["StartTime"]).ToString("hh:mm tt");
                                num_weekdays_processed++;
                                // Each further weekday row must still have group 1; the first row
                                // from another group ends the weekday run.
                                if (import_api.PrintSchedule.Rows.Count > 1 && Convert.ToInt32(import_api.PrintSchedule.Rows[1]["DayGroupID"]) == 1)
                                {
                                    lblWeekdays2.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[1]["StartTime"]).ToString("hh:mm tt");
                                    num_weekdays_processed++;
                                    if (import_api.PrintSchedule.Rows.Count > 2 && Convert.ToInt32(import_api.PrintSchedule.Rows[2]["DayGroupID"]) == 1)
                                    {
                                        lblWeekdays3.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[2]["StartTime"]).ToString("hh:mm tt");
                                        num_weekdays_processed++;
                                        if (import_api.PrintSchedule.Rows.Count > 3 && Convert.ToInt32(import_api.PrintSchedule.Rows[3]["DayGroupID"]) == 1)
                                        {
                                            lblWeekdays4.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[3]["StartTime"]).ToString("hh:mm tt");
                                            num_weekdays_processed++;
                                        }
                                    }
                                }
                            }
                            else
                                lblWeekdays1.Text = "None";
                            
                            // "Saturday"
                            if(import_api.PrintSchedule.Rows.Count > num_weekdays_processed)
                            {
                                // Saturday is looked for at the first unused row. For example, two
                                // weekday rows followed by a group 2 row put that row's time in
                                // Saturday1 and move the index to 3.
                                if(Convert.ToInt32(import_api.PrintSchedule.Rows[num_weekdays_processed]["DayGroupID"]) == 2)
                                {
                                    lblSaturday1.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                    num_weekdays_processed++;
                                    if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed && Convert.ToInt32(import_api.PrintSchedule.Rows[num_weekdays_processed]["DayGroupID"]) == 2)
                                    {
                                        lblSaturday2.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                        num_weekdays_processed++;
                                        if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed && Convert.ToInt32(import_api.PrintSchedule.Rows[num_weekdays_processed]["DayGroupID"]) == 2)
                                        {
                                            lblSaturday3.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                            num_weekdays_processed++;
                                            if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed && Convert.ToInt32(import_api.PrintSchedule.Rows[num_weekdays_processed]["DayGroupID"]) == 2)
                                            {
                                                lblSaturday4.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                                num_weekdays_processed++;
                                            }
                                        }
                                    }
                                }
                                else
                                    lblSaturday1.Text = "None";

                                // "Sunday"
                                if(import_api.PrintSchedule.Rows.Count > num_weekdays_processed)
                                {
                                    // Sunday takes every remaining row, up to four, without
                                    // checking DayGroupID. If the next row was not group 2,
                                    // Saturday shows None and that same row becomes Sunday1.
                                    lblSunday1.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                    num_weekdays_processed++;
                                    if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed)
                                    {
                                        lblSunday2.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                        num_weekdays_processed++;
                                        if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed)
                                        {
                                            lblSunday3.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                            num_weekdays_processed++;
                                            if (import_api.PrintSchedule.Rows.Count > num_weekdays_processed)
                                            {
                                                lblSunday4.Text = DateTime.Parse((string)import_api.PrintSchedule.Rows[num_weekdays_processed]["StartTime"]).ToString("hh:mm tt");
                                                num_weekdays_processed++;
                                            }
                                        }
                                    }
                                }
                                else
                                    lblSunday1.Text = "None";
                            }
                            else
                            {
                                // With no rows after the weekday block, both weekend rows show
                                // None.
                                lblSaturday1.Text = "None";
                                lblSunday1.Text = "None";
                            }
                        }
                    }
                    else
                    {
                        // A null DayGroupID on the first row means there is no day schedule, so
                        // all four rows show None.
                        lblDaily1.Text = "None";
                        lblWeekdays1.Text = "None";
                        lblSaturday1.Text = "None";
                        lblSunday1.Text = "None";
                    }
                }
                else
                {
                    // A null or empty schedule table shows None in all four rows.
                    lblDaily1.Text = "None";
                    lblWeekdays1.Text = "None";
                    lblSaturday1.Text = "None";
                    lblSunday1.Text = "None";
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                // A SocketException sets the error icon and shows None in every row. Other
                // exceptions, such as a StartTime that does not parse, propagate out of
                // LoadSchedule and LoadForm.
                this.SetIcon(true);

                lblDaily1.Text = "None";
                lblWeekdays1.Text = "None";
                lblSaturday1.Text = "None";
                lblSunday1.Text = "None";
                    
            }
        }

        /// <summary>
        /// Changes only the tray icon; the form's own Icon stays the normal one, which LoadForm
        /// compares against. It does nothing while systray_icon is null.
        /// </summary>
        private void SetIcon(bool error)
        {
            if (systray_icon != null)
            {
                if (error)
                {
                    systray_icon.Icon = err_icon;
                }
                else
                {
                    systray_icon.Icon = this.Icon;
                }
            }
        }

        private void UpdateBackgroundColor()
        {
            // The form and both group boxes share the brand's BackColor, while the panel behind
            // them gets PanelColor.
            this.BackColor = AutoPrintBrand.BackColor;
            this.grpPrinterSettings.BackColor = AutoPrintBrand.BackColor;
            this.grpScheduleSettings.BackColor = AutoPrintBrand.BackColor;
			this.Panel.BackColor = AutoPrintBrand.PanelColor;
        }

        private void UpdateButtonAppearance(Button btn, bool enabled)
        {
            // Changes colour only; callers set Enabled themselves and pass the same flag, keeping
            // look and state in step.
            if (enabled)
                btn.BackColor = AutoPrintBrand.ButtonEnabledColor;
            else
                btn.BackColor = AutoPrintBrand.ButtonDiabledColor;
        }
    
    }
}
