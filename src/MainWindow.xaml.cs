/*
 * Lists serial ports whose WMI device description matches a fixed string, opens the chosen one and
 * reads the attached device's settings into the form, then writes edited settings back. The flow
 * is: opening the port drop-down rescans through FindPortByDescription into UsbPort, and a
 * selection sets SelPort. Connect opens sp, starts a 0.5 s timer whose handler keeps resending the
 * query commands, and awaits UpdateFormFromReplies, which pulls replies through
 * SerialReadLineAsync and fills the controls. The first name reply stops the timer and unlocks
 * editing. BtoneV2Pluged is fixed at connect time from the version radio buttons and selects the
 * command set, the baud rate and the reply parsing used by every one of these methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenveRel._2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A BindingList, so the Clear and Add calls made while the drop-down opens show up in the
        /// bound CBox_UsbPort.
        /// </summary>
        private readonly BindingList<USB_Port> UsbPort = new BindingList<USB_Port>();
        /// <summary>
        /// Filled once in the constructor with nine entries; the selected index, not the text,
        /// drives the byte sent to the device.
        /// </summary>
        private readonly List<BTone> LedBrightnessP_Values = new List<BTone>();
        /// <summary>
        /// Replaced by SetTimer on each connect and disposed by the connect handler's catch; its
        /// Elapsed handler resends the queries until a name reply stops it.
        /// </summary>
        private static System.Timers.Timer UsbConnectimer;

        /// <summary>
        /// Set from the port combo's selection; Btn_Connect_Click reads its USB_PortName for
        /// sp.PortName.
        /// </summary>
        private USB_Port SelPort;
        private BTone ConnectedBTone;

        /// <summary>
        /// One SerialPort reused for every connection; PortName and BaudRate are set again before
        /// each Open.
        /// </summary>
        private readonly SerialPort sp = new SerialPort();
        private bool Connected = false;
        /// <summary>
        /// Decided in Btn_Connect_Click and kept for the whole connection, because the version
        /// radio buttons stay disabled until it ends.
        /// </summary>
        private bool BtoneV2Pluged = false;
        private bool UsbRespnding = false;
        /// <summary>
        /// One-byte buffer written raw after "/7" when sending; its default 255 equals the byte for
        /// list index 8, and CBox_LEDBrightP_SelectionChanged overwrites it.
        /// </summary>
        private byte[] SelectedLedBrig_P = new byte[] { 255 };
        private byte[] LedBpraird_hexByte = new byte[] { 255 };
        private string LedBpair_Hex = "";
        private ProgressBar progbar = new ProgressBar();
        private ProgressBar progbarUsb = new ProgressBar();

        public MainWindow()
        {

            #region INIT

            System.Threading.Thread.Sleep(2000);
            InitializeComponent();
            // These calls touch named controls, so they must come after InitializeComponent.
            EnableBtVersionRb();
            DisableControls();
            CBox_LEDBrightP.ItemsSource = LedBrightnessP_Values; // bindolás

            // This builds nine entries, "1 (low)" through "9 (high)". List index 0..8 must stay in
            // step with the byte table in CBox_LEDBrightP_SelectionChanged and the "d…" table in
            // UpdateFormFromReplies.
            for (int i = 1; i < 10; i++)
            {
                string rangeText;
                switch (i)
                {
                    case 1:
                        rangeText = " (low)";
                        break;
                    case 9:
                        rangeText = " (high)";
                        break;
                    default:
                        rangeText = "";
                        break;
                }
                // i = 1 gives "1 (low)", i = 5 gives "5", and i = 9 gives "9 (high)".
                LedBrightnessP_Values.Add(new BTone(i + rangeText));// Led pair Brightness values
            }
            CBox_UsbPort.ItemsSource = UsbPort;            // bindolás
            // Setting the brightness index to -1 fires SelectionChanged, but no case matches it,
            // so SelectedLedBrig_P keeps 255.
            ClearSettings();

            #endregion
        }


        #region Find Ports

        /// <summary>
        /// Collects the name in brackets for each PnP entity whose Caption contains "(COM". An
        /// entity with a null Caption throws on ToString, and the empty catch skips that entity
        /// instead of stopping the scan.
        /// </summary>
        private static string[] FindAllPorts()
        {
            List<string> pList = new List<string>();
            foreach (ManagementObject p in FindPorts())
            {
                try
                {
                    if (p["Caption"].ToString().Contains("(COM"))
                    {
                        string name = ParseCOMName(p);
                        if (name != null)
                        {
                            pList.Add(name);
                        }
                    }
                }
                catch (Exception) { }
            }
            return pList.ToArray();
        }

        /// <summary>
        /// Parses out the COM port name from a ManagementObject's Name field.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string ParseCOMName(ManagementObject obj)
        {
            // "USB Serial (COM3)" gives start and end around "COM3", and Substring returns "COM3".
            // LastIndexOf makes the last bracket pair win, so "Dev (x) (COM5)" gives "COM5".
            string portname = obj["Name"].ToString();
            int start = portname.LastIndexOf("(");
            int end = portname.LastIndexOf(")");

            // Null when either bracket is missing; every caller skips null names.
            if (start != -1 && end != -1)
            {
                portname = portname.Substring(start + 1, end - start - 1);
                return portname;
            }
            return null;
        }

        /// <summary>
        /// Adds every serial port whose device matches the given description
        /// string to the port list. Always returns NULL.
        /// </summary>
        /// <param name="description">Localized description.  Check manufacturer's driver site for an INF to get a localized
        /// name for <paramref name="description"/></param>
        /// <returns></returns>
        private string FindPortByDescription(string description)
        {
            foreach (ManagementObject p in FindPorts())
            {
                try
                {
                    // Both sides are lowered, so the match ignores case. A null Description throws
                    // on ToString, and the catch skips that entity.
                    if (p["Description"].ToString().ToLower().Equals(description.ToLower()))
                    {
                        string name = ParseCOMName(p);
                        if (name != null)
                        {
                            // Every match is appended, not just the first; the drop-down handler
                            // clears the list first, so the combo shows only the current scan.
                            UsbPort.Add(new USB_Port(name, name + " - FENDEZO device"));
                        }
                    }
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// Gets the serial port connected to the first device that matches the given 
        /// manufacturer string, or NULL if nothing matches.
        /// </summary>
        /// <param name="manufacturer">Manufacturer name, as given by device driver.</param>
        /// <returns></returns>
        private static string FindPortByManufacturer(string manufacturer)
        {
            // Returns the first match. This search rethrows instead of skipping, so a null
            // Manufacturer on any entity ahead of the match ends the search with an exception.
            foreach (ManagementObject p in FindPorts())
            {
                try
                {
                    if (p["Manufacturer"].ToString().ToLower().Equals(manufacturer.ToLower()))
                    {
                        string name = ParseCOMName(p);
                        if (name != null)
                        {
                            return name;
                        }
                    }
                }
                catch (Exception) { throw; }
            }
            return null;
        }

        /// <summary>
        /// Find all device ports in the system
        /// </summary>
        /// <returns>arrai of the PnP entity WMI objects</returns>
        private static ManagementObject[] FindPorts()
        {
            try
            {
                // Queries every Win32_PnPEntity, not only ports, and callers do the filtering. Any
                // WMI failure returns an empty array, so callers find nothing rather than throw.
                using (ManagementObjectSearcher portSeacher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity"))
                using (ManagementObjectCollection portsFound = portSeacher.Get())
                {
                    // The results are copied into an array before the using blocks dispose the
                    // searcher and the collection.
                    List<ManagementObject> PortsRaw = new List<ManagementObject>();
                    foreach (ManagementObject p in portsFound)
                    {
                        PortsRaw.Add(p);
                    }

                    return PortsRaw.ToArray();
                }
            }
            catch (Exception e)
            {
                return new ManagementObject[0];
            }
        }

        #endregion

        #region Chose USB port

        private void CBox_UsbPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as cast yields null when nothing is selected, for example after the list is
            // cleared on a rescan.
            SelPort = CBox_UsbPort.SelectedItem as USB_Port;
            Btn_Connect.IsEnabled = true;

        }
        private void CBox_UsbPort_DropDownOpened(object sender, EventArgs e)
        {
            // A rescan on every open, so ports that have disappeared drop out of the list.
            UsbPort.Clear();
            FindPortByDescription("Silicon Labs CP210x USB to UART Bridge");

        }

        #endregion
        private void RunUsbConnectBar()
        {
        }

        private async void Btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles between connecting and disconnecting, and Connected tracks which
            // branch runs.
            if (!Connected)
            {
                // If neither version radio is checked, BtoneV2Pluged keeps its previous value,
                // which is false before the first connect.
                if (Rb_BtoneV2.IsChecked == true)
                {
                    BtoneV2Pluged = true;
                }
                else if (Rb_BtoneV1.IsChecked == true)
                {

                    BtoneV2Pluged = false;
                }

                try
                {
                    if (BtoneV2Pluged)
                    {
                        sp.PortName = SelPort.USB_PortName;
                        // V2 runs at 57600 baud and V1 at 9600.
                        sp.BaudRate = 57600;
                        sp.Open();
                        // The busy bar only runs for V2 and stops when UpdateFormFromReplies sees
                        // the first name reply.
                        progressBarUsb.IsIndeterminate = true;
                    }
                    else
                    {
                        sp.PortName = SelPort.USB_PortName;
                        sp.BaudRate = 9600;
                        sp.Open();
                    }
                    
                    Btn_Connect.Content = "Disconnect";
                    Connected = true;
                    DisableBtVersionRb();
                    // Polling starts before the read loop. The timer resends the query every 0.5 s
                    // until the first name reply stops it or the connection ends.
                    SetTimer();
                    UsbConnectimer.Start();
                    // UpdateFormFromReplies loops forever and only ends by throwing. When Disconnect
                    // closes the port, the pending read fails and lands in the catch below. A
                    // malformed reply does the same, so a bad line also resets the UI to
                    // disconnected.
                    await UpdateFormFromReplies().ConfigureAwait(true);
                }

                catch (Exception)
                {
                    // The connection has ended, so the startup polling ends with it.
                    UsbConnectimer?.Dispose();
                    Btn_Connect.Content = "Connect";
                    // This also runs when Open itself failed, so sp is left closed either way.
                    sp.Close();
                    Connected = false;
                    DisableControls();
                    EnableBtVersionRb();
                }
            }
            else
            {
                try
                {
                    // Only this path calls ClearSettings, so a user disconnect empties the fields,
                    // while a dropped connection leaves the last values shown.
                    sp.Close();
                    DisableControls();
                    ClearSettings();
                    Btn_Connect.Content = "Connect";
                    Connected = false;
                    EnableBtVersionRb();
                    progressBarUsb.IsIndeterminate = false;
                    
                }
                catch (Exception)
                {
                    // Any exception while closing still forces the UI and Connected into the
                    // disconnected state.
                    Btn_Connect.Content = "Connect";
                    DisableControls();
                    EnableBtVersionRb();
                    Connected = false;
                    progressBarUsb.IsIndeterminate = false;
                    MessageBox.Show(";-)");
                }
            }

        }
        private void DisableBtVersionRb()
        {
            // Locked while connected, so the protocol choice can't change under an open
            // connection.
            Rb_BtoneV1.IsEnabled = false;
            Rb_BtoneV2.IsEnabled = false;
        }
        private void EnableBtVersionRb()
        {
            Rb_BtoneV1.IsEnabled = true;
            Rb_BtoneV2.IsEnabled = true;
        }
        private void DisableControls()
        {
            // Unlike DisableControlsSending, this leaves Btn_Connect usable so the user can still
            // connect or disconnect.
            Btn_GetSettings.IsEnabled = false;
            Btn_SendSettings.IsEnabled = false;
            Rb_hidden.IsEnabled = false;
            Rb_visible.IsEnabled = false;
            Rb_SimpPair.IsEnabled = false;
            Rb_PinPair.IsEnabled = false;
            TxtBx_Name.IsEnabled = false;
            TxtBx_PIN.IsEnabled = false;
            Rb_Pair_clear.IsEnabled = false;
            Rb_Pair_keep.IsEnabled = false;
            CBox_LEDBrightP.IsEnabled = false;
        }
        private void EnableControls()
        {
            Btn_GetSettings.IsEnabled = true;
            Btn_SendSettings.IsEnabled = true;
            Rb_hidden.IsEnabled = true;
            Rb_visible.IsEnabled = true;
            TxtBx_Name.IsEnabled = true;
            if (BtoneV2Pluged)
            {
                Rb_SimpPair.IsEnabled = true;
                TxtBx_PIN.IsEnabled = false;
                Rb_PinPair.IsEnabled = true;
            }
            else
            {
                Rb_SimpPair.IsEnabled = false;
                TxtBx_PIN.IsEnabled = false;
                Rb_PinPair.IsEnabled = false;
            }
        }
        private void DisableControlsSending()
        {
            // Locks the whole form, including Connect, while commands are in flight;
            // EnableControlsSending unlocks it when a name reply arrives or from setProgBartoZero.
            Btn_Connect.IsEnabled = false;
            Btn_GetSettings.IsEnabled = false;
            Btn_SendSettings.IsEnabled = false;
            Rb_hidden.IsEnabled = false;
            Rb_visible.IsEnabled = false;
            Rb_SimpPair.IsEnabled = false;
            Rb_PinPair.IsEnabled = false;
            TxtBx_Name.IsEnabled = false;
            TxtBx_PIN.IsEnabled = false;
            Rb_Pair_clear.IsEnabled = false;
            Rb_Pair_keep.IsEnabled = false;
            CBox_LEDBrightP.IsEnabled = false;
        }
        private void EnableControlsSending()
        {
            Btn_Connect.IsEnabled = true;
            Btn_GetSettings.IsEnabled = true;
            Btn_SendSettings.IsEnabled = true;
            Rb_hidden.IsEnabled = true;
            Rb_visible.IsEnabled = true;
            TxtBx_Name.IsEnabled = true;
            // Unlike EnableControls, this also unlocks the pairing-keep radios and the brightness
            // combo.
            Rb_Pair_clear.IsEnabled = true;
            Rb_Pair_keep.IsEnabled = true;
            CBox_LEDBrightP.IsEnabled = true;
            if (BtoneV2Pluged)
            {
                Rb_SimpPair.IsEnabled = true;
                Rb_PinPair.IsEnabled = true;
                // For V2 the PIN box is editable only when PIN pairing is chosen, which matches
                // the Rb_PinPair click handler.
                if (Rb_PinPair.IsChecked == true)
                {
                    TxtBx_PIN.IsEnabled = true;
                }
                else
                {
                    TxtBx_PIN.IsEnabled = false;
                }
            }
            else
            {
                Rb_SimpPair.IsEnabled = false;
                TxtBx_PIN.IsEnabled = false;
                Rb_PinPair.IsEnabled = false;
                // V1 has no PIN setting, so any leftover PIN text is cleared.
                TxtBx_PIN.Text = "";
            }
        }
        /// <summary>
        /// Called from the timer's Elapsed handler, which runs on a thread-pool thread, so it only
        /// writes to sp and touches no controls.
        /// </summary>
        public void GetBtSettingsInit()
        {
            try
            {
                if (BtoneV2Pluged) /** Blueton V2 plugged **/
                {
                

                // Each V2 query is framed by '*' and '%'. The answers come back as "+NAME=",
                // "+SSP=" and "+PIN=" lines, which UpdateFormFromReplies parses.
                sp.Write("*AT+NAME%");
                sp.Write("*AT+SSP%");
                sp.Write("*AT+PIN%");
                sp.Write("/8\r");// Byte for sync        
                }
                else /** Blueton V1 plugged **/
                {
                // V1 has a single query, and its reply carries both the name and the hidden flag.
                sp.Write("*GET NAME\r");
                sp.Write("/8\r");// Byte for sync
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A user-triggered re-query. It locks the form first, and the form stays locked until a
        /// name reply or setProgBartoZero calls EnableControlsSending.
        /// </summary>
        public void GetBtSettings() 
        { 
            DisableControlsSending();
            try
            {
                if (BtoneV2Pluged) /** Blueton V2 plugged **/
                {
                    
                    sp.Write("*AT+NAME%");                
                    sp.Write("*AT+SSP%");
                    sp.Write("*AT+PIN%");
                    sp.Write("/8\r");// Byte for sync
                  
                    
                }
                else /** Blueton V1 plugged **/
                {
                    sp.Write("*GET NAME\r");
                    sp.Write("/8\r");// Byte for sync
                    
                }

            }
            catch (Exception)
            {
                // A failed write resets the form here directly; closing the port also fails the
                // pending read in the connect handler.
                sp.Close();
                DisableControls();
                ClearSettings();
                Btn_Connect.Content = "Connect";
                Connected = false;
                EnableBtVersionRb();
            } 
            
        }
        private void ClearSettings()
        {
            TxtBx_Name.Text = "";
            TxtBx_PIN.Text = "";
            Rb_hidden.IsChecked = false;
            Rb_visible.IsChecked = false;
            Rb_SimpPair.IsChecked = false;
            Rb_PinPair.IsChecked = false;
            Rb_Pair_clear.IsChecked = false;
            Rb_Pair_keep.IsChecked = false;
            // An index of -1 leaves SelectedLedBrig_P unchanged, because the selection handler has
            // no case for it.
            CBox_LEDBrightP.SelectedIndex = -1;
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // Setting Handled cancels the input whenever the text holds a non-digit: "7" passes
            // and "7a" is rejected.
            e.Handled = regex.IsMatch(e.Text);
        }
        private void Btn_GetSettings_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so the fields show only values from the new replies.
            ClearSettings();
            GetBtSettings();
            
        }
        private void Btn_SendSettings_Click(object sender, RoutedEventArgs e)
        {
            // The controls stay locked after the writes; a later EnableControlsSending call
            // unlocks them.
            DisableControlsSending();
            try
            {
                if (BtoneV2Pluged) /** Blueton V2 plugged **/
                {
                    sp.Write("*AT+NAME=" + TxtBx_Name.Text + "%");
                    // The PIN is sent even when simple pairing is selected, using whatever the box
                    // holds, including empty text.
                    sp.Write("*AT+PIN=" + TxtBx_PIN.Text + "%");
                    // If neither pairing radio is checked, no SSP command is sent; the visibility
                    // and keep/clear pairs below follow the same rule.
                    if (Rb_SimpPair.IsChecked == true)
                        sp.Write("*AT+SSP=1%");
                    else if (Rb_PinPair.IsChecked == true)
                        sp.Write("*AT+SSP=0%");

                    if (Rb_hidden.IsChecked == true)
                        sp.Write("/11\r");
                    else if (Rb_visible.IsChecked == true)
                        sp.Write("/10\r");

                    if (Rb_Pair_keep.IsChecked == true)
                        sp.Write("/a0\r");
                    else if (Rb_Pair_clear.IsChecked == true)
                        sp.Write("/a1\r");
                    // The brightness byte goes through the byte overload, so it reaches the port
                    // unchanged instead of passing through the port's text encoding. Index 3 sends
                    // "/7", 0x30, "\r".
                    sp.Write("/7");
                    sp.Write(SelectedLedBrig_P, 0, SelectedLedBrig_P.Length);
                    sp.Write("\r");

                    sp.Write("/9\r");
                    sp.Write("/5\r");           
                }
                else/** Blueton V1 plugged **/
                {
                    // V1 order: set the name, then *WRITE and *RESET, then the visibility command.
                    sp.Write("*SET NAME=" + TxtBx_Name.Text + "\r");
                    sp.Write("*WRITE\r");
                    sp.Write("*RESET\r");
                
                    // Unlike V2, V1 always sends a visibility command and falls back to hidden
                    // when visible isn't checked.
                    if (Rb_visible.IsChecked == true)
                        sp.Write("/10\r");
                    else
                        sp.Write("/11\r");
                    sp.Write("/9\r");
                }
            }
            catch (Exception)
            {
                // Closing the port ends the pending read, and its catch in Btn_Connect_Click resets
                // the form to disconnected.
                sp.Close();
            }
        }

        private void Rb_SimpPair_Click(object sender, RoutedEventArgs e)
        {
            // The PIN box follows the pairing choice: disabled for simple pairing and enabled for
            // PIN pairing.
            TxtBx_PIN.IsEnabled = false;
        }

        private void Rb_PinPair_Click(object sender, RoutedEventArgs e)
        {
            TxtBx_PIN.IsEnabled = true;
        }

        //Reset Progrssbar on sendng command

        private void setProgBartoZero(object sender, EventArgs e)
        {
            // Unlocks the form that the send and get handlers locked, and resets the progress bar.
            EnableControlsSending();
            progressBar1.Value = 0;

        }
        private void setProgBarUsbtoZero(object sender, EventArgs e)
        {
            // Resets only the value; the USB bar's indeterminate mode is switched off in the
            // connect handler and on the first name reply.
            progressBarUsb.Value = 0;

        }

        private void SetTimer()
        {
            // Create a timer with a half second interval.
            UsbConnectimer = new System.Timers.Timer(500);//Time value is based on milisecond so it is for 0.5 s
            // Hook up the Elapsed event for the timer. 
            UsbConnectimer.Elapsed += OnTimedEvent; // Connect with the method cauesd by the event
            // AutoReset keeps it firing every 500 ms, and setting Enabled already starts it.
            UsbConnectimer.AutoReset = true;
            UsbConnectimer.Enabled = true;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {

            // Runs on a thread-pool thread, not the UI thread.
            GetBtSettingsInit();

        }
        /// <summary>
        /// Each reply is dispatched on its prefix. For V1, every line returned also goes through
        /// the NAME= parsing at the end of the loop.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateFormFromReplies()
        {
            while (true)
            {
                string line = await SerialReadLineAsync(sp).ConfigureAwait(true);

                // "+NAME=ABC" puts "ABC" in the box. This first name reply ends the startup
                // polling and unlocks the form.
                if (line.StartsWith("+NAME="))
                {
                    
                    TxtBx_Name.Clear();
                    TxtBx_Name.Text += line.Substring(6);
                    EnableControlsSending();
                    UsbConnectimer.Stop();
                    UsbConnectimer.Enabled = false;

                    progressBarUsb.IsIndeterminate = false;

                }
                else if (line.StartsWith("+SSP="))
                {
                    // The character after "+SSP=": '1' selects simple pairing and '0' selects PIN
                    // pairing; any other character leaves the radios as they are.
                    char SSP = line.ElementAt(5);
                    switch (SSP)
                    {
                        case '1':
                            Rb_SimpPair.IsChecked = true;
                            TxtBx_PIN.IsEnabled = false;
                            break;
                        case '0':
                            Rb_PinPair.IsChecked = true;
                            TxtBx_PIN.IsEnabled = true;
                            break;
                    }
                }
                else if (line.StartsWith("+PIN="))
                {
                    TxtBx_PIN.Clear();
                    TxtBx_PIN.Text += line.Substring(5);
                }

                else if (line.StartsWith("a"))
                {
                    // The second character of the line: '1' means hidden, '0' means visible, and
                    // anything else clears both radios.
                    char hidden = line.ElementAt(1);
                    switch (hidden)
                    {
                        case '1':
                            Rb_hidden.IsChecked = true;
                            break;
                        case '0':
                            Rb_visible.IsChecked = true;
                            break;
                        default:
                            Rb_hidden.IsChecked = false;
                            Rb_visible.IsChecked = false;
                            break;
                    }

                    // The reader removes only the final newline and one more character, so earlier
                    // '\r' separators remain. Segment 2 holds "d…" and segment 3 holds "e…". For
                    // example, "a1\r…\rd48\re0" gives hidden, index 3 and keep. A line with fewer
                    // than four segments throws.
                    string[] lines = line.Split('\r');
                    string AD_ledbrightness = lines[2];
                    // The decimal values mirror the hex bytes that are sent: d16 is 0x10, d48 is
                    // 0x30 and d255 is 0xFF. An unknown value falls back to index 8.
                    switch (AD_ledbrightness)
                    {
                        case "d1":
                            CBox_LEDBrightP.SelectedIndex = 0;
                            break;
                        case "d16":
                            CBox_LEDBrightP.SelectedIndex = 1;
                            break;
                        case "d32":
                            CBox_LEDBrightP.SelectedIndex = 2;
                            break;
                        case "d48":
                            CBox_LEDBrightP.SelectedIndex = 3;
                            break;
                        case "d64":
                            CBox_LEDBrightP.SelectedIndex = 4;
                            break;
                        case "d80":
                            CBox_LEDBrightP.SelectedIndex = 5;
                            break;
                        case "d96":
                            CBox_LEDBrightP.SelectedIndex = 6;
                            break;
                        case "d112":
                            CBox_LEDBrightP.SelectedIndex = 7;
                            break;
                        case "d255":
                            CBox_LEDBrightP.SelectedIndex = 8;
                            break;
                        default:
                            CBox_LEDBrightP.SelectedIndex = 8;
                            break;
                    }
                    string AD_keeppair = lines[3];
                    switch (AD_keeppair)
                    {
                        // "e1" selects clear and "e0" selects keep, matching the "/a1" and "/a0"
                        // commands that are sent.
                        case "e1":
                            Rb_Pair_clear.IsChecked = true;
                            break;
                        case "e0":
                            Rb_Pair_keep.IsChecked = true;
                            break;
                        default:
                            Rb_Pair_keep.IsChecked = false;
                            Rb_Pair_clear.IsChecked = false;
                            break;
                    }
                }

                // The V1 reader returns only text that contains both "OK" and "NAME=", so indN is
                // found. The name runs from "NAME=" up to the next '\r': "NAME=ABC\r…OK" gives
                // "ABC".
                if (!BtoneV2Pluged)
                {

                    string data = "";


                    int indN = line.IndexOf("NAME=");
                    int indRet = line.IndexOf('\r', indN);
                    data = line.Substring(indN, indRet - indN);

                    if (data.StartsWith("NAME="))
                    {
                        TxtBx_Name.Clear();
                        TxtBx_Name.Text += data.Substring(5);
                        EnableControlsSending();
                        UsbConnectimer.Stop();
                        UsbConnectimer.Enabled = false;
                        progressBarUsb.IsIndeterminate = false;
                    }
                    // The hidden flag is read four characters before "NAME="; with indN at 10,
                    // index 6 is read.
                    char hidden = line.ElementAt(indN - 4);
                    switch (hidden)
                    {
                        case '1':
                            Rb_hidden.IsChecked = true;
                            break;
                        case '0':
                            Rb_visible.IsChecked = true;
                            break;
                        default:
                            Rb_hidden.IsChecked = false;
                            Rb_visible.IsChecked = false;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads one byte per ReadAsync and appends each decoded byte to result until a full reply
        /// for the current protocol has arrived.
        /// </summary>
        private async System.Threading.Tasks.Task<string> SerialReadLineAsync(SerialPort serialPort)
        {
            byte[] buffer = new byte[1];
            string result = string.Empty;
            string NewResult = string.Empty;
            do
            {

                // ConfigureAwait(false) is used only inside this reader. UpdateFormFromReplies awaits
                // with ConfigureAwait(true), so its control updates still run on the UI thread.
                await serialPort.BaseStream.ReadAsync(buffer, 0, 1).ConfigureAwait(false);
                result += serialPort.Encoding.GetString(buffer);

                // V2 replies end at serialPort.NewLine, and one more trailing character is cut
                // off, the "\r" before it. A line with an unknown prefix returns an empty string,
                // which UpdateFormFromReplies ignores.
                if (BtoneV2Pluged)
                {
                    if (result.EndsWith(serialPort.NewLine))
                    {
                        // With the default NewLine "\n", "+PIN=1234\r\n" becomes "+PIN=1234\r"
                        // here and then "+PIN=1234" below.
                        result = result.Substring(0, result.Length - serialPort.NewLine.Length);
                        if (BtoneV2Pluged)
                        {
                            if (result.StartsWith("+NAME="))
                            {
                                NewResult += result.Substring(0, result.Length - 1);
                            }
                            else if (result.StartsWith("+SSP="))
                            {
                                NewResult += result.Substring(0, result.Length - 1);
                            }
                            else if (result.StartsWith("+PIN="))
                            {
                                NewResult += result.Substring(0, result.Length - 1);
                            }

                            else if (result.StartsWith("a"))
                            {
                                NewResult += result.Substring(0, result.Length - 1);
                            }

                            return NewResult;
                        }
                    }
                }
                else
                {
                    // V1 keeps collecting across lines until the buffer holds both "OK" and
                    // "NAME=", so the whole multi-line reply comes back as one string with its
                    // '\r's intact.
                    if ((result.Contains("OK")))
                    {
                        if (result.Contains("NAME="))
                        {
                            return result;
                        }
                    }
                }



            } while (true);
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)

        {
            // DragMove throws unless the left button is down, so it is called only when the left
            // button is pressed; this lets the user drag the window by the grid.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CBox_LEDBrightP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the list index to the byte sent after "/7": 0 gives 0x01, 1 to 7 give 0x10 to
            // 0x70 in steps of 0x10, and 8 gives 0xFF. An index of -1 matches no case and keeps
            // the last byte.
            switch (CBox_LEDBrightP.SelectedIndex)
            {
                case 0:
                    SelectedLedBrig_P[0] = 0x01;
                    break;
                case 1:
                    SelectedLedBrig_P[0] = 0x10;
                    break;
                case 2:
                    SelectedLedBrig_P[0] = 0x20;
                    break;
                case 3:
                    SelectedLedBrig_P[0] = 0x30;
                    break;
                case 4:
                    SelectedLedBrig_P[0] = 0x40;
                    break;
                case 5:
                    SelectedLedBrig_P[0] = 0x50;
                    break;
                case 6:
                    SelectedLedBrig_P[0] = 0x60;
                    break;
                case 7:
                    SelectedLedBrig_P[0] = 0x70;
                    break;
                case 8:
                    SelectedLedBrig_P[0] = 0xFF;
                    break;
            }

        }
        private void CBox_LEDBrightP_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
