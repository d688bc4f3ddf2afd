using System.Runtime.InteropServices;

namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// The add-in that MindManager loads: connected to the host it creates the Player export
    /// commands and export filters, disconnected it releases them.
    /// </summary>
    [Guid("C3441D7A-6965-49EC-96EC-2EE2BF545080"),
     ProgId(PlayerExportAddIn.AddInName),
     ComVisible(true),
     ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class PlayerExportAddIn {
        /// <summary>
        /// The ProgId, under which the add-in's commands are registered too.
        /// </summary>
        public const string AddInName = "Elnerex.MmPlayerExport.PlayerExportAddIn";

        private PlayerExportCommand _command;

        /// <summary>
        /// Called when MindManager connects the add-in.
        /// </summary>
        /// <param name="application">MindManager's Application</param>
        public void OnConnection(object application) {
            _command = new PlayerExportCommand((Elnerex.MindManager.Interop.Application)application, this);
        }

        /// <summary>
        /// Called when MindManager disconnects the add-in.
        /// </summary>
        public void OnDisconnection() {
            if (_command != null) {
                _command.Dispose();
                _command = null;
            }
        }
    }
}
