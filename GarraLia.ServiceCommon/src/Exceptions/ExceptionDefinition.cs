/*
 * Turns an exception raised while backing up or restoring one item into the values the reports
 * need: a FileState, an error code, a ReportResult, a localized message, an English log line and a
 * fatal flag. The constructor, or Create, runs Init once; Init reads the exception's HRESULT and
 * classifies it. The properties then read the stored exception, code and state, so the results
 * stay fixed after construction. Each classification is an ordered chain in which the first match
 * wins, and the isBackup flag picks between backup and restore variants. HashNotFoundException is
 * declared alongside.
 */
using System;
using System.IO;
using CommonServiceLocator;
using GarraLia.Localization;
using System.Net;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.ServiceCommon.Environment;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ServiceCommon.Exceptions
{
	/// <summary>
	/// One instance per failing item; all fields are set during construction and are not changed
	/// afterwards.
	/// </summary>
	public class ExceptionDefinition
	{
		/// <summary>
		/// Localized message table read by Message.
		/// </summary>
		protected static LocalizedStrings Strings => LocalizedStrings.Instance;

		private readonly Exception _exception;
		private readonly bool _isBackup;
		/// <summary>
		/// Starts as the exception's HRESULT, but Init replaces it for bad paths and for web
		/// failures that carry a server error code.
		/// </summary>
		private int _errorCode;
		private FileState _fileState;
        /// <summary>
        /// Web request statuses treated as a lost connection; Init uses them through
        /// IsWebExceptionLostStatus to classify a VMWareException.
        /// </summary>
        private static readonly WebExceptionStatus[] WebExceptionLostStatus =
        {
            WebExceptionStatus.NameResolutionFailure,
            WebExceptionStatus.KeepAliveFailure,
            WebExceptionStatus.ConnectionClosed,
            WebExceptionStatus.RequestCanceled,
            WebExceptionStatus.Timeout,
            WebExceptionStatus.ConnectFailure,
            WebExceptionStatus.ReceiveFailure,
            WebExceptionStatus.SendFailure,
        };

        /// <summary>
        /// HRESULT values compared with the code Init obtains from
        /// HRResultException.GetHResultForException; the two disk-full codes are public, the rest
        /// private.
        /// </summary>
        private const int ErrorSemaphoreTimeout = unchecked((int)0x80070079);
        private const int ErrorSharingViolation = unchecked((int)0x80070020);
		private const int ErrorLockViolation = unchecked((int)0x80070021);
		public const int ErrorDiskFull = unchecked((int)0x80070070);
		public const int ErrorHandleDiskFull = unchecked((int)0x80070027);
		private const int TooMuchOpenConnection = unchecked((int)0x80070047);
		private const int NetworkShareUnavailable = unchecked((int)0x80070040);
		private const int NetworkBadPath = unchecked((int)0x80070035);
		private const int NetworkLogonFailure = unchecked((int)0x8007052E);
		private const int NetworkNoSuchUser = unchecked((int)0x80070525);
        private const int NetworkNoSuchLogonSession = unchecked((int)0x80070520);
        private const int NetworkDowngradeError = unchecked((int)0x800704F1);
        private const int NetworkNotAuthenticated = unchecked((int)0x800704DC);
		private const int NetworkNoNetOrBadPath = unchecked((int)0x800704B3);
		private const int NetworkUnknownError = unchecked((int)0x8007003B);
		private const int NetworkNotAvailable = unchecked((int)0x80070037);
		private const int NetworkNotListed = unchecked((int)0x80070033);
		private const int DirectoryNotFound = unchecked((int)0x80070003);
		/// <summary>
		/// Not read from an exception: Init assigns this code itself when it finds invalid path
		/// characters, so ReportResult and LogMessage can treat that case by code.
		/// </summary>
		private const int InvalidPathCharsError = (int)0x20000001L;
		private const int DeviceNotReady = unchecked((int)0x80070015);
		private const int ErrorIoDevice = unchecked((int)0x8007045D);
        private const int ErrorFileNotAvailable = unchecked((int)0x800710FE);
        private const int ErrorMultipleConnectionByUser = unchecked((int)0x800704C3);
        private const int ErrorVirusDetected = unchecked((int)0x800700E1);
        private const int ErrorDataErrorCrc = unchecked((int)0x80070017);
        private const int ErrorFileCorrupt = unchecked((int)0x80070570);
        private const int ErrorDiskCorrupt = unchecked((int)0x80070571);
        private const int ErrorTimeSkew = unchecked((int)0x80070576);

        /// <summary>
        /// Cache for the runtime's invalid-path-characters message, filled by InvalidPathChars.
        /// </summary>
        private static string _invalidPathChars;

		/// <summary>
		/// The state Init chose; it does not change afterwards.
		/// </summary>
		public FileState FileState => _fileState;

	    /// <summary>
	    /// Ordered checks, first match wins. Item failures known by code or by exception type give
	    /// FileError for a backup or FileRestoreError for a restore. After those come cancellation,
	    /// pause timeout, lost communication, computer verification and corrupted local storage;
	    /// anything else is an unknown file error. Example: a DirectoryNotFoundException during a
	    /// restore gives FileRestoreError.
	    /// </summary>
	    public ReportResult ReportResult
	    {
            get
            {
                // ErrorIoDevice has no entry here but still reaches FileError through
                // IsInvalidFile; InvalidPathCharsError matches only after Init has substituted it.
                if (_errorCode == ErrorSemaphoreTimeout ||
                    _errorCode == ErrorDiskFull ||
                    _errorCode == ErrorHandleDiskFull ||
                    _errorCode == DirectoryNotFound ||
                    _errorCode == DeviceNotReady ||
                    _errorCode == TooMuchOpenConnection ||
                    _errorCode == NetworkShareUnavailable ||
                    _errorCode == NetworkBadPath ||
                    _errorCode == NetworkLogonFailure ||
                    _errorCode == NetworkNoSuchUser ||
                    _errorCode == NetworkNoSuchLogonSession ||
                    _errorCode == NetworkDowngradeError ||
                    _errorCode == NetworkNotAuthenticated ||
                    _errorCode == NetworkNoNetOrBadPath ||
                    _errorCode == NetworkUnknownError ||
                    _errorCode == NetworkNotAvailable ||
                    _errorCode == NetworkNotListed ||
                    _errorCode == InvalidPathCharsError ||
                    _errorCode == ErrorSharingViolation ||
                    _errorCode == ErrorLockViolation ||
                    _errorCode == ErrorFileNotAvailable ||
                    _errorCode == ErrorMultipleConnectionByUser ||
                    _errorCode == ErrorVirusDetected ||
                    _errorCode == ErrorDataErrorCrc ||
                    _errorCode == ErrorDiskCorrupt ||
                    _errorCode == ErrorFileCorrupt ||
                    _errorCode == ErrorTimeSkew ||
                    _exception is DirectoryNotFoundException ||
                    _exception is FileNotFoundException ||
                    _exception is UnauthorizedAccessException ||
                    _exception is PathTooLongException ||
                    IsInvalidFile(_exception, _errorCode) ||
                    _exception is RestoreException ||
                    _exception is RestorePermissionException )
                {
                    return _isBackup ? ReportResult.FileError : ReportResult.FileRestoreError;
                }
                // Reached only when no item-failure condition above matched, so an exception
                // matching both is reported as an error and not as a cancellation.
                if (_exception.IsCausedBy<OperationCanceledException>())
                {
                    return _isBackup ? ReportResult.FileCancel : ReportResult.FileRestoreCancel;
                }
                if (_exception is PauseTimeOutException)
                {
                    // Returns the enum's zero value; a pause timeout gets no specific result here.
                    return default(ReportResult);
                }
                if (_exception is CommunicationLostException)
                {
                    // The environment service is resolved from the service locator on every read.
                    // With internet access still up, the loss is reported as Fatal or
                    // RestoreFatal; without it, as Halted or RestoreHalted.
                    if (ServiceLocator.Current.GetInstance<IEnvironment>().IsConnectedToInternet())
                    {
                        return _isBackup ? ReportResult.Fatal : ReportResult.RestoreFatal;
                    }
                    return _isBackup ? ReportResult.Halted : ReportResult.RestoreHalted;
                }
                // ComputerVerificationException and LocalStorageCorruptedException give the same
                // result for backup and restore.
                if (_exception is ComputerVerificationException)
                {
                    return ReportResult.BadComputer;
                }
                if (_exception is LocalStorageCorruptedException)
                {
                    return ReportResult.StorageSafeSetCorrupted;
                }
                return _isBackup ? ReportResult.FileErrorUnknown : ReportResult.FileRestoreErrorUnknown;
            }
        }

        /// <summary>
        /// Localized text for the user, by ordered checks: known exception types first, then the
        /// FileState Init set, else the exception's own message. Only the UploadError and
        /// InvalidSize states change the text; states such as NotFound or NetworkError fall through
        /// to _exception.Message.
        /// </summary>
        public string Message
        {
            get
            {
                // Checked before cancellation and the state tests, so this type always shows the
                // access-denied text.
                if (_exception is UnauthorizedAccessException)
                {
                    return Strings.access_denied;
                }
                if (_exception is PauseTimeOutException)
                {
                    // A pause timeout yields an empty message.
                    return String.Empty;
                }
                if (_exception is CommunicationLostException)
                {
                    return Strings.error_connectionLost;
                }
                if (_exception is InvalidTempFolderException)
                {
                    return Strings.error_invalid_temp_folder;
                }
                if (_exception.IsCausedBy<OperationCanceledException>())
                {
                    return _isBackup ? Strings.saveSet_saveCancel : Strings.saveSet_restoreCancel;
                }
                if (_fileState == FileState.UploadError)
                {
                    // For web failures Init may have put the server's error code into _errorCode;
                    // GetJumboError turns it into text.
                    return GetJumboError(_errorCode);
                }
                if (_fileState == FileState.InvalidSize)
                {
                    return Strings.FullReport_FileStateInvalidFile;
                }

                return _exception.Message;
            }
        }

	    /// <summary>
	    /// Casts the stored code to ServerError and takes the message JumboExceptionType builds for
	    /// it; the cast uses whatever Init left in _errorCode.
	    /// </summary>
	    private string GetJumboError(int errorCode)
	    {
            return new JumboExceptionType((ServerError)errorCode, string.Empty).ErrorMessage;
        }

	    /// <summary>
	    /// True only for cancellation, lost communication, an invalid temp folder, maintenance and
	    /// corrupted local storage; every code-based file error, including a full disk, gives
	    /// false.
	    /// </summary>
	    public bool Fatal =>
            _exception.IsCausedBy<OperationCanceledException>() ||
            _exception is CommunicationLostException ||
            _exception is InvalidTempFolderException ||
            _exception is MaintenanceException ||
            _exception is LocalStorageCorruptedException;

        /// <summary>
        /// The code after Init's substitutions, which can differ from the exception's HResult.
        /// </summary>
        public int ErrorCode => _errorCode;

	    /// <summary>
	    /// Builds a fixed English log line naming itemPath, separate from the localized Message.
	    /// Codes are tested before exception types and the first match wins; DeviceNotReady shares
	    /// the directory-not-found text. Example: an IOException carrying ErrorSharingViolation
	    /// logs "File 'x' is in use".
	    /// </summary>
	    public string LogMessage(string itemPath)
	    {
			if (_errorCode == ErrorSemaphoreTimeout)
				return $"The semaphore timeout period has expired whilst backing up the file '{itemPath}'";
		    if (_errorCode == ErrorDiskFull || _errorCode == ErrorHandleDiskFull)
			    return $"No free space available to backup file '{itemPath}'";
		    if (_errorCode == DirectoryNotFound ||
			    _errorCode == DeviceNotReady ||
			    _exception is DirectoryNotFoundException)
			    return $"Directory not found for file  '{itemPath}'";
		    if (_errorCode == TooMuchOpenConnection)
			    return $"No more connections can be made to this remote computer to backup file '{itemPath}'";
		    if (_errorCode == NetworkShareUnavailable)
			    return $"The specified network name is no longer available (file '{itemPath}')";
		    if (_errorCode == NetworkBadPath)
			    return $"The network path was not found (file {itemPath})";
		    if (_errorCode == NetworkLogonFailure)
				return $"Logon failure: unknown user name or bad password (file {itemPath})" ;
			if (_errorCode == NetworkNoSuchUser)
				return $"The specified account does not exist. (file {itemPath})";
		    if (_errorCode == NetworkNoSuchLogonSession)
			    return $"The specified logon session does not exist. (file {itemPath})";
		    if (_errorCode == NetworkDowngradeError)
			    return
				    $"The system cannot contact a domain controller to service the authentication request. Please try again later. (file {itemPath})";
		    if (_errorCode == NetworkNotAuthenticated)
			    return
				    $"The operation being requested was not performed because the user has not been authenticated.. (file {itemPath})";
		    if (_errorCode == NetworkNoNetOrBadPath)
			    return
				    $"The network path was either typed incorrectly, does not exist, or the network provider is not currently available (file {itemPath})";
		    if (_errorCode == NetworkUnknownError)
			    return $"An unexpected network error occurred (file {itemPath})";
		    if (_errorCode == NetworkNotAvailable)
			    return $"The specified network resource or device is no longer available (file {itemPath})";
		    if (_errorCode == NetworkNotListed)
			    return
				    $"Windows cannot find the network path. Verify that the network path is correct and the destination computer is not busy or turned off (file {itemPath})";
		    if ( _errorCode == InvalidPathCharsError)
			    return $"Invalid character in path for file '{itemPath}'";
			if (_errorCode == ErrorSharingViolation)
				return $"File '{itemPath}' is in use";
			if (_errorCode == ErrorLockViolation)
				return $"Cannot access file '{itemPath}' because another process has locked a portion ";
			if (_errorCode == ErrorFileNotAvailable)
                return $"This file is not available for use on this computer. (file {itemPath})";
		    if (_errorCode == ErrorMultipleConnectionByUser)
			    return $"Multiple connections to a server or shared resource by the same user. (file {itemPath})";
		    if (_errorCode == ErrorVirusDetected)
				return $"Virus detected in file. (file {itemPath})";
		    if (_errorCode == ErrorDataErrorCrc)
			    return $"Data error - cyclic redundancy check. (file {itemPath})";
		    if (_errorCode == ErrorDiskCorrupt)
			    return $"The disk structure is corrupted and unreadable. (file {itemPath})";
		    if (_errorCode == ErrorFileCorrupt)
                return $"The file or directory is corrupted and unreadable. (file {itemPath})";
		    if (_errorCode == ErrorTimeSkew)
			    return $"There is a time and/or date difference between the client and server. (file {itemPath})";
		    if (_exception is FileNotFoundException)
			    return $"File '{itemPath}' not found";
		    if (_exception is UnauthorizedAccessException)
			    return $"Access denied to the file '{itemPath}'";
		    if (_exception is PauseTimeOutException)
				return $"Pause timed out during backup of the file '{itemPath}'";
			if (_exception is CommunicationLostException)
				return $"Communication lost with server";
		    if (_exception is UnKnownFilterTypeException)
			    return $"Invalid filter for file '{itemPath}'";
		    if (_exception is PathTooLongException)
			    return $"Path too long for file '{itemPath}'";
		    // Tested before IsInvalidFile, so only BadImageFormatException and the ErrorIoDevice
		    // code reach the corrupted-file text below.
		    if (_exception is InvalidFileException)
			    return $"Invalide size for file '{itemPath}'";
            if (IsInvalidFile(_exception, _errorCode))
                return
                    $"The file or directory is corrupted and unreadable '{itemPath}'";
            if (_exception is RestoreException)
			    return $"Restoration failed for file '{itemPath}'";
		    if (_exception is HashNotFoundException)
			    return $"Block or hash missing for file '{itemPath}'";

			// Fallback when no code or exception type above matched.
			return $"Cannot process file '{itemPath}'";
		}

		/// <summary>
		/// isBackup must be stored before Init runs, because Init reads it for the pause-timeout
		/// and fallback states.
		/// </summary>
		public ExceptionDefinition(Exception ex, bool isBackup)
		{
			_exception = ex;
			_isBackup = isBackup;
			Init(ex);
		}

        /// <summary>
        /// True when status is one of the eight statuses in WebExceptionLostStatus, tested through
        /// the In extension.
        /// </summary>
        public static bool IsWebExceptionLostStatus(WebExceptionStatus status)
        {
            return status.In(WebExceptionLostStatus);
        }

        /// <summary>
        /// Factory that does the same as the constructor.
        /// </summary>
        public static ExceptionDefinition Create(Exception ex, bool isBackup)
        {
            return new ExceptionDefinition(ex, isBackup);
        }

		/// <summary>
		/// Sets _fileState through one ordered if/else chain: HRESULT comparisons first, then
		/// exception types, then a backup or restore fatal state. Because the first match wins, an
		/// exception carrying ErrorSharingViolation becomes LockedOrInUse whatever its type.
		/// FileNotFoundException and UnauthorizedAccessException map to restore-named states even
		/// during a backup.
		/// </summary>
		private void Init(Exception ex)
		{
			// Every code comparison below and in the properties uses this value.
			_errorCode = HRResultException.GetHResultForException(ex);
			if (_errorCode == ErrorSemaphoreTimeout)
				_fileState = FileState.SemaphoreTimeout;
			else if (_errorCode == ErrorTimeSkew)
				_fileState = FileState.DateFuture;
			else if (_errorCode == ErrorMultipleConnectionByUser)
				_fileState = FileState.MultipleConnectionsSameUser;
			else if (_errorCode == ErrorFileNotAvailable)
				_fileState = FileState.FileNotAvailable;
			else if (_errorCode == ErrorVirusDetected)
				_fileState = FileState.VirusInfected;
			else if (_errorCode == ErrorDataErrorCrc ||
					 _errorCode == ErrorDiskCorrupt ||
					 _errorCode == ErrorFileCorrupt)
				_fileState = FileState.FileCorrupted;
			else if (_errorCode == ErrorDiskFull ||
					 _errorCode == ErrorHandleDiskFull)
				_fileState = FileState.StorageFull;
			else if (_errorCode == DirectoryNotFound ||
					 _errorCode == DeviceNotReady ||
					 ex is DirectoryNotFoundException)
				_fileState = FileState.NotFound;
			else if (_errorCode == TooMuchOpenConnection)
				_fileState = FileState.ConnectionError;
			else if (_errorCode == NetworkShareUnavailable ||
					 _errorCode == NetworkBadPath ||
					 _errorCode == NetworkLogonFailure ||
					 _errorCode == NetworkNoNetOrBadPath ||
					 _errorCode == NetworkNoSuchUser ||
					 _errorCode == NetworkNoSuchLogonSession ||
					 _errorCode == NetworkDowngradeError ||
					 _errorCode == NetworkUnknownError ||
					 _errorCode == NetworkNotAvailable ||
					 _errorCode == NetworkNotAuthenticated ||
					 _errorCode == NetworkNotListed)
				_fileState = FileState.NetworkError;
			else if (_errorCode == ErrorSharingViolation ||
					 _errorCode == ErrorLockViolation)
				_fileState = FileState.LockedOrInUse;
			else if (ex is FileNotFoundException)
				_fileState = FileState.RestorePathNotFound;
			else if (ex is UnauthorizedAccessException)
				_fileState = FileState.RestoreInaccessible;
			else if (ex is PauseTimeOutException)
				_fileState = _isBackup ? FileState.BackupPauseTimeOut : FileState.RestorePauseTimeOut;
			else if (ex is CommunicationLostException)
				_fileState = FileState.ConnectionLost;
			else if (ex is UnKnownFilterTypeException)
				_fileState = FileState.BackupInvalidFilter;
			else if (ex is PathTooLongException)
				_fileState = FileState.BackupPathTooLong;
			else if (ex.IsCausedBy<OperationCanceledException>())
				_fileState = FileState.Cancelled;
            else if (ex is IllegalPathException || (ex is ArgumentException && ex.Message == InvalidPathChars))
            {
                // A bad path is recognized by type, or by an ArgumentException whose message
                // equals the runtime's invalid-path-characters text. The code is then overwritten
                // so that ReportResult and LogMessage classify the case by code.
                _fileState = FileState.BadPath;
                _errorCode = InvalidPathCharsError;
            }
            else if (ex is WebException)
            {
                // When JumboExceptionType can extract a server error code, that code replaces the
                // HRESULT; otherwise the HRESULT stays. Either way the state is UploadError, which
                // Message turns into text through GetJumboError.
                JumboExceptionType jet = JumboExceptionType.FromException(ex);
                if (jet != null)
                    _errorCode = (int)jet.ErrorCode;
                _fileState = FileState.UploadError;
            }
            else if (ex is VMWareException && IsWebExceptionLostStatus(((VMWareException)ex).Status))
                _fileState = FileState.ConnectionLost;
            else if (IsInvalidFile(ex, _errorCode))
                _fileState = FileState.InvalidSize;
			else if (ex is HashNotFoundException)
				_fileState = FileState.BlockInaccessible;
			else if (ex is RestoreException)
				_fileState = FileState.RestoreError;
			else if (ex is RestorePermissionException)
				_fileState = FileState.PermissionError;
			else
				_fileState = _isBackup ? FileState.BackupFatalError : FileState.RestoreFatalError;
		}

        /// <summary>
        /// Treats InvalidFileException, BadImageFormatException and the ErrorIoDevice code as an
        /// invalid file; Init maps them to InvalidSize, ReportResult to FileError, and LogMessage
        /// to the corrupted-file text.
        /// </summary>
        private bool IsInvalidFile(Exception ex, int errorCode)
        {
            return ex is InvalidFileException ||
                ex is BadImageFormatException ||
                errorCode == ErrorIoDevice;
        }

	    /// <summary>
	    /// Gets the runtime's own message for illegal path characters by making Path.Combine fail
	    /// on "|", then caches it in a static field so Init can compare ArgumentException messages
	    /// against it without a hard-coded string. If Path.Combine does not throw, the field stays
	    /// null, the probe runs again on each access, and Init's comparison cannot match a non-null
	    /// message.
	    /// </summary>
	    protected static string InvalidPathChars
		{
			get
			{
				if (String.IsNullOrEmpty(_invalidPathChars))
				{
					try
					{
						Path.Combine("|", "");
					}
					catch (ArgumentException ex)
					{
						_invalidPathChars = ex.Message;
					}
				}
				return _invalidPathChars;
			}
		}
	}
	/// <summary>
	/// Signals a missing block or hash; Init maps it to BlockInaccessible and LogMessage to the
	/// missing-block text.
	/// </summary>
	[Serializable]
	public class HashNotFoundException : Exception
	{
		public HashNotFoundException()
		{
		}

		public HashNotFoundException(string message) : base(message)
		{
		}
	}
}
