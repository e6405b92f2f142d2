/*
 * Backs a WPF dialog that edits a mapped-drive request and then mounts it through an event-based
 * drive service. The constructor loads a request into bindable properties, and Connect turns them
 * back into a new request, validates the numeric fields and starts an asynchronous flow. That flow
 * is a Mount, then either success, an optional Unmount after a replace question, or an error
 * prompt. Each step subscribes to one service event and arms a 60-second DispatcherTimer, and
 * whichever of event, exception or timeout arrives first ends the step. The fields ownerWindow,
 * pendingRequest and completionCallback hold the in-flight state until CompleteConnect clears them
 * and reports the outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using tntdrive_ui_wpf;

namespace App
{
	/// <summary>
	/// Raises change notifications through NotifyBase.SetField and RaisePropertyChanged; setters
	/// that affect enablement also call RaiseStateChanged so dependent flags and commands refresh.
	/// </summary>
	internal sealed class DriveMountViewModel : NotifyBase
	{
		private readonly EventRelay								driveService;
		/// <summary>
		/// Working request for the dialog; BuildRequest starts each new request from its serialized
		/// form, so fields the dialog does not edit are carried over.
		/// </summary>
		private readonly MappedDrive							request;
		/// <summary>
		/// Optional callback that fetches a fresh share list for a given window; when null, the
		/// browse command stays disabled.
		/// </summary>
		private readonly Func<Window, BatchItem[]>				shareProvider;
		private ItemViewModel									selectedShare;
		private IndexedName										selectedDriveLetter;
		private string											folderPath				= string.Empty;
		private string											sharePath;
		private string											statusMessage			= string.Empty;
		private DriveType										driveKind				= DriveType.Network;
		private bool											reconnect;
		private bool											persistent;
		private string											comment					= string.Empty;
		private bool											showPrompt;
		private bool											confirmOverwrite;
		private bool											autoLogon;
		private bool											isHidden				= true;
		private bool											allowAnonymous			= true;
		private bool											useAlternateCredentials = true;
		private string											domainName				= string.Empty;
		private bool											useSecureLogon			= true;
		private string											userName				= string.Empty;
		private bool											useRetry				= true;
		private string											timeout					= string.Empty;
		private bool											limitConnections		= true;
		private string											maxConnections			= string.Empty;
		private bool											isBusy;
		/// <summary>
		/// ownerWindow, pendingRequest and completionCallback are set together in Connect and
		/// cleared together in UnsubscribeConnect; a null completionCallback means no connect is in
		/// progress.
		/// </summary>
		private Window											ownerWindow;
		private MappedDrive										pendingRequest;
		private Action<bool>									completionCallback;
		/// <summary>
		/// At most one timer is held at a time; StartTimeout stops and drops any previous one
		/// before creating another.
		/// </summary>
		private DispatcherTimer									timeoutTimer;
		private Action											timeoutAction;
		private readonly int									mode;
		private readonly ObservableCollection<ItemViewModel>	shares;
		private readonly ObservableCollection<string>			paths;
		private readonly ObservableCollection<IndexedName>		driveLetters;
		/// <summary>
		/// Set only when a connect finishes as connected, so it stays unchanged after a cancelled
		/// or failed attempt.
		/// </summary>
		private MappedDrive										lastRequest;
		private readonly ICommand								browseCommand;
		private readonly bool									isLocked;

		#region Constructor

		public DriveMountViewModel(EventRelay providedDriveService, int providedMode, MappedDrive providedRequest, BatchItem[] providedShares, MappedDrive[] existingRequests, Func<Window, BatchItem[]> providedShareProvider, bool locked)
		{
			driveService	= providedDriveService;
			mode			= providedMode;
			// Keeps the request parsed back from providedRequest's serialized form rather than the
			// passed reference; a null request gives a default MappedDrive.
			request			= providedRequest == null ? new MappedDrive() : MappedDrive.FromXml(providedRequest.Serialize());

			shareProvider	= providedShareProvider;
			isLocked		= locked;
			shares			= new ObservableCollection<ItemViewModel>();

			// Shares are filled before LoadRequest, preselecting the entry whose Label matches the
			// request's Server, or else the first one.
			RefreshShares(providedShares, request.Server);

			// DriveLetters must exist before LoadRequest, which picks SelectedDriveLetter from it.
			driveLetters	= new ObservableCollection<IndexedName>(DriveTypeNames.visibleIds.Select(id => new IndexedName(id)));

			LoadRequest(request);

			// Paths comes from labels not used by existingRequests; SharePath then takes its
			// initial value from that list.
			paths			= new ObservableCollection<string>(GetRecentPaths(providedMode, request, existingRequests));
			FolderPath		= request.Source.FullPath;
			SharePath		= GetInitialPath(providedMode, request, Paths);

			// An empty share list takes priority over an empty path list; with both filled the
			// status stays empty.
			if (Shares.Count < 1)
				StatusMessage	= Strings.GetText("SetFTPHostFirst");
			else if (Paths.Count < 1)
				StatusMessage	= Strings.GetText("NoFreeDriveLetters");

			browseCommand	= new RelayCommand(BrowseExecute, CanBrowse);
		}
		#endregion

		#region Properties

		public int Mode
		{
			get { return mode; }
		}
		public ObservableCollection<ItemViewModel> Shares
		{
			get { return shares; }
		}
		public ObservableCollection<string> Paths
		{
			get { return paths; }
		}
		public ObservableCollection<IndexedName> DriveLetters
		{
			get { return driveLetters; }
		}
		public MappedDrive LastRequest
		{
			get { return lastRequest; }
			private set { lastRequest = value; }
		}
		public ICommand BrowseCommand
		{
			get { return browseCommand; }
		}
		public bool IsLocked
		{
			get { return isLocked; }
		}
		public string WindowTitle
		{
			get
			{
				// Modes 1 and 2 select their own string keys; any other value, including 0, falls
				// back to the New texts.
				if (1 == Mode)
					return Strings.GetText("OpenFileSystemInfo");
				if (2 == Mode)
					return Strings.GetText("ListFileSystemInfo");

				return Strings.GetText("NewFileSystemInfo");
			}
		}
		public string Caption
		{
			get { return WindowTitle; }
		}
		public string Description
		{
			get
			{
				if (1 == Mode)
					return Strings.GetText("OpenFileSystemDescription");
				if (2 == Mode)
					return Strings.GetText("ListFileSystemDescription");

				return Strings.GetText("NewFileSystemDescription");
			}
		}
		public string ConfirmText
		{
			get
			{
				// Only mode 1 gets the open-and-mount label; every other mode shares the mount
				// label.
				if (1 != Mode)
					return Strings.GetText("AddFTPFileSystemMount");

				return Strings.GetText("AddFTPFileSystemOpenAndMount");
			}
		}
		public ItemViewModel SelectedShare
		{
			get { return selectedShare; }
			set
			{
				// SetField returns false when the value is unchanged, so dependent flags are
				// raised only on a real change.
				if (false == SetField<ItemViewModel>(ref selectedShare, value, "SelectedShare"))
					return;

				RaiseStateChanged();
			}
		}
		public string			FolderPath
		{
			get { return folderPath; }
			set
			{
				if (false == SetField<string>(ref folderPath, value, "FolderPath"))
					return;

				RaiseStateChanged();
			}
		}
		public string			SharePath
		{
			get { return sharePath; }
			set
			{
				if (false == SetField<string>(ref sharePath, value, "SharePath"))
					return;

				RaiseStateChanged();
			}
		}
		public string			StatusMessage
		{
			get { return statusMessage; }
			set { SetField<string>(ref statusMessage, value, "StatusMessage"); }
		}
		public bool				IsBusy
		{
			get { return isBusy; }
			set
			{
				if (false == SetField<bool>(ref isBusy, value, "IsBusy"))
					return;

				RaiseStateChanged();
			}
		}
		public bool				CanConnect
		{
			// True only when not busy, a share is selected, and both FolderPath and SharePath
			// contain non-whitespace text; Connect checks this again before doing anything.
			get
			{
				if (false == IsBusy
					&& SelectedShare != null
					&& false == string.IsNullOrWhiteSpace(FolderPath))
					return false == string.IsNullOrWhiteSpace(SharePath);

				return false;
			}
		}
		public bool				FieldsEnabled
		{
			get { return false == IsBusy; }
		}
		public bool				CanBrowseShare
		{
			get
			{
				// Also requires the selected share to report IsActive, so an inactive share keeps
				// the folder browser closed even when fields are enabled.
				if (true == FieldsEnabled
					&& SelectedShare != null)
					return SelectedShare.IsActive;

				return false;
			}
		}
		public Visibility		SelectedShareVisibility
		{
			get { return SelectedShare != null && SelectedShare.IsActive ? Visibility.Visible : Visibility.Collapsed; }
		}
		public Visibility		UnlockedVisibility
		{
			get { return false == IsLocked ? Visibility.Visible : Visibility.Collapsed; }
		}
		public bool				IsNetworkDrive
		{
			get { return DriveType.Network == DriveKind; }
			set
			{
				// Setting false is ignored, so clearing one of the paired flags never changes
				// DriveKind; only setting the other to true switches it.
				if (false == value)
					return;

				DriveKind		= DriveType.Network;
			}
		}
		public bool				IsRemovableDrive
		{
			get { return DriveType.Removable == DriveKind; }
			set
			{
				if (false == value)
					return;

				DriveKind		= DriveType.Removable;
			}
		}
		public DriveType		DriveKind
		{
			get { return driveKind; }
			set
			{
				if (false == SetField<DriveType>(ref driveKind, value, "DriveKind"))
					return;

				// The three drive-kind flags are computed from DriveKind, so they are raised here
				// rather than stored.
				RaisePropertyChanged("IsNetworkDrive");
				RaisePropertyChanged("NetworkDriveSelected");
				RaisePropertyChanged("IsRemovableDrive");
			}
		}
		public bool				Reconnect
		{
			get { return reconnect; }
			set { SetField<bool>(ref reconnect, value, "Reconnect"); }
		}
		public bool				NetworkDriveSelected
		{
			get { return IsNetworkDrive; }
		}
		public bool				Persistent
		{
			get { return persistent; }
			set { SetField<bool>(ref persistent, value, "Persistent"); }
		}
		public string			Comment
		{
			get { return comment; }
			set { SetField<string>(ref comment, value, "Comment"); }
		}
		public IndexedName		SelectedDriveLetter
		{
			get { return selectedDriveLetter; }
			set { SetField<IndexedName>(ref selectedDriveLetter, value, "SelectedDriveLetter"); }
		}
		public bool				ShowPrompt
		{
			get { return showPrompt; }
			set { SetField<bool>(ref showPrompt, value, "ShowPrompt"); }
		}
		public bool				ConfirmOverwrite
		{
			get { return confirmOverwrite; }
			set { SetField<bool>(ref confirmOverwrite, value, "ConfirmOverwrite"); }
		}
		public bool				AutoLogon
		{
			get { return autoLogon; }
			set { SetField<bool>(ref autoLogon, value, "AutoLogon"); }
		}
		public bool				IsHidden
		{
			get { return isHidden; }
			set { SetField<bool>(ref isHidden, value, "IsHidden"); }
		}
		public bool				AllowAnonymous
		{
			get { return allowAnonymous; }
			set { SetField<bool>(ref allowAnonymous, value, "AllowAnonymous"); }
		}
		public bool				UseAlternateCredentials
		{
			get { return useAlternateCredentials; }
			set
			{
				if (false == SetField<bool>(ref useAlternateCredentials, value, "UseAlternateCredentials"))
					return;

				// ShowSecureLogon and ShowRetry combine this flag with their own, so both must
				// refresh when it changes.
				RaisePropertyChanged("AlternateCredentialsEnabled");
				RaisePropertyChanged("ShowSecureLogon");
				RaisePropertyChanged("ShowRetry");
			}
		}
		public string			DomainName
		{
			get { return domainName; }
			set { SetField<string>(ref domainName, value, "DomainName"); }
		}
		public bool				UseSecureLogon
		{
			get { return useSecureLogon; }
			set
			{
				if (false == SetField<bool>(ref useSecureLogon, value, "UseSecureLogon"))
					return;

				RaisePropertyChanged("ShowSecureLogon");
			}
		}
		public string			UserName
		{
			get { return userName; }
			set { SetField<string>(ref userName, value, "UserName"); }
		}
		public bool				UseRetry
		{
			get { return useRetry; }
			set
			{
				if (false == SetField<bool>(ref useRetry, value, "UseRetry"))
					return;

				RaisePropertyChanged("ShowRetry");
			}
		}
		public string			Timeout
		{
			get { return timeout; }
			set { SetField<string>(ref timeout, value, "Timeout"); }
		}
		public bool				LimitConnections
		{
			get { return limitConnections; }
			set
			{
				if (false == SetField<bool>(ref limitConnections, value, "LimitConnections"))
					return;

				RaisePropertyChanged("LimitEnabled");
			}
		}
		public string			MaxConnections
		{
			get { return maxConnections; }
			set { SetField<string>(ref maxConnections, value, "MaxConnections"); }
		}
		public bool				AlternateCredentialsEnabled
		{
			get { return UseAlternateCredentials; }
		}
		public bool				ShowSecureLogon
		{
			get { return UseAlternateCredentials && UseSecureLogon; }
		}
		public bool				ShowRetry
		{
			get { return UseAlternateCredentials && UseRetry; }
		}
		public bool				LimitEnabled
		{
			get { return LimitConnections; }
		}

		#endregion Properties

		#region Event consumer

		public void BrowseFolder(Window providedWindow)
		{
			// Returns without a dialog when browsing is not allowed, for example while busy or
			// when the selected share is inactive.
			if (false == CanBrowseShare)
				return;

			FolderBrowserWindow dlg = new FolderBrowserWindow(driveService, SelectedShare.Label, KeyValuePath.Parse(FolderPath))
														{
															Owner = providedWindow
														};
			// ShowDialog returns a nullable bool; only an explicit true updates FolderPath, so
			// closing or cancelling keeps the old path.
			if (true != dlg.ShowDialog())
				return;

			FolderPath				= dlg.PathFromText.FullPath;
		}

		private void LoadShares(Window providedWindow)
		{
			// A null provider or a null list leaves Shares untouched, while an empty array clears
			// them.
			if (null == shareProvider)
				return;

			ItemViewModel current			= SelectedShare;
			// Remembers the selected share's Label so RefreshShares can reselect the same entry
			// after the list is rebuilt.
			string currentName				= current == null ? null : current.Label;

			BatchItem[] items				= shareProvider(providedWindow);
			if (null == items)
				return;

			RefreshShares(items, currentName);
		}

		public void Connect(Window providedWindow, Action<bool> onCompleted)
		{
			// Early exits report false through onCompleted, if one is given, without setting
			// IsBusy.
			if (false == CanConnect)
			{
				if (null != onCompleted)
					onCompleted(false);

				return;
			}

			MappedDrive newRequest;
			if (false == BuildRequest(providedWindow, out newRequest))
			{
				if (null != onCompleted)
					onCompleted(false);

				return;
			}

			// Stored before IsBusy and StartConnect because every handler in the flow reads these
			// fields.
			ownerWindow								= providedWindow;
			pendingRequest							= newRequest;
			completionCallback						= onCompleted;
			IsBusy									= true;

			StartConnect();
		}

		#endregion Event consumer

		#region Service helpers

		// Fills the business logic model with the aggregation from the current ViewModel.
		private bool BuildRequest(Window providedWindow, out MappedDrive newRequest)
		{
			// Stays null on failure; the numeric fields are validated before any request is built,
			// and a failure shows its message and returns false.
			newRequest							= null;

			TransferOptions options;
			string errorMessage;
			if (false == TryBuildOptions(out options, out errorMessage))
			{
				MessageBoxHelper.ShowMessage(providedWindow, errorMessage, WindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);

				return false;
			}

			// Starts from the serialized working request so unedited fields survive, then
			// overwrites the edited ones.
			newRequest							= MappedDrive.FromXml(request.Serialize());
			newRequest.Server					= SelectedShare.Label;
			newRequest.Source					= KeyValuePath.Parse(FolderPath.Trim());
			newRequest.Label					= SharePath;
			newRequest.DriveKind				= DriveKind;
			// Mirrors LoadRequest, which reads IsHidden into Reconnect and Reconnect into
			// Persistent, so these values round-trip unchanged.
			newRequest.IsHidden					= Reconnect;
			newRequest.Reconnect				= Persistent;
			newRequest.DisplayName				= string.IsNullOrWhiteSpace(Comment) ? null : Comment.Trim();

			IndexedName driveLetter				= SelectedDriveLetter;
			newRequest.Mapping					= new DriveMapping()
														{
															TypeIndex	= driveLetter == null ? 0 : driveLetter.Index,
															Persistent	= ShowPrompt,
															ReadOnly	= ConfirmOverwrite,
															Hidden		= AutoLogon
														};
			newRequest.Transfer					= options;

			return true;
		}

		private void StartConnect()
		{
			StatusMessage							= Strings.GetFormattedText("ConnectingTo", new object[] { pendingRequest.Source.FullPath });
			// Subscribes and starts the timeout before Mount. A result raised synchronously
			// inside Mount is then still caught and clears the timer.
			driveService.Mounted					+= OnConnectStateChanged;

			StartTimeout(ReportConnectTimeout);

			try
			{
				// A thrown exception becomes a result with ErrorCode -1 and the exception message,
				// so it reaches the same error prompt as a failed mount.
				driveService.Mount(pendingRequest);
			}
			catch (Exception ex)
			{
				DriveRequestResult result					= new DriveRequestResult();
				result.ErrorCode					= -1;
				result.ErrorMessage					= Strings.GetFormattedText("ConfigModelSendMountRequestFailed", new object[] { ex.Message });

				HandleConnectResult(result);
			}
		}
		private void OnConnectStateChanged(object sender, ErrorEventArgs e)
		{
			// The event may arrive on another thread; the result is handled on the UI dispatcher
			// because it touches bound properties and shows message boxes.
			RunOnUiThread(() => HandleConnectResult(e.Diagnostics));
		}
		private void HandleConnectResult(DriveRequestResult result)
		{
			// A null callback means the flow already finished, so a result still queued on the
			// dispatcher after that is ignored.
			if (null == completionCallback)
				return;

			// Detaching and stopping the timer before any prompt means no tick or further Mounted
			// event is handled while the following modal message box is open.
			driveService.Mounted					-= OnConnectStateChanged;
			StopTimeout();
			StatusMessage							= string.Empty;

			// ErrorCode 0 completes as connected, 1 asks whether to replace an existing mount, and
			// any other value, including -1 from an exception or timeout, goes to
			// ShowConnectError.
			if (0 == result.ErrorCode)
			{
				CompleteConnect(true);
				return;
			}

			if (1 == result.ErrorCode)
			{
				ConfirmReplaceExisting();
				return;
			}

			ShowConnectError(result);
		}
		private void ConfirmReplaceExisting()
		{
			MessageBoxResult answer					= MessageBoxHelper.ShowMessage(ownerWindow, Strings.GetFormattedText("ReplaceExistingQuestion", new object[] { pendingRequest.Source.Head }), WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

			// Yes starts the Unmount step and keeps the flow running; any other answer ends it as
			// not connected.
			if (MessageBoxResult.Yes == answer)
				ConnectReplacingExisting();
			else
				CompleteConnect(false);
		}
		private void ShowConnectError(DriveRequestResult result)
		{
			// Code 2 gets the drive-in-use text; any other code joins the connect-failed text with
			// the service's error message.
			string errorText						= 2 == result.ErrorCode
														? Strings.GetFormattedText("DriveInUse", new object[] { pendingRequest.Source.Head })
														: string.Concat(Strings.GetFormattedText("ConnectFailed", new object[] { pendingRequest.Source.Head }), Strings.GetFormattedText("ErrorCreatingDrive", new object[] { result.ErrorMessage }));

			MessageBoxResult answer					= MessageBoxHelper.ShowMessage(ownerWindow, Strings.GetFormattedText("KeepAnywayQuestion", new object[] { errorText }), WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

			// The user may keep the request despite the error: Yes completes as connected, which
			// also sets LastRequest.
			CompleteConnect(MessageBoxResult.Yes == answer);
		}
		private void ConnectReplacingExisting()
		{
			StatusMessage							= Strings.GetFormattedText("DisconnectingFrom", new object[] { pendingRequest.Source.Head });
			// Same order as the mount step: subscribe and arm the timer before calling Unmount, so
			// an Unmounted event raised during the call is still caught.
			driveService.Unmounted						+= OnDisconnectStateChanged;

			StartTimeout(ReportDisconnectTimeout);

			try
			{
				driveService.Unmount(pendingRequest.Server, pendingRequest.Source);
			}
			catch (Exception ex)
			{
				// An exception becomes a disabled status carrying its message, which
				// HandleDisconnectResult then reports like any failed disconnect.
				ServerStatus status					= new ServerStatus();
				status.Enabled						= false;
				status.Description					= Strings.GetFormattedText("SendDisconnectRequestFailed", new object[] { ex.Message });

				HandleDisconnectResult(status);
			}
		}
		private void OnDisconnectStateChanged(object sender, SessionEventArgs e)
		{
			RunOnUiThread(() => HandleDisconnectResult(e.Data));
		}
		private void HandleDisconnectResult(ServerStatus result)
		{
			if (null == completionCallback)
				return;

			driveService.Unmounted						-= OnDisconnectStateChanged;
			StopTimeout();
			StatusMessage							= string.Empty;

			// An enabled status completes the whole flow as connected; a disabled one shows its
			// description and completes as not connected.
			if (result.Enabled)
			{
				CompleteConnect(true);
				return;
			}

			MessageBoxHelper.ShowMessage(ownerWindow, Strings.GetFormattedText("DisconnectFailed", new object[] { pendingRequest.Source.Head, result.Description }), WindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);

			CompleteConnect(false);
		}
		private void CompleteConnect(bool connected)
		{
			// LastRequest is taken here because UnsubscribeConnect clears pendingRequest next.
			if (connected)
				LastRequest							= pendingRequest;

			// The callback is copied first because UnsubscribeConnect nulls completionCallback; it
			// runs only after all state is reset, so the caller sees IsBusy false and may start
			// another Connect.
			Action<bool> handler					= completionCallback;
			UnsubscribeConnect();

			if (null == handler)
				return;

			handler(connected);
		}
		private void UnsubscribeConnect()
		{
			// Both events are detached regardless of which step ended the flow.
			driveService.Mounted					-= OnConnectStateChanged;
			driveService.Unmounted						-= OnDisconnectStateChanged;
			StopTimeout();
			StatusMessage							= string.Empty;
			IsBusy									= false;
			ownerWindow								= null;
			pendingRequest							= null;
			completionCallback						= null;
		}

		#region Misc

		private void StartTimeout(Action action)
		{
			StopTimeout();

			timeoutAction							= action;
			// A DispatcherTimer ticks on the dispatcher of the thread that creates it, which in
			// this flow is the UI thread; each step gets 60 seconds.
			timeoutTimer							= new DispatcherTimer() { Interval = TimeSpan.FromSeconds(60.0) };
			timeoutTimer.Tick						+= OnTimeoutTick;
			timeoutTimer.Start();
		}

		private void OnTimeoutTick(object sender, EventArgs e)
		{
			// The action is read before StopTimeout clears it, and the timer is stopped before the
			// action runs, so each timer fires at most once.
			Action action							= timeoutAction;
			StopTimeout();

			if (null == action)
				return;

			action();
		}

		private void StopTimeout()
		{
			// Returns at once when no timer exists, so repeated calls are fine, as when a timeout
			// action reaches HandleConnectResult after the tick already stopped the timer.
			if (null == timeoutTimer)
				return;

			timeoutTimer.Stop();
			timeoutTimer.Tick						-= OnTimeoutTick;
			timeoutTimer							= null;
			timeoutAction							= null;
		}

		private static void RunOnUiThread(Action handler)
		{
			Dispatcher dispatcher					= Application.Current.Dispatcher;
			// On the UI thread the handler runs inline; otherwise BeginInvoke queues it without
			// waiting, so the raising thread is not blocked.
			if (dispatcher.CheckAccess())
				handler();
			else
				dispatcher.BeginInvoke(handler);
		}

		#endregion Misc
		#endregion Service helpers

		private void RaiseStateChanged()
		{
			RaisePropertyChanged("CanConnect");
			RaisePropertyChanged("FieldsEnabled");
			RaisePropertyChanged("CanBrowseShare");
			RaisePropertyChanged("SelectedShareVisibility");
			// Makes WPF re-query CanExecute, so BrowseCommand's CanBrowse reflects the new IsBusy.
			CommandManager.InvalidateRequerySuggested();
		}

		// Fills the ViewModel with the aggregation from the given model.
		private void LoadRequest(MappedDrive providedRequest)
		{
			// Only Removable is kept; every other drive kind maps to Network.
			DriveKind							= DriveType.Removable == providedRequest.DriveKind ? DriveType.Removable : DriveType.Network;
			Reconnect							= providedRequest.IsHidden;
			Persistent							= providedRequest.Reconnect;
			// Mode 0 starts with an empty comment; other modes show the request's DisplayName.
			Comment								= 0 == Mode ? string.Empty : providedRequest.DisplayName;

			// Falls back to the first letter when no item matches the stored TypeIndex, and to
			// null when DriveLetters is empty.
			IndexedName driveLetter				= DriveLetters.FirstOrDefault(item => item.Index == providedRequest.Mapping.TypeIndex);
			if (null == driveLetter)
				driveLetter						= DriveLetters.FirstOrDefault();
			SelectedDriveLetter					= driveLetter;

			ShowPrompt							= providedRequest.Mapping.Persistent;
			ConfirmOverwrite					= providedRequest.Mapping.ReadOnly;
			AutoLogon							= providedRequest.Mapping.Hidden;
			IsHidden							= providedRequest.Transfer.UseCache;
			AllowAnonymous						= providedRequest.Transfer.Verify;
			UseAlternateCredentials				= providedRequest.Transfer.Compress;
			// The numeric transfer settings are held as text; TryBuildOptions parses each one back
			// into the same TransferOptions member it came from.
			DomainName							= providedRequest.Transfer.Retries.ToString();
			UseSecureLogon						= providedRequest.Transfer.Notify;
			UserName							= providedRequest.Transfer.Attempts.ToString();
			Timeout								= providedRequest.Transfer.BufferSize.ToString();
			// A TimeoutSeconds of 0 or less turns the limit off, while the text field still shows
			// the stored number.
			LimitConnections					= providedRequest.Transfer.TimeoutSeconds > 0;
			MaxConnections						= providedRequest.Transfer.TimeoutSeconds.ToString();
		}

		private bool TryBuildOptions(out TransferOptions options, out string errorMessage)
		{
			options								= null;

			int retries;
			// Fields are parsed in order, and the first invalid one stops the build with its own
			// error message.
			if (false == TryParseNumber(DomainName, Strings.GetText("RetriesField"), out retries, out errorMessage))
				return false;

			int attempts;
			if (false == TryParseNumber(UserName, Strings.GetText("AttemptsField"), out attempts, out errorMessage))
				return false;

			int bufferSize;
			if (false == TryParseNumber(Timeout, Strings.GetText("BufferSizeField"), out bufferSize, out errorMessage))
				return false;

			int timeoutSeconds					= 0;
			// With the limit off the text is not validated and TimeoutSeconds is sent as 0.
			if (LimitConnections)
			{
				if (false == TryParseNumber(MaxConnections, Strings.GetText("TimeoutField"), out timeoutSeconds, out errorMessage))
					return false;
			}

			options								= new TransferOptions()
														{
															UseCache		= IsHidden,
															Verify			= AllowAnonymous,
															Compress		= UseAlternateCredentials,
															Retries			= retries,
															BufferSize		= bufferSize,
															Notify			= UseSecureLogon,
															Attempts		= attempts,
															TimeoutSeconds	= LimitConnections ? timeoutSeconds : 0
														};

			return true;
		}

		private static bool TryParseNumber(string text, string fieldName, out int value, out string errorMessage)
		{
			string input						= text ?? string.Empty;

			// Accepts only positive integers after trimming: " 5 " gives 5, while "0", "-3", "abc"
			// or a value beyond int range fail; null counts as empty and fails.
			if (int.TryParse(input.Trim(), out value) && value > 0)
			{
				errorMessage					= null;

				return true;
			}

			errorMessage						= Strings.GetFormattedText("InvalidNumber", new object[] { fieldName });

			return false;
		}

		private void RefreshShares(BatchItem[] items, string shareName)
		{
			Shares.Clear();

			// Items are sorted by Name; the previous selection is matched by Label, else the first
			// item, else null when the list is empty.
			foreach (BatchItem item in (items ?? new BatchItem[0]).OrderBy(entry => entry.Name))
				Shares.Add(new ItemViewModel(item));

			ItemViewModel share					= Shares.FirstOrDefault(entry => entry.Label == shareName);
			if (null == share)
				share							= Shares.FirstOrDefault();

			SelectedShare						= share;
		}

		private static string[] GetRecentPaths(int providedMode, MappedDrive providedRequest, MappedDrive[] existingRequests)
		{
			// Starts from what FreeLetters returns for the labels already used by
			// existingRequests; a null array counts as none in use.
			List<string> freePaths				= global::App.DriveLetters.FreeLetters((existingRequests ?? new MappedDrive[0]).Select(item => item.Label)).ToList();

			// In mode 1 the request's own label is added if missing, so editing keeps its current
			// path selectable.
			if (1 == providedMode
				&& false == string.IsNullOrEmpty(providedRequest.Label)
				&& false == freePaths.Contains(providedRequest.Label))
				freePaths.Add(providedRequest.Label);

			// Sorted with the default string comparer, which GetInitialPath relies on when it
			// takes the last entry.
			return freePaths.OrderBy(item => item).ToArray();
		}

		private static string GetInitialPath(int providedMode, MappedDrive providedRequest, ObservableCollection<string> availablePaths)
		{
			if (1 == providedMode
				&& false == string.IsNullOrEmpty(providedRequest.Label))
				return providedRequest.Label;

			// Otherwise the last sorted entry, for example "C" from ["A","B","C"], or null when no
			// paths are free, which leaves CanConnect false.
			return availablePaths.LastOrDefault();
		}

		private void BrowseExecute(object parameter)
		{
			// A parameter that is not a Window passes null to the provider.
			LoadShares(parameter as Window);
		}

		private bool CanBrowse(object parameter)
		{
			// Disabled while busy or when no provider was given.
			return FieldsEnabled == true && shareProvider != null;
		}

		private void ReportConnectTimeout()
		{
			// A timeout is reported like a failed mount with ErrorCode -1, so the user is asked
			// whether to keep the request anyway.
			HandleConnectResult(new DriveRequestResult() { ErrorCode = -1, ErrorMessage = Strings.GetText("ConnectTimedOut") });
		}

		private void ReportDisconnectTimeout()
		{
			// A disconnect timeout is reported as a disabled status, which shows DisconnectFailed
			// and completes as not connected.
			HandleDisconnectResult(new ServerStatus() { Enabled = false, Description = Strings.GetText("DisconnectTimedOut") });
		}
	}
}
