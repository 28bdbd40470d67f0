/*
 * Adds a Word ribbon button and a menu-bar popup button that both hand the active document's file
 * path to an external program. The constructor reads the program folder from a config file under
 * the common application data folder, picks the ribbon icon set and wires the click handlers. Once
 * the add-in initialises, a Word document-change handler hides the popup for email documents. A
 * click saves the document, reads its full path, closes it, launches the executable, waits for its
 * receiving window and sends the path as encoded bytes in a WM_COPYDATA message. ProgramPath, set
 * once here, is read by every step of that click path.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace FILEminimizerWordAddIn
{
	//-------------------------------------------------------------------------
	// Main addin class
	//-------------------------------------------------------------------------
	[ProgIdAttribute("FILEminimizerWordAdd-In.AddinModule")]
	[GuidAttribute("84D79893-70CD-46BB-9018-57A8B60C0EB0")]
	public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
	{
		public AddinModule()
		{
			// If reading fmpath.cfg throws, the exception is swallowed and the handler lines below
			// it never run, so the buttons stay unwired.
			try
			{
				Application.EnableVisualStyles();
				// This line is required to support the COM Add-in design-time experience
				InitializeComponent();

				AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				AppDataPath = AppDataPath + "\\FILEminimizer\\";
				// File names are appended straight onto this value, so the stored folder must end
				// with a backslash: "C:\Tools\" + "fmsuite.cfg" gives "C:\Tools\fmsuite.cfg".
				ProgramPath =  File.ReadAllText(AppDataPath + "fmpath.cfg").Trim();

				// Only the image list changes with fmsuite.cfg; the button's image index stays 0
				// in either list.
				if (File.Exists(ProgramPath + "fmsuite.cfg"))
				{
					this.adxRibbonButton1.ImageList = imageList1;
				}
				else
				{
					this.adxRibbonButton1.ImageList = imageList2;
				}
				// Events

				this.adxRibbonButton1.OnClick += this.OnClick;
				this.adxCommandBarButton1.Click += this.OnCommandBarClick;

				base.AddinInitialize += this.OnInitialize;


			}
			catch 
			{

			}
		}

		// Type-safe accessor for the CurrentInstance property
		new public static AddinModule CurrentInstance
		{
			// Yields null when the running module instance is not an AddinModule.
			get { return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule; }
		}

		// Type-safe accessor for the HostApplication property
		public Word._Application WordApp
		{
			get { return HostApplication as Word._Application; }
		}

		private void OnInitialize(object sender, EventArgs e)
		{
			((Word.ApplicationEvents4_Event)WordApp).DocumentChange += this.OnChange;
		}

		/// <summary>
		/// The popup is hidden first so it stays hidden when ActiveDocument throws, for example
		/// with no document open, and it is shown again only for non-email documents.
		/// </summary>
		private void OnChange()
		{
			this.adxCommandBarPopup1.Visible = false;
			try
			{
				if (WordApp.ActiveDocument.Kind != Word.WdDocumentKind.wdDocumentEmail)
				{
					this.adxCommandBarPopup1.Visible = true;
				}
			}
			catch { }
		}

		/// <summary>
		/// Adapts the command-bar click to the ribbon handler's signature; OnClick reads neither
		/// the null control nor the pressed flag.
		/// </summary>
		private void OnCommandBarClick(object control)
		{
			OnClick(control, null, true);
		}

		/// <summary>
		/// The order of steps matters: saving comes before reading FullName so the path names the
		/// saved file, and the document is closed before the program starts. Any exception from
		/// Word or the steps below ends the click with no message.
		/// </summary>
		private void OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
		{
			try
			{
				WordApp.ActiveDocument.Save();
				string fpath = WordApp.ActiveDocument.FullName;
				Object saveChanges = System.Reflection.Missing.Value;
				Object originalFormat = System.Reflection.Missing.Value;
				Object routeDocument = System.Reflection.Missing.Value;
				// Passing Missing for all three arguments leaves the save prompt and format to
				// Word's defaults. The save just above means there should be no unsaved changes to
				// ask about. The document stays open when the program is not where fmpath.cfg says.
				if (!File.Exists(ProgramPath + "FILEminimizer.exe")) return;
				WordApp.ActiveDocument.Close(ref saveChanges, ref originalFormat, ref routeDocument);

				// If the executable is gone by now, StartFILEminimizer returns false and the path
				// of the already closed document is not sent.
				if (StartFILEminimizer())
				{
					SendFileList(fpath);
				}
			}
			catch {}
		}

		//---------------------------------------
		// SendMessage API declaration
		//---------------------------------------

		[DllImport("user32.dll")]
		public static extern int SendMessage(
			IntPtr hWnd,      // handle to destination window 
			uint Msg,       // message 
			int wParam,   // first message parameter 
			ref COPYDATASTRUCT lParam   // second message parameter 
			);

		public const int WM_COPYDATA = 0x004A;
		/// <summary>
		/// Mirrors the Win32 COPYDATASTRUCT layout: dwData is a caller-defined value, cbData the
		/// byte count and lpData a pointer to those bytes.
		/// </summary>
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		//---------------------------------------------
		//  API SendMessage in a command processing procedure
		//---------------------------------------------

		[DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Ansi)]
		public static extern IntPtr FindWindow(
		string strClassName,
		string strWindowName);

		string AppDataPath;
		string ProgramPath;

		//---------------------------------------------
		//  Start FILEminimizer
		//---------------------------------------------

		[DllImport("shell32.dll")]
		private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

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
		/// <summary>
		/// The window is found by its title alone, with a null class name. The method returns -1
		/// when no such window exists, and otherwise returns the receiver's reply to the message.
		/// </summary>
		private static int SendData(COPYDATASTRUCT cpd)
		{

			IntPtr rcvHWND = FindWindow(null, "TDGPPTCopyDataForm");

			if (rcvHWND.Equals(System.IntPtr.Zero))
			{
				return -1;
			}

			return SendMessage(
				rcvHWND, //message recipient's window
				WM_COPYDATA, //WM_COPYDATA message
				0, //parameter not used
				ref cpd //the COPYDATASTRUCT variable
				);
		}

		/// <summary>
		/// encoding.txt may name an encoding, which is trimmed and passed to Encoding.GetEncoding;
		/// with "utf-8", "é" becomes two bytes. Without the file, Encoding.Default is used. An
		/// unknown name throws, and OnClick catches it. No terminating zero is added, so the
		/// receiver relies on cbData for the length.
		/// </summary>
		private byte[] StrToByteArray(string str)
		{
			string encoding;
			if (File.Exists(ProgramPath + "encoding.txt"))
			{
				encoding = File.ReadAllText(ProgramPath + "encoding.txt");
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encoding.Trim());
				return enc.GetBytes(str);
			}
			else
			{
				System.Text.Encoding enc = System.Text.Encoding.Default;
				return enc.GetBytes(str);
			}

		}

		/// <summary>
		/// WM_COPYDATA needs a pointer, so the bytes are copied into CoTaskMem. Freeing the memory
		/// right after SendData works because SendMessage does not return until the receiver has
		/// handled the message. The result of SendData is not passed on, and the method always
		/// returns 0.
		/// </summary>
		public int SendFileList(string DataString)
		{
			byte[] sarr = StrToByteArray(DataString);
			int len = sarr.Length;
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			ms.Seek(0, System.IO.SeekOrigin.Begin);
			ms.Read(sarr, 0, len);
			IntPtr ptrB = Marshal.AllocCoTaskMem(len);
			Marshal.Copy(sarr, 0, ptrB, len);

			COPYDATASTRUCT cpd;
			cpd.cbData = len;
			cpd.dwData = System.IntPtr.Zero;
			cpd.lpData = ptrB;

			SendData(cpd);
			Marshal.FreeCoTaskMem(ptrB);
			return 0;
		}

		/// <summary>
		/// Starts the executable with the "/SHELL" argument, then polls every 200 ms. It returns
		/// true only after a window titled "TDGPPTCopyDataForm" exists, so SendFileList has a
		/// receiver.
		/// </summary>
		public bool StartFILEminimizer()
		{
			string exeFilePath = ProgramPath + "FILEminimizer.exe";

			if (!File.Exists(exeFilePath))
			{
				return false;
			}
			ShellExecute(System.IntPtr.Zero, "open", exeFilePath, "/SHELL", null, ShowCommands.SW_SHOWDEFAULT);

			do
			{
				System.Threading.Thread.Sleep(200);
			} while (FindWindow(null, "TDGPPTCopyDataForm") == System.IntPtr.Zero);

			return true;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
			this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
			this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
			this.adxCommandBar1 = new AddinExpress.MSO.ADXCommandBar(this.components);
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			// 
			// adxRibbonTab1
			// 
			resources.ApplyResources(this.adxRibbonTab1, "adxRibbonTab1");
			this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
			this.adxRibbonTab1.Id = "adxRibbonTab_770ce539105d436b9df37fa716353206";
			this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrWordDocument;
			// 
			// adxRibbonGroup1
			// 
			resources.ApplyResources(this.adxRibbonGroup1, "adxRibbonGroup1");
			this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
			this.adxRibbonGroup1.Id = "adxRibbonGroup_3c99d6aa507f4540be6069a542a65ddc";
			this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrWordDocument;
			// 
			// adxRibbonButton1
			// 
			resources.ApplyResources(this.adxRibbonButton1, "adxRibbonButton1");
			this.adxRibbonButton1.Id = "adxRibbonButton_9a38c01a96604dc5a675a3534f187f1b";
			this.adxRibbonButton1.Image = 0;
			this.adxRibbonButton1.ImageList = this.imageList1;
			this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.White;
			this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrWordDocument;
			this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "fmsuite-app-icon.ico");
			// 
			// adxCommandBarPopup1
			// 
			this.adxCommandBarPopup1.AfterID = 748;
			this.adxCommandBarPopup1.BeginGroup = true;
			resources.ApplyResources(this.adxCommandBarPopup1, "adxCommandBarPopup1");
			this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButton1);
			this.adxCommandBarPopup1.ControlTag = "769b7761-37b1-4326-af38-741b21028de1";
			this.adxCommandBarPopup1.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.olMailItem;
			this.adxCommandBarPopup1.Temporary = true;
			this.adxCommandBarPopup1.UpdateCounter = 13;
			// 
			// adxCommandBarButton1
			// 
			resources.ApplyResources(this.adxCommandBarButton1, "adxCommandBarButton1");
			this.adxCommandBarButton1.ControlTag = "1b3b1625-ee57-4860-8a2a-e90c955e9890";
			this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxCommandBarButton1.Temporary = true;
			this.adxCommandBarButton1.UpdateCounter = 11;
			// 
			// adxCommandBar1
			// 
			resources.ApplyResources(this.adxCommandBar1, "adxCommandBar1");
			this.adxCommandBar1.CommandBarTag = "7270f308-4640-4ab9-956c-c6414ee5c325";
			this.adxCommandBar1.Controls.Add(this.adxCommandBarPopup1);
			this.adxCommandBar1.Left = 152;
			this.adxCommandBar1.Position = AddinExpress.MSO.ADXMsoBarPosition.msoBarMenuBar;
			this.adxCommandBar1.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaWord;
			this.adxCommandBar1.Temporary = true;
			this.adxCommandBar1.Top = 56;
			this.adxCommandBar1.UpdateCounter = 24;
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
			this.RegisterForAllUsers = true;
			this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaWord;
		}

		//---------------------------------------------
		//  IMPORTANT NOTE
		//  DO NOT change the order of components
		//---------------------------------------------
		private AddinExpress.MSO.ADXCommandBarPopup adxCommandBarPopup1;
		private AddinExpress.MSO.ADXCommandBarButton adxCommandBarButton1;
		private AddinExpress.MSO.ADXCommandBar adxCommandBar1;
		private AddinExpress.MSO.ADXRibbonTab adxRibbonTab1;
		private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
		private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;
		private ImageList imageList1;
		private ImageList imageList2;
		private System.ComponentModel.IContainer components;

		//---------------------------------------------
		//  IMPORTANT NOTE
		//  DO NOT change the following code that defines the local server's container
		//---------------------------------------------
		public override System.ComponentModel.IContainer GetContainer() 
		{			
			// Creates the container on first use when the designer code has not yet set it.
			if (components == null) 
				components = new System.ComponentModel.Container();
			return components;
		}

		//---------------------------------------------
		//  IMPORTANT NOTE
		//  DO NOT change the following code, it enables Add-in Express registration 
		//   when the assembly is registered for COM interop using the ‘Register for COM interop’ 
		//   option of Visual Studio
		//---------------------------------------------
		[System.Runtime.InteropServices.ComRegisterFunctionAttribute]
		public static void AddinRegister(Type t)
		{
			// Runs Add-in Express registration when the assembly is registered for COM interop;
			// AddinUnregister mirrors it on unregistration.
			AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
		}

		[System.Runtime.InteropServices.ComUnregisterFunctionAttribute]
		public static void AddinUnregister(Type t)
		{
			AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}
	}
}
