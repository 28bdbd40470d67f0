/*
 * Adds a ribbon button and a menu-bar command to PowerPoint that hand the active presentation to
 * an external program. A click saves the presentation, keeps its full path, closes it, starts the
 * program's executable with a /SHELL argument and waits for a window with a known title. It then
 * sends the path to that window in a WM_COPYDATA message. The constructor sets ProgramPath, which
 * the later steps share. Executable, marker and encoding file names are appended to it directly,
 * so it must end with a separator.
 */
namespace FILEminimizerPowerPointAddIn
{
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.Text;
using System.IO;
using System.Threading;

  [ProgId("FILEminimizerPowerPointAdd-In.AddinModule")]
  [Guid("5B2D1AEF-86D6-40C6-9228-4CBDB07E1AC0")]
  public class AddinModule : ADXAddinModule
  {

    public const int WM_COPYDATA = 0x004A;


    /// <summary>
    /// Win32 layout sent with WM_COPYDATA: dwData is a free value, cbData the byte count and lpData
    /// points to the bytes, which must stay valid until SendMessage returns.
    /// </summary>
    public struct COPYDATASTRUCT
    {
      public IntPtr dwData;
      public int cbData;
      public IntPtr lpData;
    }
    /// <summary>
    /// Win32 show values passed to ShellExecute as nShowCmd; several names share one value.
    /// </summary>
    public enum ShowCommands : int
    {
      SW_HIDE = 0,
      SW_SHOWNORMAL = 1,
      SW_NORMAL = 1,
      SW_SHOWMINIMIZED = 2,
      SW_SHOWMAXIMIZED = 3,
      SW_MAXIMIZE = 3,
      SW_SHOWNOACTIVATE = 4,
      SW_SHOW = 5,
      SW_MINIMIZE = 6,
      SW_SHOWMINNOACTIVE = 7,
      SW_SHOWNA = 8,
      SW_RESTORE = 9,
      SW_SHOWDEFAULT = 10,
      SW_FORCEMINIMIZE = 11,
      SW_MAX = 11
    }

    [DllImport("user32.Dll")]
    public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, ref COPYDATASTRUCT lParam);

    [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern IntPtr FindWindow(string strClassName, string strWindowName);

    [DllImport("shell32.dll")]
    static extern IntPtr ShellExecute(
  IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

    /// <summary>
    /// Common application data folder plus a subfolder, ending in a backslash, where fmpath.cfg is
    /// read.
    /// </summary>
    private string AppDataPath;
    private ImageList imageList2;
    /// <summary>
    /// Trimmed contents of fmpath.cfg, used as a prefix for file names.
    /// </summary>
    private string ProgramPath;
    private ADXCommandBar adxCommandBar1;
    private ADXCommandBarPopup adxCommandBarPopup1;
    private ADXCommandBarButton adxCommandBarButton1;
    private ADXRibbonTab adxRibbonTab1;
    private ADXRibbonGroup adxRibbonGroup1;
    private ADXRibbonButton adxRibbonButton1;
    private ImageList imageList1;
    private System.ComponentModel.IContainer components;

    public AddinModule()
    {
            try
            {
                Application.EnableVisualStyles();
                this.InitializeComponent();
                AppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\FILEminimizer\\";
                // If fmpath.cfg cannot be read, the catch below swallows the exception, so neither
                // click handler is attached and ProgramPath stays null.
                ProgramPath = System.IO.File.ReadAllText(AppDataPath + "fmpath.cfg").Trim();
                // The suite marker file picks the icon list: imageList1 holds the suite icon and
                // imageList2 the plain one.
                if (File.Exists(ProgramPath + "fmsuite.cfg")) this.adxRibbonButton1.ImageList = this.imageList1;
                else this.adxRibbonButton1.ImageList = this.imageList2;
                adxRibbonButton1.OnClick += new ADXRibbonOnAction_EventHandler(OnClick);
                this.adxCommandBarButton1.Click += new ADXClick_EventHandler(OnCommandBarClick);
	  }
      catch(Exception)
       {}

    }

    /// <summary>
    /// The menu-bar button has no ribbon control, so it passes null and true to the shared handler,
    /// which uses neither.
    /// </summary>
    private void OnCommandBarClick(object s)
    {
      OnClick(s, null, true);
    }

  private void OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      try
      {
        // Sets this thread's culture from PowerPoint's UI language ID, a numeric culture
        // identifier.
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(PowerPointApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI));

       // Saving first means the file handed over holds the current edits; any exception, such as
       // no open presentation, is written to the console and ends the click.
       PowerPointApp.ActivePresentation.Save();
       string path = PowerPointApp.ActivePresentation.FullName;

       // The presentation stays open when the tool's executable is missing.
       if (!File.Exists(ProgramPath + "FILEminimizer.exe")) return;
       // Closing frees the file before the external program is started and given its path.
       PowerPointApp.ActivePresentation.Close();

        if (StartFILEminimizer())
           SendFileList(path);
    }
    catch (Exception e)
    { Console.WriteLine(e.Message + e.StackTrace);}
    }

