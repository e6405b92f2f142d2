/*
 * Backs a WPF profile editor. It copies a BatchItem into bindable fields, lets the user pick a
 * connection type code, and builds a new BatchItem from those fields on request. The constructor
 * loads either the given model or a new default one through SelectModel, which assigns each field
 * and ends with RefreshFormContent. The selected ProtocolOption's code drives the derived flags:
 * which sections are visible, the panel height, which inputs CanSave requires, and which model
 * subtype PrepareExport creates. Setters of required inputs call UpdateCanSave so CanSave and
 * command availability are re-evaluated, and RefreshProfile stores a PrepareExport snapshot in
 * Profile.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using tntdrive_ui_wpf;

namespace App
{
    internal sealed class ProfileEditorViewModel : NotifyBase
    {
        /// <summary>
        /// Type codes offered in the protocol list, in this display order; the constructor wraps
        /// each one in a ProtocolOption.
        /// </summary>
        private static readonly int[] SupportedTypes = new int[]
        {
            0,
            7,
            1,
            4,
            44,
            5,
            6,
            3,
            33,
            34,
            35,
            36,
            37,
            2,
            8
        };

        /// <summary>
        /// Codes that show the address fields, require both HostAddress and AlternateAddress for
        /// CanSave, and are the only codes for which PrepareExport copies the addresses.
        /// </summary>
        private static readonly int[] GatewayAuthModeTypes = new int[]
        {
            0,
            7,
            1,
            3,
            33,
            2,
            8
        };

        /// <summary>
        /// Codes that show the detail section, require ServerName and get the tall 676 panel
        /// height.
        /// </summary>
        private static readonly int[] SharedAccessSignatureTypes = new int[]
        {
            44,
            35
        };

        /// <summary>
        /// Codes for which ExtraOptionsVisibility is Visible.
        /// </summary>
        private static readonly int[] SharedGatewayTypes = new int[]
        {
            6,
            37
        };

        /// <summary>
        /// Id written to every exported model; IsOtherProfile also compares against it to keep the
        /// edited profile out of ProfileItems.
        /// </summary>
        private readonly string _internalId;
        private readonly bool _isNewProfile;
        /// <summary>
        /// Taken from editMode; for gateway codes it decides whether AuthVisibility or
        /// SecondaryVisibility is the visible one.
        /// </summary>
        private readonly bool _isLocked;
        private readonly ObservableCollection<ProtocolOption> _protocolOptions;
        private readonly ObservableCollection<LabeledValue<int>> _modeOptions;
        private readonly ObservableCollection<LabeledValue<int>> _sourceOptions;
        /// <summary>
        /// Other profiles offered for SelectedProfileItem, whose ProfileId PrepareExport writes to
        /// AccountSettings.Token.
        /// </summary>
        private readonly ObservableCollection<ProfileItem> _profileItems;

        /// <summary>
        /// Only RefreshProfile assigns this, so it stays null until that is called.
        /// </summary>
        private BatchItem _profile;
        private ProtocolOption _selectedProtocol;
        private string _profileName;
        private string _hostAddress;
        private string _alternateAddress;
        private bool _isEnabled = true;
        private string _extraSetting;
        private LabeledValue<int> _selectedMode;
        private LabeledValue<int> _selectedSource;
        private string _label;
        private string _serverName;
        private string _serverCode;
        private ProfileItem _selectedProfileItem;
        private string _userName;
        private string _password;
        /// <summary>
        /// Read by EditorWidth; as a plain field, assigning it raises no change notification.
        /// </summary>
        public double defaultWidth = 650;

        /// <summary>
        /// model is null for a new profile; a null items array is treated as empty.
        /// </summary>
        public ProfileEditorViewModel(BatchItem model, BatchItem[] items, bool editMode)
        {
            // Must be assigned before _profileItems is built, because IsOtherProfile reads it. A
            // new profile gets a freshly generated Guid string, and an existing one keeps its
            // ProfileId.
            _internalId = null == model ? Guid.NewGuid().ToString(StringTable.Get(23766)) : model.ProfileId;
            _isLocked = editMode;
            // Captured before model is replaced below, so IsNewProfile reflects what the caller
            // passed in.
            _isNewProfile = null == model;
            _protocolOptions = new ObservableCollection<ProtocolOption>(SupportedTypes.Select(type => new ProtocolOption(type)));
            // Only the mode values 2 and 4 are offered; SelectModel falls back to the first of
            // them when nothing matches.
            _modeOptions = new ObservableCollection<LabeledValue<int>>()
            {
                new LabeledValue<int>(2, DriveKinds.Instance[2]),
                new LabeledValue<int>(4, DriveKinds.Instance[4])
            };
            // Source values 0 and 1; 0 is the value looked up when the model has no
            // ProtocolProfile part.
            _sourceOptions = new ObservableCollection<LabeledValue<int>>() { new LabeledValue<int>(0, Strings.GetText(StringTable.Get(23668))), new LabeledValue<int>(1, Strings.GetText(StringTable.Get(23556))) };
            _profileItems = new ObservableCollection<ProfileItem>(
                (items ?? new BatchItem[0])
                .Where(IsOtherProfile)
                .Select(item => new ProfileItem(item)));

            // A new profile starts as a DefaultProfile carrying the generated id, a localized
            // default name and IsEnabled true, so SelectModel handles both cases the same way.
            if (null == model)
            {
                model = new DefaultProfile();
                model.ProfileId = _internalId;
                model.Name = Strings.GetText(StringTable.Get(23600));
                model.IsEnabled = true;
            }

            SelectModel(model);
        }

        public bool IsNewProfile
        {
            get { return _isNewProfile; }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
        }

        public BatchItem Profile
        {
            get { return _profile; }
            private set { _profile = value; }
        }

        public ObservableCollection<ProtocolOption> ProtocolOptions
        {
            get { return _protocolOptions; }
        }

        public ObservableCollection<LabeledValue<int>> ModeOptions
        {
            get { return _modeOptions; }
        }

        public ObservableCollection<LabeledValue<int>> SourceOptions
        {
            get { return _sourceOptions; }
        }

        public ObservableCollection<ProfileItem> ProfileItems
        {
            get { return _profileItems; }
        }

        /// <summary>
        /// New and existing profiles get different header texts; TitleText returns the same value.
        /// </summary>
        public string HeaderText
        {
            get
            {
                if (!IsNewProfile)
                    return Strings.GetText(StringTable.Get(24013));
                return Strings.GetText(StringTable.Get(24042));
            }
        }

        public string TitleText
        {
            get { return HeaderText; }
        }

        public string SubmitText
        {
            get
            {
                if (!IsNewProfile)
                    return Strings.GetText(StringTable.Get(23947));
                return Strings.GetText(StringTable.Get(23998));
            }
        }

        public string ButtonText
        {
            get
            {
                if (!IsNewProfile)
                    return Strings.GetText(StringTable.Get(23923));
                return Strings.GetText(StringTable.Get(23826));
            }
        }

        public string ProtocolLabel
        {
            get { return MessageLookup.GetMessage(DerivedConnectionType); }
        }

        public double EditorWidth
        {
            get { return defaultWidth; }
        }

        /// <summary>
        /// Checked in order: code 1 or a code in SharedAccessSignatureTypes gives 676 (e.g. 44);
        /// otherwise 4, 34, 5 or 36 gives 426; any other code, e.g. 0 or 6, gives 596.
        /// ContentHeight mirrors this.
        /// </summary>
        public double PanelHeight
        {
            get
            {
                if (IsSupportedStorageAbstraction || IsTemplatedCon)
                    return 676;
                if (IsAnonymousAuthenticationModePermitted)
                    return 426;
                return 596;
            }
        }

        public double ContentHeight
        {
            get { return PanelHeight; }
        }

        /// <summary>
        /// Changing the type re-raises every dependent property through RefreshFormContent; when
        /// SetField returns false, nothing is refreshed.
        /// </summary>
        public ProtocolOption SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                if (!SetField(ref _selectedProtocol, value, StringTable.Get(23852)))
                    return;
                RefreshFormContent();
            }
        }

        /// <summary>
        /// ProfileName, HostAddress, AlternateAddress, ExtraSetting and ServerName feed CanSave, so
        /// their setters call UpdateCanSave; the plain setters further down don't affect it.
        /// </summary>
        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                if (!SetField(ref _profileName, value, StringTable.Get(13033)))
                    return;
                UpdateCanSave();
            }
        }

        public string HostAddress
        {
            get { return _hostAddress; }
            set
            {
                if (!SetField(ref _hostAddress, value, StringTable.Get(13037)))
                    return;
                UpdateCanSave();
            }
        }

        public string AlternateAddress
        {
            get { return _alternateAddress; }
            set
            {
                if (!SetField(ref _alternateAddress, value, StringTable.Get(13041)))
                    return;
                UpdateCanSave();
            }
        }

        /// <summary>
        /// RefreshFormContent forces this to true for codes where ShowsAdvancedSettings is false,
        /// and PrepareExport exports true for those codes whatever this holds.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetField(ref _isEnabled, value, StringTable.Get(14318)); }
        }

        /// <summary>
        /// Loaded from and exported to ProtocolProfile.AccessToken; it is required only for code 1.
        /// </summary>
        public string ExtraSetting
        {
            get { return _extraSetting; }
            set
            {
                if (!SetField(ref _extraSetting, value, StringTable.Get(14209)))
                    return;
                UpdateCanSave();
            }
        }

        public LabeledValue<int> SelectedMode
        {
            get { return _selectedMode; }
            set { SetField(ref _selectedMode, value, StringTable.Get(14213)); }
        }

        public LabeledValue<int> SelectedSource
        {
            get { return _selectedSource; }
            set { SetField(ref _selectedSource, value, StringTable.Get(14218)); }
        }

        /// <summary>
        /// Maps to the RootPath of the ProtocolProfile's Settings, trimmed on export.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set { SetField(ref _label, value, StringTable.Get(14222)); }
        }

        /// <summary>
        /// ServerName and ServerCode map to AccountSettings.Username and Password; only ServerName
        /// is checked by IsInputComplete.
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (!SetField(ref _serverName, value, StringTable.Get(14231)))
                    return;
                UpdateCanSave();
            }
        }

        public string ServerCode
        {
            get { return _serverCode; }
            set { SetField(ref _serverCode, value, StringTable.Get(14236)); }
        }

        public ProfileItem SelectedProfileItem
        {
            get { return _selectedProfileItem; }
            set { SetField(ref _selectedProfileItem, value, StringTable.Get(14161)); }
        }

        /// <summary>
        /// UserName maps to CacheSettings.LogFilePath and Password to
        /// CacheSettings.CacheFolderPath, in both SelectModel and PrepareExport.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { SetField(ref _userName, value, StringTable.Get(14204)); }
        }

        public string Password
        {
            get { return _password; }
            set { SetField(ref _password, value, StringTable.Get(14098)); }
        }

        /// <summary>
        /// Example: with code 0, a name and a blank AlternateAddress give false because
        /// IsInputComplete fails; a name of only whitespace also fails.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ProfileName) && IsInputComplete;
            }
        }

        public Visibility AddressVisibility
        {
            get
            {
                if (!IsGatewayStorageAbstraction)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// For gateway codes, IsLocked makes exactly one of AuthVisibility and SecondaryVisibility
        /// Visible; for other codes both are collapsed.
        /// </summary>
        public Visibility AuthVisibility
        {
            get
            {
                if (!IsGatewayStorageAbstraction || IsLocked)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility SecondaryVisibility
        {
            get
            {
                if (!IsGatewayStorageAbstraction || !IsLocked)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ExtraVisibility
        {
            get
            {
                if (DerivedConnectionType != 1)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility DetailVisibility
        {
            get
            {
                if (!IsTemplatedCon)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ExtraOptionsVisibility
        {
            get
            {
                if (!IsSupportedSharedGateway)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// False only for codes 7 and 33; these codes keep IsEnabled forced to true.
        /// </summary>
        public bool ShowsAdvancedSettings
        {
            get
            {
                return 7 != DerivedConnectionType && !(33 == DerivedConnectionType);
            }
        }

        /// <summary>
        /// Profile is a snapshot, so later edits are not reflected in it until this is called
        /// again.
        /// </summary>
        public void RefreshProfile()
        {
            Profile = PrepareExport();
        }

        /// <summary>
        /// Order matters: setting SelectedProtocol runs a refresh before the other fields are
        /// loaded, so the closing RefreshFormContent is needed for the final state.
        /// </summary>
        private void SelectModel(BatchItem model)
        {
            ProfileName = model.Name;
            // The model's Order is matched against option codes; an unknown code falls back to the
            // first option, code 0.
            ProtocolOption listItem = ProtocolOptions.FirstOrDefault(item => item.Code == model.Order);
            if (listItem == null)
                listItem = ProtocolOptions.First();

            SelectedProtocol = listItem;
            HostAddress = model.HostAddress;
            AlternateAddress = model.AlternateAddress;
            // This can undo the true forced by the refresh from SelectedProtocol; the final
            // RefreshFormContent applies it again for codes where ShowsAdvancedSettings is false.
            IsEnabled = model.IsEnabled;

            ProtocolProfile protocolProfile = model as ProtocolProfile;
            ExtraSetting = protocolProfile == null ? null : protocolProfile.AccessToken;

            // Without a ProtocolProfile part, value 4 is looked up. An unlisted AuthMode such as 3
            // matches nothing and falls back to the first option, value 2.
            LabeledValue<int> listItemMode = ModeOptions.FirstOrDefault(
                item => item.Value == (protocolProfile == null ? 4 : protocolProfile.AuthMode));
            if (listItemMode == null)
                listItemMode = ModeOptions.First();

            SelectedMode = listItemMode;

            // Same fallback pattern: source 0 is used when there is no ProtocolProfile part, and
            // the first option is used when nothing matches.
            LabeledValue<int> listItemSource = SourceOptions.FirstOrDefault(
                item => item.Value == (protocolProfile == null ? 0 : protocolProfile.SourceMode));
            if (listItemSource == null)
                listItemSource = SourceOptions.First();

            SelectedSource = listItemSource;

            this.Label = protocolProfile == null || protocolProfile.Settings == null ? null : protocolProfile.Settings.RootPath;

            AccountSettings account = model as AccountSettings;
            this.ServerName = account == null ? null : account.Username;
            this.ServerCode = account == null ? null : account.Password;

            // Without an AccountSettings part, the search is for a null ProfileId. With no match
            // the first listed profile is chosen, so the selection is null only when ProfileItems
            // is empty.
            ProfileItem profileItem = ProfileItems.FirstOrDefault(item => item.ProfileId == (account == null ? null : account.Token));
            if (profileItem == null)
                profileItem = ProfileItems.FirstOrDefault();

            SelectedProfileItem = profileItem;

            CacheSettings cacheSettings = model as CacheSettings;
            this.UserName = cacheSettings != null ? cacheSettings.LogFilePath : null;
            string password = cacheSettings != null ? cacheSettings.CacheFolderPath : null;
            // A missing CacheFolderPath is replaced by a fixed string from the string table.
            if (password == null)
                password = StringTable.Get(13538);
            this.Password = password;

            // Re-raises all derived properties and CanSave now that every field is loaded.
            RefreshFormContent();
        }

        /// <summary>
        /// Builds a new instance instead of editing the loaded model. BatchItem.Create chooses the
        /// instance from the selected code, and each as-cast fills only the sections that instance
        /// supports. Strings are trimmed, and null stays null.
        /// </summary>
        private BatchItem PrepareExport()
        {
            BatchItem model = BatchItem.Create(DerivedConnectionType);

            model.ProfileId = _internalId;
            string name = this.ProfileName;
            model.Name = (name == null ? null : name.Trim());
            // Codes 7 and 33 are always exported as enabled.
            model.IsEnabled = !this.ShowsAdvancedSettings || this.IsEnabled;
            // Addresses are copied only for gateway codes, even when the fields still hold values
            // entered under an earlier type.
            if (this.IsGatewayStorageAbstraction)
            {
                model.HostAddress = this.HostAddress;
                model.AlternateAddress = this.AlternateAddress;
            }

            ProtocolProfile protocolProfile = model as ProtocolProfile;
            if (protocolProfile != null)
            {
                protocolProfile.AccessToken = this.ExtraSetting;
                LabeledValue<int> mode = this.SelectedMode;
                // A null selection falls back to mode 4 and source 0, the same defaults
                // SelectModel looks up when a model lacks a ProtocolProfile part.
                protocolProfile.AuthMode = (mode == null ? 4 : mode.Value);
                LabeledValue<int> source = this.SelectedSource;
                protocolProfile.SourceMode = (source == null ? 0 : source.Value);
                // Each export gets a new ProtocolSettings object whose RootPath comes from Label.
                ProtocolSettings settings = new ProtocolSettings();
                settings.RootPath = (this.Label == null ? null : Label.Trim());
                protocolProfile.Settings = settings;
            }

            AccountSettings account = model as AccountSettings;
            if (account != null)
            {
                account.Username = (this.ServerName == null ? null : ServerName.Trim());
                account.Password = (this.ServerCode == null ? null : ServerCode.Trim());
                ProfileItem profileItem = this.SelectedProfileItem;
                account.Token = (profileItem == null ? null : profileItem.ProfileId);
            }

            CacheSettings cacheSettings = model as CacheSettings;
            if (cacheSettings != null)
            {
                cacheSettings.LogFilePath = (this.UserName == null ? null : UserName.Trim());
                cacheSettings.CacheFolderPath = (this.Password == null ? null : Password.Trim());
            }

            return model;
        }

        /// <summary>
        /// IsEnabled is forced before the notifications go out. The raised names cover the
        /// properties derived from the selected code, and UpdateCanSave finishes with CanSave.
        /// </summary>
        private void RefreshFormContent()
        {
            if (!ShowsAdvancedSettings)
                IsEnabled = true;
            RaisePropertyChanged(StringTable.Get(13558));
            RaisePropertyChanged(StringTable.Get(13464));
            RaisePropertyChanged(StringTable.Get(13498));
            RaisePropertyChanged(StringTable.Get(13452));
            RaisePropertyChanged(StringTable.Get(13378));
            RaisePropertyChanged(StringTable.Get(13460));
            RaisePropertyChanged(StringTable.Get(13382));
            RaisePropertyChanged(StringTable.Get(13502));
            RaisePropertyChanged(StringTable.Get(13481));
            RaisePropertyChanged(StringTable.Get(13485));
            RaisePropertyChanged(StringTable.Get(13473));
            RaisePropertyChanged(StringTable.Get(13477));
            UpdateCanSave();
        }

        /// <summary>
        /// InvalidateRequerySuggested makes WPF re-query each command's CanExecute, so command
        /// availability follows field edits right away.
        /// </summary>
        private void UpdateCanSave()
        {
            RaisePropertyChanged(StringTable.Get(13390));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// 0 when nothing is selected, which is also the code of the first option.
        /// </summary>
        private int DerivedConnectionType
        {
            get
            {
                ProtocolOption item = this.SelectedProtocol;
                return item == null ? 0 : item.Code;
            }
        }

        private bool IsSupportedStorageAbstraction
        {
            get
            {
                return 1 == DerivedConnectionType;
            }
        }

        private bool IsGatewayStorageAbstraction
        {
            get
            {
                return GatewayAuthModeTypes.Contains(DerivedConnectionType);
            }
        }

        private bool IsTemplatedCon
        {
            get
            {
                return SharedAccessSignatureTypes.Contains(DerivedConnectionType);
            }
        }

        private bool IsSupportedSharedGateway
        {
            get
            {
                return SharedGatewayTypes.Contains(DerivedConnectionType);
            }
        }

        private bool IsAnonymousAuthenticationModePermitted
        {
            get
            {
                return 4 == DerivedConnectionType
                    || 34 == DerivedConnectionType
                    || 5 == DerivedConnectionType
                    || 36 == DerivedConnectionType;
            }
        }

        /// <summary>
        /// Each failing rule returns false on its own. Example: code 1 is also a gateway code, so
        /// it needs HostAddress, AlternateAddress and ExtraSetting; code 44 needs only ServerName;
        /// code 4 needs nothing beyond the name that CanSave checks.
        /// </summary>
        private bool IsInputComplete
        {
            get
            {
                if (IsGatewayStorageAbstraction &&
                    (string.IsNullOrWhiteSpace(HostAddress) || string.IsNullOrWhiteSpace(AlternateAddress)))
                    return false;
                if (1 == DerivedConnectionType &&
                    string.IsNullOrWhiteSpace(ExtraSetting))
                    return false;
                if (IsTemplatedCon &&
                    string.IsNullOrWhiteSpace(ServerName))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Plain string equality, so when both ids are null the item is excluded as well.
        /// </summary>
        private bool IsOtherProfile(BatchItem item)
        {
            return item.ProfileId != _internalId;
        }
    }
}
