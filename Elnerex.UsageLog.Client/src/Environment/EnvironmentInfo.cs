using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Elnerex.Libraries.EnvironmentInfo")]
    [Guid("1DE8A066-7832-4af0-BA23-6F77E84022AC")]
    public class EnvironmentInfo : IEnvironmentInfo
    {
        #region Private Fields
        /// <summary>
        /// OperatingSystemInfo instance
        /// </summary>
        private OperatingSystemInfo _operatingSystemInfo;
        
        /// <summary>
        /// PhysicalMemoryInfo instance
        /// </summary>
        private PhysicalMemoryInfo _physicalMemoryInfo;
        
        /// <summary>
        /// HardDiskInfo 
        /// </summary>
        private HardDiskInfo _hardDiskInfo;
        
        /// <summary>
        /// Video 
        /// </summary>
        private VideoInfo _videoInfo;

        /// <summary>
        /// MindManager 
        /// </summary>
        private MindManagerInfo _mindManagerInfo;

        /// <summary>
        /// MindManagerWindow
        /// </summary>
        private WindowInfo _mmWindowInfo;

        /// <summary>
        /// WorkspaceManager
        /// </summary>
        private WindowInfo _wmWindowInfo;

        /// <summary>
        /// AddIns
        /// </summary>
        private AddInsInfo _addInsInfo;

        /// <summary>
        /// MindManagerQat
        /// </summary>
        private QatInfo _mmQatInfo;

        /// <summary>
        /// WorkmpaceMagementQat
        /// </summary>
        private QatInfo _wmQatInfo;

        /// <summary>
        /// MindManagerRibbon
        /// </summary>
        private RibbonInfo _mmRibbonInfo;

        /// <summary>
        /// WorkspaceMangagementRibbon
        /// </summary>
        private RibbonInfo _wmRibbonInfo;

        /// <summary>
        /// PanAndZoom
        /// </summary>
        private PanAndZoomInfo _panAndZoomInfo;

        /// <summary>
        /// PurchasedState
        /// </summary>
        private PurchasedStatusInfo _purchasedStateInfo;

        /// <summary>
        /// TaskPaneInfo
        /// </summary>
        private TaskPaneInfo _taskPaneInfo;

        /// <summary>
        /// AutomaticSignIn
        /// </summary>
        private AutomaticSignInInfo _automaticSignInInfo;
        #endregion
        /// <summary>
        /// Constructor for base EnvironmentInfo class
        /// </summary>
        public EnvironmentInfo() : this(null, null, null, null, null, null, null, null, 
                                        null, null, null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Constructor for OperatingSystemInfo with parameter initialization
        /// </summary>
        /// <param name="osInfo">OperatingSystemInfo</param>
        /// <param name="memoryInfo">PhysicalMemoryInfo</param>
        /// <param name="hdInfo">HardDiskInfo</param>
        /// <param name="videoInfo">VideoInfo</param>
        /// <param name="mmInfo">MindManagerInfo</param>
        /// <param name="purchasedStateInfo">PurchasedState</param>
        /// <param name="automaticSignInfo">AutomaticSignIn</param>
        /// <param name="mmWindowInfo">MindManagerWindow</param>
        /// <param name="wmWindowInfo">WorkspaceManagerWindow</param>
        /// <param name="mmQatInfo">MindManagerQat</param>
        /// <param name="wmQatInfo">WorkspaceManagerQat</param>
        /// <param name="mmRibbonInfo">MindManagerRibbon</param>
        /// <param name="wmRibbonInfo">WorkspaceManagerRibbon</param>
        /// <param name="panAndZoomInfo">PanAndZoom</param>
        /// <param name="addInsInfo">AddInsInfo</param>
        /// <param name="taskPaneInfo">TaskPaneInfo</param>
        public EnvironmentInfo(OperatingSystemInfo osInfo, PhysicalMemoryInfo memoryInfo, 
                                HardDiskInfo hdInfo, VideoInfo videoInfo, MindManagerInfo mmInfo, 
                                WindowInfo mmWindowInfo, WindowInfo wmWindowInfo, 
                                QatInfo mmQatInfo, QatInfo wmQatInfo, RibbonInfo mmRibbonInfo, 
                                RibbonInfo wmRibbonInfo, PanAndZoomInfo panAndZoomInfo, 
                                TaskPaneInfo taskPaneInfo, AddInsInfo addInsInfo, PurchasedStatusInfo purchasedStateInfo, 
                                AutomaticSignInInfo automaticSignInfo)
        {  
            // Positional callers must follow the signature order, in which taskPaneInfo comes
            // before addInsInfo. The parameter documentation lists them in a different order.
            _operatingSystemInfo = osInfo;
            _physicalMemoryInfo = memoryInfo;
            _hardDiskInfo = hdInfo;
            _videoInfo = videoInfo;
            _mindManagerInfo = mmInfo;
            _mmWindowInfo = mmWindowInfo;
            _wmWindowInfo = wmWindowInfo;
            _mmQatInfo = mmQatInfo;
            _wmQatInfo = wmQatInfo;
            _mmRibbonInfo = mmRibbonInfo;
            _wmRibbonInfo = wmRibbonInfo;
            _panAndZoomInfo = panAndZoomInfo;
            _taskPaneInfo = taskPaneInfo;
            _addInsInfo = addInsInfo;
            _purchasedStateInfo = purchasedStateInfo;
            _automaticSignInInfo = automaticSignInfo;
        }

        /// <summary>
        /// Initialize method for populating the fields in the EnvironmentInfo class + related sub fields
        /// </summary>
        public void Initialize()
        {
            // Each call replaces the five sub-objects below with fresh ones. Window, QAT, ribbon,
            // pan-and-zoom, task pane, add-ins, purchase and sign-in data are untouched here, so
            // they must be set through the properties.
            _operatingSystemInfo = new OperatingSystemInfo();
            // The sub-initializers catch only some failures, and anything they don't catch
            // propagates out of this method. For example, the disk and memory queries handle only
            // UnauthorizedAccessException.
            _operatingSystemInfo.Initialize();

            _physicalMemoryInfo = new PhysicalMemoryInfo();
            _physicalMemoryInfo.Initialize();

            _hardDiskInfo = new HardDiskInfo();            
            _hardDiskInfo.Initialize();

            _videoInfo = new VideoInfo();
            _videoInfo.Initialize();

            _mindManagerInfo = new MindManagerInfo();
            _mindManagerInfo.Initialize();
        }

        /// <summary>
        /// OperatingSystemInfo instance
        /// </summary>
        public OperatingSystemInfo OperatingSystem
        {
            // The getters return the held objects themselves, so changes made through them show up
            // in this instance.
            get { return _operatingSystemInfo; }
            set { _operatingSystemInfo = value; }
        }

        /// <summary>
        /// PhysicalMemoryInfo instance
        /// </summary>
        public PhysicalMemoryInfo PhysicalMemory
        {
            get { return _physicalMemoryInfo; }
            set { _physicalMemoryInfo = value; }
        }

        /// <summary>
        /// HardDiskInfo instance
        /// </summary>
        public HardDiskInfo HardDisk
        {
            get { return _hardDiskInfo; }
            set { _hardDiskInfo = value; }
        }

        /// <summary>
        /// VideoInfo instance
        /// </summary>
        public VideoInfo Video
        {
            get { return _videoInfo; }
            set { _videoInfo = value; }
        }

        /// <summary>
        /// MindManagerInfo instance
        /// </summary>
        public MindManagerInfo MindManager
        {
            get { return _mindManagerInfo; }
            set { _mindManagerInfo = value; }
        }

        /// <summary>
        /// MindManagerWindow information
        /// </summary>
        public WindowInfo MindManagerWindow
        {
            // The product window and the workspace manager window are tracked as separate
            // WindowInfo instances.
            get { return _mmWindowInfo; }
            set { _mmWindowInfo = value; }
        }

        /// <summary>
        /// WorkspaceManager information
        /// </summary>
        public WindowInfo WorkspaceManagerWindow
        {
            get { return _wmWindowInfo; }
            set { _wmWindowInfo = value; }
        }

        /// <summary>
        /// AddIns information
        /// </summary>
        public AddInsInfo AddInsInfo
        {
            get { return _addInsInfo; }
            set { _addInsInfo = value; }
        }

        /// <summary>
        /// Mindmanager Qat information
        /// </summary>
        public QatInfo MindManagerQat
        {
            get { return _mmQatInfo; }
            set { _mmQatInfo = value; }
        }

        /// <summary>
        /// WorkspaceManager Qat information
        /// </summary>
        public QatInfo WorkspaceManagerQat
        {
            get { return _wmQatInfo; }
            set { _wmQatInfo = value; }
        }

        /// <summary>
        /// MindManager Ribbon information
        /// </summary>
        public RibbonInfo MindManagerRibbon
        {
            get { return _mmRibbonInfo; }
            set { _mmRibbonInfo = value; }
        }

        /// <summary>
        /// WorkspaceManagement Ribbon information
        /// </summary>
        public RibbonInfo WorkspaceManagerRibbon
        {
            get { return _wmRibbonInfo; }
            set { _wmRibbonInfo = value; }
        }

        /// <summary>
        /// Pan And Zoom information
        /// </summary>
        public PanAndZoomInfo PanAndZoom
        {
            get { return _panAndZoomInfo; }
            set { _panAndZoomInfo = value; }
        }

        /// <summary>
        /// PurchasedState information
        /// </summary>
        public PurchasedStatusInfo PurchasedState
        {
            get { return _purchasedStateInfo; }
            set { _purchasedStateInfo = value; }
        }

        /// <summary>
        /// AutomaticSignIn information
        /// </summary>
        public AutomaticSignInInfo AutomaticSignIn
        {
            get { return _automaticSignInInfo; }
            set { _automaticSignInInfo = value; }
        }

        /// <summary>
        /// TaskPaneInfo information
        /// </summary>
        public TaskPaneInfo TaskPane
        {
            get { return _taskPaneInfo; }
            set { _taskPaneInfo = value; }
        }
    }
}
