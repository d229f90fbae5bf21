/*
 * Drives a WPF test window for a native card-reader library. Most button handlers parse the iType
 * box as a base-10 card type, call one exported function with a StringBuilder output buffer, and
 * log either the result or a failure line to listBoxLog, with 0 treated as success. The basic
 * reads split a pipe-delimited result into eleven text boxes. PIN reload and unblock, public read
 * and write, and debit then rebuild an identifier|card-number string from two of those boxes, so
 * those boxes must be filled first. The keypad combo box both enables the PIN boxes and picks
 * which verify export runs.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;


namespace SSSEDemo
{
    public partial class SSCardDriver : Window
    {
        
        /// <summary>
        /// A bare file name, so the Windows loader searches for the library in its usual DLL order,
        /// starting with the application directory, and loads it on the first extern call. None of
        /// these imports sets CharSet, so C# uses ANSI: strings go out as narrow char pointers, and
        /// StringBuilders come back as narrow buffers converted through the system code page.
        /// </summary>
        private const string dllPath = "SSCardDriver.dll";
        /// <summary>
        /// Every output StringBuilder below is created with this capacity. The marshaler gives the
        /// native function a buffer of that size, so results must fit in it, and the text is read
        /// back up to the first null character.
        /// </summary>
        private static int BUFFER_LENGTH = 2048;  //定义一个长度为2048的变量

        ///社区卡信息
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardBas(int iType, System.Text.StringBuilder pOutInfo);
        ///一卡通卡基本信息
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardUnclassifiedBas(int iType, System.Text.StringBuilder pOutInfo);
        ///读卡号照片
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCard(int iType, int iAuthType, String pCardInfo, String pFileAddr, System.Text.StringBuilder pOutInfo);
        ///写卡号照片
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iWriteCard(int iType, String pCardInfo, String pFileAddr, String pWriteData, System.Text.StringBuilder pOutInfo);
        ///校验PIN
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iVerifyPIN(int iType, System.Text.StringBuilder pOutInfo);
        ///获取控密码
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iGetPassword(int TimeOut, int VoiceMsg, System.Text.StringBuilder pOutInfo);
        ///修改密码
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iChangePIN(int iType, System.Text.StringBuilder pOutInfo);
        ///重置密码
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReloadPIN(int iType, String pCardInfo, System.Text.StringBuilder pOutInfo);
        ///解锁密码
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iUnblockPIN(int iType, String pCardInfo, System.Text.StringBuilder pOutInfo);
        ///消费交易
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iDoDebit(int iType, String pCardInfo, String pPayInfo, System.Text.StringBuilder pOutInfo);
        ///读消费记录
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadDebitRecord(int iType, System.Text.StringBuilder pOutInfo);
        ///解社保号
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadICCardNum(System.Text.StringBuilder pCardNum, System.Text.StringBuilder pErrMsg);
        ///解身份证号
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadIdentityCard(System.Text.StringBuilder pOutInfo, System.Text.StringBuilder pErrMsg);
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadCard(int port, string fileName);
        /// <summary>
        /// GetSAMID fills a builder but still returns a pointer. The Get functions that follow
        /// return IntPtr, which the runtime does not turn into text, so a caller would need
        /// Marshal.PtrToStringAnsi or similar to read them.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetSAMID(StringBuilder SAMID);
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetName();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetSex();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetFolk();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetBirthDate();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetAddress();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetCode();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetAgency();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetValid();
        /// <summary>
        /// Neither photo call takes a length, so the builder's capacity is the only bound on how
        /// much the native side may write.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern void GetPhotobuf(StringBuilder Photobuf);
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        private static extern void GetJPGPhotoBuf(StringBuilder JPGPhotoBuf);
        ///新增接口
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadICCardGZ(System.Text.StringBuilder aac003, System.Text.StringBuilder aac002, System.Text.StringBuilder bka100, System.Text.StringBuilder pErrMsg);
        /// <summary>
        /// Takes one output fewer than iReadICCardGZ. button3_Click logs aac003 as the name and
        /// aac002 as the ID number, and reads pErrMsg only when the return is nonzero.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadIDCardGZ(System.Text.StringBuilder aac003, System.Text.StringBuilder aac002, System.Text.StringBuilder pErrMsg);
        /// <summary>
        /// A single buffer with no separate error argument; the identity-card handler logs it on
        /// both outcomes.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadSFZ(System.Text.StringBuilder aac003);
        /// <summary>
        /// Four builders in the same order as iReadICCardGZ. button1_Click labels them name, ID
        /// number and medical card number, with the last one read only on failure.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadMedicalCardGZ(System.Text.StringBuilder aac003, System.Text.StringBuilder aac002,System.Text.StringBuilder pka100, System.Text.StringBuilder pErrMsg);
        ///读取二维码
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iGetTwoBarCodes(int iTimeOut, System.Text.StringBuilder pOutInfo);
        /// <summary>
        /// Same shape as iGetTwoBarCodes: a timeout argument and an output buffer. The QR button
        /// calls this one.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iGetQRBase(int iTimeOut, System.Text.StringBuilder pOutInfo);
        ///读余额
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardRemainMoney(int iType, System.Text.StringBuilder pOutInfo);
        ///充值/消费
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iChangeCardRemainMoney(int iType, String pCardInfo, String pPayInfo, System.Text.StringBuilder pOutInfo);
        ///读余额
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadBalance(System.Text.StringBuilder pOutInfo);
        ///消费
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iCardConsume(string pMoney, System.Text.StringBuilder pOutInfo);
        ///指定密码键盘,输入PIN
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iVerifyPIN_zs(int iType, string password, System.Text.StringBuilder pOutInfo);

        ///HSM安全指南
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardBas_HSM_Step1(int iType, System.Text.StringBuilder pOutInfo);
        /// <summary>
        /// Takes a key string as input. buttonReadCardBas1_Click performs only Step1 and logs its
        /// raw output.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardBas_HSM_Step2(string pKey, System.Text.StringBuilder pOutInfo);

        /// <summary>
        /// 第一步，输入口令，获取验证的到的原始数据
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCard_HSM_Step1();


        /// <summary>
        /// 第二步，读取口令验证的结果
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCard_HSM_Step2();

        /// <summary>
        /// These step exports take no arguments and return only a status. Any data carried from one
        /// step to the next therefore has to stay inside the native library.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iWriteCard_HSM_Step1();

        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iWriteCard_HSM_Step2();

        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReloadPIN_HSM_Step1();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReloadPIN_HSM_Step2();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReloadPIN_HSM_Step3();

        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iUnblockPIN_HSM_Step1();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iUnblockPIN_HSM_Step2();
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iUnblockPIN_HSM_Step3();

        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iDoDebit_HSM_Step1();

        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iDoDebit_HSM_Step2();

        ///终端设备号
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iGetDeviceSerialNo(StringBuilder pOutInfo);
        ///银行卡号
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iGetBankNo(StringBuilder pOutInfo);
        ///读社保卡ca信息
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadSIEF05(StringBuilder pOutInfo);

        /// <summary>
        /// Same single-buffer signature as iReadSIEF05, and btnReadEF06_Click handles its result
        /// the same way.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadSIEF06(StringBuilder pOutInfo);

        ///读银行卡
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadBankCard(int iType, System.Text.StringBuilder pOutInfo);
        ///读取卡类型
        [DllImport(dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern int iReadCardType(int iType, System.Text.StringBuilder pCardType);

        /// <summary>
        /// InitializeComponent builds the XAML tree and assigns the named controls (iType,
        /// listBoxLog, the text boxes and combo boxes). Every handler reads those controls, so
        /// nothing may touch them before this runs.
        /// </summary>
        public SSCardDriver()
        {

            InitializeComponent();

        }

        /// <summary>
        /// Index 0 enables the PIN boxes for typed entry, and any other index disables them. The
        /// null check matters because SelectionChanged can fire while InitializeComponent is still
        /// loading the XAML, before textBoxOldPin and textBoxNewPin are assigned; without it, that
        /// first event would throw NullReferenceException.
        /// </summary>
        private void comboBoxIUsePKB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (textBoxOldPin != null && textBoxNewPin != null)
            {
               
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

        /// <summary>
        /// At index 1, iVerifyPIN is called and no PIN is taken from the window. Any other index
        /// calls iVerifyPIN_zs with the text of textBoxOldPin, which the selection handler keeps
        /// enabled at index 0. Convert.ToInt32 with base 10 throws on empty or non-numeric iType
        /// text before any native call, and nothing here catches it.
        /// </summary>
        private void buttonVerifyPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            if (comboBoxIUsePKB.SelectedIndex == 1)
            {
                iRet = iVerifyPIN(Convert.ToInt32(iType.Text, 10), pOutInfo);
            }
            else
            {
                iRet = iVerifyPIN_zs(Convert.ToInt32(iType.Text, 10),textBoxOldPin.Text, pOutInfo);
            }
            // On failure, the text the library left in pOutInfo is appended to the log line so the
            // reason is visible.
            if (0 == iRet)
            {
                listBoxLog.Items.Add("校验密码成功");

            }
            else
            {
                listBoxLog.Items.Add("校验密码失败" + pOutInfo.ToString());
            }
            
        }

        /// <summary>
        /// Only the card type is passed. The old and new PIN boxes are not sent, so any PIN entry
        /// happens on the native side.
        /// </summary>
        private void buttonChangePIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            iRet = iChangePIN(Convert.ToInt32(iType.Text, 10),  pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("修改密码成功");

            }
            else
            {
                listBoxLog.Items.Add("修改密码失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// The card-info argument is txtIdentNo + "|" + txtSociaCardNo, for example "X" and "Y"
        /// give "X|Y". buttonReadBas_Click fills those two boxes from fields 3 and 2 of its result.
        /// If no read has filled them, the library receives just "|".
        /// </summary>
        private void buttonReloadPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            iRet = iReloadPIN(Convert.ToInt32(iType.Text, 10), txtIdentNo.Text + "|" + txtSociaCardNo.Text, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("重置密码成功");

            }
            else
            {
                listBoxLog.Items.Add("重置密码失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Builds the same card-info string and handles the result like the reload handler, but
        /// calls iUnblockPIN.
        /// </summary>
        private void buttonUnblockPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            iRet = iUnblockPIN(Convert.ToInt32(iType.Text, 10), txtIdentNo.Text + "|" + txtSociaCardNo.Text, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("解锁密码成功");

            }
            else
            {
                listBoxLog.Items.Add("解锁密码失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Clears all eleven boxes first, so a failed read leaves none of the previous card's
        /// values behind. This also empties the two boxes that later calls join into card info.
        /// </summary>
        private void buttonReadBas_Click(object sender, RoutedEventArgs e)
        {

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

            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            // Timestamps taken just before and after the native call give the elapsed time logged
            // at the end. For example, 10:15:30.120 and 10:15:30.485 give TotalMilliseconds = 365.
            // DateTime.Now advances in timer ticks, so very short calls can show 0.
            DateTime oldTime = DateTime.Now;
            string oldTimeStr = oldTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            iRet = iReadCardBas(Convert.ToInt32(iType.Text, 10), pOutInfo);
            DateTime nowTime = DateTime.Now;
            string nowTimeStr = nowTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan span = nowTime - oldTime;
            if (0 == iRet)
            {
                // Indices 0 to 10 map in order to the boxes and to the header line logged below. A
                // trailing '|' only adds an empty element that is ignored. Fewer than eleven
                // fields makes one of these indexes throw IndexOutOfRangeException.
                string[] strInfo = pOutInfo.ToString().Split('|');
                txtAdminCode.Text = strInfo[0];
                txtSocialNo.Text = strInfo[1];
                txtSociaCardNo.Text = strInfo[2];
                txtIdentNo.Text = strInfo[3];
                txtName.Text = strInfo[4];
                txtResetInfo.Text = strInfo[5];
                txtSpeVer.Text = strInfo[6];
                txtIssuingDate.Text = strInfo[7];
                txtValid.Text = strInfo[8];
                txtTerminalNo.Text = strInfo[9];
                txtTerminalEquipmentNo.Text = strInfo[10];
                listBoxLog.Items.Add("=====================当前时间" + oldTimeStr + "=====================");
                // Column header for the raw line that follows, in the same order as the index
                // mapping above.
                listBoxLog.Items.Add("发卡地行政区划代码|社会保障号码|社会保障卡卡号|卡识别码|姓名|卡复位信息(历史字节)|规范版本|发卡日期|卡有效期|终端机编号|终端设备号|");
                listBoxLog.Items.Add( pOutInfo.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + nowTimeStr + ",耗时(ms):" + span.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读基本信息失败" + pOutInfo.ToString());
            }
           
        }

        /// <summary>
        /// Sends the card type, the auth type, the card-info string, and read.Text as the file
        /// address. Both numeric boxes are parsed before the call, so bad text in either one throws
        /// before the library is reached. On success the whole buffer is logged unparsed.
        /// </summary>
        private void buttonPublicRead_Click(object sender, RoutedEventArgs e)
        {
           
            int iRet = 0;
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            iRet = iReadCard(Convert.ToInt32(iType.Text, 10), 
                Convert.ToInt32(iAuthType.Text, 10), 
                txtIdentNo.Text + "|" + txtSociaCardNo.Text,
                read.Text, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add( pOutInfo.ToString());
            }
            else
            {
                listBoxLog.Items.Add("读失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Uses read.Text as the address and write.Text as the data to write. Success logs a fixed
        /// message rather than pOutInfo.
        /// </summary>
        private void buttonPublicWrite_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            iRet = iWriteCard(Convert.ToInt32(iType.Text, 10), txtIdentNo.Text + "|" + txtSociaCardNo.Text,
                read.Text, write.Text, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("写成功");
            }
            else
            {
                listBoxLog.Items.Add("写失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Logs the debit record text exactly as returned; nothing is split or mapped to boxes.
        /// </summary>
        private void buttonReadRecord_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            iRet = iReadDebitRecord(Convert.ToInt32(iType.Text, 10), pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add(pOutInfo.ToString());
            }
            else
            {
                listBoxLog.Items.Add("读消费记录失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// textMoneyAndTime is passed unchanged as pPayInfo, so its layout is whatever the library
        /// expects. The same box is also used as pMoney by the iCardConsume handler.
        /// </summary>
        private void buttonConsume_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            string cardInfo = txtIdentNo.Text + "|" + txtSociaCardNo.Text;
            int iRet = iDoDebit(Convert.ToInt32(iType.Text, 10), cardInfo,
                textMoneyAndTime.Text, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("=====================消费交易成功=====================");
                listBoxLog.Items.Add( pOutInfo.ToString());
            }
            else
            {
                listBoxLog.Items.Add("消费交易失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Each value gets its own output buffer with the shared capacity. Concatenating a
        /// StringBuilder to a string calls ToString, so each line shows the buffer text up to its
        /// terminator. The error buffer is read only when the return is nonzero.
        /// </summary>
        private void buttonReadICCardNum_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder strName = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardNo = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardId = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strMsg = new StringBuilder(BUFFER_LENGTH);
            iRet = iReadICCardGZ(strName, strCardNo, strCardId, strMsg);

            if (0 == iRet )
            {
                listBoxLog.Items.Add("姓名：" + strName);
                listBoxLog.Items.Add("社会保障号：" + strCardNo);
                listBoxLog.Items.Add("卡号：" + strCardId);
            }
            else
            {
                listBoxLog.Items.Add("读社保卡失败 " + strMsg);
            }
        }

        /// <summary>
        /// Only strResult is handed to iReadSFZ, and it is logged on both the success and the
        /// failure branch.
        /// </summary>
        private void buttonReadIdentityCard_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder strName = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardNo = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strResult = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strMsg = new StringBuilder(BUFFER_LENGTH);
            iRet = iReadSFZ(strResult);

            if (0 == iRet)
            {
                listBoxLog.Items.Add("身份证信息：" + strResult);
            }
            else
            {
                listBoxLog.Items.Add("读身份证失败 " + strResult);
            }
        }

        /// <summary>
        /// Nothing is copied into the text boxes here, so this read leaves the card-info fields
        /// used by later operations untouched.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder strName = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardNo = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardId = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strMsg = new StringBuilder(BUFFER_LENGTH);
            iRet = iReadMedicalCardGZ(strName, strCardNo, strCardId, strMsg);

            if (0 == iRet)
            {
                listBoxLog.Items.Add("姓名：" + strName);
                listBoxLog.Items.Add("身份证号：" + strCardNo);
                listBoxLog.Items.Add("医保卡号：" + strCardId);
            }
            else
            {
                listBoxLog.Items.Add("读就诊卡失败 " + strMsg);
            }
        }

        /// <summary>
        /// Passes 20 as the iTimeOut argument. On failure only the numeric return code is logged,
        /// not the buffer and not a getErrMsg translation.
        /// </summary>
        private void buttonReadQCode_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder codeResult = new StringBuilder(BUFFER_LENGTH);
            iRet = iGetQRBase(20, codeResult); 

            if (0 == iRet)
            {
                listBoxLog.Items.Add("二维码："+ (codeResult.ToString()));
            }
            else
            {
                listBoxLog.Items.Add("读二维码失败: " + iRet);
            }
        }

        /// <summary>
        /// Reuses the basic-read layout for the balance read. The header logged below lists twelve
        /// fields ending with the balance, but only indices 0 to 10 go into boxes, so the balance
        /// appears only in the raw line. It refills the two boxes used for card info, just as
        /// buttonReadBas_Click does.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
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

            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            DateTime oldTime = DateTime.Now;
            string oldTimeStr = oldTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            iRet = iReadCardRemainMoney(Convert.ToInt32(iType.Text, 10), pOutInfo);
            DateTime nowTime = DateTime.Now;
            string nowTimeStr = nowTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan span = nowTime - oldTime;
            if (0 == iRet)
            {
                string[] strInfo = pOutInfo.ToString().Split('|');
                txtAdminCode.Text = strInfo[0];
                txtSocialNo.Text = strInfo[1];
                txtSociaCardNo.Text = strInfo[2];
                txtIdentNo.Text = strInfo[3];
                txtName.Text = strInfo[4];
                txtResetInfo.Text = strInfo[5];
                txtSpeVer.Text = strInfo[6];
                txtIssuingDate.Text = strInfo[7];
                txtValid.Text = strInfo[8];
                txtTerminalNo.Text = strInfo[9];
                txtTerminalEquipmentNo.Text = strInfo[10];
                listBoxLog.Items.Add("=====================当前时间" + oldTimeStr + "=====================");
                listBoxLog.Items.Add("发卡地行政区划代码|社会保障号码|社会保障卡卡号|卡识别码|姓名|卡复位信息(历史字节)|规范版本|发卡日期|卡有效期|终端机编号|终端设备号|余额|");
                listBoxLog.Items.Add( pOutInfo.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + nowTimeStr + ",耗时(ms):" + span.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读余额失败" + pOutInfo.ToString());
            }
            
            
        }

        /// <summary>
        /// Passes three buffers: name, ID number and error text. Only the first two are logged on
        /// success.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            int iRet = 0;
            StringBuilder strName = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardNo = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strCardId = new StringBuilder(BUFFER_LENGTH);
            StringBuilder strMsg = new StringBuilder(BUFFER_LENGTH);
            iRet = iReadIDCardGZ(strName, strCardNo, strMsg);

            if (0 == iRet)
            {
                listBoxLog.Items.Add("姓名：" + strName);
                listBoxLog.Items.Add("身份证号：" + strCardNo);
            }
            else
            {
                listBoxLog.Items.Add("读身份证失败 " + strMsg);
            }
        }

        /// <summary>
        /// iReadBalance takes no card type, so iType is not parsed here and a bad value in it
        /// cannot stop this call. The result is logged as one value between the timing lines.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            DateTime oldTime = DateTime.Now;
            string oldTimeStr = oldTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            iRet = iReadBalance(pOutInfo);
            DateTime nowTime = DateTime.Now;
            string nowTimeStr = nowTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan span = nowTime - oldTime;
            if (0 == iRet)
            {
                listBoxLog.Items.Add("=====================当前时间" + oldTimeStr + "=====================");
                listBoxLog.Items.Add("余额：" + pOutInfo.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + nowTimeStr + ",耗时(ms):" + span.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读余额失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Sends the text of textMoneyAndTime as the amount. On failure the raw return code is
        /// appended after pOutInfo instead of going through getErrMsg.
        /// </summary>
        private void buttonCardConsume_Click(object sender, RoutedEventArgs e)
        {

            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            iRet = iCardConsume(textMoneyAndTime.Text,  pOutInfo);
            if (iRet == 0)
            {
                listBoxLog.Items.Add("=====================消费余额成功=====================");
                listBoxLog.Items.Add(pOutInfo.ToString());
            }
            else
            {
                listBoxLog.Items.Add("=====================消费余额失败=====================");
                listBoxLog.Items.Add(pOutInfo + ",失败原因:" +iRet);
            }

        }

        /// <summary>
        /// First HSM step of the basic read. Its nine-field output, described by the header below,
        /// is logged raw and not split, so the text boxes keep whatever they held before.
        /// </summary>
        private void buttonReadCardBas1_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            DateTime oldTime = DateTime.Now;
            string oldTimeStr = oldTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            iRet = iReadCardBas_HSM_Step1(Convert.ToInt32(iType.Text, 10), pOutInfo);
            DateTime nowTime = DateTime.Now;
            string nowTimeStr = nowTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan span = nowTime - oldTime;
            if (0 == iRet)
            {
                listBoxLog.Items.Add("=====================当前时间" + oldTimeStr + "=====================");
                listBoxLog.Items.Add( "发卡地行政区划代码|卡复位信息(历史字节)|算法标识|卡识别码|内部认证过程因子|内部认证原始信息|外部认证过程因子|外部认证原始信息|终端设备号|");
                listBoxLog.Items.Add(pOutInfo.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + nowTimeStr + ",耗时(ms):" + span.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读基本信息失败" + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Clears the eleven boxes like the other basic reads but never refills them. txtIdentNo
        /// and txtSociaCardNo therefore stay empty afterwards, and card-info strings built later
        /// are just "|" until another read fills them.
        /// </summary>
        private void buttonReadBas2_Click(object sender, RoutedEventArgs e)
        {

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

            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            DateTime oldTime = DateTime.Now;
            string oldTimeStr = oldTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            iRet = iReadCardUnclassifiedBas(Convert.ToInt32(iType.Text, 10), pOutInfo);
            DateTime nowTime = DateTime.Now;
            string nowTimeStr = nowTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            TimeSpan span = nowTime - oldTime;
            if (0 == iRet)
            {
                listBoxLog.Items.Add("=====================当前时间" + oldTimeStr + "=====================");
                listBoxLog.Items.Add("卡识别码|卡类别|规范版本|初始化机构编号|发卡日期|卡有效期|卡号|社会保障号|姓名|姓名扩展|");
                listBoxLog.Items.Add(pOutInfo.ToString());
                listBoxLog.Items.Add("=====================当前时间:" + nowTimeStr + ",耗时(ms):" + span.TotalMilliseconds + "=====================");
            }
            else
            {
                listBoxLog.Items.Add("读社保基本信息(不验证psam)失败" + pOutInfo.ToString());
            }

        }

        /// <summary>
        /// The combo index plus one is passed as VoiceMsg: index 0 sends 1, index 1 sends 2, and no
        /// selection (-1) sends 0. 25 is passed as TimeOut. On success the returned text goes into
        /// textBoxPin.
        /// </summary>
        private void buttonGetPIN_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = 0;
            int iUserPwd = 0;
            iUserPwd = comboBoxPWUsePKB.SelectedIndex + 1;
            iRet = iGetPassword(25, iUserPwd, pOutInfo);
            if (0 == iRet)
            {
                listBoxLog.Items.Add("获取密码成功");
                textBoxPin.Text = pOutInfo.ToString();
            }
            else
            {
                listBoxLog.Items.Add("获取密码失败" + pOutInfo.ToString());
            }
        }
        // 查询各接口返回非0时的具体含义；
        private string getErrMsg(int i)
        {
            // Codes -1 to -4 describe card states, and -11 to -17 describe reader, command,
            // checksum, keypad and scan failures. Any other value, including unlisted negatives
            // and positives, falls to the unknown-error text. Callers pass only nonzero codes
            // because each checks iRet != 0 first.
            string msg = "";
            switch (i)
            {
                case -1:
                    msg = "卡片类型不对";
                    break;
                case -2:
                    msg = "无卡";
                    break;
                case -3:
                    msg = "有卡未上电";
                    break;
                case -4:
                    msg = "卡片无应答";
                    break;
                case -11:
                    msg = "读卡器连接错";
                    break;
                case -12:
                    msg = "未建立连接(没有执行打开设备函数)";
                    break;
                case -13:
                    msg = "(动态库)不支持该命令";
                    break;
                case -14:
                    msg = "(发给动态库的)命令参数错";
                    break;
                case -15:
                    msg = "信息校验和出错";
                    break;
                case -16:
                    msg = "密码键盘连接超时";
                    break;
                case -17:
                    msg = "扫码异常";
                    break;
                default:
                    msg = "未知错误";
                    break;
            }
            return msg;
        }
        // 读终端设备号
        private void btnSerialNo_Click(object sender, RoutedEventArgs e)
        {
            // From here on, handlers translate nonzero returns through getErrMsg instead of
            // logging pOutInfo. Any text the library leaves in the buffer on failure is therefore
            // not shown.
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = iGetDeviceSerialNo(pOutInfo);
            if (iRet != 0)
            {
                listBoxLog.Items.Add(getErrMsg(iRet));
            }
            else
            {
                listBoxLog.Items.Add("终端设备号: " + pOutInfo.ToString());
            }           
        }

        /// <summary>
        /// Calls iReadBankCard with the parsed card type, not iGetBankNo, and logs the buffer as
        /// the bank card number.
        /// </summary>
        private void GetBankNo_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = iReadBankCard(Convert.ToInt32(iType.Text, 10), pOutInfo);
            if (iRet != 0)
            {
                listBoxLog.Items.Add(getErrMsg(iRet));
            }
            else
            {
                listBoxLog.Items.Add("银行卡号: " + pOutInfo.ToString());
            }
        }

        /// <summary>
        /// Calls iReadSIEF05 with one buffer and logs its text on success. Failure codes go through
        /// getErrMsg.
        /// </summary>
        private void btnReadEF05_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder pOutInfo = new StringBuilder(BUFFER_LENGTH);
            int iRet = iReadSIEF05(pOutInfo);
            if (iRet != 0)
            {
                listBoxLog.Items.Add(getErrMsg(iRet));
            }
            else
            {
                listBoxLog.Items.Add("终端设备号: " + pOutInfo.ToString());
            }

        }

        /// <summary>
        /// Same flow as the EF05 handler, but calls iReadSIEF06.
        /// </summary>
        private void btnReadEF06_Click(object sender, RoutedEventArgs e)
        {
            System.Text.StringBuilder pOutInfo = new System.Text.StringBuilder(BUFFER_LENGTH);
            int iRet = iReadSIEF06(pOutInfo);
            if (iRet != 0)
            {
                listBoxLog.Items.Add(getErrMsg(iRet));
            }
            else
            {
                listBoxLog.Items.Add("终端设备号: " + pOutInfo.ToString());
            }
        }

        private void buttoniWriteCaStep1_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void buttoniWriteCaStep2_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Passes the parsed card type to iReadCardType and logs the returned type text. A nonzero
        /// return is mapped by getErrMsg, so an unlisted code shows only the unknown-error text.
        /// </summary>
        private void button4_Click_1(object sender, RoutedEventArgs e)
        {
            System.Text.StringBuilder pOutInfo = new System.Text.StringBuilder(BUFFER_LENGTH);
            int iRet = iReadCardType(Convert.ToInt32(iType.Text, 10),pOutInfo);
            if (iRet != 0)
            {
                listBoxLog.Items.Add(getErrMsg(iRet));
            }
            else
            {
                listBoxLog.Items.Add("卡片类型: " + pOutInfo.ToString());
            }
        }
    }
}
