/*
 * Loads a native ARX module and adds a ribbon button that starts it when AutoCAD starts.
 * Initialize builds English or Russian strings from the product language. It then builds the
 * module path next to this assembly from the AutoCAD major version and the OS bitness, and loads
 * the module or warns that it is missing. The ribbon part puts one launch button either on the tab
 * whose alias is ID_ADDINSTAB or on a tab of its own. Because the ribbon palette set may not exist
 * yet during Initialize, the ribbon work is retried from the palette-created, ribbon-loaded and
 * document-created events, and IsPalleteCreated gates it.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Ribbon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GaltaVik
{
    /// <summary>
    /// AutoCAD creates this class through IExtensionApplication and calls Initialize when the
    /// assembly loads, so every instance field below is first set there.
    /// </summary>
    public class UniversalLoader : IExtensionApplication
    {
	    /////////////////////////////////////////////////////
		// Private string & constant region
    	/////////////////////////////////////////////////////
		private const string m_AppBaseName = "SuperBoundary";
		/// <summary>
		/// The same text serves as the title of the custom tab and of the panel.
		/// </summary>
		private const string TabName = m_AppBaseName;
        /// <summary>
        /// These ids are looked up before anything is added, so repeated InitializeRibbon calls
        /// find the existing tab or panel instead of adding a second one; Btn1Id is also matched in
        /// RibbonCommandHandler.Execute.
        /// </summary>
        private const string TabId = "SBND_TAB_ID";
        private const string PanelId = "ID_VALLEVEX_SBND";
        private const string Btn1Id = "SBND_BTN_ID1";
        /// <summary>
        /// Keys in use are 0 (help file name), 5 (message caption), 10 (missing-file text), 15
        /// (tooltip text) and 30 (button label).
        /// </summary>
        private Dictionary<int, string> m_StringMap;
        private string m_RootPath;
        private string m_ArxModulePath;

        /////////////////////////////////////////////////////
		// Global variable region
    	/////////////////////////////////////////////////////
        private static Autodesk.Windows.RibbonControl CurrentRibbon = null;
        /// <summary>
        /// Becomes true only once CurrentRibbon holds a ribbon control; InitializeRibbon does
        /// nothing while it is false.
        /// </summary>
        private bool IsPalleteCreated = false;
        /// <summary>
        /// Set in Initialize before InitializeRibbon runs; CreateRibbonPanel turns it into the
        /// tooltip's help Uri.
        /// </summary>
        public static string HelpFilePath;
        private static string TotalBoundaryHelpFileName = null;

		/////////////////////////////////////////////////////
		// 해당 PC가 64비트인지 확인하는 함수
		[DllImport("kernel32", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
		public static extern IntPtr LoadLibrary(string libraryName);

		/// <summary>
		/// Export names in kernel32 are ANSI only, hence the ANSI marshalling with no A/W suffix
		/// lookup.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

        /// <summary>
        /// Pointer size 8 means a 64-bit process, so the OS is 64-bit; a 32-bit process counts only
        /// if it runs under WOW64. A 32-bit process on 32-bit Windows returns false.
        /// </summary>
        public static bool IsOS64Bit()
        {
          if (IntPtr.Size == 8 || (IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
            return true;
          else
            return false;
        }

        /// <summary>
        /// The Win32 BOOL result is a 4-byte value, so it is marshalled explicitly to a .NET bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        private delegate bool IsWow64ProcessDelegate([In] IntPtr handle, [Out] out bool isWow64Process);

        /// <summary>
        /// Resolves IsWow64Process at run time and returns null when kernel32 cannot be loaded or
        /// lacks that export, which the caller treats as not running under WOW64.
        /// </summary>
        private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
        {
            IntPtr handle = LoadLibrary("kernel32");

            if (handle != IntPtr.Zero)
            {
                IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

                if (fnPtr != IntPtr.Zero)
                {
                    return (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
                }
            }
            return null;
        }

        private static bool Is32BitProcessOn64BitProcessor()
        {
            IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

            if (fnDelegate == null)
            {
                return false;
            }

            bool isWow64;
            // A false return means the call itself failed; that case is also reported as not
            // WOW64.
            bool retVal = fnDelegate.Invoke(Process.GetCurrentProcess().Handle, out isWow64);

            if (retVal == false)
            {
                return false;
            }
            else
            {
                return isWow64;
            }
        }

		/////////////////////////////////////////////////////
    	// ARX 모듈이 있는 폴더를 찾음.
    	/////////////////////////////////////////////////////
        private string GetModulePath()
        {
            // Full path of the file this assembly was loaded from, e.g. C:\Plugins\Tool.dll.
            string path = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // Scans backwards for the last backslash and cuts there, so C:\Plugins\Tool.dll
            // becomes C:\Plugins; if no backslash is found after index 0, the path is returned
            // unchanged.
            for (int i = path.Length - 1; i > 0; i--)
            {
                if (path[i] == '\\')
                {
                    path = path.Substring(0, i);
                    break;
                }
            }
            return path;
        }

		/////////////////////////////////////////////////////
    	// 언어에 맞는 문자열 인덱스로 문자열을 반환하는 함수
    	/////////////////////////////////////////////////////
        private string GetString(int InpuIndex)
        {
            string RetValue = null;
            // An unknown index yields an empty string rather than null, so callers can concatenate
            // or call Replace on the result directly.
            if (!m_StringMap.TryGetValue(InpuIndex, out RetValue)) RetValue = "";
            return RetValue;
        }

        /////////////////////////////////////////////////////
    	// Initialize
    	/////////////////////////////////////////////////////
        public void Initialize()  // CAD 초기화
        {
        	// 현재 AutoCAD의 LCID를 얻음.
        	int LCID = SystemObjects.DynamicLinker.ProductLcid;
        	
        	// 사용되는 문자열을 {언어 : 창 제목, 언어 : 도움말 파일명} 매핑
            m_StringMap = new Dictionary<int, string>();
			// The product LCID selects the whole string set; any value other than 1049 falls to
			// the English branch.
			if (LCID == 1049)
			{  // 러시아어
				m_StringMap.Add(  0, m_AppBaseName + "-RU.chm");
				m_StringMap.Add(  5, m_AppBaseName + " Сообщение");
				// The %s1 token is replaced with the full module path when the missing-file
				// message is built.
				m_StringMap.Add( 10, "Файл: \"%s1\" не найден.");
				m_StringMap.Add( 15, m_AppBaseName + " с легкостью создает полилинии или фигуры "
				                   + "со сплошной заливкой из замкнутых наборов объектов");
				m_StringMap.Add( 30, "Запустить");
			} else
			{  // 영어(나머지)
				m_StringMap.Add(  0, m_AppBaseName + "-EN.chm");
				m_StringMap.Add(  5, m_AppBaseName + " (Pro) Message");
				m_StringMap.Add( 10, "File: \"%s1\" is not found.");
				m_StringMap.Add( 15, m_AppBaseName + " easily generates polylines or solid filled shapes "
				                   + "from enclosed areas");
				m_StringMap.Add( 30, "Launch");
			}
			
			// The help file name depends on language, e.g. SuperBoundary-EN.chm, and is later
			// joined to the module folder.
			TotalBoundaryHelpFileName = GetString(0);
     		
     		// 해당 PC의 운영체제가 32비트인지 64비트인지 확인하는 코드
            string BitString = "86";
            if (IsOS64Bit()) BitString = "64";
        	m_RootPath = GetModulePath();
		  	// Example: folder C:\P, AutoCAD major version 24 and a 64-bit OS give
		  	// C:\P\SuperBoundary24X64.arx; on a 32-bit OS the suffix is X86. The bitness is that
		  	// of the OS, not of the process.
		  	m_ArxModulePath = String.Format("{0:S}\\{1:S}{2:D}X{3:S}.arx", m_RootPath, m_AppBaseName, Autodesk.AutoCAD.ApplicationServices.Application.Version.Major, BitString);
		  	HelpFilePath  = String.Format("{0:S}\\{1:S}", m_RootPath, TotalBoundaryHelpFileName);

            if (File.Exists(m_ArxModulePath))	// ARX파일이 존재하면, ARX파일 로드
            {
                SystemObjects.DynamicLinker.LoadModule(m_ArxModulePath, false, false);
            }
            else
            {  // ARX 파일이 존재하지않으면, ARX를 찾지 못했다는 메시지 출력
            	string MessageString = GetString(10).Replace("%s1", m_ArxModulePath);
				// Only a warning is shown; Initialize carries on and the ribbon button is still
				// created.
				System.Windows.MessageBox.Show(MessageString, GetString(5), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            
            DocumentCollection doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            // New documents trigger another ribbon attempt through onDocumentCreated.
            if(doc != null) doc.DocumentCreated += new DocumentCollectionEventHandler(onDocumentCreated);

            try
            {
                // If the ribbon palette set does not exist yet, this access throws, and the catch
                // subscribes to RibbonPaletteSetCreated so onPalletCreated can finish the setup
                // later.
                CurrentRibbon = RibbonServices.RibbonPaletteSet.RibbonControl;
                RibbonServices.RibbonPaletteSet.Loaded += new EventHandler(RibbonLoaded);
                IsPalleteCreated = true;
            }
            catch (System.Exception)
            {
                RibbonServices.RibbonPaletteSetCreated += onPalletCreated;
                IsPalleteCreated = false;
            }
            // Runs in both cases; if the palette is not ready it returns at once, and the event
            // handlers call it again.
            InitializeRibbon();
        }

        /////////////////////////////////////////////////////
    	// Terminate
    	/////////////////////////////////////////////////////
        public void Terminate()  // CAD 종료시 메모리 헤제 역할
        {
        }

        /////////////////////////////////////////////////////
    	// CallBack functions
    	/////////////////////////////////////////////////////
        private void onDocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            // Only reacts while at most one document is open, so opening further drawings does not
            // repeat the ribbon work.
            if (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Count <= 1)
            {
                InitializeRibbon();
            }
        }

        /////////////////////////////////////////////////////
    	// Initializes ribbon
    	/////////////////////////////////////////////////////
        public void InitializeRibbon()
        {
            // CurrentRibbon is valid only when this flag is set.
            if (!IsPalleteCreated) return;
            // When the Add-ins tab is present the panel goes there; otherwise a separate tab is
            // created.
            Autodesk.Windows.RibbonTab ribbonTab = GetRibbonTab("ID_ADDINSTAB");
            if (ribbonTab != null)
            {
                // Looking the panel up by PanelId keeps repeated calls from adding duplicate
                // panels.
                Autodesk.Windows.RibbonPanel panel = CurrentRibbon.FindPanel(PanelId, false);
                if (panel == null)
                {
                    ribbonTab.Panels.Add(CreateRibbonPanel());
                }
            }
            else
            {
                Autodesk.Windows.RibbonTab mainTab = CurrentRibbon.FindTab(TabId);
                if (mainTab == null)
                {
	                mainTab = new Autodesk.Windows.RibbonTab();
	                mainTab.Title = TabName;
	                mainTab.Id = TabId;
	                mainTab.Panels.Add(CreateRibbonPanel());
	                // The new tab is added without becoming the selected tab.
	                mainTab.IsActive = false;
	                CurrentRibbon.Tabs.Add(mainTab);
                }
            }
        }

        /////////////////////////////////////////////////////
    	// GetRibbonTab
    	/////////////////////////////////////////////////////
        private Autodesk.Windows.RibbonTab GetRibbonTab(string Alias)
        {
            // Tabs with an empty Name are skipped, and the alias comparison ignores case, so
            // "id_addinstab" matches ID_ADDINSTAB; null is returned when no tab matches.
            foreach (Autodesk.Windows.RibbonTab Tab in CurrentRibbon.Tabs)
            {
                if (Tab.Name != string.Empty)
                {
                    System.Collections.ObjectModel.Collection<string> tabAliases = Tab.GetAlias();
                    if (tabAliases != null)
                    {
                        foreach (string tabAlias in tabAliases)
                        {
                            if (tabAlias.ToUpper() == Alias.ToUpper()) return Tab;
                        }
                    }
                }
            }
            return null;
        }

        /////////////////////////////////////////////////////
    	// CreateRibbonPanel
    	/////////////////////////////////////////////////////
        private Autodesk.Windows.RibbonPanel CreateRibbonPanel()
        {
            // The panel source holds the items, and the panel only wraps it; the panel id set on
            // the source is what FindPanel later matches.
            Autodesk.Windows.RibbonPanelSource sourcePanel = new Autodesk.Windows.RibbonPanelSource();
            sourcePanel.Title = TabName;

            Autodesk.Windows.RibbonPanel rbnPanel = new Autodesk.Windows.RibbonPanel();
            rbnPanel.Source = sourcePanel;
            sourcePanel.Id = PanelId;

            // RibbonToolTips benefit from having their HelpSource set (if available).
            Uri helpUri = new Uri(HelpFilePath);

            //-----------
            // 버튼 생성
            //-----------
            Autodesk.Windows.RibbonButton rbnButton1 = new Autodesk.Windows.RibbonButton();
            rbnButton1.Id = Btn1Id;
            rbnButton1.Text = GetString(30) + "\n" + m_AppBaseName;	// launch 실행
            rbnButton1.ShowText = true;
            rbnButton1.ShowImage = true;
            // The ribbon needs WPF image sources, so the embedded bitmaps are converted through
            // Images.getBitmap.
            rbnButton1.Image = UniversalLoader.Images.getBitmap(GaltaVik.Properties.Resources.Sbnd16X16);
            rbnButton1.LargeImage = UniversalLoader.Images.getBitmap(GaltaVik.Properties.Resources.Sbnd32X32);
            rbnButton1.Orientation = System.Windows.Controls.Orientation.Vertical;
            rbnButton1.Size = Autodesk.Windows.RibbonItemSize.Large;
            // Each button gets its own handler, which receives the clicked button as its
            // parameter.
            rbnButton1.CommandHandler = new RibbonCommandHandler();
            
            Autodesk.Windows.RibbonToolTip rbnButtonTT1 = new Autodesk.Windows.RibbonToolTip();
            rbnButtonTT1.Title = m_AppBaseName;
            // Command is the name shown in the tooltip; the command actually sent on click is set
            // in RibbonCommandHandler.Execute.
            rbnButtonTT1.Command = "SBND";
            rbnButtonTT1.Content = GetString(15);
            // The help source is built from HelpFilePath, so Initialize must have set that path
            // before this panel is created.
            rbnButtonTT1.HelpSource = helpUri;
            rbnButtonTT1.HelpTopic = "help_index";
            rbnButton1.ToolTip = rbnButtonTT1;

            //-------------------
            // 생성된 버튼 추가
            //-------------------
            sourcePanel.Items.Add(rbnButton1);
            return rbnPanel;
        }

        /////////////////////////////////////////////////////
    	// RibbonLoaded
    	/////////////////////////////////////////////////////
        private void RibbonLoaded(object sender, EventArgs e)
        {
            InitializeRibbon();
        }

        /////////////////////////////////////////////////////
    	// onPalletCreated
    	/////////////////////////////////////////////////////
        private void onPalletCreated(object sender, EventArgs e)
        {
            // Only the first call fetches the ribbon control and subscribes to Loaded; the flag is
            // set afterwards so later calls add no second Loaded handler.
            if (!IsPalleteCreated)
            {
                CurrentRibbon = RibbonServices.RibbonPaletteSet.RibbonControl;
                RibbonServices.RibbonPaletteSet.Loaded += new EventHandler(RibbonLoaded);
            }
            IsPalleteCreated = true;
        }

        /////////////////////////////////////////////////////
    	// RibbonCommandHandler
    	/////////////////////////////////////////////////////
        public class RibbonCommandHandler : System.Windows.Input.ICommand
        {
            /// <summary>
            /// The button is always enabled, since CanExecute ignores its parameter.
            /// </summary>
            public bool CanExecute(object parameter) { return true; }
            public event EventHandler CanExecuteChanged;
            public void Execute(object parameter)
            {
                // Uses the active document at click time; with no document open nothing is sent.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (parameter is Autodesk.Windows.RibbonButton)
                {
                    Autodesk.Windows.RibbonButton rb = parameter as Autodesk.Windows.RibbonButton;
                    // The leading underscore asks for the global command name, and the trailing
                    // space acts as Enter so the command runs at once.
                    if (rb.Id == Btn1Id && doc != null) doc.SendStringToExecute("_SBND ", true, false, true);
                }
            }
        }

        /////////////////////////////////////////////////////
    	// Images
    	/////////////////////////////////////////////////////
        public class Images
        {
            /// <summary>
            /// Encodes the GDI+ bitmap as PNG into memory, then decodes it as a WPF BitmapImage.
            /// </summary>
            public static System.Windows.Media.Imaging.BitmapImage getBitmap(System.Drawing.Bitmap image)
            {
                MemoryStream stream = new MemoryStream();
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // Save leaves the stream at its end and the decoder reads from the current
                // position, so it is rewound first; the stream is not disposed here.
                stream.Position = 0;
                bmp.StreamSource = stream;
                // EndInit decodes the image from the stream set above.
                bmp.EndInit();

                return bmp;
            }
        }
    } //==== class end ====
} //==== namespace end ====
