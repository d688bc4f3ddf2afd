using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of EnvironmentInfo, through which MindManager fills in what it knows
    /// </summary>
    [Guid("60F9B2C8-8AFA-47B9-A63D-5D398041D56C")]
    public interface IEnvironmentInfo
    {
        /// <summary>
        /// Fills the operating system, memory, disk, video and MindManager information
        /// </summary>
        void Initialize();

        OperatingSystemInfo OperatingSystem { get; set; }

        PhysicalMemoryInfo PhysicalMemory { get; set; }

        HardDiskInfo HardDisk { get; set; }

        VideoInfo Video { get; set; }

        MindManagerInfo MindManager { get; set; }

        WindowInfo MindManagerWindow { get; set; }

        WindowInfo WorkspaceManagerWindow { get; set; }

        AddInsInfo AddInsInfo { get; set; }

        QatInfo MindManagerQat { get; set; }

        QatInfo WorkspaceManagerQat { get; set; }

        RibbonInfo MindManagerRibbon { get; set; }

        RibbonInfo WorkspaceManagerRibbon { get; set; }

        PanAndZoomInfo PanAndZoom { get; set; }

        PurchasedStatusInfo PurchasedState { get; set; }

        AutomaticSignInInfo AutomaticSignIn { get; set; }

        TaskPaneInfo TaskPane { get; set; }
    }
}
