/*
 * Gates the app behind an online licence check built on a settings file from IniFileHandler, whose
 * entries are stored encrypted. Start compares the stored name, key, remaining days and device
 * identifier with the current device, then hides or shows the login panel. The login button sends
 * a JSON request through Client and stores the returned days and deadline when the reply is long
 * enough. A background thread repeats the request every ten seconds until showLogin is set, and
 * counts down locally when the request throws. showLogin, activationStatus, iniFile, userInfo and
 * timeLast are shared by the main thread and that thread, and Update turns them into the panel,
 * the toast and the status text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;
using VellaTec;
using SharpConfig;
using Newtonsoft.Json;
using System.Globalization;

public class AccoutManager : MonoBehaviour
{
    /// <summary>
    /// Request payload reused by the button handler and the background thread; after each
    /// successful reply it is replaced by the deserialized server answer.
    /// </summary>
    UserInfo userInfo;
    /// <summary>
    /// Time of the last request. The background thread acts only once more than ten seconds have
    /// passed since it, and the button handler resets it so the thread waits a full interval after
    /// a manual login.
    /// </summary>
    DateTime timeLast = DateTime.Now;
    /// <summary>
    /// Written from both threads and copied into ActivationStatusText every frame by Update.
    /// </summary>
    string activationStatus = "No Actived";
    /// <summary>
    /// USER is the section name used for every lookup below, and the other constants are entry
    /// names inside that section.
    /// </summary>
    const string USER = "jdjfalsjf";
    const string NAME = "jfd8993";
    const string KEY = "adsf445ad";
    const string LASTDATE = "s8adfaf";
    const string REMAIN = "pkdkf";
    const string DEADLINE = "nzvrwer45";
    const string MACADDR = "w12jgliejgah";
    /// <summary>
    /// Settings object from IniFileHandler; edits here only reach disk through
    /// IniFileHandler.SaveIniFile.
    /// </summary>
    Configuration iniFile;
    /// <summary>
    /// Holds Unity's SystemInfo.deviceUniqueIdentifier, not a network address, and is compared
    /// against the decrypted MACADDR entry.
    /// </summary>
    string gbMacAddr;
    /// <summary>
    /// When true, Update opens the login panel, and the background thread returns on its next
    /// ten-second tick.
    /// </summary>
    bool showLogin;

    public Button LoginButton;
    public InputField UserInputField;
    public InputField KeyInputField;

    string retStr = "Failed!";

    public GameObject LoginPanel;
    /// <summary>
    /// Used only here for the existence check and in OnExit for deletion.
    /// </summary>
    string CONFIG_PATH;
    public Text ToastText;
    /// <summary>
    /// Time.time of the most recent Toast call; Update hides the toast once three seconds have
    /// passed since it.
    /// </summary>
    float ToastTimeLast;
    public Text ActivationStatusText;
    public Text MacAddrText;

    void Start()
    {
        try
        {
            ToastText.enabled = false;
            // GetIniFile is called in both branches; the existence check only decides whether
            // "exists...." is logged.
            CONFIG_PATH = Application.persistentDataPath + "/tmp.cfg";
            FileInfo fileInfo = new FileInfo(CONFIG_PATH);
            if (fileInfo.Exists)
            {
                Debug.Log("exists....");
                iniFile = IniFileHandler.GetIniFile();
            }
            else
                iniFile = IniFileHandler.GetIniFile();

            gbMacAddr = SystemInfo.deviceUniqueIdentifier;
            Debug.Log("Addr:" + gbMacAddr);
            MacAddrText.text = gbMacAddr;

            // The thread sends nothing for its first ten seconds because timeLast was set when the
            // component was created. By then the branch below has set showLogin, and if it is true
            // the thread exits on its first tick.
            Thread handleActivationThread = new Thread(this.AccoutHandler);
            handleActivationThread.Start();

            // If any of the four required entries is empty, there is no complete earlier
            // activation. The ID is copied to the clipboard so the user can pass it on, the panel
            // is shown, and whatever credentials exist are prefilled.
            if (iniFile[USER][NAME].StringValue == "" || iniFile[USER][KEY].StringValue == ""
                        || iniFile[USER][LASTDATE].StringValue == "" || iniFile[USER][MACADDR].StringValue == "")
            {
                GUIUtility.systemCopyBuffer = gbMacAddr;
                LoginPanel.SetActive(true);
                showLogin = true;
                if (iniFile[USER][NAME].StringValue != "")
                    UserInputField.text = Decrypt(iniFile[USER][NAME].StringValue);
                if (iniFile[USER][KEY].StringValue != "")
                    KeyInputField.text = Decrypt(iniFile[USER][KEY].StringValue);
            }
            else
            {
                int days = 0;
                // days stays 0 when the decrypted REMAIN text is not an integer, which sends
                // control to one of the two branches that force login.
                int.TryParse(Decrypt(iniFile[USER][REMAIN].StringValue), out days);
                Debug.Log("User:" + Decrypt(iniFile[USER][NAME].StringValue));
                UserInputField.text = Decrypt(iniFile[USER][NAME].StringValue);
                KeyInputField.text = Decrypt(iniFile[USER][KEY].StringValue);
                // There are three outcomes: positive days with a matching device ID skips login; a
                // different stored ID forces login with an ID error; a matching ID with zero days
                // forces login with a contact message.
                if (days > 0 && Decrypt(iniFile[USER][MACADDR].StringValue) == gbMacAddr)
                {
                    GUIUtility.systemCopyBuffer = gbMacAddr;
                    LoginPanel.SetActive(false);
                }
                else if (Decrypt(iniFile[USER][MACADDR].StringValue) != gbMacAddr)
                {
                    showLogin = true;
                    Toast("Id Error and Logout!");
                }
                else
                {
                    showLogin = true;
                    Toast("Remain 0 Days,Please Contact with support@vendor.example!");
                }
            }

            // Runs on the main thread and reads the reply synchronously, with a 3000 ms receive
            // timeout set on Client.mySocket. Any exception, including a timeout, ends in the same
            // "cannot connect" toast.
            LoginButton.onClick.AddListener(() =>
            {
                try
                {
                    int days=0;
                    userInfo.Cmd = "request";
                    userInfo.Type = "unity";
                    userInfo.Name = UserInputField.text;
                    userInfo.Key = KeyInputField.text;
                    userInfo.Addr = gbMacAddr;
                    // Date and Remain are fixed values in the request; the server's reply supplies
                    // the real deadline and remaining days.
                    userInfo.Date = "20180101";
                    userInfo.Now = DateTime.Now.ToString("yyyyMMdd");
                    userInfo.Remain = "0";
                    // Pushes the background thread's next request ten seconds away so it does not
                    // send on Client while this exchange is in progress.
                    timeLast = DateTime.Now;
                    string account = JsonConvert.SerializeObject(userInfo);
                    byte[] bytesWriteData = System.Text.Encoding.UTF8.GetBytes(account);
                    Client.Send(bytesWriteData);
                    byte[] bytesReadData = new byte[1024];
                    Client.mySocket.ReceiveTimeout = 3000;
                    int bytesReadCount = Client.Read(bytesReadData, 0, bytesReadData.Length);
                    Debug.Log("ret:" + bytesReadCount);
                    // Replies of 50 bytes or fewer are treated as a connection failure. Longer
                    // ones are decoded, cut to bytesReadCount characters and stripped of square
                    // brackets, so a one-element JSON array such as [{...}] parses as a single
                    // UserInfo.
                    if (bytesReadCount > 50)
                    {
                        string jsonStr = System.Text.Encoding.UTF8.GetString(bytesReadData).Substring(0, bytesReadCount);
                        jsonStr = jsonStr.Trim('[', ']');
                        userInfo = JsonConvert.DeserializeObject<UserInfo>(jsonStr);
                        int.TryParse(userInfo.Remain, out days);
                        // Negative remaining days are clamped to 0, so the status text never shows
                        // a negative count from the server.
                        if (days < 0)
                            days = 0;

                        activationStatus = "Online-->Remain " + days.ToString() + " Days";

                        if (days > 0)
                        {
                            LoginPanel.SetActive(false);
                            showLogin = false;
                            // All six entries are rewritten and saved only on success, so the next
                            // Start takes the stored-state branch and checks the device ID against
                            // this one.
                            iniFile[USER][NAME].StringValue = Encrypt(UserInputField.text);
                            iniFile[USER][KEY].StringValue = Encrypt(KeyInputField.text);
                            iniFile[USER][REMAIN].StringValue = Encrypt(days.ToString());
                            iniFile[USER][LASTDATE].StringValue = Encrypt(DateTime.Now.ToString("yyyyMMdd"));
                            iniFile[USER][DEADLINE].StringValue = Encrypt(userInfo.Date);
                            iniFile[USER][MACADDR].StringValue = Encrypt(gbMacAddr);
                            IniFileHandler.SaveIniFile();
                        }
                        else
                            Toast("Remain 0 Days,Please Contact with support@vendor.example!");
                    }
                    else
                    {
                        Toast("Can not Connect to Server,Please Contact with support@vendor.example!");
                    }
                }
                catch
                {
                    Toast("Can not Connect to Server,Please Contact with support@vendor.example!");
                }
            }
            );
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// The background thread only sets showLogin; the panel and input fields, which are Unity
    /// objects, are changed here on the main thread.
    /// </summary>
    void Update()
    {
        if (showLogin && !LoginPanel.activeSelf)
        {
            // Refills the fields from the saved credentials each time the panel is reopened.
            UserInputField.text = Decrypt(iniFile[USER][NAME].StringValue);
            KeyInputField.text = Decrypt(iniFile[USER][KEY].StringValue);
            LoginPanel.SetActive(true);
        }
        if (Time.time - ToastTimeLast > 3 && ToastText.enabled == true)
        {
            ToastText.enabled = false;
        }
        // Copied every frame because the background thread can change activationStatus at any
        // time.
        ActivationStatusText.text = activationStatus;
    }

    /// <summary>
    /// Polls every 10 ms and acts once more than ten seconds have passed since timeLast. It returns
    /// for good as soon as showLogin is true at a tick, and only Start creates this thread, so
    /// polling does not resume after a later login.
    /// </summary>
    void AccoutHandler()
    {
        while (true)
        {
            if ((DateTime.Now - timeLast).TotalSeconds > 10)
            {
                timeLast = DateTime.Now;
                Debug.Log("AccoutHandler:" + DateTime.Now.ToString());
                if (showLogin)
                    return;
                int days = 0;
                string name = Decrypt(iniFile[USER][NAME].StringValue);
                string key = Decrypt(iniFile[USER][KEY].StringValue);
                string lastDate = Decrypt(iniFile[USER][LASTDATE].StringValue);
                string remainDays = Decrypt(iniFile[USER][REMAIN].StringValue);
                string now = DateTime.Now.ToString("yyyyMMdd");
                string deadLine = Decrypt(iniFile[USER][DEADLINE].StringValue);

                // Only name, key, last date and deadline are required here; an unreadable REMAIN
                // value is handled in the offline branch by TryParse.
                if (name == "" || key == "" || lastDate == ""  || deadLine == "")
                {
                    activationStatus = "No Actived";
                }
                else
                {
                    try
                    {
                        userInfo.Cmd = "request";
                        userInfo.Type = "unity";
                        userInfo.Name = name;
                        userInfo.Key = key;
                        userInfo.Addr = gbMacAddr;
                        userInfo.Date = "20180101";
                        userInfo.Now = now;
                        userInfo.Remain = "0";
                        Debug.Log("AccoutTick");
                        string account = JsonConvert.SerializeObject(userInfo);
                        byte[] bytesWriteData = System.Text.Encoding.UTF8.GetBytes(account);
                        Client.Send(bytesWriteData);
                        byte[] bytesReadData = new byte[1024];
                        Client.mySocket.ReceiveTimeout = 3000;
                        int bytesReadCount = Client.Read(bytesReadData, 0, bytesReadData.Length);
                        Debug.Log("ret:" + bytesReadCount);
                        // Online success refreshes the remaining days, today's date and the
                        // deadline on disk. Zero days sets showLogin, which also stops this thread
                        // on its next tick. A short reply changes nothing.
                        if (bytesReadCount > 50)
                        {
                            string jsonStr = System.Text.Encoding.UTF8.GetString(bytesReadData).Substring(0, bytesReadCount);
                            jsonStr = jsonStr.Trim('[', ']');
                            userInfo = JsonConvert.DeserializeObject<UserInfo>(jsonStr);
                            int.TryParse(userInfo.Remain, out days);
                            if (days < 0)
                                days = 0;
                            activationStatus = "Online-->Remain " + days.ToString() + " Days";
                            iniFile[USER][REMAIN].StringValue = Encrypt(days.ToString());
                            iniFile[USER][LASTDATE].StringValue = Encrypt(now);
                            iniFile[USER][DEADLINE].StringValue = Encrypt(userInfo.Date);
                            IniFileHandler.SaveIniFile();
                            if (days <= 0)
                                showLogin = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.Message);
                        int.TryParse(remainDays, out days);
                        DateTime deadData;
                        IFormatProvider culture = new CultureInfo("zh-CN", true);
                        // On a parse failure deadData stays DateTime.MinValue, so daySpace becomes
                        // hugely negative and forces days below zero, which triggers login.
                        DateTime.TryParseExact(deadLine, "yyyy-MM-dd", culture, DateTimeStyles.None, out deadData);
                        TimeSpan daySpace = deadData - DateTime.Now;

                        // Caps offline use at three days. Example: 10 stored days with the
                        // deadline 5.5 days away gives min(10, 3, 5) = 3.
                        days = Mathf.Min(days, 3, (int)daySpace.TotalDays);
                        // Decrements at most once per calendar day: the first offline tick on a
                        // new date lowers 3 to 2 and saves today as LASTDATE, so later ticks that
                        // day skip this block.
                        if (lastDate != now)
                        {
                            if (days > 0)
                                days--;
                            iniFile[USER][REMAIN].StringValue = Encrypt(days.ToString());
                            iniFile[USER][LASTDATE].StringValue = Encrypt(now);
                            IniFileHandler.SaveIniFile();
                        }
                        activationStatus = "Offline-->Remain " + days.ToString() + " Days";
                        if (days <= 0)
                            showLogin = true;
                    }
                }
                Debug.Log("Activation Status:" + activationStatus);
            }
            // Short sleep so the loop does not spin a core while waiting for the ten-second
            // interval.
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Copies inputFile byte by byte through a Rijndael encryptor into outputFile, which is created
    /// or overwritten. The key is the UTF-16 bytes of the password, and the same array is used as
    /// the IV, so its length must suit both a Rijndael key and the block size.
    /// </summary>
    public static void EncryptFile(string inputFile, string outputFile)
    {
        try
        {
            string password = @"CHANGEME";
            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] key = UE.GetBytes(password);

            string cryptFile = outputFile;
            using FileStream fsCrypt = new FileStream(cryptFile, FileMode.Create);

            RijndaelManaged RMCrypto = new RijndaelManaged();

            using CryptoStream cs = new CryptoStream(fsCrypt,
               RMCrypto.CreateEncryptor(key, key),
               CryptoStreamMode.Write);

            using FileStream fsIn = new FileStream(inputFile, FileMode.Open);

            int data;
            while ((data = fsIn.ReadByte()) != -1)
                cs.WriteByte((byte)data);

            fsIn.Close();
            cs.Close();
            fsCrypt.Close();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Inverse of EncryptFile with the same key and IV derivation; the password must match the one
    /// used to encrypt, or reading the CryptoStream fails.
    /// </summary>
    public static void DecryptFile(string inputFile, string outputFile)
    {

        try
        {
            string password = @"CHANGEME";

            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] key = UE.GetBytes(password);

            using FileStream fsCrypt = new FileStream(inputFile, FileMode.Open);

            RijndaelManaged RMCrypto = new RijndaelManaged();

            using CryptoStream cs = new CryptoStream(fsCrypt,
               RMCrypto.CreateDecryptor(key, key),
               CryptoStreamMode.Read);

            using FileStream fsOut = new FileStream(outputFile, FileMode.Create);

            int data;
            while ((data = cs.ReadByte()) != -1)
                fsOut.WriteByte((byte)data);

            fsOut.Close();
            cs.Close();
            fsCrypt.Close();
        }
        catch
        {
            throw;
        }

    }

    /// <summary>
    /// Encodes the text as UTF-16 and encrypts it with AES, then returns Base64 so it fits in a
    /// config string. Key and IV both come from one Rfc2898DeriveBytes stream: the first 32 bytes
    /// form the key and the next 16 the IV. Every call therefore uses the same pair, and equal
    /// input gives equal output.
    /// </summary>
    private string Encrypt(string clearText)
    {
        string Key = "KEY_PLACEHOLDER";
        byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
        using (Aes encryptor = Aes.Create())
        {
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER")); // 添加Salt并加盐，Hash迭代，对原始文本进行混淆
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    cs.Close();
                }

                clearText = Convert.ToBase64String(ms.ToArray());
            }
        }
        return clearText;
    }

    private string Decrypt(string cipherText)
    {
        string Key = "KEY_PLACEHOLDER";
        // Spaces are turned back into '+' because a space is not a Base64 character and would make
        // FromBase64String fail.
        cipherText = cipherText.Replace(" ", "+");
        byte[] cipherBytes = Convert.FromBase64String(cipherText);
        using (Aes encryptor = Aes.Create())
        {
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER")); // 添加Salt并加盐，Hash迭代，对原始文本进行混淆
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    cs.Close();
                }
                // Decoded as UTF-16 to mirror Encrypt; input that did not come from Encrypt
                // throws, either from Base64 decoding or from the decryptor.
                cipherText = System.Text.Encoding.Unicode.GetString(ms.ToArray());
            }
        }
        return cipherText;
    }

    /// <summary>
    /// Returns the physical address of the first adapter whose registry PnpInstanceID starts with
    /// "PCI". Adapters whose address starts with six zeros or whose name contains "vmware" are
    /// skipped. If none qualifies, "FFFFFFFFFFFF" is returned. The text summary in Info is only
    /// built for adapters that do not match.
    /// </summary>
    string GetNetAdapterInfo()
    {
        string retMacAddr = "FFFFFFFFFFFF";
        StringBuilder Info = new StringBuilder();

        NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
        if (adapters != null)
        {
            foreach (NetworkInterface adapter in adapters)
            {
                string sType = "未知网卡";
                IPInterfaceProperties adapterProperties = adapter.GetIPProperties();
                PhysicalAddress physicalAddress = adapter.GetPhysicalAddress();

                if (physicalAddress != null)
                {
                    string strPhysicalAddress = physicalAddress.ToString();
                    // Requires at least seven characters before the six-character prefix test, so
                    // Substring cannot go out of range.
                    if (strPhysicalAddress.Length >= 7)
                    {
                        if (strPhysicalAddress.Substring(0, 6) != "000000"
                                  && adapter.Name.ToLower().IndexOf("vmware") <= -1)
                        {
                            // Opens the adapter's Connection subkey under the network class key in
                            // HKLM read-only; a missing key skips classification but still builds
                            // the summary.
                            string path = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";

                            RegistryKey rk = Registry.LocalMachine.OpenSubKey(path, false);
                            if (rk != null)
                            {
                                string strPnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                                int iMediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));

                                if (strPnpInstanceID.Length > 3
                                        && strPnpInstanceID.Substring(0, 3) == "PCI")
                                {
                                    //这里判断是否是物理网卡的条件是：pnpinstanceid以PCI开头的
                                    // we only want physical(hardware) adapters
                                    if (adapter.NetworkInterfaceType.ToString().ToLower().IndexOf("wireless") == -1)
                                    {
                                        sType = "物理网卡";
                                        retMacAddr = adapter.GetPhysicalAddress().ToString();
                                        return retMacAddr;
                                    }
                                    else
                                    {
                                        sType = "无线网卡";
                                        retMacAddr = adapter.GetPhysicalAddress().ToString();
                                        return retMacAddr;
                                    }
                                }
                                else
                                {
                                    // MediaSubType only picks the label used in the summary text
                                    // and never changes the returned address.
                                    if (iMediaSubType == 1 || iMediaSubType == 0)
                                    {
                                        sType = "虚拟网卡";
                                    }
                                    else if (iMediaSubType == 2 || adapter.NetworkInterfaceType.ToString().ToLower().IndexOf("wireless") > -1)
                                    {
                                        sType = "无线网卡";
                                    }
                                    else if (iMediaSubType == 7)
                                    {
                                        sType = "蓝牙";
                                    }
                                }
                            }

                            StringBuilder sbIPList = new StringBuilder();
                            foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    sbIPList.Append(string.Format("Ip Address: {0}", ip.Address) + "\r\n");
                                }
                            }


                            string strAdapterTxt = string.Format("{0}\r\n描述信息：{1}\r\n类型：{2}\r\n速度：{3} MB\r\nMac地址：{4}\r\n{5}",
                                sType,
                                adapter.Name,
                                adapter.NetworkInterfaceType,
                                adapter.Speed / 1024 / 1024,
                                adapter.GetPhysicalAddress(),
                                sbIPList.ToString());

                            Info.Append(strAdapterTxt + "\r\n");
                        }
                    }
                }
            }
        }
        return retMacAddr;
    }

    /// <summary>
    /// Sets the status, deletes the settings file so the next start needs a full login, then kills
    /// its own process. FileInfo.Delete does nothing if the file is already gone.
    /// </summary>
    void OnExit()
    {
        activationStatus = "Deadline";
        FileInfo FI = new FileInfo(CONFIG_PATH);
        FI.Delete();
        System.Diagnostics.Process.GetProcessById(System.Diagnostics.Process.GetCurrentProcess().Id).Kill();
    }

    /// <summary>
    /// Shows the message and restarts the three-second timer that Update checks.
    /// </summary>
    public void Toast(string toast)
    {
        ToastText.enabled = true;
        ToastText.text = toast;
        ToastTimeLast = Time.time;
    }

    /// <summary>
    /// Lets other scripts or UI events request the login panel; Update opens it on the next frame.
    /// </summary>
    public void ShowLogin()
    {
        showLogin = true;
    }
}
