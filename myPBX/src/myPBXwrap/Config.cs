/*
 * Shows the application's settings in a tabbed Windows Forms dialog and writes the user's edits
 * back to parent.config. The constructor builds the fixed hotkey list, probes both trace folders,
 * fills the presence providers and localizes every text through LoadLanguage. Config_Load runs
 * next, on the form's Load event, and copies stored values into the controls, which are already
 * localized, then removes tabs the config hides. SaveBtn_Click writes the values back and raises
 * the Restart, Reload and OfficeTraceChanged flags where a change needs them. Both Save and Cancel
 * call parent.LoadLanguage and then dispose the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using myPBXwrap.lang;

namespace myPBXwrap
{
    /// <summary>
    /// The dialog keeps no copy of the settings. It reads parent.config in the constructor and in
    /// Config_Load, and it writes to it only in SaveBtn_Click, so closing by any other path leaves
    /// the config as it was.
    /// </summary>
    public class Config : Form
    {
        /// <summary>
        /// This is the label of the last presence-provider item until LoadLanguage replaces it.
        /// Only the constructor compares against this exact text.
        /// </summary>
        public const string noProvider = "None or ProCall etc.";
        /// <summary>
        /// This is the fallback selection when DefaultIMProvider is null or not in the list. It is
        /// used only if IMProviders contains this exact string.
        /// </summary>
        public const string myPBXProvider = "myPBX";

        /// <summary>
        /// This owner supplies both config and LoadLanguage. The constructor dereferences
        /// parent.config straight away, so it must not be null.
        /// </summary>
        private myPBXWrapperApplication parent;
        /// <summary>
        /// The constructor sets this, and it is null if building the path threw.
        /// traceLink_LinkClicked checks it again, because the folder can disappear while the dialog
        /// is open.
        /// </summary>
        private string tracePath;
        /// <summary>
        /// This is the office presence trace folder taken from parent.config. It is null after a
        /// failure, and linkOfficePresenceTrace_LinkClicked checks it the same way as tracePath.
        /// </summary>
        private string officeTracePath;
        private IContainer components;

        /// <summary>
        /// InitializeComponent has to run first, because every later step reads or fills controls
        /// that it creates.
        /// </summary>
        public Config(myPBXWrapperApplication parent)
        {
            this.parent = parent;

            InitializeComponent();

            // Escape now triggers CancelBtn_Click, so it also undoes the language preview and
            // disposes the form.
            this.CancelButton = CancelBtn;

            // These are the key codes for F1 to F12. The modifier values are single bits, so
            // OR-ing two of them gives a distinct combined modifier.
            Keys[] functionKeys = new Keys[] { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };
            int[] modifiers = new int[] { 1, 2, 4, 8 };

            // Take all sorts of valid hotkeys and build a Collection of them with some nested loops

            HotkeyCombo.Items.Add(new HotKey.HotKeyObject(Keys.None, new HotKey.MODKEY(0)));

            // All Hotkeys from F1 - F12
            foreach (var hotKey in functionKeys)
            {
                // Only a hotkey without any modifier key
                HotkeyCombo.Items.Add(new HotKey.HotKeyObject(hotKey, new HotKey.MODKEY(0)));

                // Individual modifier for each hotkey
                foreach (var modifier in modifiers)
                {
                    // Each function key gets four single-modifier entries here. For example, F5
                    // with modifier 4 is stored as MODKEY(4).
                    HotkeyCombo.Items.Add(new HotKey.HotKeyObject(hotKey, new HotKey.MODKEY(modifier)));

                    // Double modifiers per hotkey
                    // (only add the stuff above the diagonal, we don't need the combination 1+2 and 2+1 for plethora of
                    //  reasons, like they're the same)
                    foreach (var modifier2 in modifiers)
                    {
                        // Only pairs with modifier2 above modifier are added, so each two-modifier
                        // combination appears once. Each function key gets 1 + 4 + 6 = 11 entries,
                        // so the list holds 1 + 12 × 11 = 133 items.
                        if (modifier2 > modifier)
                            HotkeyCombo.Items.Add(new HotKey.HotKeyObject(hotKey, new HotKey.MODKEY(modifier2 | modifier)));
                    }
                }
            }

            // This label is overwritten shortly afterwards by LoadLanguage, which puts the
            // localized prefix in front of the same version.
            this.versionLabel.Text = "Version " + Application.ProductVersion;

            // Any failure building the path or probing the folder just hides the link.
            try
            {
                // The link is hidden before the path is built, so if GetFolderPath throws, the
                // link is already hidden when the catch runs.
                traceLink.Visible = false;
                // The folder is looked up under the roaming application data directory. The link
                // appears only if the folder exists when the dialog is created.
                tracePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\pelvovo\\myPBX";
                traceLink.Visible = System.IO.Directory.Exists(tracePath);
            }
            catch
            {
                tracePath = null;
                traceLink.Visible = false;
            }

            try
            {
                linkOfficePresenceTrace.Visible = false;
                // This runs before the OfficePresenceEnabled check below, which may hide the link
                // again regardless of the result.
                officeTracePath = parent.config.OfficeTracePath;
                // Directory.Exists returns false for a null or empty path, so a missing
                // OfficeTracePath hides the link without reaching the catch.
                linkOfficePresenceTrace.Visible = System.IO.Directory.Exists(officeTracePath);
            }
            catch
            {
                officeTracePath = null;
                linkOfficePresenceTrace.Visible = false;
            }

            // When IMProviders is null, the combo stays empty and nothing is selected. On save,
            // SelectedIndex -1 equals Count - 1 = -1, so DefaultIMProvider is stored as "".
            if (parent.config.IMProviders != null)
            {
                // Providers keep their configured order. The none entry is appended after them,
                // and LoadLanguage and SaveBtn_Click both depend on it being last.
                foreach (string provider in parent.config.IMProviders)
                {
                    this.cmbPresenceProvider.Items.Add(provider);
                }
                // The selection below uses Items.Contains and SelectedItem on strings, so a match
                // means equal text, not the same instance.
                this.cmbPresenceProvider.Items.Add(noProvider);

                // An empty DefaultIMProvider means the user chose "none" explicitly. A null or
                // unknown value falls back to myPBX if it is listed, and otherwise to "none".
                if (parent.config.DefaultIMProvider == "")
                    this.cmbPresenceProvider.SelectedItem = noProvider;
                else if (parent.config.DefaultIMProvider != null &&
                    this.cmbPresenceProvider.Items.Contains(parent.config.DefaultIMProvider))
                    this.cmbPresenceProvider.SelectedItem = parent.config.DefaultIMProvider;
                else if (this.cmbPresenceProvider.Items.Contains(myPBXProvider))
                    this.cmbPresenceProvider.SelectedItem = myPBXProvider;
                else
                    this.cmbPresenceProvider.SelectedItem = noProvider;
            }

            // This must come after the provider list is filled, because it overwrites the last
            // item with the localized "none" label.
            this.LoadLanguage();

            // Only the value 0 hides the presence rows. Any other value leaves the Office tab as
            // the designer laid it out.
            if (parent.config.OfficePresenceEnabled == 0)
            {
                lblPresenceProvider.Visible = false;
                cmbPresenceProvider.Visible = false;
                OfficePresenceLoggingCheck.Visible = false;
                linkOfficePresenceTrace.Visible = false;
                labelOfficePresenceLogging.Visible = false;
                // With the provider and logging rows hidden, the contact-search row moves up to
                // the first row.
                labelOutlookContactSearch.Location = new Point(9, 9);
                // The check box keeps the x position 201 of the value column and moves up to the
                // same y as its label.
                OutlookContactSearchCheck.Location = new Point(201, 9);
            }
        }

        /// <summary>
        /// Config_Load calls this, not the constructor. Each selection made here raises
        /// LanguageCombo_SelectedIndexChanged, which passes the stored code to parent.LoadLanguage.
        /// </summary>
        private void InitLanguageDropdown()
        {
            // Items appear in this order, and the loop below selects the first item whose code
            // matches.
            LanguageCombo.Items.Add(new Language("en", "English"));
            LanguageCombo.Items.Add(new Language("cs", "čeština"));
            LanguageCombo.Items.Add(new Language("da", "dansk"));
            LanguageCombo.Items.Add(new Language("de", "Deutsch"));
            LanguageCombo.Items.Add(new Language("et", "eesti keel"));
            LanguageCombo.Items.Add(new Language("es", "español"));
            LanguageCombo.Items.Add(new Language("fr", "Français"));
            LanguageCombo.Items.Add(new Language("hr", "hrvatski"));
            LanguageCombo.Items.Add(new Language("it", "Italiano"));
            LanguageCombo.Items.Add(new Language("lv", "latviešu valoda"));
            LanguageCombo.Items.Add(new Language("hu", "magyar"));
            LanguageCombo.Items.Add(new Language("nl", "Nederlands"));
            LanguageCombo.Items.Add(new Language("no", "Norsk"));
            LanguageCombo.Items.Add(new Language("pl", "polski"));
            LanguageCombo.Items.Add(new Language("pt", "português"));
            LanguageCombo.Items.Add(new Language("ru", "русский"));
            LanguageCombo.Items.Add(new Language("si", "slovenščina"));
            LanguageCombo.Items.Add(new Language("fi", "suomi"));
            LanguageCombo.Items.Add(new Language("sv", "Svenska"));
            LanguageCombo.Items.Add(new Language("th", "ภาษาไทย"));

			// If no listed language matches the stored code, nothing is selected. Save then leaves
			// Language unchanged.
			foreach (Language lang in LanguageCombo.Items)
			{
                // The comparison is an exact, case-sensitive string comparison. For example, a
                // stored "DE" matches no item, so nothing is selected.
                if (lang.ShortName == parent.config.Language)
                {
                    LanguageCombo.SelectedItem = lang;
                    break;
                }
            }

        }

        /// <summary>
        /// Reapplies every text from the current Resources. It can run more than once, because each
        /// combo is rebuilt with the same count and order and its selection is restored by index.
        /// </summary>
        public void LoadLanguage()
        {
            this.Text = Resources.cfgTitle;
            this.tabPageUser.Text = Resources.cfgTabUser;
            this.tabPageOffice.Text = Resources.cfgTabOfficeIntegration;
			this.tabPageVideo.Text = Resources.cfgTabVideo;
            this.tabPageExternalApplication.Text = Resources.cfgTabExternalApplication;
            this.lblAlternateUrl.Text = Resources.cfgMyAlternateUrl;
            this.lblUrl.Text = Resources.cfgMyUrl;
            this.lblHotkey.Text = Resources.cfgMyHotkey;
            this.lblHotkeyAction.Text = Resources.cfgMyHotkeyAction;
            this.lblAutoOffline.Text = Resources.cfgMyAutoOffline;
            this.lblLanguage.Text = Resources.cfgMyLanguage;
            this.lblDocking.Text = Resources.cfgMyDock;
            this.lblPresenceProvider.Text = Resources.cfgOfficePresenceProvider;
			this.lblVideoEnabled.Text = Resources.cfgVideoEnabled;
			this.lblProxyServer.Text = Resources.cfgVideoProxyServer;
            this.labelOfficePresenceLogging.Text = Resources.cfgOfficePresenceLogging;
            this.linkOfficePresenceTrace.Text = Resources.cfgOpenTraceFolder;
            this.labelOutlookContactSearch.Text = Resources.cfgOutlookContactSearch;
            this.labelAutostart.Text = Resources.cfgAutoStart;
            this.labelStartMinimized.Text = Resources.cfgStartMini;
            this.labelShowInTaskbar.Text = Resources.cfgShowInTaskbar;
            this.labelSoftwarephoneAutostart.Text = Resources.cfgSoftwarephoneAutostart;
            this.labelTrace.Text = Resources.cfgWriteTrace;
            this.traceLink.Text = Resources.cfgOpenTraceFolder;
            this.SaveBtn.Text = Resources.cfgSave;
            this.CancelBtn.Text = Resources.cfgCancel;
            // This replaces the unlocalized label that the constructor set.
            this.versionLabel.Text = Resources.cfgVersion + " " + Application.ProductVersion;

            // The last presence-provider item is always the "none" entry added in the constructor,
            // so only it is relabelled. If IMProviders was null that list is empty and there is
            // nothing to relabel.
            if (this.cmbPresenceProvider.Items.Count > 0)
                this.cmbPresenceProvider.Items[this.cmbPresenceProvider.Items.Count - 1] = Resources.cfgOfficeProviderNone;

            // Clearing the items resets SelectedIndex to -1, so the selection is saved and
            // restored by position. This relies on every rebuilt list keeping the same order and
            // count as before.
            int selectedIndex = this.AutoPresenceCombo.SelectedIndex;
            // When the constructor calls this, nothing is selected yet, so selectedIndex is -1 and
            // is restored as -1. The designer's English items are replaced here.
            this.AutoPresenceCombo.Items.Clear();
            this.AutoPresenceCombo.Items.Add(Resources.cfgMyOfflineNever);
            this.AutoPresenceCombo.Items.Add(Resources.cfgMyOffline1);
            // cfgMyOfflineGreater is a format string. For example, 5 is inserted at {0} to produce
            // the five-minute entry.
            this.AutoPresenceCombo.Items.Add(string.Format(Resources.cfgMyOfflineGreater, 5));
            this.AutoPresenceCombo.Items.Add(string.Format(Resources.cfgMyOfflineGreater, 10));
            this.AutoPresenceCombo.Items.Add(string.Format(Resources.cfgMyOfflineGreater, 15));
            // Assigning -1 clears the selection. Any other saved index is below 5 because the item
            // count stays at five.
            this.AutoPresenceCombo.SelectedIndex = selectedIndex;

            // This code seems a little awkward, but it needs to be awkward since we need to 
            // swap out the first (None) entry of the HotKeys collection and it's not possible
            // to just do it in place. So we're doing some freestyle hot-swapping.
            selectedIndex = this.HotkeyCombo.SelectedIndex;
            // The None entry's label is rebuilt from Resources, and the entry is removed and
            // reinserted so the combo shows the new text. The selected index is saved first
            // because removing item 0 changes the selection.
            var noneObject = (HotKey.HotKeyObject)this.HotkeyCombo.Items[0];
            // The item is removed and reinserted rather than changed in place, so the combo
            // redraws the new label.
            this.HotkeyCombo.Items.RemoveAt(0);
            // Only the label field changes. The key and modifier stay Keys.None and MODKEY(0), so
            // Config_Load can still match a stored "no hotkey" against this entry.
            noneObject.HotKeyID = string.Format("-- {0} --", Resources.cfgMyHotkeyNone);
            this.HotkeyCombo.Items.Insert(0, noneObject);
            this.HotkeyCombo.SelectedIndex = selectedIndex;

            // SaveBtn_Click reads index 1 as SHOW and every other index as COPY, so these two
            // items must stay in this order.
            selectedIndex = this.HotkeyActionCombo.SelectedIndex;
            this.HotkeyActionCombo.Items.Clear();
            this.HotkeyActionCombo.Items.Add(Resources.cfgMyHotkeyAction1);
            this.HotkeyActionCombo.Items.Add(Resources.cfgMyHotkeyAction2);
            this.HotkeyActionCombo.SelectedIndex = selectedIndex;

            // The position of each item must equal its DockingMode value, because Config_Load and
            // SaveBtn_Click convert directly between the index and DockingMode.
            selectedIndex = this.DockingCombo.SelectedIndex;
            this.DockingCombo.Items.Clear();
            this.DockingCombo.Items.Add(Resources.cfgMyDockNone);
            this.DockingCombo.Items.Add(Resources.cfgMyDockLeft);
            this.DockingCombo.Items.Add(Resources.cfgMyDockRight);
            this.DockingCombo.SelectedIndex = selectedIndex;

            this.lblExternalApplicationName.Text = Resources.cfgExternalApplicationName;
            this.lblExternalApplicationPath.Text = Resources.cfgExternalApplicationPath;
            this.lblExternalApplicationParameters.Text = Resources.cfgExternalApplicationParameters;
            this.lblExternalApplicationAutostart.Text = Resources.cfgExternalApplicationAutostart;
        }

        /// <summary>
        /// This runs after the constructor, so the combos already hold localized items and the
        /// index assignments below pick among them.
        /// </summary>
        private void Config_Load(object sender, EventArgs e)
        {
            InitLanguageDropdown();

            // The stored URLs appear exactly as saved. SaveBtn_Click compares the raw text against
            // them to decide on Reload.
            primaryUrl.Text = parent.config.PrimaryUrl;
            secondaryUrl.Text = parent.config.SecondaryUrl;

            // When autostart is forced it is shown as checked and locked. Save never stores
            // Autostart as true while it is forced.
            AutostartCheck.Checked = parent.config.Autostart || parent.config.AutostartForced;
            // A forced autostart locks the box, so the user cannot clear it.
            AutostartCheck.Enabled = !parent.config.AutostartForced;
            ShowInTaskbarCheck.Checked = parent.config.ShowInTaskbar;
            StartMinimizedCheck.Checked = parent.config.StartMinimized;
            SoftwarephoneAutostartCheck.Checked = parent.config.SoftwarephoneAutostart;
            SoftwarephoneDevicePostfix.Text = parent.config.SoftwarephoneDevicePostfix;

            TraceCheck.Checked = parent.config.TraceEnabled;
            // Only the value 1 counts as enabled. SaveBtn_Click writes back 1 or 0.
            OfficePresenceLoggingCheck.Checked = (parent.config.OfficeTraceEnabled == 1);
            OutlookContactSearchCheck.Checked = parent.config.OutlookSearchEnabled;

            // Load selected hotkey
            this.HotkeyCombo.SelectedIndex = 0;
            // A match needs HotKeyObject.Equals to compare key and modifier, because the combo
            // holds different instances.
            var currentHotkey = new HotKey.HotKeyObject((Keys)parent.config.HotKey, new HotKey.MODKEY(parent.config.HotKeyMod));
            // If no entry matches, the None entry chosen above stays selected. For example, a
            // stored F5 with modifier 6 matches the entry built from 2 | 4, while a modifier of 16
            // matches nothing and shows None.
            int index = 0;
            foreach (HotKey.HotKeyObject hotKeyObject in HotkeyCombo.Items)
            {
                if (hotKeyObject.Equals(currentHotkey))
                {
                    this.HotkeyCombo.SelectedIndex = index;
                    break;
                }
                ++index;
            }

            // Load selected hotkey action
            switch (parent.config.HotKeyAction)
            {
                // Every other action value, including COPY, selects index 0.
                case HotkeyAction.SHOW:
                    this.HotkeyActionCombo.SelectedIndex = 1;
                    break;
                default:
                    this.HotkeyActionCombo.SelectedIndex = 0;
                    break;
            }

			this.VideoEnabledCheck.Checked = parent.config.VideoEnabled;
			// The proxy text is shown unchanged, and SaveBtn_Click writes it back unchanged.
			this.videoProxy.Text = parent.config.VideoProxy;

			// Load correct value for auto offline combo
			if (parent.config.AutoAppearOffline <= 0)
				this.AutoPresenceCombo.SelectedIndex = 0;
			else if (parent.config.AutoAppearOffline <= 2)
				this.AutoPresenceCombo.SelectedIndex = 1;
			else if (parent.config.AutoAppearOffline <= 7)
				this.AutoPresenceCombo.SelectedIndex = 2;
			else if (parent.config.AutoAppearOffline <= 12)
				this.AutoPresenceCombo.SelectedIndex = 3;
			else
                this.AutoPresenceCombo.SelectedIndex = 4;

            // Combo indices 0, 1 and 2 map directly to DockingMode values, matching the order of
            // items added in LoadLanguage.
            this.DockingCombo.SelectedIndex = (int)parent.config.Docking;

			// Bit 1 of ConfigHideMask hides both the myPBX tab and the softphone tab. Bit 64 hides
			// only the softphone tab.
			if (string.IsNullOrWhiteSpace(parent.config.SoftwarephonePath) || (parent.config.ConfigHideMask & (int)ConfigHide.ADMIN) != 0)
            {
                // A removed tab's controls still hold the values loaded here, so SaveBtn_Click
                // writes them back unchanged and raises no Restart from them.
                this.tabControl1.TabPages.Remove(this.tabPageSoftwarephone);
            }

			if (!parent.config.VideoSupported)
            {
                // The video controls were already filled above, so saving keeps VideoEnabled as it
                // was stored.
                this.tabControl1.TabPages.Remove(this.tabPageVideo);
            }

			this.externalApplicationName.Text = parent.config.ExternalApplicationName;
			this.externalApplicationPath.Text = parent.config.ExternalApplicationPath;
			this.externalApplicationParameters.Text = parent.config.ExternalApplicationParameters;
            this.ExternalApplicationAutostartCheck.Checked = parent.config.ExternalApplicationAutostart;

			// Removing a page that is already gone is harmless, so overlapping conditions such as
			// bit 8 and !VideoSupported can both apply.
			if ((parent.config.ConfigHideMask & (int)ConfigHide.ADMIN) != 0) this.tabControl1.TabPages.Remove(this.tabPageMyPBX);
			if ((parent.config.ConfigHideMask & (int)ConfigHide.OFFICE) != 0) this.tabControl1.TabPages.Remove(this.tabPageOffice);
			if ((parent.config.ConfigHideMask & (int)ConfigHide.VIDEO) != 0) this.tabControl1.TabPages.Remove(this.tabPageVideo);
			if ((parent.config.ConfigHideMask & (int)ConfigHide.EXTERNAL) != 0) this.tabControl1.TabPages.Remove(this.tabPageExternalApplication);
			if ((parent.config.ConfigHideMask & (int)ConfigHide.SOFTWAREPHONE) != 0) this.tabControl1.TabPages.Remove(this.tabPageSoftwarephone);
			// Only the folder link is hidden. TraceCheck remains on its tab and its value is still
			// saved.
			if ((parent.config.ConfigHideMask & (int)ConfigHide.TRACE) != 0) this.traceLink.Hide();
        }

        /// <summary>
        /// The config needs no rollback, because nothing is written to it before Save. Only the
        /// language preview has to be undone.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // Selecting a language previews it immediately, so cancelling reloads the parent's
            // stored language to undo the preview.
            parent.LoadLanguage();
            this.DialogResult = DialogResult.Cancel;
            // After Dispose the instance cannot be shown again, so a new Config is needed to
            // reopen the dialog.
            this.Dispose();
        }

        /// <summary>
        /// A null or blank value is returned unchanged. Otherwise "start.htm" is replaced by
        /// "client.htm" anywhere in the trimmed string.
        /// </summary>
        private string FixUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            return url.Trim().Replace("start.htm", "client.htm");
        }

        /// <summary>
        /// Only input that parses as an IP address is expanded into the full client URL. Anything
        /// else, including a host name or a full URL, is returned unchanged.
        /// </summary>
        private string AutoCompleteUrl(string url)
        {
            try
            {
                // IPAddress.Parse throws on text that is not an address, and on null. The empty
                // catch turns both cases into returning the input unchanged.
                var ip = System.Net.IPAddress.Parse(url);
				return "http://" + ip + "/PBX0/MY/client.htm";
            }
            catch (Exception) 
			{
            }

			return url;
        }

		/// <summary>
		/// This is the same expansion with a websocket address.
		/// </summary>
		private string AutoCompleteVideoUrl(string url)
		{
			try
			{
				var ip = System.Net.IPAddress.Parse(url);
                return "ws://" + ip + "/PBX0/DEVICES/websocket";
			}
			catch (Exception)
			{
			}

			return url;
		}

		/// <summary>
		/// Restart is set to true only when one of the compared settings actually changes, and this
		/// method never sets it back to false. A flag already raised before the dialog opened stays
		/// raised.
		/// </summary>
		private void SaveBtn_Click(object sender, EventArgs e)
        {
            // Store the chosen value of the auto offline combo
            int timeout = 0; // never
            // Index order must match the AutoPresenceCombo items built in LoadLanguage: never, 1,
            // 5, 10 and 15 minutes.
            switch (this.AutoPresenceCombo.SelectedIndex)
            {
                case 1:
                    timeout = 1; // 1 minute
                    break;
                case 2:
                    timeout = 5; // 5 minutes
                    break;
                case 3:
                    timeout = 10; // 10 minutes
                    break;
                case 4:
                    timeout = 15; // 15 minutes
                    break;
                // An index of -1, with nothing selected, is also stored as 0.
                default:
                    timeout = 0; // never
                    break;
            }

            // Reload compares the raw text boxes against the stored URLs, before FixUrl and
            // AutoCompleteUrl run. A URL that only changes through trimming or auto-completion
            // still counts as changed and flags a reload.
            parent.config.Reload = parent.config.PrimaryUrl != primaryUrl.Text ||
                                parent.config.SecondaryUrl != secondaryUrl.Text ||
                                parent.config.AutoAppearOffline != timeout;

            parent.config.PrimaryUrl = AutoCompleteUrl(FixUrl(primaryUrl.Text));
            parent.config.SecondaryUrl = AutoCompleteUrl(FixUrl(secondaryUrl.Text));
            // Config_Load shows a stored value in the nearest bucket: 1 or 2 as 1 minute, 3 to 7
            // as 5, 8 to 12 as 10, and larger values as 15. For example, a stored 6 appears as 5
            // minutes, so saving without touching it writes 5, and the check above treats that as
            // a change and sets Reload.
            parent.config.AutoAppearOffline = timeout;

            // A forced autostart is never stored as true here, whatever the locked box shows.
            parent.config.Autostart = AutostartCheck.Checked && !parent.config.AutostartForced;
            parent.config.StartMinimized = StartMinimizedCheck.Checked;
            // StartMinimized above is stored without a restart, but a change to ShowInTaskbar
            // needs one.
            if (parent.config.ShowInTaskbar != ShowInTaskbarCheck.Checked)
            {
                parent.config.ShowInTaskbar = ShowInTaskbarCheck.Checked;
                parent.config.Restart = true;
            }

            if (parent.config.TraceEnabled != TraceCheck.Checked)
            {
                parent.config.TraceEnabled = TraceCheck.Checked;
                parent.config.Restart = true;
            }
			if (parent.config.SoftwarephoneAutostart != SoftwarephoneAutostartCheck.Checked)
			{
				parent.config.SoftwarephoneAutostart = SoftwarephoneAutostartCheck.Checked;
				parent.config.Restart = true;
			}
			if (parent.config.SoftwarephoneDevicePostfix != SoftwarephoneDevicePostfix.Text)
			{
				parent.config.SoftwarephoneDevicePostfix = SoftwarephoneDevicePostfix.Text;
				parent.config.Restart = true;
			}

            // The check box state is mapped to the integer form that Config_Load reads back.
            int officeTraceEnabled = OfficePresenceLoggingCheck.Checked ? 1 : 0;
            // Recording whether tracing changed lets the office-trace toggle be handled separately
            // from a full restart.
            parent.config.OfficeTraceChanged = (parent.config.OfficeTraceEnabled != officeTraceEnabled);
            parent.config.OfficeTraceEnabled = officeTraceEnabled;
            parent.config.OutlookSearchEnabled = OutlookContactSearchCheck.Checked;

            // The item is cast back to the HotKeyObject instance the constructor added, so its key
            // and modifier are the ones that were offered.
            var chosenHotKey = (HotKey.HotKeyObject)HotkeyCombo.SelectedItem;
            // SelectedItem is non-null here only because Config_Load always selects at least the
            // None entry.
            parent.config.HotKey = (int)chosenHotKey.HotKey;
            // The combined modifier value is stored as one integer. For example, 2 | 4 is stored
            // as 6 and matched again by Config_Load.
            parent.config.HotKeyMod = chosenHotKey.Modifier.type;

			if (this.parent.config.VideoEnabled != VideoEnabledCheck.Checked)
			{
				this.parent.config.VideoEnabled = VideoEnabledCheck.Checked;
				this.parent.config.Restart = true;
			}

            // The proxy text is stored raw, with no auto-completion and no restart.
            this.parent.config.VideoProxy = this.videoProxy.Text;

            // Save Hotkey Action
            parent.config.HotKeyAction = this.HotkeyActionCombo.SelectedIndex == 1 ? HotkeyAction.SHOW : HotkeyAction.COPY;
            // Setting DialogResult does not end this handler. Every assignment below still runs
            // before Dispose.
            DialogResult = DialogResult.OK;
            // The last item is the "none" entry whatever its label, so it is stored as "" rather
            // than its text. The constructor maps "" back to that entry on the next open.
            if (this.cmbPresenceProvider.SelectedIndex != this.cmbPresenceProvider.Items.Count - 1)
                parent.config.DefaultIMProvider = (string)this.cmbPresenceProvider.SelectedItem;
            else
                parent.config.DefaultIMProvider = "";

            // If the cast below is skipped, docking stays DOCK_NONE.
            DockingMode docking = DockingMode.DOCK_NONE;
            // With no language selected, the stored language is kept and no restart is requested.
            if (LanguageCombo.SelectedItem != null && parent.config.Language != ((Language)LanguageCombo.SelectedItem).ShortName)
            {
                parent.config.Language = ((Language)LanguageCombo.SelectedItem).ShortName;
                parent.config.Restart = true;
            }

            // Casting an int to an enum does not throw, so an index of -1 would be stored as
            // (DockingMode)(-1).
            try
            {
                docking = (DockingMode)this.DockingCombo.SelectedIndex;
            }
            catch { }

            // Only switching between docked and undocked needs a restart. Moving between left and
            // right is stored without one.
            if (parent.config.Docking == DockingMode.DOCK_NONE && docking != DockingMode.DOCK_NONE ||
                parent.config.Docking != DockingMode.DOCK_NONE && docking == DockingMode.DOCK_NONE)
            {
                // For example, going from DOCK_NONE to a docked mode, or back, sets Restart.
                parent.config.Restart = true;
            }
            parent.config.Docking = docking;


			// A changed path only flags a restart when it goes from empty to set or back. Editing
			// a non-empty path, the parameters or the autostart flag takes effect without one.
			if (parent.config.ExternalApplicationName != this.externalApplicationName.Text ||
                string.IsNullOrWhiteSpace(parent.config.ExternalApplicationPath) != string.IsNullOrWhiteSpace(this.externalApplicationPath.Text))
			{
				// For example, renaming the application sets Restart, changing the path from
				// "a.exe" to "b.exe" does not, and changing it from "" to "a.exe" does.
				parent.config.Restart = true;
			}

			this.parent.config.ExternalApplicationName = this.externalApplicationName.Text;
			this.parent.config.ExternalApplicationPath = this.externalApplicationPath.Text;
			this.parent.config.ExternalApplicationParameters = this.externalApplicationParameters.Text;
			this.parent.config.ExternalApplicationAutostart = this.ExternalApplicationAutostartCheck.Checked;


			// This reapplies the parent's stored language after the preview, which may have
			// changed just above.
			parent.LoadLanguage();
            // The form is disposed right after saving, so the caller reads the results from
            // parent.config and DialogResult, not from the controls.
            this.Dispose();
        }

        /// <summary>
        /// The folder is checked again at click time. Explorer is started with the path, and any
        /// failure to launch is ignored.
        /// </summary>
        private void traceLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(tracePath) && System.IO.Directory.Exists(tracePath))
                    System.Diagnostics.Process.Start("explorer.exe", tracePath);
            }
            catch { }
        }

        /// <summary>
        /// This also fires when InitLanguageDropdown sets the stored selection. Each change is
        /// previewed at once through the parent, and Save or Cancel later calls parent.LoadLanguage
        /// again.
        /// </summary>
        private void LanguageCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (LanguageCombo.SelectedItem != null)
            {
                parent.LoadLanguage(((Language)LanguageCombo.SelectedItem).ShortName);
            }
        }

        /// <summary>
        /// This opens the office presence trace folder, with the same click-time check and ignored
        /// failures as traceLink_LinkClicked.
        /// </summary>
        private void linkOfficePresenceTrace_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(officeTracePath) && System.IO.Directory.Exists(officeTracePath))
                    System.Diagnostics.Process.Start("explorer.exe", officeTracePath);
            }
            catch { }
        }

        /// <summary>
        /// Docked windows do not use the start-minimized and taskbar options, so those are disabled
        /// while docking is on.
        /// </summary>
        private void DockingCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This runs whenever the docking index changes, including when Config_Load restores
            // the stored mode, so the two check boxes match the stored docking mode from the
            // start.
            DockingMode docking = DockingMode.DOCK_NONE;
            try
            {
                docking = (DockingMode)DockingCombo.SelectedIndex;
            }
            catch { }

            // The boxes are only disabled. Their checked state is kept, and SaveBtn_Click still
            // writes it.
            if (docking != DockingMode.DOCK_NONE)
            {
                StartMinimizedCheck.Enabled = false;
                ShowInTaskbarCheck.Enabled = false;
            }
            else
            {
                StartMinimizedCheck.Enabled = true;
                ShowInTaskbarCheck.Enabled = true;
            }
        }

        /// <summary>
        /// CancelBtn_Click and SaveBtn_Click reach this through this.Dispose(), which passes
        /// disposing as true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control. Layout is suspended while the properties are set and
        /// resumed at the end. The English item lists given here for AutoPresenceCombo and
        /// HotkeyActionCombo are replaced by LoadLanguage. The tab pages are added in the order
        /// myPBX, User, Office, Softwarephone, Video and External application, and Config_Load may
        /// remove some of them.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Config));
            this.primaryUrl = new System.Windows.Forms.TextBox();
            this.lblUrl = new System.Windows.Forms.Label();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.SaveBtn = new System.Windows.Forms.Button();
            this.lblAlternateUrl = new System.Windows.Forms.Label();
            this.secondaryUrl = new System.Windows.Forms.TextBox();
            this.versionLabel = new System.Windows.Forms.Label();
            this.AutostartCheck = new System.Windows.Forms.CheckBox();
            this.cmbPresenceProvider = new System.Windows.Forms.ComboBox();
            this.lblPresenceProvider = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageMyPBX = new System.Windows.Forms.TabPage();
            this.labelTrace = new System.Windows.Forms.Label();
            this.labelAutostart = new System.Windows.Forms.Label();
            this.TraceCheck = new System.Windows.Forms.CheckBox();
            this.tabPageUser = new System.Windows.Forms.TabPage();
            this.labelStartMinimized = new System.Windows.Forms.Label();
            this.StartMinimizedCheck = new System.Windows.Forms.CheckBox();
            this.labelShowInTaskbar = new System.Windows.Forms.Label();
            this.DockingCombo = new System.Windows.Forms.ComboBox();
            this.lblDocking = new System.Windows.Forms.Label();
            this.ShowInTaskbarCheck = new System.Windows.Forms.CheckBox();
            this.AutoPresenceCombo = new System.Windows.Forms.ComboBox();
            this.HotkeyActionCombo = new System.Windows.Forms.ComboBox();
            this.HotkeyCombo = new System.Windows.Forms.ComboBox();
            this.lblAutoOffline = new System.Windows.Forms.Label();
            this.lblHotkeyAction = new System.Windows.Forms.Label();
            this.lblHotkey = new System.Windows.Forms.Label();
            this.LanguageCombo = new System.Windows.Forms.ComboBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.tabPageOffice = new System.Windows.Forms.TabPage();
            this.labelOutlookContactSearch = new System.Windows.Forms.Label();
            this.labelOfficePresenceLogging = new System.Windows.Forms.Label();
            this.OutlookContactSearchCheck = new System.Windows.Forms.CheckBox();
            this.linkOfficePresenceTrace = new System.Windows.Forms.LinkLabel();
            this.OfficePresenceLoggingCheck = new System.Windows.Forms.CheckBox();
            this.tabPageSoftwarephone = new System.Windows.Forms.TabPage();
            this.SoftwarephoneAutostartCheck = new System.Windows.Forms.CheckBox();
            this.labelSoftwarephoneDevicePostfix = new System.Windows.Forms.Label();
            this.SoftwarephoneDevicePostfix = new System.Windows.Forms.TextBox();
            this.labelSoftwarephoneAutostart = new System.Windows.Forms.Label();
            this.tabPageVideo = new System.Windows.Forms.TabPage();
            this.VideoEnabledCheck = new System.Windows.Forms.CheckBox();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.videoProxy = new System.Windows.Forms.TextBox();
            this.lblVideoEnabled = new System.Windows.Forms.Label();
            this.tabPageExternalApplication = new System.Windows.Forms.TabPage();
            this.ExternalApplicationAutostartCheck = new System.Windows.Forms.CheckBox();
            this.lblExternalApplicationAutostart = new System.Windows.Forms.Label();
            this.externalApplicationName = new System.Windows.Forms.TextBox();
            this.lblExternalApplicationName = new System.Windows.Forms.Label();
            this.externalApplicationPath = new System.Windows.Forms.TextBox();
            this.lblExternalApplicationPath = new System.Windows.Forms.Label();
            this.externalApplicationParameters = new System.Windows.Forms.TextBox();
            this.lblExternalApplicationParameters = new System.Windows.Forms.Label();
            this.traceLink = new System.Windows.Forms.LinkLabel();
            this.tabControl1.SuspendLayout();
            this.tabPageMyPBX.SuspendLayout();
            this.tabPageUser.SuspendLayout();
            this.tabPageOffice.SuspendLayout();
            this.tabPageSoftwarephone.SuspendLayout();
            this.tabPageVideo.SuspendLayout();
            this.tabPageExternalApplication.SuspendLayout();
            this.SuspendLayout();
            // 
            // primaryUrl
            // 
            this.primaryUrl.AccessibleDescription = "";
            this.primaryUrl.Location = new System.Drawing.Point(201, 7);
            this.primaryUrl.Name = "primaryUrl";
            this.primaryUrl.Size = new System.Drawing.Size(361, 20);
            this.primaryUrl.TabIndex = 0;
            // 
            // lblUrl
            // 
            this.lblUrl.AutoSize = true;
            this.lblUrl.Location = new System.Drawing.Point(9, 10);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(29, 13);
            this.lblUrl.TabIndex = 1;
            this.lblUrl.Text = "URL";
            // 
            // CancelBtn
            // 
            this.CancelBtn.Location = new System.Drawing.Point(346, 243);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(113, 23);
            this.CancelBtn.TabIndex = 91;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // SaveBtn
            // 
            this.SaveBtn.Location = new System.Drawing.Point(465, 243);
            this.SaveBtn.Name = "SaveBtn";
            this.SaveBtn.Size = new System.Drawing.Size(113, 23);
            this.SaveBtn.TabIndex = 90;
            this.SaveBtn.Text = "Save";
            this.SaveBtn.UseVisualStyleBackColor = true;
            this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
            // 
            // lblAlternateUrl
            // 
            this.lblAlternateUrl.AutoSize = true;
            this.lblAlternateUrl.Location = new System.Drawing.Point(9, 38);
            this.lblAlternateUrl.Name = "lblAlternateUrl";
            this.lblAlternateUrl.Size = new System.Drawing.Size(82, 13);
            this.lblAlternateUrl.TabIndex = 12;
            this.lblAlternateUrl.Text = "Alternative URL";
            // 
            // secondaryUrl
            // 
            this.secondaryUrl.AccessibleDescription = "";
            this.secondaryUrl.Location = new System.Drawing.Point(201, 35);
            this.secondaryUrl.Name = "secondaryUrl";
            this.secondaryUrl.Size = new System.Drawing.Size(361, 20);
            this.secondaryUrl.TabIndex = 1;
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.versionLabel.Location = new System.Drawing.Point(25, 248);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(42, 13);
            this.versionLabel.TabIndex = 13;
            this.versionLabel.Text = "Version";
            // 
            // AutostartCheck
            // 
            this.AutostartCheck.AutoSize = true;
            this.AutostartCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.AutostartCheck.Location = new System.Drawing.Point(201, 63);
            this.AutostartCheck.Name = "AutostartCheck";
            this.AutostartCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.AutostartCheck.Size = new System.Drawing.Size(15, 14);
            this.AutostartCheck.TabIndex = 80;
            this.AutostartCheck.UseVisualStyleBackColor = true;
            // 
            // cmbPresenceProvider
            // 
            this.cmbPresenceProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPresenceProvider.FormattingEnabled = true;
            this.cmbPresenceProvider.Location = new System.Drawing.Point(201, 6);
            this.cmbPresenceProvider.Name = "cmbPresenceProvider";
            this.cmbPresenceProvider.Size = new System.Drawing.Size(361, 21);
            this.cmbPresenceProvider.TabIndex = 10;
            // 
            // lblPresenceProvider
            // 
            this.lblPresenceProvider.AutoSize = true;
            this.lblPresenceProvider.Location = new System.Drawing.Point(9, 9);
            this.lblPresenceProvider.Name = "lblPresenceProvider";
            this.lblPresenceProvider.Size = new System.Drawing.Size(125, 13);
            this.lblPresenceProvider.TabIndex = 15;
            this.lblPresenceProvider.Text = "Office Presence Provider";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageMyPBX);
            this.tabControl1.Controls.Add(this.tabPageUser);
            this.tabControl1.Controls.Add(this.tabPageOffice);
            this.tabControl1.Controls.Add(this.tabPageSoftwarephone);
            this.tabControl1.Controls.Add(this.tabPageVideo);
            this.tabControl1.Controls.Add(this.tabPageExternalApplication);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(576, 225);
            this.tabControl1.TabIndex = 26;
            // 
            // tabPageMyPBX
            // 
            this.tabPageMyPBX.Controls.Add(this.labelTrace);
            this.tabPageMyPBX.Controls.Add(this.labelAutostart);
            this.tabPageMyPBX.Controls.Add(this.secondaryUrl);
            this.tabPageMyPBX.Controls.Add(this.primaryUrl);
            this.tabPageMyPBX.Controls.Add(this.TraceCheck);
            this.tabPageMyPBX.Controls.Add(this.lblUrl);
            this.tabPageMyPBX.Controls.Add(this.lblAlternateUrl);
            this.tabPageMyPBX.Controls.Add(this.AutostartCheck);
            this.tabPageMyPBX.Location = new System.Drawing.Point(4, 22);
            this.tabPageMyPBX.Name = "tabPageMyPBX";
            this.tabPageMyPBX.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMyPBX.Size = new System.Drawing.Size(568, 199);
            this.tabPageMyPBX.TabIndex = 0;
            this.tabPageMyPBX.Text = "myPBX";
            this.tabPageMyPBX.UseVisualStyleBackColor = true;
            // 
            // labelTrace
            // 
            this.labelTrace.AutoSize = true;
            this.labelTrace.Location = new System.Drawing.Point(9, 91);
            this.labelTrace.Name = "labelTrace";
            this.labelTrace.Size = new System.Drawing.Size(59, 13);
            this.labelTrace.TabIndex = 98;
            this.labelTrace.Text = "Write trace";
            // 
            // labelAutostart
            // 
            this.labelAutostart.AutoSize = true;
            this.labelAutostart.Location = new System.Drawing.Point(9, 63);
            this.labelAutostart.Name = "labelAutostart";
            this.labelAutostart.Size = new System.Drawing.Size(49, 13);
            this.labelAutostart.TabIndex = 96;
            this.labelAutostart.Text = "Autostart";
            // 
            // TraceCheck
            // 
            this.TraceCheck.AutoSize = true;
            this.TraceCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.TraceCheck.Location = new System.Drawing.Point(201, 91);
            this.TraceCheck.Name = "TraceCheck";
            this.TraceCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.TraceCheck.Size = new System.Drawing.Size(15, 14);
            this.TraceCheck.TabIndex = 92;
            this.TraceCheck.UseVisualStyleBackColor = true;
            // 
            // tabPageUser
            // 
            this.tabPageUser.Controls.Add(this.labelStartMinimized);
            this.tabPageUser.Controls.Add(this.StartMinimizedCheck);
            this.tabPageUser.Controls.Add(this.labelShowInTaskbar);
            this.tabPageUser.Controls.Add(this.DockingCombo);
            this.tabPageUser.Controls.Add(this.lblDocking);
            this.tabPageUser.Controls.Add(this.ShowInTaskbarCheck);
            this.tabPageUser.Controls.Add(this.AutoPresenceCombo);
            this.tabPageUser.Controls.Add(this.HotkeyActionCombo);
            this.tabPageUser.Controls.Add(this.HotkeyCombo);
            this.tabPageUser.Controls.Add(this.lblAutoOffline);
            this.tabPageUser.Controls.Add(this.lblHotkeyAction);
            this.tabPageUser.Controls.Add(this.lblHotkey);
            this.tabPageUser.Controls.Add(this.LanguageCombo);
            this.tabPageUser.Controls.Add(this.lblLanguage);
            this.tabPageUser.Location = new System.Drawing.Point(4, 22);
            this.tabPageUser.Name = "tabPageUser";
            this.tabPageUser.Size = new System.Drawing.Size(568, 199);
            this.tabPageUser.TabIndex = 4;
            this.tabPageUser.Text = "User settings";
            this.tabPageUser.UseVisualStyleBackColor = true;
            // 
            // labelStartMinimized
            // 
            this.labelStartMinimized.AutoSize = true;
            this.labelStartMinimized.Location = new System.Drawing.Point(9, 171);
            this.labelStartMinimized.Name = "labelStartMinimized";
            this.labelStartMinimized.Size = new System.Drawing.Size(77, 13);
            this.labelStartMinimized.TabIndex = 97;
            this.labelStartMinimized.Text = "Start minimized";
            // 
            // StartMinimizedCheck
            // 
            this.StartMinimizedCheck.AutoSize = true;
            this.StartMinimizedCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.StartMinimizedCheck.Location = new System.Drawing.Point(201, 170);
            this.StartMinimizedCheck.Name = "StartMinimizedCheck";
            this.StartMinimizedCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.StartMinimizedCheck.Size = new System.Drawing.Size(15, 14);
            this.StartMinimizedCheck.TabIndex = 96;
            this.StartMinimizedCheck.UseVisualStyleBackColor = true;
            // 
            // labelShowInTaskbar
            // 
            this.labelShowInTaskbar.AutoSize = true;
            this.labelShowInTaskbar.Location = new System.Drawing.Point(9, 144);
            this.labelShowInTaskbar.Name = "labelShowInTaskbar";
            this.labelShowInTaskbar.Size = new System.Drawing.Size(83, 13);
            this.labelShowInTaskbar.TabIndex = 95;
            this.labelShowInTaskbar.Text = "Show in taskbar";
            // 
            // DockingCombo
            // 
            this.DockingCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DockingCombo.FormattingEnabled = true;
            this.DockingCombo.Location = new System.Drawing.Point(201, 114);
            this.DockingCombo.Name = "DockingCombo";
            this.DockingCombo.Size = new System.Drawing.Size(361, 21);
            this.DockingCombo.TabIndex = 27;
            this.DockingCombo.SelectedIndexChanged += new System.EventHandler(this.DockingCombo_SelectedIndexChanged);
            // 
            // lblDocking
            // 
            this.lblDocking.AutoSize = true;
            this.lblDocking.Location = new System.Drawing.Point(9, 117);
            this.lblDocking.Name = "lblDocking";
            this.lblDocking.Size = new System.Drawing.Size(76, 13);
            this.lblDocking.TabIndex = 28;
            this.lblDocking.Text = "Docking mode";
            // 
            // ShowInTaskbarCheck
            // 
            this.ShowInTaskbarCheck.AutoSize = true;
            this.ShowInTaskbarCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ShowInTaskbarCheck.Location = new System.Drawing.Point(201, 144);
            this.ShowInTaskbarCheck.Name = "ShowInTaskbarCheck";
            this.ShowInTaskbarCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ShowInTaskbarCheck.Size = new System.Drawing.Size(15, 14);
            this.ShowInTaskbarCheck.TabIndex = 94;
            this.ShowInTaskbarCheck.UseVisualStyleBackColor = true;
            // 
            // AutoPresenceCombo
            // 
            this.AutoPresenceCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AutoPresenceCombo.FormattingEnabled = true;
            this.AutoPresenceCombo.Items.AddRange(new object[] {
            "Never",
            "After 1 minute",
            "After 5 minutes",
            "After 10 minutes",
            "After 15 minutes"});
            this.AutoPresenceCombo.Location = new System.Drawing.Point(201, 33);
            this.AutoPresenceCombo.Name = "AutoPresenceCombo";
            this.AutoPresenceCombo.Size = new System.Drawing.Size(361, 21);
            this.AutoPresenceCombo.TabIndex = 26;
            // 
            // HotkeyActionCombo
            // 
            this.HotkeyActionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HotkeyActionCombo.FormattingEnabled = true;
            this.HotkeyActionCombo.Items.AddRange(new object[] {
            "Show myPBX and paste selected phone number",
            "Show myPBX"});
            this.HotkeyActionCombo.Location = new System.Drawing.Point(201, 87);
            this.HotkeyActionCombo.Name = "HotkeyActionCombo";
            this.HotkeyActionCombo.Size = new System.Drawing.Size(361, 21);
            this.HotkeyActionCombo.TabIndex = 24;
            // 
            // HotkeyCombo
            // 
            this.HotkeyCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.HotkeyCombo.FormattingEnabled = true;
            this.HotkeyCombo.Location = new System.Drawing.Point(201, 60);
            this.HotkeyCombo.Name = "HotkeyCombo";
            this.HotkeyCombo.Size = new System.Drawing.Size(361, 21);
            this.HotkeyCombo.TabIndex = 22;
            // 
            // lblAutoOffline
            // 
            this.lblAutoOffline.AutoSize = true;
            this.lblAutoOffline.Location = new System.Drawing.Point(9, 36);
            this.lblAutoOffline.Name = "lblAutoOffline";
            this.lblAutoOffline.Size = new System.Drawing.Size(99, 13);
            this.lblAutoOffline.TabIndex = 25;
            this.lblAutoOffline.Text = "Auto Appear Offline";
            // 
            // lblHotkeyAction
            // 
            this.lblHotkeyAction.AutoSize = true;
            this.lblHotkeyAction.Location = new System.Drawing.Point(9, 90);
            this.lblHotkeyAction.Name = "lblHotkeyAction";
            this.lblHotkeyAction.Size = new System.Drawing.Size(74, 13);
            this.lblHotkeyAction.TabIndex = 23;
            this.lblHotkeyAction.Text = "Hotkey Action";
            // 
            // lblHotkey
            // 
            this.lblHotkey.AutoSize = true;
            this.lblHotkey.Location = new System.Drawing.Point(9, 63);
            this.lblHotkey.Name = "lblHotkey";
            this.lblHotkey.Size = new System.Drawing.Size(41, 13);
            this.lblHotkey.TabIndex = 21;
            this.lblHotkey.Text = "Hotkey";
            // 
            // LanguageCombo
            // 
            this.LanguageCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LanguageCombo.FormattingEnabled = true;
            this.LanguageCombo.Location = new System.Drawing.Point(201, 6);
            this.LanguageCombo.Name = "LanguageCombo";
            this.LanguageCombo.Size = new System.Drawing.Size(361, 21);
            this.LanguageCombo.TabIndex = 19;
            this.LanguageCombo.SelectedIndexChanged += new System.EventHandler(this.LanguageCombo_SelectedIndexChanged);
            // 
            // lblLanguage
            // 
            this.lblLanguage.AutoSize = true;
            this.lblLanguage.Location = new System.Drawing.Point(9, 9);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(55, 13);
            this.lblLanguage.TabIndex = 20;
            this.lblLanguage.Text = "Language";
            // 
            // tabPageOffice
            // 
            this.tabPageOffice.Controls.Add(this.labelOutlookContactSearch);
            this.tabPageOffice.Controls.Add(this.labelOfficePresenceLogging);
            this.tabPageOffice.Controls.Add(this.OutlookContactSearchCheck);
            this.tabPageOffice.Controls.Add(this.linkOfficePresenceTrace);
            this.tabPageOffice.Controls.Add(this.OfficePresenceLoggingCheck);
            this.tabPageOffice.Controls.Add(this.cmbPresenceProvider);
            this.tabPageOffice.Controls.Add(this.lblPresenceProvider);
            this.tabPageOffice.Location = new System.Drawing.Point(4, 22);
            this.tabPageOffice.Name = "tabPageOffice";
            this.tabPageOffice.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageOffice.Size = new System.Drawing.Size(568, 199);
            this.tabPageOffice.TabIndex = 1;
            this.tabPageOffice.Text = "Office Integration";
            this.tabPageOffice.UseVisualStyleBackColor = true;
            // 
            // labelOutlookContactSearch
            // 
            this.labelOutlookContactSearch.AutoSize = true;
            this.labelOutlookContactSearch.Location = new System.Drawing.Point(9, 90);
            this.labelOutlookContactSearch.Name = "labelOutlookContactSearch";
            this.labelOutlookContactSearch.Size = new System.Drawing.Size(115, 13);
            this.labelOutlookContactSearch.TabIndex = 97;
            this.labelOutlookContactSearch.Text = "OutlookContactSearch";
            // 
            // labelOfficePresenceLogging
            // 
            this.labelOfficePresenceLogging.AutoSize = true;
            this.labelOfficePresenceLogging.Location = new System.Drawing.Point(9, 36);
            this.labelOfficePresenceLogging.Name = "labelOfficePresenceLogging";
            this.labelOfficePresenceLogging.Size = new System.Drawing.Size(124, 13);
            this.labelOfficePresenceLogging.TabIndex = 96;
            this.labelOfficePresenceLogging.Text = "Office Presence Logging";
            // 
            // OutlookContactSearchCheck
            // 
            this.OutlookContactSearchCheck.AutoSize = true;
            this.OutlookContactSearchCheck.Location = new System.Drawing.Point(201, 90);
            this.OutlookContactSearchCheck.Name = "OutlookContactSearchCheck";
            this.OutlookContactSearchCheck.Size = new System.Drawing.Size(15, 14);
            this.OutlookContactSearchCheck.TabIndex = 95;
            this.OutlookContactSearchCheck.UseVisualStyleBackColor = true;
            // 
            // linkOfficePresenceTrace
            // 
            this.linkOfficePresenceTrace.AutoSize = true;
            this.linkOfficePresenceTrace.Location = new System.Drawing.Point(222, 37);
            this.linkOfficePresenceTrace.Name = "linkOfficePresenceTrace";
            this.linkOfficePresenceTrace.Size = new System.Drawing.Size(89, 13);
            this.linkOfficePresenceTrace.TabIndex = 94;
            this.linkOfficePresenceTrace.TabStop = true;
            this.linkOfficePresenceTrace.Text = "Open trace folder";
            this.linkOfficePresenceTrace.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOfficePresenceTrace_LinkClicked);
            // 
            // OfficePresenceLoggingCheck
            // 
            this.OfficePresenceLoggingCheck.AutoSize = true;
            this.OfficePresenceLoggingCheck.Location = new System.Drawing.Point(201, 36);
            this.OfficePresenceLoggingCheck.Name = "OfficePresenceLoggingCheck";
            this.OfficePresenceLoggingCheck.Size = new System.Drawing.Size(15, 14);
            this.OfficePresenceLoggingCheck.TabIndex = 16;
            this.OfficePresenceLoggingCheck.UseVisualStyleBackColor = true;
            // 
            // tabPageSoftwarephone
            // 
            this.tabPageSoftwarephone.Controls.Add(this.SoftwarephoneAutostartCheck);
            this.tabPageSoftwarephone.Controls.Add(this.labelSoftwarephoneDevicePostfix);
            this.tabPageSoftwarephone.Controls.Add(this.SoftwarephoneDevicePostfix);
            this.tabPageSoftwarephone.Controls.Add(this.labelSoftwarephoneAutostart);
            this.tabPageSoftwarephone.Location = new System.Drawing.Point(4, 22);
            this.tabPageSoftwarephone.Name = "tabPageSoftwarephone";
            this.tabPageSoftwarephone.Size = new System.Drawing.Size(568, 199);
            this.tabPageSoftwarephone.TabIndex = 5;
            this.tabPageSoftwarephone.Text = "Softwarephone";
            this.tabPageSoftwarephone.UseVisualStyleBackColor = true;
            // 
            // SoftwarephoneAutostartCheck
            // 
            this.SoftwarephoneAutostartCheck.AutoSize = true;
            this.SoftwarephoneAutostartCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SoftwarephoneAutostartCheck.Location = new System.Drawing.Point(201, 10);
            this.SoftwarephoneAutostartCheck.Name = "SoftwarephoneAutostartCheck";
            this.SoftwarephoneAutostartCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.SoftwarephoneAutostartCheck.Size = new System.Drawing.Size(15, 14);
            this.SoftwarephoneAutostartCheck.TabIndex = 99;
            this.SoftwarephoneAutostartCheck.UseVisualStyleBackColor = true;
            // 
            // labelSoftwarephoneDevicePostfix
            // 
            this.labelSoftwarephoneDevicePostfix.AutoSize = true;
            this.labelSoftwarephoneDevicePostfix.Location = new System.Drawing.Point(9, 36);
            this.labelSoftwarephoneDevicePostfix.Name = "labelSoftwarephoneDevicePostfix";
            this.labelSoftwarephoneDevicePostfix.Size = new System.Drawing.Size(74, 13);
            this.labelSoftwarephoneDevicePostfix.TabIndex = 98;
            this.labelSoftwarephoneDevicePostfix.Text = "Device postfix";
            // 
            // SoftwarephoneDevicePostfix
            // 
            this.SoftwarephoneDevicePostfix.AccessibleDescription = "";
            this.SoftwarephoneDevicePostfix.Location = new System.Drawing.Point(201, 33);
            this.SoftwarephoneDevicePostfix.Name = "SoftwarephoneDevicePostfix";
            this.SoftwarephoneDevicePostfix.Size = new System.Drawing.Size(361, 20);
            this.SoftwarephoneDevicePostfix.TabIndex = 97;
            // 
            // labelSoftwarephoneAutostart
            // 
            this.labelSoftwarephoneAutostart.AutoSize = true;
            this.labelSoftwarephoneAutostart.Location = new System.Drawing.Point(9, 10);
            this.labelSoftwarephoneAutostart.Name = "labelSoftwarephoneAutostart";
            this.labelSoftwarephoneAutostart.Size = new System.Drawing.Size(102, 13);
            this.labelSoftwarephoneAutostart.TabIndex = 100;
            this.labelSoftwarephoneAutostart.Text = "Start softwarephone";
            // 
            // tabPageVideo
            // 
            this.tabPageVideo.Controls.Add(this.VideoEnabledCheck);
            this.tabPageVideo.Controls.Add(this.lblProxyServer);
            this.tabPageVideo.Controls.Add(this.videoProxy);
            this.tabPageVideo.Controls.Add(this.lblVideoEnabled);
            this.tabPageVideo.Location = new System.Drawing.Point(4, 22);
            this.tabPageVideo.Name = "tabPageVideo";
            this.tabPageVideo.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageVideo.Size = new System.Drawing.Size(568, 199);
            this.tabPageVideo.TabIndex = 2;
            this.tabPageVideo.Text = "Video";
            this.tabPageVideo.UseVisualStyleBackColor = true;
            // 
            // VideoEnabledCheck
            // 
            this.VideoEnabledCheck.AutoSize = true;
            this.VideoEnabledCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.VideoEnabledCheck.Location = new System.Drawing.Point(201, 10);
            this.VideoEnabledCheck.Name = "VideoEnabledCheck";
            this.VideoEnabledCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.VideoEnabledCheck.Size = new System.Drawing.Size(15, 14);
            this.VideoEnabledCheck.TabIndex = 95;
            this.VideoEnabledCheck.UseVisualStyleBackColor = true;
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.AutoSize = true;
            this.lblProxyServer.Location = new System.Drawing.Point(9, 36);
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.Size = new System.Drawing.Size(67, 13);
            this.lblProxyServer.TabIndex = 25;
            this.lblProxyServer.Text = "Proxy Server";
            // 
            // videoProxy
            // 
            this.videoProxy.AccessibleDescription = "";
            this.videoProxy.Location = new System.Drawing.Point(201, 33);
            this.videoProxy.Name = "videoProxy";
            this.videoProxy.Size = new System.Drawing.Size(361, 20);
            this.videoProxy.TabIndex = 24;
            // 
            // lblVideoEnabled
            // 
            this.lblVideoEnabled.AutoSize = true;
            this.lblVideoEnabled.Location = new System.Drawing.Point(9, 10);
            this.lblVideoEnabled.Name = "lblVideoEnabled";
            this.lblVideoEnabled.Size = new System.Drawing.Size(124, 13);
            this.lblVideoEnabled.TabIndex = 96;
            this.lblVideoEnabled.Text = "Video telephony enabled";
            // 
            // tabPageExternalApplication
            // 
            this.tabPageExternalApplication.Controls.Add(this.ExternalApplicationAutostartCheck);
            this.tabPageExternalApplication.Controls.Add(this.lblExternalApplicationAutostart);
            this.tabPageExternalApplication.Controls.Add(this.externalApplicationName);
            this.tabPageExternalApplication.Controls.Add(this.lblExternalApplicationName);
            this.tabPageExternalApplication.Controls.Add(this.externalApplicationPath);
            this.tabPageExternalApplication.Controls.Add(this.lblExternalApplicationPath);
            this.tabPageExternalApplication.Controls.Add(this.externalApplicationParameters);
            this.tabPageExternalApplication.Controls.Add(this.lblExternalApplicationParameters);
            this.tabPageExternalApplication.Location = new System.Drawing.Point(4, 22);
            this.tabPageExternalApplication.Name = "tabPageExternalApplication";
            this.tabPageExternalApplication.Size = new System.Drawing.Size(568, 199);
            this.tabPageExternalApplication.TabIndex = 3;
            this.tabPageExternalApplication.Text = "External application";
            this.tabPageExternalApplication.UseVisualStyleBackColor = true;
            // 
            // ExternalApplicationAutostartCheck
            // 
            this.ExternalApplicationAutostartCheck.AutoSize = true;
            this.ExternalApplicationAutostartCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ExternalApplicationAutostartCheck.Location = new System.Drawing.Point(201, 90);
            this.ExternalApplicationAutostartCheck.Name = "ExternalApplicationAutostartCheck";
            this.ExternalApplicationAutostartCheck.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ExternalApplicationAutostartCheck.Size = new System.Drawing.Size(15, 14);
            this.ExternalApplicationAutostartCheck.TabIndex = 97;
            this.ExternalApplicationAutostartCheck.UseVisualStyleBackColor = true;
            // 
            // lblExternalApplicationAutostart
            // 
            this.lblExternalApplicationAutostart.AutoSize = true;
            this.lblExternalApplicationAutostart.Location = new System.Drawing.Point(9, 90);
            this.lblExternalApplicationAutostart.Name = "lblExternalApplicationAutostart";
            this.lblExternalApplicationAutostart.Size = new System.Drawing.Size(49, 13);
            this.lblExternalApplicationAutostart.TabIndex = 98;
            this.lblExternalApplicationAutostart.Text = "Autostart";
            // 
            // externalApplicationName
            // 
            this.externalApplicationName.AccessibleDescription = "";
            this.externalApplicationName.Location = new System.Drawing.Point(201, 6);
            this.externalApplicationName.Name = "externalApplicationName";
            this.externalApplicationName.Size = new System.Drawing.Size(361, 20);
            this.externalApplicationName.TabIndex = 17;
            // 
            // lblExternalApplicationName
            // 
            this.lblExternalApplicationName.AutoSize = true;
            this.lblExternalApplicationName.Location = new System.Drawing.Point(9, 9);
            this.lblExternalApplicationName.Name = "lblExternalApplicationName";
            this.lblExternalApplicationName.Size = new System.Drawing.Size(35, 13);
            this.lblExternalApplicationName.TabIndex = 18;
            this.lblExternalApplicationName.Text = "Name";
            // 
            // externalApplicationPath
            // 
            this.externalApplicationPath.AccessibleDescription = "";
            this.externalApplicationPath.Location = new System.Drawing.Point(201, 33);
            this.externalApplicationPath.Name = "externalApplicationPath";
            this.externalApplicationPath.Size = new System.Drawing.Size(361, 20);
            this.externalApplicationPath.TabIndex = 13;
            // 
            // lblExternalApplicationPath
            // 
            this.lblExternalApplicationPath.AutoSize = true;
            this.lblExternalApplicationPath.Location = new System.Drawing.Point(9, 36);
            this.lblExternalApplicationPath.Name = "lblExternalApplicationPath";
            this.lblExternalApplicationPath.Size = new System.Drawing.Size(29, 13);
            this.lblExternalApplicationPath.TabIndex = 15;
            this.lblExternalApplicationPath.Text = "Path";
            // 
            // externalApplicationParameters
            // 
            this.externalApplicationParameters.AccessibleDescription = "";
            this.externalApplicationParameters.Location = new System.Drawing.Point(201, 60);
            this.externalApplicationParameters.Name = "externalApplicationParameters";
            this.externalApplicationParameters.Size = new System.Drawing.Size(361, 20);
            this.externalApplicationParameters.TabIndex = 14;
            // 
            // lblExternalApplicationParameters
            // 
            this.lblExternalApplicationParameters.AutoSize = true;
            this.lblExternalApplicationParameters.Location = new System.Drawing.Point(9, 63);
            this.lblExternalApplicationParameters.Name = "lblExternalApplicationParameters";
            this.lblExternalApplicationParameters.Size = new System.Drawing.Size(60, 13);
            this.lblExternalApplicationParameters.TabIndex = 16;
            this.lblExternalApplicationParameters.Text = "Parameters";
            // 
            // traceLink
            // 
            this.traceLink.AutoSize = true;
            this.traceLink.Location = new System.Drawing.Point(153, 248);
            this.traceLink.Name = "traceLink";
            this.traceLink.Size = new System.Drawing.Size(89, 13);
            this.traceLink.TabIndex = 93;
            this.traceLink.TabStop = true;
            this.traceLink.Text = "Open trace folder";
            this.traceLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.traceLink_LinkClicked);
            // 
            // Config
            // 
            this.AcceptButton = this.SaveBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 277);
            this.Controls.Add(this.traceLink);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.SaveBtn);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Config";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "myPBX Configuration";
            this.Load += new System.EventHandler(this.Config_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPageMyPBX.ResumeLayout(false);
            this.tabPageMyPBX.PerformLayout();
            this.tabPageUser.ResumeLayout(false);
            this.tabPageUser.PerformLayout();
            this.tabPageOffice.ResumeLayout(false);
            this.tabPageOffice.PerformLayout();
            this.tabPageSoftwarephone.ResumeLayout(false);
            this.tabPageSoftwarephone.PerformLayout();
            this.tabPageVideo.ResumeLayout(false);
            this.tabPageVideo.PerformLayout();
            this.tabPageExternalApplication.ResumeLayout(false);
            this.tabPageExternalApplication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// These controls are created in InitializeComponent and read directly by the load and save
        /// code.
        /// </summary>
        TextBox primaryUrl;
        Label lblUrl;
        Button CancelBtn;
        Button SaveBtn;
        Label lblAlternateUrl;
        TextBox secondaryUrl;
        Label versionLabel;
        CheckBox AutostartCheck;
        /// <summary>
        /// Holds provider strings, and the none entry is always last.
        /// </summary>
        ComboBox cmbPresenceProvider;
        Label lblPresenceProvider;
        /// <summary>
        /// Config_Load removes pages from this control. Removing a page that is already gone does
        /// nothing.
        /// </summary>
        TabControl tabControl1;
        TabPage tabPageMyPBX;
        TabPage tabPageOffice;
        CheckBox TraceCheck;
        LinkLabel traceLink;
        CheckBox OfficePresenceLoggingCheck;
        LinkLabel linkOfficePresenceTrace;
        CheckBox ShowInTaskbarCheck;
        TabPage tabPageExternalApplication;
        TextBox externalApplicationPath;
        Label lblExternalApplicationPath;
        TextBox externalApplicationParameters;
        Label lblExternalApplicationParameters;
        TabPage tabPageVideo;
        CheckBox VideoEnabledCheck;
        Label lblProxyServer;
        TextBox videoProxy;
        Label lblVideoEnabled;
        TextBox externalApplicationName;
        Label lblExternalApplicationName;
        CheckBox ExternalApplicationAutostartCheck;
        Label lblExternalApplicationAutostart;
        CheckBox OutlookContactSearchCheck;
        private TabPage tabPageUser;
        private Label labelShowInTaskbar;
        /// <summary>
        /// The selected index of this combo is used directly as a DockingMode value.
        /// </summary>
        private ComboBox DockingCombo;
        private Label lblDocking;
        /// <summary>
        /// Holds five items whose indices SaveBtn_Click maps to 0, 1, 5, 10 and 15 minutes.
        /// </summary>
        private ComboBox AutoPresenceCombo;
        private ComboBox HotkeyActionCombo;
        /// <summary>
        /// Holds HotKeyObject items, and item 0 is the None entry.
        /// </summary>
        private ComboBox HotkeyCombo;
        private Label lblAutoOffline;
        private Label lblHotkeyAction;
        private Label lblHotkey;
        /// <summary>
        /// Holds Language items, and SaveBtn_Click stores their ShortName.
        /// </summary>
        private ComboBox LanguageCombo;
        private Label lblLanguage;
        private Label labelTrace;
        private Label labelAutostart;
        private Label labelStartMinimized;
        private CheckBox StartMinimizedCheck;
        private Label labelOutlookContactSearch;
        private Label labelOfficePresenceLogging;
        private TabPage tabPageSoftwarephone;
        private CheckBox SoftwarephoneAutostartCheck;
        private Label labelSoftwarephoneDevicePostfix;
        /// <summary>
        /// SaveBtn_Click compares this text with the stored postfix, and any difference sets
        /// Restart.
        /// </summary>
        private TextBox SoftwarephoneDevicePostfix;
        private Label labelSoftwarephoneAutostart;
    }
}