    /// <summary>
    /// Returns -1 when no window has that title, otherwise the receiver's reply; SendMessage blocks
    /// until the message is handled.
    /// </summary>
    static int SendData(COPYDATASTRUCT cpd)
    {
        // Get the target window Handle
        // The target is found by window title alone, since the class name is null.
        IntPtr hWnd = FindWindow(null, "TDGPPTCopyDataForm");
        if (hWnd.Equals(IntPtr.Zero))
            return -1;

        // Call to sendMessage to the UIWindow
        return SendMessage(hWnd, WM_COPYDATA, 0, ref cpd);
    }

    /// <summary>
    /// 使用配置的编码将字符串转换成字节数组
    /// </summary>
    /// <param name="str">待转换字符组</param>
    /// <returns>转换完成后的字节数组</returns>
    private byte[] StrToByteArray(string str)
    {
        // encoding.txt holds an encoding name, trimmed so a trailing newline still resolves; an
        // unknown name makes GetEncoding throw. Without the file, Encoding.Default is used.
        string encoding;
        if (System.IO.File.Exists(ProgramPath + "encoding.txt"))
        {
            encoding = System.IO.File.ReadAllText(ProgramPath + "encoding.txt");
            Encoding enc = Encoding.GetEncoding(encoding.Trim());
            return enc.GetBytes(str);
        }
        else
        {
            Encoding enc = Encoding.Default;
            return enc.GetBytes(str);
        }
    }

    /// <summary>
    /// Copies the encoded path into COM task memory, sends it, then frees it, which is possible
    /// because SendMessage is synchronous. No terminating zero is added, so a 20-character ASCII
    /// path sends 20 bytes. The result of SendData is not checked and 0 is returned.
    /// </summary>
    public int SendFileList(string DataString)
    {
      //将字符串转换成字节数组并发送
      byte[] SendBytes = StrToByteArray(DataString);
      int count = SendBytes.Length;
      MemoryStream s = new MemoryStream();
      s.Seek(0, SeekOrigin.Begin);
      s.Read(SendBytes, 0, count);

      IntPtr iptr = Marshal.AllocCoTaskMem(count);
      Marshal.Copy(SendBytes, 0, iptr, count);

      COPYDATASTRUCT cpd = new COPYDATASTRUCT();
      cpd.cbData = count;           //指定lpData内存区域的字节数
      cpd.dwData = IntPtr.Zero;     //可以是任意值
      cpd.lpData = iptr;           //发送给目标窗口所在进程的数据
      SendData(cpd);
      Marshal.FreeCoTaskMem(iptr);

        return 0;
    }

