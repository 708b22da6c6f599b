// Stand-in for the maker's Elretra sync libraries (ElretraUltrasyncLib): the enums, the
// connection-manager delegate and the callbacks interface that the program implements.
// The real library talks to this program on another device; here the other device is this machine.

using System;

namespace ElretraUltrasyncLib
{
    /// <summary>What a device offers (flags).</summary>
    [Flags]
    public enum Capabilities
    {
        NoCapabilities = 0,
        IsSTCUser = 1,
        SSLOnly = 2,
    }

    /// <summary>Transport of a discovered device or of a connection.</summary>
    public enum ConnectionType
    {
        UDPConnectionType,
        TCPConnectionType,
        SSLConnectionType,
        IntelSTCConnectionType,
    }

    /// <summary>Connection steps; int-based, -1 stays undefined ("nothing reported yet").</summary>
    public enum ConnectProgress
    {
        ConnectComplete,
        ConnectFailed,
        Authenticating,
        Disconnected,
    }

    /// <summary>Answer of IsThisUserAllowed: accept, or check the credentials against the saved user list.</summary>
    public enum UserValidationReturn
    {
        AcceptUser,
        UseUserList,
    }

    /// <summary>How the credentials are presented.</summary>
    public enum AuthenticationType
    {
        BasicAuthentication,
    }

    /// <summary>What List reports: a mode (directories only / directories and files) plus the recursive totals bit.</summary>
    [Flags]
    public enum ListFlags
    {
        DirectoriesOnly = 1,
        DirectoriesAndFiles = 2,
        CalculatePayload = 0x100,
    }

    /// <summary>ProgressCallback events; every file event is at or above ReceivingFile.</summary>
    public enum UltrasyncProgress
    {
        LsRunningTotals = 0,
        ReceivingFile = 10,
        FileReceiveStatus,
        SendingFile,
        FileSent,
        FileDeleteStatus,
        FileMoveStatus,
    }

    /// <summary>What ProgressCallback asks the library to do next.</summary>
    public enum CallbackReturn
    {
        ContinueOperation,
        CancelAllTransfers,
    }

    /// <summary>
    /// Resolution codes in the records of RequestConflictResolutions ("index,code,createMissing,deleteMissing;").
    /// Last is the end marker and means "no preset resolution".
    /// </summary>
    public enum Resolution
    {
        Skip,
        CopyNewest,
        CopyFromLocal,
        CopyFromRemote,
        Last,
    }

    /// <summary>Choice for one conflict, passed to ResolveConflict.</summary>
    public enum ConflictResolution
    {
        eConflictAlwaysSkip,
        eConflictAlwaysCopyNewest,
        eConflictAlwaysCopyFromLocal,
        eConflictAlwaysCopyFromRemote,
    }

    /// <summary>Advanced options of a sync job (flags).</summary>
    [Flags]
    public enum SyncAdvanced
    {
        None = 0,
        eSyncDisableConflictNotification = 1,
        eSyncPreviousSkipped = 2,
    }

    /// <summary>Direction code of a folder pair: 0 both ways, 1 left (local) to right (remote), 2 right to left; | 4 = disabled.</summary>
    public enum SyncDirection
    {
        Bidirectional = 0,
        LeftToRight = 1,
        RightToLeft = 2,
        Disabled = 4,
    }

    /// <summary>Direction of a file-transfer list.</summary>
    public enum FileTransferType
    {
        Get,
    }

    /// <summary>Result of FileTransfer; 0 is success.</summary>
    public enum FileTransferStatus
    {
        Success = 0,
        Failed = 1,
    }

    /// <summary>Handler of ElretraCM.ProgressReport.</summary>
    public delegate void DElretraConnectionEvents_ProgressReportEventHandler(int id, ConnectProgress progress);

    /// <summary>
    /// What a session reports to the program. Positive ids are outgoing sessions, negative ids incoming ones.
    /// </summary>
    public interface UltrasyncConnectionCallbacks
    {
        void UltrasyncConnectProgress(int id, ConnectProgress progress);

        UserValidationReturn IsThisUserAllowed(int id, string domain, string username, string password, bool bBasic);

        bool authenticationPromptCallback(int id, out string domain, out string username, out string password, ref AuthenticationType type);

        void UltrasyncConnected(int id, string remoteName, string uniqueID, string action, string actionData, ref bool ret);

        CallbackReturn ProgressCallback(int connectionID, UltrasyncProgress _event, string path, int iFileIndex, ulong bytes, int status, bool bRemote);

        void PreviewReady(int connectionID, string filepath);

        void ErrorsReady(int connectionID, string filepath);

        bool TransferStatus(int connectionID, int status);

        void SyncComplete(int connectionID);

        string RequestConflictResolutions(int connectionID);
    }
}
