/*
 * Drives smart-card readers from a WPF window through two native wrappers. SSCardDriver calls
 * handle PIN, basic-information, record and debit operations and write their text result into a
 * StringBuilder. SSSE32 calls open a reader handle, power a card slot and exchange hex-encoded
 * APDUs. btnReaderOpen stores the handle in tbHander, and the close, power, status, command and
 * keypad handlers parse it back, so Open must run first. The start buttons launch background
 * workers that run the semicolon-separated command list from textBoxCommand against named readers.
 * All workers share one ManualResetEvent that Stop signals, and they hand log lines to the UI
 * thread through the dispatcher.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using log4net;

[assembly: log4net.Config.XmlConfigurator]

namespace SSSEDemo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each of the nine threads is only started, never joined. threadReader1 is reused by both
        /// start buttons, so starting again replaces the reference.
        /// </summary>
        Thread threadReader1;
        Thread threadReader2;
        Thread threadReader3;
        Thread threadReader4;
        Thread threadReader5;
        Thread threadReader6;
        Thread threadReader7;
        Thread threadReader8;
        Thread threadReader9;
        /// <summary>
        /// Static copy of the command text, taken when a start button is clicked. Each worker
        /// splits it once on entry, so edits made to textBoxCommand while a test runs do not reach
        /// running workers.
        /// </summary>
        static string ssCommandList;       

        /// <summary>
        /// Capacity given to every StringBuilder passed to SSCardDriver. The driver writes its
        /// result text or its error text into that builder.
        /// </summary>
        private static int BUFFER_LENGTH = 2048;
        /// <summary>
        /// Card type passed to most SSCardDriver calls. buttonReadBas and buttonConsume read the
        /// type from the iType box instead.
        /// </summary>
        private static int cardType = 3;
        /// <summary>
        /// Holds the last value returned by ICC_Reader_Open. The other handlers take the handle
        /// from tbHander, not from this field.
        /// </summary>
        private static int devNo = 0;
        /// <summary>
        /// Slot byte sent with the power, status and APDU calls from the UI handlers; it is set by
        /// cbCardSlot_SelectionChanged. The worker threads use their own fixed slot 0x01.
        /// </summary>
        private static byte cardSlot = 0;
        /// <summary>
        /// Receives the library information: bytes 0–15 are shown as the maker, 16–29 as the model
        /// and 30–31 as the version.
        /// </summary>
        private static byte[] libInfo = new byte[35];
        /// <summary>
        /// Shared response buffer for the UI-thread handlers. It is cleared before each call, so
        /// bytes from an earlier, longer reply do not linger. The workers allocate their own
        /// buffers.
        /// </summary>
        private static byte[] response = new byte[1024];
        private static byte cardStatus = 0;
        /// <summary>
        /// Filled by ICC_GetInputPassEx with the entered password. Only the first passLength bytes
        /// are decoded.
        /// </summary>
        private static byte[] cpass = new byte[128];

        /// <summary>
        /// Signature of logAdd, which the workers pass to Dispatcher.BeginInvoke so that list
        /// updates run on the UI thread.
        /// </summary>
        public delegate void UpdateLog(string data);

        public MainWindow()
        {
            InitializeComponent();
        }

        private void buttonVerifyPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            // A return code of 0 means success. On failure, the driver's text in result is
            // appended to the log message.
            retCode = SSCardDriver.iVerifyPIN(cardType, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add("校验密码成功");
            }
            else
            {
                listBoxLog.Items.Add("校验密码失败" + result.ToString());
            }
        }

        private void buttonChangePIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            retCode = SSCardDriver.iChangePIN(cardType, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add("修改密码成功");
            }
            else
            {
                listBoxLog.Items.Add("修改密码失败" + result.ToString());
            }
        }

        private void buttonReloadPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            // The new PIN comes from textBoxNewPin. The verify and change handlers pass no PIN
            // text at all.
            retCode = SSCardDriver.iReloadPIN(cardType, textBoxNewPin.Text, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add("重置密码成功");
            }
            else
            {
                listBoxLog.Items.Add("重置密码失败" + result.ToString());
            }
        }

        private void buttonUnblockPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            retCode = SSCardDriver.iUnblockPIN(cardType, textBoxNewPin.Text, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add("解锁密码成功");
            }
            else
            {
                listBoxLog.Items.Add("解锁密码失败" + result.ToString());
            }
        }

        private void comboBoxIUsePKB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the window,
            // before these text boxes exist, so the null check skips that early call.
            if (textBoxOldPin != null && textBoxNewPin != null)
            {
                // Index 0 enables typing the old and new PIN. Any other index disables both boxes.
                if (comboBoxIUsePKB.SelectedIndex == 0)
                {
                    textBoxOldPin.IsEnabled = true;
                    textBoxNewPin.IsEnabled = true;
                }
                else
                {
                    textBoxOldPin.IsEnabled = false;
                    textBoxNewPin.IsEnabled = false;
                }
            }
        }

        private void buttonReadBas_Click(object sender, RoutedEventArgs e)
        {
            // All eleven boxes are cleared first, so a failed read leaves them empty rather than
            // showing the previous card.
            txtAdminCode.Text = "";
            txtSocialNo.Text = "";
            txtSociaCardNo.Text = "";
            txtIdentNo.Text = "";
            txtName.Text = "";
            txtResetInfo.Text = "";
            txtSpeVer.Text = "";
            txtIssuingDate.Text = "";
            txtValid.Text = "";
            txtTerminalNo.Text = "";
            txtTerminalEquipmentNo.Text = "";

            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            // The timestamps bracket only the blocking driver call. elapsed.TotalMilliseconds is
            // the figure logged at the end.
            DateTime startTime = DateTime.Now;
            string startText = startTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Convert.ToInt32 throws if iType is empty or not a decimal number. That exception is
            // not caught here.
            retCode = SSCardDriver.iReadCardBas(Convert.ToInt32(iType.Text, 10), result);
            DateTime endTime = DateTime.Now;
            string endText = endTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan elapsed = endTime - startTime;
            if (0 == retCode)
            {
                // Indexes 0 through 10 are read, so the result must hold at least eleven
                // '|'-separated fields. The header logged below names them in the same order.
                string[] fields = result.ToString().Split('|');
                txtAdminCode.Text = fields[0];
                txtSocialNo.Text = fields[1];
                txtSociaCardNo.Text = fields[2];
                txtIdentNo.Text = fields[3];
                txtName.Text = fields[4];
                txtResetInfo.Text = fields[5];
                txtSpeVer.Text = fields[6];
                txtIssuingDate.Text = fields[7];
                txtValid.Text = fields[8];
                txtTerminalNo.Text = fields[9];
                txtTerminalEquipmentNo.Text = fields[10];
                listBoxLog.Items.Add("=====================当前时间" + startText + "=====================");
                listBoxLog.Items.Add("发卡地行政区划代码|社会保障号码|社会保障卡卡号|卡识别码|姓名|卡复位信息(历史字节)|规范版本|发卡日期|卡有效期|终端机编号|终端设备号|");
                listBoxLog.Items.Add(result.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + endText + ",耗时(ms):" + elapsed.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读基本信息失败" + result.ToString());
            }
        }

        private void buttonReadRecord_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            int retCode = 0;
            // Uses the fixed cardType. The read-basic and debit handlers take the type from iType
            // instead.
            retCode = SSCardDriver.iReadDebitRecord(cardType, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add(result.ToString());
            }
            else
            {
                listBoxLog.Items.Add("读消费记录失败" + result.ToString());
            }
        }

        private void buttonPublicRead_Click(object sender, RoutedEventArgs e)
        {
            int retCode = 0;
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            // The card-information argument is a fixed literal rather than being built from the
            // text boxes as buttonConsume does. The 2 and the text of read are passed through
            // unchanged.
            retCode = SSCardDriver.iReadCard(cardType, 2, "330699D15600000500000002B9B77381|A10743134", read.Text, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add(result.ToString());
            }
            else
            {
                listBoxLog.Items.Add("读失败" + result.ToString());
            }
        }

        private void buttonPublicWrite_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttonConsume_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder(BUFFER_LENGTH);
            // Builds the card information from the boxes filled by buttonReadBas: field 3
            // (txtIdentNo), then '|', then field 2 (txtSociaCardNo). For this reason a basic read
            // normally comes first.
            string cardInfo = txtIdentNo.Text + "|" + txtSociaCardNo.Text;
            int retCode = SSCardDriver.iDoDebit(Convert.ToInt32(iType.Text, 10), cardInfo, textMoneyAndTime.Text, result);
            if (0 == retCode)
            {
                listBoxLog.Items.Add("=====================消费交易成功=====================");
                listBoxLog.Items.Add(result.ToString());
            }
            else
            {
                listBoxLog.Items.Add("消费交易失败" + result.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // One combo entry is added per serial port name reported by the system.
            string[] portNames = SerialPort.GetPortNames();
            if (portNames.Length > 0)
            {
                for (int i = 0; i < portNames.Length; i++)
                {
                    cbDeviceName.Items.Add(portNames[i]);
                }
            }
            cbDeviceName.SelectedIndex = 0;
            cbCardSlot.SelectedIndex = 0;
            cbVoice.SelectedIndex = 0;
            // Disabling horizontal scrolling gives each item a fixed width, which lets the
            // wrapping TextBlocks added by lbResultAdd break long hex lines.
            lbResult.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            textBoxCommand.Text = "0084000008;1084000008;0F00000004;0F02000008;0F03000008;0F04000008;0F05000008;0F06000008";
        }

        /// <summary>
        /// Adds a wrapping TextBlock instead of a plain string, so long hex replies from power-on
        /// and APDU stay within the list width.
        /// </summary>
        private void lbResultAdd(string str)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = str;
            textBlock.TextWrapping = TextWrapping.Wrap;
            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Content = textBlock;
            lbResult.Items.Add(listBoxItem);
        }

        private void cbCardSlot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the combo index to the slot byte sent to the reader. For example, index 2 gives
            // 0x12 and index 5 gives 0x00. Any index outside 0–5, including -1 for no selection,
            // falls back to 0x01.
            switch (cbCardSlot.SelectedIndex)
            {
                case 0:
                    cardSlot = 0x01;
                    break;
                case 1:
                    cardSlot = 0x11;
                    break;
                case 2:
                    cardSlot = 0x12;
                    break;
                case 3:
                    cardSlot = 0x13;
                    break;
                case 4:
                    cardSlot = 0x14;
                    break;
                case 5:
                    cardSlot = 0x00;
                    break;
                default:
                    cardSlot = 0x01;
                    break;
            }
        }

        private void cbVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The text of the selected voice item becomes the prompt in tbShowMsg.
            // btnKeyboardInput later sends that prompt to the keypad as bytes.
            ComboBoxItem selectedItem = (ComboBoxItem)cbVoice.SelectedItem;
            string message = selectedItem.Content.ToString();
            tbShowMsg.Text = message;
        }

        private void btnReaderOpen_Click(object sender, RoutedEventArgs e)
        {
            devNo = SSSE32.ICC_Reader_Open(cbDeviceName.Text);
            // Open signals failure with a value of zero or below. A zero has no entry in
            // getErrMsg, so it is reported as unknown.
            if (devNo <= 0)
            {
                lbResult.Items.Add(getErrMsg(devNo));
            }
            else
            {
                lbResult.Items.Add("打开读写器成功");
                // Later handlers read the handle back from this box rather than from devNo.
                tbHander.Text = devNo.ToString();
            }
        }

        private void btnReaderClose_Click(object sender, RoutedEventArgs e)
        {
            // Close reports success only with 0; any other value is mapped through getErrMsg.
            int retCode = SSSE32.ICC_Reader_Close(Convert.ToInt32(tbHander.Text));
            if (retCode != 0)
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
            else
            {
                lbResult.Items.Add("关闭读写器成功");
                cbDeviceName.IsEnabled = true;
            }
        }

        private void btnLibinfo_Click(object sender, RoutedEventArgs e)
        {
            // The buffer is cleared before each call, so the fixed-offset slices below do not pick
            // up bytes from an earlier call.
            Array.Clear(libInfo, 0, 35);
            int retCode = SSSE32.ICC_Reader_Libinfo(libInfo);
            if (retCode != 0)
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
            else
            {
                lbResult.Items.Add("厂家名称: " + Encoding.Default.GetString(libInfo, 0, 16));
                lbResult.Items.Add("设备型号: " + Encoding.Default.GetString(libInfo, 16, 14));
                lbResult.Items.Add("函数库版本号: " + Encoding.Default.GetString(libInfo, 30, 2));
            }
        }

        private void btnCardPowerOn_Click(object sender, RoutedEventArgs e)
        {
            Array.Clear(response, 0, 1024);
            // A negative return is an error code. A non-negative return is the number of reset
            // bytes written into response, which becomes the length given to BinToHexString.
            int retCode = SSSE32.ICC_Reader_PowerOn(Convert.ToInt32(tbHander.Text), cardSlot, response);
            if (retCode < 0)
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
            else
            {
                lbResultAdd(App.BinToHexString(response, retCode));
            }
        }

        private void btnCardPowerOff_Click(object sender, RoutedEventArgs e)
        {
            int retCode = SSSE32.ICC_Reader_PowerOff(Convert.ToInt32(tbHander.Text), cardSlot);
            if (retCode < 0)
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
            else
            {
                lbResult.Items.Add("卡片下电成功");
            }
        }

        private void btnReaderStatus_Click(object sender, RoutedEventArgs e)
        {
            // Only 0 means a card is present and powered. For example, -3 is shown as a card that
            // is present but not powered.
            int retCode = SSSE32.ICC_Reader_GetStatus(Convert.ToInt32(tbHander.Text), cardSlot);
            if (retCode == 0)
            {
                lbResult.Items.Add("读写器中有卡且已上电");
            }
            else
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
        }

        private void btnSendCmd_Click(object sender, RoutedEventArgs e)
        {
            string input = tbCpuCmd.Text;
            int len = input.Length;
            // Two hex characters make one byte, so odd lengths are rejected before conversion. For
            // example, "0084000008" has length 10 and gives a 5-byte APDU.
            if (len % 2 != 0)
            {
                MessageBox.Show("指令有误!");
                return;
            }

            int byteslen = len / 2;
            byte[] cmdApdu = new byte[byteslen];
            App.HexStringToBin(input, cmdApdu);
            Array.Clear(response, 0, 1024);
            // As with power-on, a non-negative return is the reply length in bytes.
            int retCode = SSSE32.ICC_Reader_Application(Convert.ToInt32(tbHander.Text), cardSlot, byteslen, cmdApdu, response);
            if (retCode < 0)
            {
                lbResult.Items.Add(getErrMsg(retCode));
            }
            else
            {
                lbResultAdd(App.BinToHexString(response, retCode));
            }
        }

        private void btnKeyboardInput_Click(object sender, RoutedEventArgs e)
        {
            byte passLength = 0;
            try
            {
                // byte.Parse throws for text that is not a number from 0 to 255; the catch below
                // shows the message. The voice byte is the combo index plus one, so index 0 sends
                // 1.
                int retCode = SSSE32.ICC_GetInputPassEx(Convert.ToInt32(tbHander.Text), byte.Parse(tbTimeout.Text), out passLength, cpass, Encoding.Default.GetBytes(tbShowMsg.Text), (byte)(cbVoice.SelectedIndex + 1));
                // 0, -1 and -2 are the only codes that produce a log line. Any other return adds
                // nothing to the list.
                switch (retCode)
                {
                    case 0:
                        lbResult.Items.Add("获取到密码: " + Encoding.Default.GetString(cpass, 0, passLength));
                        break;
                    case -1:
                        lbResult.Items.Add("用户取消密码输入");
                        break;
                    case -2:
                        lbResult.Items.Add("输入超时");
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns the negative codes returned by the SSSE32 calls into Chinese messages. Any value
        /// without a case, including 0 and positive values, becomes "未知错误".
        /// </summary>
        private string getErrMsg(int errCode)
        {
            string errMsg = "";
            switch (errCode)
            {
                case -1:
                    errMsg = "卡片类型不对";
                    break;
                case -2:
                    errMsg = "无卡";
                    break;
                case -3:
                    errMsg = "有卡未上电";
                    break;
                case -4:
                    errMsg = "卡片无应答";
                    break;
                case -11:
                    errMsg = "读卡器连接错";
                    break;
                case -12:
                    errMsg = "未建立连接(没有执行打开设备函数)";
                    break;
                case -13:
                    errMsg = "(动态库)不支持该命令";
                    break;
                case -14:
                    errMsg = "(发给动态库的)命令参数错";
                    break;
                case -15:
                    errMsg = "信息校验和出错";
                    break;
                default:
                    errMsg = "未知错误";
                    break;
            }
            return errMsg;
        }

        /// <summary>
        /// Runs on the UI thread as the UpdateLog target. Like lbResultAdd, it wraps each line, but
        /// it writes to the multi-thread log list.
        /// </summary>
        private void logAdd(string str)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = str;
            textBlock.TextWrapping = TextWrapping.Wrap;
            ListBoxItem listBoxItem = new ListBoxItem();
            listBoxItem.Content = textBlock;
            listBoxMultiThreadLog.Items.Add(listBoxItem);
        }
        /// <summary>
        /// The event starts unsignalled. Because it is a manual-reset event, a single Set stays
        /// signalled and is seen by every worker until a start button calls Reset.
        /// </summary>
        ManualResetEvent manualEvent = new ManualResetEvent(false);

        /// <summary>
        /// Opens the reader once, then repeats power-on and APDU on the same handle until stop is
        /// signalled. idx moves to the next entry after each successful pass, cycling through the list.
        /// </summary>
        private void runMultiTest(object readerName)
        {
            int retCode = 0;
            string log;
            string device = (string)readerName;
            int deviceHandle = -1;
            byte iSlot = 0x01;
            int Count = 0;
            int idx = 0;
            // Each worker has its own response buffer, so concurrent workers do not overwrite each
            // other or the static buffer used by the UI handlers.
            byte[] response = new byte[1024];

            UpdateLog updateLog = new UpdateLog(logAdd);

            // Splitting an empty command text gives one empty entry, so commadList[idx] below is
            // always valid for idx 0.
            string[] commadList = ssCommandList.Split(';');

            deviceHandle = SSSE32.ICC_Reader_Open(device);

            if (deviceHandle <= 0)
            {
                log = String.Format("{0}-{1:d}-{2} 打开设备失败，错误码{3:d}--{4}", device, Count,commadList[idx], deviceHandle, getErrMsg(deviceHandle));
                // BeginInvoke queues logAdd on the UI thread and returns at once. The worker never
                // touches the list control itself.
                this.Dispatcher.BeginInvoke(updateLog, log);
                MainWindow.log.DebugFormat("{0}-{1:d}-{2} 打开设备失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(deviceHandle));
                return;
            }

            log = String.Format("{0}-{1:d}-{2} 打开设备成功，句柄{3:d}", device, Count, commadList[idx], deviceHandle);
            MainWindow.log.DebugFormat("{0}-{1:d}-{2} 打开设备成功，句柄{3:d}", device, Count, commadList[idx], deviceHandle);
            this.Dispatcher.BeginInvoke(updateLog, log);

            while (true)
            {
                Array.Clear(response, 0, 1024);
                // The card is powered on again before every command, using the handle opened once
                // above.
                retCode = SSSE32.ICC_Reader_PowerOn(deviceHandle, iSlot, response);
                if (retCode < 0)
                {
                    log = String.Format("{0}-{1:d}-{2} 卡上电失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));

                    MainWindow.log.DebugFormat("{0}-{1:d}-{2} 卡上电失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));
                    this.Dispatcher.BeginInvoke(updateLog, log);
                    // A failure waits up to 50 ms for the stop event and retries; on stop the
                    // handle is closed.
                    if (!manualEvent.WaitOne(50))
                    {
                        continue;
                    }
                    SSSE32.ICC_Reader_Close(deviceHandle);
                    return;
                }

                log = String.Format("{0}-{1:d}-{2} 卡上电成功，复位信息{3}", device, Count, commadList[idx], App.BinToHexString(response, retCode));
                MainWindow.log.DebugFormat("{0}-{1:d}-{2} 卡上电成功，复位信息{3}", device, Count, commadList[idx], App.BinToHexString(response, retCode));
                this.Dispatcher.BeginInvoke(updateLog, log);
              
                string input = commadList[idx];
                int len = (int)input.Length;
                // Integer division rounds down. For example, a 10-character entry gives 5 bytes,
                // and there is no even-length check as in btnSendCmd.
                int byteslen = (int)(len / 2); //有符号整数类型 32 位 
                byte[] cmdApdu = new byte[byteslen];
                App.HexStringToBin(input, cmdApdu);
                Array.Clear(response, 0, 1024);
                retCode = SSSE32.ICC_Reader_Application(deviceHandle, iSlot, byteslen, cmdApdu, response);

                if (retCode < 0)
                {
                    log = String.Format("{0}-{1:d}-{2} APDU失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));
                    MainWindow.log.DebugFormat("{0}-{1:d}-{2} APDU失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));
                    this.Dispatcher.BeginInvoke(updateLog, log);
                    if (!manualEvent.WaitOne(50))
                    {
                        continue;
                    }
                    SSSE32.ICC_Reader_Close(deviceHandle);
                    return;
                }

                log = String.Format("{0}-{1:d}-{2} APDU成功，结果:{3}", device, Count, commadList[idx],App.BinToHexString(response, retCode));
                MainWindow.log.DebugFormat("{0}-{1:d}-{2} APDU成功，结果:{3}", device, Count, commadList[idx], App.BinToHexString(response, retCode));
                this.Dispatcher.BeginInvoke(updateLog, log);

                // Polls the stop event for 10 ms after each successful APDU.
                if (manualEvent.WaitOne(10))
                {
                    //断开连接
                    retCode = SSSE32.ICC_Reader_Close(deviceHandle);
                    if (retCode != 0)
                    {
                        log = String.Format("{0}-{1:d}-{2} 关闭设备失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));
                        MainWindow.log.DebugFormat("{0}-{1:d}-{2} 关闭设备失败，错误码{3:d}--{4}", device, Count, commadList[idx], deviceHandle, getErrMsg(retCode));
                        this.Dispatcher.BeginInvoke(updateLog, log);
                        continue;
                    }
                    log = String.Format("{0}-{1:d}-{2} 关闭设备成功，句柄{3:d}", device, Count, commadList[idx], deviceHandle);
                    MainWindow.log.DebugFormat("{0}-{1:d}-{2} 关闭设备成功，句柄{3:d}", device, Count, commadList[idx], deviceHandle);
                    this.Dispatcher.BeginInvoke(updateLog, log);

                    // WaitOne does not clear a manual-reset event, so it is still signalled here.
                    // Other workers keep seeing the stop request.
                    manualEvent.Set();
                    return;
                }
                // Paces the loop to at least about 60 ms per successful command, counting the 10
                // ms wait above.
                Thread.Sleep(50);
                Count++;
                // Wraps round the list. With the eight default entries, idx 7 becomes (7 + 1) % 8
                // = 0.
                idx = (idx + 1) % commadList.Length;
            }
        }

        /// <summary>
        /// Unlike runMultiTest, this worker opens, powers, sends one command and closes the reader
        /// for every entry in the list. Count advances once per full pass of the list rather than
        /// once per command.
        /// </summary>
        private void runTest(object readerName)
        {
            int retCode = 0;
            string log;
            string device = (string)readerName;
            int deviceHandle = -1;
            byte iSlot = 0x01;
            int Count = 0;
            
            byte[] response = new byte[1024];

            UpdateLog updateLog = new UpdateLog(logAdd);

            string[] commadList = ssCommandList.Split(';');
            
            while (true)
            {
                // The index i selects both the command sent and the entry shown in each log line
                // of this pass.
                for (int i = 0; i < commadList.Length; ++i)
                {
                    deviceHandle = SSSE32.ICC_Reader_Open(device);

                    if (deviceHandle <= 0)
                    {
                        log = String.Format("{0}-{1:d}-{2} 打开设备失败，错误码{3:d}--{4}", device, Count,commadList[i], deviceHandle, getErrMsg(deviceHandle));
                        this.Dispatcher.BeginInvoke(updateLog, log);
                        // On the error paths an open handle is closed, and the stop event is
                        // waited for up to 50 ms before the next entry.
                        if (manualEvent.WaitOne(50))
                            return;
                        continue;
                    }

                    log = String.Format("{0}-{1:d}-{2} 打开设备成功，句柄{3:d}", device, Count,commadList[i], deviceHandle);
                    this.Dispatcher.BeginInvoke(updateLog, log);

                    Array.Clear(response, 0, 1024);
                    retCode = SSSE32.ICC_Reader_PowerOn(deviceHandle, iSlot, response);
                    if (retCode < 0)
                    {
                        log = String.Format("{0}-{1:d}-{2} 卡上电失败，错误码{3:d}--{4}", device, Count, commadList[i], deviceHandle, getErrMsg(retCode));
                        this.Dispatcher.BeginInvoke(updateLog, log);
                        // The handle is closed before the next entry, because the next iteration
                        // opens a fresh one.
                        SSSE32.ICC_Reader_Close(deviceHandle);
                        if (manualEvent.WaitOne(50))
                            return;
                        continue;
                    }

                    log = String.Format("{0}-{1:d}-{2} 卡上电成功，复位信息{3}", device, Count, commadList[i], App.BinToHexString(response, retCode));
                    this.Dispatcher.BeginInvoke(updateLog, log);
                    //发指令
                    string input = commadList[i];
                    int len = (int)input.Length;
                    int byteslen = (int)(len / 2); //有符号整数类型 32 位 
                    byte[] cmdApdu = new byte[byteslen];
                    App.HexStringToBin(input, cmdApdu);
                    Array.Clear(response, 0, 1024);
                    retCode = SSSE32.ICC_Reader_Application(deviceHandle, iSlot, byteslen, cmdApdu, response);

                    if (retCode < 0)
                    {
                        log = String.Format("{0}-{1:d}-{2} APDU失败，错误码{3:d}--{4}", device, Count, commadList[i], deviceHandle, getErrMsg(retCode));
                        this.Dispatcher.BeginInvoke(updateLog, log);
                        SSSE32.ICC_Reader_Close(deviceHandle);
                        if (manualEvent.WaitOne(50))
                            return;
                        continue;
                    }

                    log = String.Format("{0}-{1:d}-{2} APDU成功，结果:{3}", device, Count, commadList[i], App.BinToHexString(response, retCode));
                    this.Dispatcher.BeginInvoke(updateLog, log);

                    //断开连接
                    retCode = SSSE32.ICC_Reader_Close(deviceHandle);
                    if (retCode != 0)
                    {
                        log = String.Format("{0}-{1:d}-{2} 关闭设备失败，错误码{3:d}--{4}", device, Count, commadList[i], deviceHandle, getErrMsg(retCode));
                        this.Dispatcher.BeginInvoke(updateLog, log);
                        if (manualEvent.WaitOne(50))
                            return;
                        continue;
                    }
                    log = String.Format("{0}-{1:d}-{2} 关闭设备成功，句柄{3:d}", device, Count, commadList[i], deviceHandle);
                    this.Dispatcher.BeginInvoke(updateLog, log);

                    // Stop is checked once per command.
                    if (manualEvent.WaitOne(10))
                        return;
                    Thread.Sleep(50);
                }
                Count++;
            }
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            // The text is captured before any thread starts, so every worker splits the same list.
            ssCommandList = textBoxCommand.Text;
            // Reset clears a signal left by an earlier Stop. Without it, the new workers would see
            // the event still set and stop after their first wait.
            manualEvent.Reset();
            threadReader1 = new Thread(runTest);
            threadReader1.IsBackground = true;
            // The device name is the literal "USB1"; the port chosen in cbDeviceName is not used
            // here.
            threadReader1.Start("USB1");
            buttonStop.IsEnabled = true;
            buttonStart.IsEnabled = false;
        }

        private void buttonStartMultiTest_Click(object sender, RoutedEventArgs e)
        {
            ssCommandList = textBoxCommand.Text;
            manualEvent.Reset();
            // One runMultiTest worker starts for each checked box. Box n opens the device named
            // "USBn", and all workers share manualEvent and ssCommandList.
            if (checkBox1.IsChecked == true)
            {
                threadReader1 = new Thread(runMultiTest);
                threadReader1.IsBackground = true;
                threadReader1.Start("USB1");
            }

            if (checkBox2.IsChecked == true)
            {
                threadReader2 = new Thread(runMultiTest);
                threadReader2.IsBackground = true;
                threadReader2.Start("USB2");
            }

            if (checkBox3.IsChecked == true)
            {
                threadReader3 = new Thread(runMultiTest);
                threadReader3.IsBackground = true;
                threadReader3.Start("USB3");
            }

            if (checkBox4.IsChecked == true)
            {
                threadReader4 = new Thread(runMultiTest);
                threadReader4.IsBackground = true;
                threadReader4.Start("USB4");
            }

            if (checkBox5.IsChecked == true)
            {
                threadReader5 = new Thread(runMultiTest);
                threadReader5.IsBackground = true;
                threadReader5.Start("USB5");
            }

            if (checkBox6.IsChecked == true)
            {
                threadReader6 = new Thread(runMultiTest);
                threadReader6.IsBackground = true;
                threadReader6.Start("USB6");
            }

            if (checkBox7.IsChecked == true)
            {
                threadReader7 = new Thread(runMultiTest);
                threadReader7.IsBackground = true;
                threadReader7.Start("USB7");
            }

            if (checkBox8.IsChecked == true)
            {
                threadReader8 = new Thread(runMultiTest);
                threadReader8.IsBackground = true;
                threadReader8.Start("USB8");
            }

            if (checkBox9.IsChecked == true)
            {
                threadReader9 = new Thread(runMultiTest);
                threadReader9.IsBackground = true;
                threadReader9.Start("USB9");
            }
            

            buttonStop.IsEnabled = true;
            buttonStart.IsEnabled = false;
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            // One Set reaches every worker, because the event stays signalled until the next
            // Reset.
            manualEvent.Set();
            // The UI thread blocks for four seconds while the workers, which check the event
            // between reader calls, see it and close their handles. Only then is Start enabled
            // again.
            Thread.Sleep(4000);
            buttonStop.IsEnabled = false;
            buttonStart.IsEnabled = true;
        }

        /// <summary>
        /// The static logger is named after MainWindow. Its output settings come from the
        /// XmlConfigurator assembly attribute near the top of the file, and the runMultiTest lines
        /// go through it as well as to the window.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