      /// <summary>
      /// Returns false only when the executable is missing. Otherwise it launches it and polls
      /// every 200 ms with no limit, so PowerPoint waits until the window appears.
      /// </summary>
      public bool StartFILEminimizer()
      {
          string exeFilePath = ProgramPath + "FILEminimizer.exe";
          
          if (!System.IO.File.Exists(exeFilePath)) return false;
         
       ShellExecute(IntPtr.Zero, "open", exeFilePath, "/SHELL", null, ShowCommands.SW_SHOWDEFAULT);
       
       do
       {
           Thread.Sleep(200);
       } 
       while (FindWindow(null, "TDGPPTCopyDataForm") == IntPtr.Zero);

      return true;
    }


        #region Add-in Express automatic code

        // Required by Add-in Express - do not modify
        // the methods within this region

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.adxCommandBar1 = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            // 
            // adxRibbonTab1
            // 
            resources.ApplyResources(this.adxRibbonTab1, "adxRibbonTab1");
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Id = "adxRibbonTab_e8d188287d234e1091e7da54e072cbf4";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            // 
            // adxRibbonGroup1
            // 
            resources.ApplyResources(this.adxRibbonGroup1, "adxRibbonGroup1");
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_816359ef345f4bfb9369b6b065f40512";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            //
            // adxRibbonButton1
            // 
            resources.ApplyResources(this.adxRibbonButton1, "adxRibbonButton1");
            this.adxRibbonButton1.Id = "adxRibbonButton_9e5a4bdfa8ca4306a2073596c6a09f1d";
            this.adxRibbonButton1.Image = 0;
            this.adxRibbonButton1.ImageList = this.imageList1;
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrPowerPointPresentation;
            this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "fmsuite-app-icon.ico");
            // 
            // adxCommandBar1
            // 
            resources.ApplyResources(this.adxCommandBar1, "adxCommandBar1");
            this.adxCommandBar1.CommandBarTag = "ebe02c40-04ac-4f92-bfd6-b8b8420807dd";
            this.adxCommandBar1.Controls.Add(this.adxCommandBarPopup1);
            this.adxCommandBar1.Left = 152;
            this.adxCommandBar1.Position = AddinExpress.MSO.ADXMsoBarPosition.msoBarMenuBar;
            this.adxCommandBar1.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint;
            this.adxCommandBar1.Top = 56;
            this.adxCommandBar1.UpdateCounter = 7;
            // 
            // adxCommandBarPopup1
            // 
            this.adxCommandBarPopup1.AfterID = 748;
            resources.ApplyResources(this.adxCommandBarPopup1, "adxCommandBarPopup1");
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButton1);
            this.adxCommandBarPopup1.ControlTag = "f8841c1f-0338-4556-bfc9-5b79e1e93bbf";
            this.adxCommandBarPopup1.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.None;
            this.adxCommandBarPopup1.UpdateCounter = 5;
            // 
            // adxCommandBarButton1
            // 
            resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
            this.adxCommandBarButton1.ControlTag = "a25bb58a-d4e9-4739-a4fd-790dff2851af";
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton1.UpdateCounter = 5;
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "mainicon.ico");
            // 
            // AddinModule
            // 
            resources.ApplyResources(this, "$this");
            this.RegisterForAllUsers=true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint;

        }
        

        /// <summary>
        /// Creates the container on first request if InitializeComponent has not.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer() {
          if (this.components == null)
            this.components = new System.ComponentModel.Container();
          return this.components;
        }

        // Add-in Express automatic code
        [ComRegisterFunction()]
        public static void AddinRegister(Type t) { ADXAddinModule.ADXRegister(t); }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t) { ADXAddinModule.ADXUnregister(t); }

        public override void UninstallControls() {
            base.UninstallControls();
        }
        #endregion

        /// <summary>
        /// Null when the running module is not an AddinModule.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get
            {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Null when the host is not PowerPoint, since it uses an as cast.
        /// </summary>
        public PowerPoint._Application PowerPointApp
        {
            get
            {
                return this.HostApplication as PowerPoint._Application;
            }
        }
    }
}
