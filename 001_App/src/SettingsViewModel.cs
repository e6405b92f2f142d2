/*
 * Holds the state of a WPF settings form: the view model reads values from an AppSettings object
 * and from AppConfig.Instance into bindable properties, lets the UI edit them, and writes them
 * back when SaveSettings is called. Setters clamp numbers to fixed ranges and raise change
 * notifications through SetField. A few setters raise extra notifications or call RefreshCommands,
 * which makes WPF query RelayCommand instances again through CommandManager. Integer option codes
 * are shown through lists of OptionItem, and FindChoice maps a stored code back to a list entry,
 * falling back to the first entry. DownloadStatus is a separate read-only wrapper that turns a
 * ConnectionInfo into display strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// Each editable property keeps its own backing field. Its setter passes the new value to
    /// SetField, and only when SetField returns true does it raise dependent notifications or
    /// refresh commands.
    /// </summary>
    internal sealed class SettingsViewModel : NotifyBase
    {
        /// <summary>
        /// Holds whatever AppSettings.Load returns for the source's XML. LoadSettings reads from it
        /// and SaveSettings writes to it, while four other values go through AppConfig.Instance
        /// instead.
        /// </summary>
        private readonly AppSettings config;
        private bool autoStart;
        private bool startMinimized;
        private int downloadLimitMb;
        private bool showSpeed;
        private int bandwidthLimitMb;
        private bool notifyOnFinish;
        private bool playSound;
        private OptionItem<int> selectedPriority;
        private string downloadFolder;
        private int listenPort;
        private bool useProxy;
        private string proxyHost;
        private string proxyUser;
        private string proxyPassword;
        private bool autoConnect;
        private int maxConnections;
        private bool useCache;
        private OptionItem<int> selectedSchedule;
        private bool enableSync;
        private OptionItem<int> selectedTimeWindow;
        private int threadCount;
        private int queueDepth;
        private int chunkCount;
        private bool pauseOnBattery;
        private bool pauseOnMetered;
        private bool verifyChecksums;
        private OptionItem<int> selectedLogLevel;
        private bool showTray;
        private bool closeToTray;
        private int maxLogLines;
        private OptionItem<int> selectedSource;
        private int opacityPercent;
        private int idleSeconds;
        private string customArgs;
        private bool enableHotkeys;
        private bool enableBeta;
        /// <summary>
        /// The constructor builds the five choice lists once and never replaces them. FindChoice
        /// returns members of these lists, so the Selected* properties hold entries from them
        /// rather than new items.
        /// </summary>
        private readonly ObservableCollection<OptionItem<int>> priorityChoices;
        private readonly ObservableCollection<OptionItem<int>> modeChoices;
        private readonly ObservableCollection<OptionItem<int>> timeWindowChoices;
        private readonly ObservableCollection<OptionItem<int>> sourceChoices;
        private readonly ObservableCollection<OptionItem<int>> logLevelChoices;

        public SettingsViewModel(AppSettings settings)
        {
            // A null argument falls back to AppSettings.Instance, so there is always a source to
            // read from.
            AppSettings source = settings;
            if (settings == null)
            {
                source = AppSettings.Instance;
            }
            this.config = AppSettings.Load(source.ToXml());
            this.priorityChoices = new ObservableCollection<OptionItem<int>>
            {
                new OptionItem<int>(0, Strings.GetText(StringTable.Get(18217))),
                new OptionItem<int>(1, Strings.GetText(StringTable.Get(17600))),
                new OptionItem<int>(2, Strings.GetText(StringTable.Get(17637)))
            };
            // Mode codes are listed in the order 4, 3, 0, 1, 2. An unmatched stored code therefore
            // falls back through FindChoice to the entry with value 4, which is also the value
            // SaveSettings writes when nothing is selected.
            this.modeChoices = new ObservableCollection<OptionItem<int>>
            {
                new OptionItem<int>(4, StringTable.Get(19460)),
                new OptionItem<int>(3, StringTable.Get(19468)),
                new OptionItem<int>(0, StringTable.Get(19495)),
                new OptionItem<int>(1, StringTable.Get(19500)),
                new OptionItem<int>(2, StringTable.Get(19508))
            };
            this.timeWindowChoices = new ObservableCollection<OptionItem<int>>
            {
                new OptionItem<int>(0, Strings.GetText(StringTable.Get(18388))),
                new OptionItem<int>(1, Strings.GetText(StringTable.Get(18252)))
            };
            this.sourceChoices = new ObservableCollection<OptionItem<int>>
            {
                new OptionItem<int>(0, Strings.GetText(StringTable.Get(17538))),
                new OptionItem<int>(1, Strings.GetText(StringTable.Get(17559))),
                new OptionItem<int>(2, Strings.GetText(StringTable.Get(17598)))
            };
            // The first log-level entry has value 2. FindChoice falls back to it, which matches
            // the default of 2 that SaveSettings uses for a null selection.
            this.logLevelChoices = new ObservableCollection<OptionItem<int>>
            {
                new OptionItem<int>(2, Strings.GetText(StringTable.Get(17490))),
                new OptionItem<int>(0, Strings.GetText(StringTable.Get(17514))),
                new OptionItem<int>(1, Strings.GetText(StringTable.Get(19537)))
            };
            // LoadSettings must run after every choice list exists, because it calls FindChoice on
            // them. It routes each stored value through the property setters, so clamping and
            // change notifications also apply to loaded data.
            this.LoadSettings();
        }

        public AppSettings Config
        {
            get
            {
                return this.config;
            }
        }

        public ObservableCollection<OptionItem<int>> PriorityChoices
        {
            get
            {
                return this.priorityChoices;
            }
        }

        public ObservableCollection<OptionItem<int>> ModeChoices
        {
            get
            {
                return this.modeChoices;
            }
        }

        public ObservableCollection<OptionItem<int>> TimeWindowChoices
        {
            get
            {
                return this.timeWindowChoices;
            }
        }

        public ObservableCollection<OptionItem<int>> SourceChoices
        {
            get
            {
                return this.sourceChoices;
            }
        }

        public ObservableCollection<OptionItem<int>> LogLevelChoices
        {
            get
            {
                return this.logLevelChoices;
            }
        }

        /// <summary>
        /// MinSpeedMb and MaxSpeedMb bound DownloadLimitMb. The same upper bound of 5120 is written
        /// literally in BandwidthLimitMb and ToBytes.
        /// </summary>
        public int MinSpeedMb
        {
            get
            {
                return 5;
            }
        }

        public int MaxSpeedMb
        {
            get
            {
                return 5120;
            }
        }

        /// <summary>
        /// ThreadCount, QueueDepth and ChunkCount share this upper bound, both in their setters and
        /// again in SaveSettings.
        /// </summary>
        public int MaxThreadLimit
        {
            get
            {
                return 128;
            }
        }

        /// <summary>
        /// The path is recomputed from config.StorageDirectory on every read, so the current
        /// directory is used each time.
        /// </summary>
        public string LogFolder
        {
            get
            {
                return Path.Combine(this.config.StorageDirectory, StringTable.Get(13005));
            }
        }

        public bool AutoStart
        {
            get
            {
                return this.autoStart;
            }
            set
            {
                SetField<bool>(ref this.autoStart, value, StringTable.Get(12970));
            }
        }

        public bool StartMinimized
        {
            get
            {
                return this.startMinimized;
            }
            set
            {
                // The extra notification, whose name comes from the string table, is raised only
                // when SetField reports a change. IsStartMinimized below simply mirrors this
                // value.
                if (!SetField<bool>(ref this.startMinimized, value, StringTable.Get(12843)))
                {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(13261));
            }
        }

        public bool IsStartMinimized
        {
            get
            {
                return StartMinimized;
            }
        }

        public int DownloadLimitMb
        {
            get
            {
                return this.downloadLimitMb;
            }
            set
            {
                // The input is clamped before SetField sees it, so 1 becomes 5 and 9000 becomes
                // 5120.
                SetField<int>(ref this.downloadLimitMb, this.Clamp(value, MinSpeedMb, MaxSpeedMb), StringTable.Get(13265));
            }
        }

        public bool ShowSpeed
        {
            get
            {
                return this.showSpeed;
            }
            set
            {
                if (!SetField<bool>(ref this.showSpeed, value, StringTable.Get(13269)))
                {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(13270));
            }
        }

        public bool IsShowSpeed
        {
            get
            {
                return ShowSpeed;
            }
        }

        public int BandwidthLimitMb
        {
            get
            {
                return this.bandwidthLimitMb;
            }
            set
            {
                // Unlike DownloadLimitMb, the lower bound here is 1, so any value from 1 through
                // 5120 is kept as entered.
                SetField<int>(ref this.bandwidthLimitMb, this.Clamp(value, 1, 5120), StringTable.Get(13185));
            }
        }

        public bool NotifyOnFinish
        {
            get
            {
                return this.notifyOnFinish;
            }
            set
            {
                SetField<bool>(ref this.notifyOnFinish, value, StringTable.Get(13189));
            }
        }

        public bool PlaySound
        {
            get
            {
                return this.playSound;
            }
            set
            {
                SetField<bool>(ref this.playSound, value, StringTable.Get(13190));
            }
        }

        public OptionItem<int> SelectedPriority
        {
            get
            {
                return this.selectedPriority;
            }
            set
            {
                // A real change refreshes commands, because IsDefaultMode, and through it
                // CanUseProxy, depend on the selected priority.
                if (!SetField<OptionItem<int>>(ref this.selectedPriority, value, StringTable.Get(13195)))
                {
                    return;
                }
                this.RefreshCommands();
            }
        }

        public string DownloadFolder
        {
            get
            {
                return this.downloadFolder;
            }
            set
            {
                SetField<string>(ref this.downloadFolder, value, StringTable.Get(13199));
            }
        }

        public int ListenPort
        {
            get
            {
                return this.listenPort;
            }
            set
            {
                // Keeps the port in the range 1 to 65535: 0 becomes 1 and 70000 becomes 65535.
                SetField<int>(ref this.listenPort, this.Clamp(value, 1, 65535), StringTable.Get(13200));
            }
        }

        public bool UseProxy
        {
            get
            {
                return this.useProxy;
            }
            set
            {
                if (!SetField<bool>(ref this.useProxy, value, StringTable.Get(13205)))
                {
                    return;
                }
                // UseProxy is the other input of CanUseProxy, so a real change here triggers the
                // same refresh as the priority does.
                this.RefreshCommands();
            }
        }

        public string ProxyHost
        {
            get
            {
                return this.proxyHost;
            }
            set
            {
                SetField<string>(ref this.proxyHost, value, StringTable.Get(13206));
            }
        }

        public string ProxyUser
        {
            get
            {
                return this.proxyUser;
            }
            set
            {
                SetField<string>(ref this.proxyUser, value, StringTable.Get(13211));
            }
        }

        public string ProxyPassword
        {
            get
            {
                return this.proxyPassword;
            }
            set
            {
                SetField<string>(ref this.proxyPassword, value, StringTable.Get(13212));
            }
        }

        /// <summary>
        /// True only when the selected priority has value 2. A null selection counts as 0, so it is
        /// not default mode.
        /// </summary>
        public bool IsDefaultMode
        {
            get
            {
                return 2 == (this.SelectedPriority == null ? 0 : this.SelectedPriority.Value);
            }
        }

        /// <summary>
        /// Combines the two inputs whose setters call RefreshCommands: UseProxy must be on, and the
        /// priority must not be the entry with value 2.
        /// </summary>
        public bool CanUseProxy
        {
            get
            {
                return false == this.IsDefaultMode && UseProxy;
            }
        }

        public bool AutoConnect
        {
            get
            {
                return this.autoConnect;
            }
            set
            {
                if (!SetField<bool>(ref this.autoConnect, value, StringTable.Get(13217)))
                {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(13218));
            }
        }

        public bool IsAutoConnect
        {
            get
            {
                return AutoConnect;
            }
        }

        public int MaxConnections
        {
            get
            {
                return this.maxConnections;
            }
            set
            {
                // With int.MaxValue as the upper bound, only the lower limit has any effect: zero
                // or negative input becomes 1.
                SetField<int>(ref this.maxConnections, this.Clamp(value, 1, int.MaxValue), StringTable.Get(13222));
            }
        }

        public bool UseCache
        {
            get
            {
                return this.useCache;
            }
            set
            {
                SetField<bool>(ref this.useCache, value, StringTable.Get(13227));
            }
        }

        public OptionItem<int> SelectedSchedule
        {
            get
            {
                return this.selectedSchedule;
            }
            set
            {
                SetField<OptionItem<int>>(ref this.selectedSchedule, value, StringTable.Get(13228));
            }
        }

        public bool EnableSync
        {
            get
            {
                return this.enableSync;
            }
            set
            {
                if (!SetField<bool>(ref this.enableSync, value, StringTable.Get(13134)))
                {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(13139));
            }
        }

        public OptionItem<int> SelectedTimeWindow
        {
            get
            {
                return this.selectedTimeWindow;
            }
            set
            {
                if (!SetField<OptionItem<int>>(ref this.selectedTimeWindow, value, StringTable.Get(13143)))
                {
                    return;
                }
                // After a real change, two further notifications are raised, with names from the
                // string table. IsAnytime and IsBusinessHours read this selection and raise
                // nothing themselves.
                this.RaisePropertyChanged(StringTable.Get(13147));
                this.RaisePropertyChanged(StringTable.Get(12418));
            }
        }

        public bool IsSyncEnabled
        {
            get
            {
                return this.EnableSync;
            }
        }

        public bool IsAnytime
        {
            get
            {
                // A null selection counts as 0, so with nothing selected IsAnytime reads true and
                // IsBusinessHours reads false.
                return (this.SelectedTimeWindow == null ? 0 : this.SelectedTimeWindow.Value) == 0;
            }
            set
            {
                // Only an assignment of true has an effect; it selects the entry with value 0.
                // Assigning false leaves the selection unchanged, so the switch always happens
                // through the other option being set to true.
                if (value)
                {
                    this.SelectedTimeWindow = FindChoice<int>(this.TimeWindowChoices, 0);
                }
            }
        }

        public bool IsBusinessHours
        {
            get
            {
                return 1 == (this.SelectedTimeWindow == null ? 0 : this.SelectedTimeWindow.Value);
            }
            set
            {
                if (value)
                {
                    this.SelectedTimeWindow = FindChoice<int>(this.TimeWindowChoices, 1);
                }
            }
        }

        public int ThreadCount
        {
            get
            {
                return this.threadCount;
            }
            set
            {
                // ThreadCount, QueueDepth and ChunkCount all use the range 1 to MaxThreadLimit, so
                // 0 becomes 1 and 200 becomes 128.
                SetField<int>(ref this.threadCount, this.Clamp(value, 1, this.MaxThreadLimit), StringTable.Get(12430));
            }
        }

        public int QueueDepth
        {
            get
            {
                return this.queueDepth;
            }
            set
            {
                SetField<int>(ref this.queueDepth, this.Clamp(value, 1, this.MaxThreadLimit), StringTable.Get(12439));
            }
        }

        public int ChunkCount
        {
            get
            {
                return this.chunkCount;
            }
            set
            {
                SetField<int>(ref this.chunkCount, this.Clamp(value, 1, this.MaxThreadLimit), StringTable.Get(13846));
            }
        }

        public bool PauseOnBattery
        {
            get
            {
                return this.pauseOnBattery;
            }
            set
            {
                SetField<bool>(ref this.pauseOnBattery, value, StringTable.Get(13851));
            }
        }

        public bool PauseOnMetered
        {
            get
            {
                return this.pauseOnMetered;
            }
            set
            {
                SetField<bool>(ref this.pauseOnMetered, value, StringTable.Get(13875));
            }
        }

        public bool VerifyChecksums
        {
            get
            {
                return this.verifyChecksums;
            }
            set
            {
                SetField<bool>(ref this.verifyChecksums, value, StringTable.Get(13879));
            }
        }

        public OptionItem<int> SelectedLogLevel
        {
            get
            {
                return this.selectedLogLevel;
            }
            set
            {
                SetField<OptionItem<int>>(ref this.selectedLogLevel, value, StringTable.Get(13883));
            }
        }

        public bool ShowTray
        {
            get
            {
                return this.showTray;
            }
            set
            {
                SetField<bool>(ref this.showTray, value, StringTable.Get(13887));
            }
        }

        public bool CloseToTray
        {
            get
            {
                return this.closeToTray;
            }
            set
            {
                if (!SetField<bool>(ref this.closeToTray, value, StringTable.Get(14272)))
                {
                    return;
                }
                this.RaisePropertyChanged(StringTable.Get(14277));
            }
        }

        public bool IsCloseToTray
        {
            get
            {
                return CloseToTray;
            }
        }

        public int MaxLogLines
        {
            get
            {
                return this.maxLogLines;
            }
            set
            {
                // The range is 1 to 3650, and SaveSettings clamps again with the same literal
                // bounds.
                SetField<int>(ref this.maxLogLines, this.Clamp(value, 1, 3650), StringTable.Get(14281));
            }
        }

        public OptionItem<int> SelectedSource
        {
            get
            {
                return this.selectedSource;
            }
            set
            {
                SetField<OptionItem<int>>(ref this.selectedSource, value, StringTable.Get(14282));
            }
        }

        public int OpacityPercent
        {
            get
            {
                return this.opacityPercent;
            }
            set
            {
                // The range is 0 to 100 inclusive; unlike most numeric settings here, 0 is
                // allowed.
                SetField<int>(ref this.opacityPercent, this.Clamp(value, 0, 100), StringTable.Get(14286));
            }
        }

        public int IdleSeconds
        {
            get
            {
                return this.idleSeconds;
            }
            set
            {
                // The range is 0 to 3600 inclusive, and 0 is allowed.
                SetField<int>(ref this.idleSeconds, this.Clamp(value, 0, 3600), StringTable.Get(14305));
            }
        }

        public string CustomArgs
        {
            get
            {
                return this.customArgs;
            }
            set
            {
                SetField<string>(ref this.customArgs, value, StringTable.Get(14311));
            }
        }

        public bool EnableHotkeys
        {
            get
            {
                return this.enableHotkeys;
            }
            set
            {
                SetField<bool>(ref this.enableHotkeys, value, StringTable.Get(14317));
            }
        }

        public bool EnableBeta
        {
            get
            {
                return this.enableBeta;
            }
            set
            {
                SetField<bool>(ref this.enableBeta, value, StringTable.Get(14322));
            }
        }

        public void OpenLogFolder()
        {
            // Creates the folder, including any missing parent folders, before opening it, so that
            // the shell is given a path that exists.
            if (!Directory.Exists(this.LogFolder))
            {
                Directory.CreateDirectory(this.LogFolder);
            }
            // UseShellExecute is set explicitly so the shell opens the folder path with its
            // default handler rather than trying to run it as a program; its default value differs
            // between .NET Framework and .NET Core.
            Process.Start(new ProcessStartInfo(this.LogFolder)
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Writes each value back to the same member that LoadSettings reads it from. Numbers are
        /// clamped again, the folder and CustomArgs are trimmed, and each integer code is taken
        /// from its selected choice, with a fixed default when the selection is null.
        /// </summary>
        public void SaveSettings()
        {
            this.config.PoolTimeout.BoolValue = AutoStart;
            this.config.LogEnabled.BoolValue = this.StartMinimized;
            // Megabytes go back to bytes through ToBytes, so a BandwidthLimitMb of 10 is stored as
            // 10485760.
            this.config.Culture.LongValue = this.ToBytes(BandwidthLimitMb);
            this.config.Author.BoolValue = this.PlaySound;
            this.config.FileFormat.LongValue = this.ToBytes(DownloadLimitMb);
            this.config.Encoding.BoolValue = this.ShowSpeed;
            this.config.Title.BoolValue = this.NotifyOnFinish;
            // Null selections map to fixed defaults: 0 here, 4 for the schedule, 0 for the time
            // window, 2 for the log level and 1 for the source.
            this.config.Buffer = (this.SelectedPriority == null ? 0 : this.SelectedPriority.Value);
            // Trimming keeps null as null. The proxy strings are stored as entered and are not
            // trimmed.
            this.config.CacheSize.StringValue = this.DownloadFolder == null ? null : this.DownloadFolder.Trim();
            this.config.LogPath.BoolValue = AutoConnect;
            this.config.SessionEnabled.StringValue = this.ProxyPassword;
            this.config.SessionTimeout.StringValue = this.ProxyUser;
            this.config.CompressionLevel.BoolValue = UseProxy;
            // The setters have already clamped these values, so in normal use these second clamps
            // leave them unchanged.
            this.config.CacheEnabled.IntValue = this.Clamp(ListenPort, 1, 65535);
            this.config.Comment.BoolValue = this.UseCache;
            this.config.LogLevel.IntValue = this.Clamp(MaxConnections, 1, int.MaxValue);
            this.config.CompressionEnabled.StringValue = ProxyHost;
            this.config.MinThreads = (this.SelectedSchedule == null ? 4 : this.SelectedSchedule.Value);
            this.config.Prefix.BoolValue = this.EnableSync;
            this.config.MaxThreads = (this.SelectedTimeWindow == null ? 0 : this.SelectedTimeWindow.Value);
            this.config.EffectiveMinThreads = this.Clamp(ThreadCount, 1, this.MaxThreadLimit);
            this.config.EffectiveMaxThreads = this.Clamp(QueueDepth, 1, this.MaxThreadLimit);
            this.config.EffectiveFallbackThreads = this.Clamp(ChunkCount, 1, this.MaxThreadLimit);
            // These four values go to AppConfig.Instance rather than config. ThemeMode is assigned
            // before AppConfig.Instance.Save, and ThemeManager.ReapplyMode runs only after that
            // save.
            AppConfig.Instance.UpdateSection.BoolValue = this.PauseOnBattery;
            AppConfig.Instance.NetworkSection.BoolValue = this.PauseOnMetered;
            AppConfig.Instance.GeneralSection.BoolValue = this.VerifyChecksums;
            AppConfig.Instance.ThemeMode = (this.SelectedLogLevel == null ? 2 : this.SelectedLogLevel.Value);
            AppConfig.Instance.Save();
            ThemeManager.ReapplyMode();
            // The remaining values go back to config. This method makes no save call on config
            // itself.
            this.config.IdleTimeout.BoolValue = this.ShowTray;
            this.config.ProxyHost.BoolValue = this.CloseToTray;
            this.config.ProxyPort.IntValue = this.Clamp(MaxLogLines, 1, 3650);
            this.config.Pool = (this.SelectedSource == null ? 1 : this.SelectedSource.Value);
            this.config.Timeout.IntValue = this.Clamp(OpacityPercent, 0, 100);
            this.config.RetryCount.IntValue = this.Clamp(IdleSeconds, 0, 3600);
            this.config.RetryDelay.StringValue = this.CustomArgs == null ? null : this.CustomArgs.Trim();
            this.config.ShowNotifications.BoolValue = this.EnableHotkeys;
            this.config.Region.BoolValue = this.EnableBeta;
        }

        /// <summary>
        /// Mirror of SaveSettings. Each assignment goes through the public setter, so out-of-range
        /// stored numbers are clamped on load; for example, a stored port of 0 becomes 1. Each
        /// assignment can also raise change notifications while the constructor is still running.
        /// </summary>
        private void LoadSettings()
        {
            AutoStart = config.PoolTimeout.BoolValue;
            StartMinimized = this.config.LogEnabled.BoolValue;
            // ToMegabytes truncates, so 5242881 stored bytes load as 5. Any stored value below one
            // megabyte loads as 1, and the DownloadLimitMb setter then raises it to 5.
            DownloadLimitMb = ToMegabytes(this.config.FileFormat.LongValue);
            ShowSpeed = this.config.Encoding.BoolValue;
            BandwidthLimitMb = ToMegabytes(this.config.Culture.LongValue);
            this.NotifyOnFinish = this.config.Title.BoolValue;
            this.PlaySound = this.config.Author.BoolValue;
            // FindChoice returns the first entry when the stored code is not in the list, so an
            // unknown priority code loads as the entry with value 0.
            this.SelectedPriority = FindChoice<int>(this.PriorityChoices, this.config.Buffer);
            this.DownloadFolder = this.config.CacheSize.StringValue;
            AutoConnect = this.config.LogPath.BoolValue;
            this.ProxyPassword = this.config.SessionEnabled.StringValue;
            this.ProxyUser = this.config.SessionTimeout.StringValue;
            UseProxy = this.config.CompressionLevel.BoolValue;
            ListenPort = this.config.CacheEnabled.IntValue;
            this.UseCache = this.config.Comment.BoolValue;
            this.MaxConnections = this.config.LogLevel.IntValue;
            this.ProxyHost = this.config.CompressionEnabled.StringValue;
            this.SelectedSchedule = FindChoice<int>(this.ModeChoices, this.config.MinThreads);
            this.EnableSync = this.config.Prefix.BoolValue;
            this.SelectedTimeWindow = FindChoice<int>(this.TimeWindowChoices, this.config.MaxThreads);
            this.ThreadCount = this.config.EffectiveMinThreads;
            this.QueueDepth = this.config.EffectiveMaxThreads;
            this.ChunkCount = this.config.EffectiveFallbackThreads;
            this.PauseOnBattery = AppConfig.Instance.UpdateSection.BoolValue;
            this.PauseOnMetered = AppConfig.Instance.NetworkSection.BoolValue;
            this.VerifyChecksums = AppConfig.Instance.GeneralSection.BoolValue;
            this.SelectedLogLevel = FindChoice<int>(this.LogLevelChoices, AppConfig.Instance.ThemeMode);
            this.ShowTray = this.config.IdleTimeout.BoolValue;
            this.CloseToTray = this.config.ProxyHost.BoolValue;
            MaxLogLines = this.config.ProxyPort.IntValue;
            this.SelectedSource = FindChoice<int>(this.SourceChoices, this.config.Pool);
            this.OpacityPercent = this.config.Timeout.IntValue;
            this.IdleSeconds = this.config.RetryCount.IntValue;
            this.CustomArgs = this.config.RetryDelay.StringValue;
            this.EnableHotkeys = this.config.ShowNotifications.BoolValue;
            this.EnableBeta = this.config.Region.BoolValue;
        }

        /// <summary>
        /// Raises two notifications whose names come from the string table, then asks WPF to query
        /// every command again. RelayCommand forwards CanExecuteChanged to
        /// CommandManager.RequerySuggested, so its CanExecute predicates are evaluated again.
        /// </summary>
        private void RefreshCommands()
        {
            this.RaisePropertyChanged(StringTable.Get(13528));
            this.RaisePropertyChanged(StringTable.Get(13534));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private static int ToMegabytes(long bytes)
        {
            // Integer division truncates: 1572864 bytes (1.5 MB) gives 1. Zero or negative input
            // also gives the floor value of 1.
            return Math.Max(1, (int) (bytes / 1048576L));
        }

        private long ToBytes(int megabytes)
        {
            // Clamping first keeps the product at most 5120 * 1048576 = 5368709120. The long
            // literal makes the multiplication happen in 64 bits, so it cannot overflow int.
            return this.Clamp(megabytes, 1, 5120) * 1048576L;
        }

        private int Clamp(int value, int min, int max)
        {
            // If min were greater than max, min would win; for example, Clamp(5, 10, 3) gives 10.
            // Every caller in this class passes min no greater than max.
            return Math.Max(min, Math.Min(value, max));
        }

        private static OptionItem<T> FindChoice<T>(ObservableCollection<OptionItem<T>> items, T value)
        {
            // object.Equals compares the boxed values, so two ints match by value. When nothing
            // matches, the first entry is returned, and an empty list yields null.
            OptionItem<T> match = Enumerable.FirstOrDefault<OptionItem<T>>(items, (OptionItem<T> item) => object.Equals(item.Value, value));
            if (match == null)
            {
                match = Enumerable.FirstOrDefault<OptionItem<T>>(items);
            }
            return match;
        }
    }

    /// <summary>
    /// An immutable pairing of a stored code with its display label. ToString returns the label, so
    /// a control that shows items without a template displays the text rather than the type name.
    /// </summary>
    internal sealed class OptionItem<T>
    {
        private readonly T value;
        private readonly string label;

        public OptionItem(T value, string label)
        {
            this.value = value;
            this.label = label;
        }

        public T Value
        {
            get
            {
                return this.value;
            }
        }

        public string Label
        {
            get
            {
                return this.label;
            }
        }

        public override string ToString()
        {
            return Label;
        }
    }

    internal sealed class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// execute is required, and a null execute throws ArgumentNullException. canExecute is
        /// optional; leaving it null makes CanExecute always return true.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(StringTable.Get(19048));
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute.Invoke(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute.Invoke(parameter);
        }

        /// <summary>
        /// Subscriptions go straight to CommandManager.RequerySuggested, so this event fires
        /// whenever WPF queries commands again, including after RefreshCommands calls
        /// InvalidateRequerySuggested. The class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }

    /// <summary>
    /// A read-only display wrapper around a ConnectionInfo. Every property is computed from info on
    /// each read, so the texts follow whatever the wrapped object currently holds. info is stored
    /// without a null check, so a null info fails on the first property read.
    /// </summary>
    internal sealed class DownloadStatus
    {
        private readonly ConnectionInfo info;

        public DownloadStatus(ConnectionInfo info)
        {
            this.info = info;
        }

        public string FileName
        {
            get
            {
                // Falls back to info.Account when Extras.Name is null or empty.
                if (string.IsNullOrEmpty(this.info.Extras.Name))
                {
                    return this.info.Account;
                }
                return this.info.Extras.Name;
            }
        }

        public string SizeText
        {
            get
            {
                // Formats info.Capacity through ByteFormatter, passing false as the second
                // argument, the same call RateText makes for info.Available.
                return ByteFormatter.Format(this.info.Capacity, false);
            }
        }

        public string PercentText
        {
            get
            {
                // Inserts PercentComplete into a format string taken from the string table.
                return string.Format(StringTable.Get(19063), this.PercentComplete);
            }
        }

        public double PercentComplete
        {
            get
            {
                // Guards against division by zero: a Capacity of 0 or less reports 0.0. Otherwise,
                // Used 256 of Capacity 1024 gives 25.0. The result is not capped, so a Used value
                // above Capacity gives more than 100.
                if (this.info.Capacity <= 0L)
                {
                    return 0.0;
                }
                return (double) this.info.Used * 100.0 / (double) this.info.Capacity;
            }
        }

        public string StatusText
        {
            get
            {
                string text = DisplayLabels.GetRecoveryActionText(this.info.Extras.StatusCode);
                // The description is appended after a separator from the string table only when
                // Extras.Enabled is true and the description is non-empty. Otherwise only the text
                // for the status code is returned.
                if (this.info.Extras.Enabled && string.IsNullOrEmpty(this.info.Extras.Description) == false)
                {
                    return text + StringTable.Get(19380) + this.info.Extras.Description;
                }
                return text;
            }
        }

        public string RateText
        {
            get
            {
                // Formats info.Available with ByteFormatter and inserts it into a format string
                // from the string table through Strings.GetFormattedText.
                return Strings.GetFormattedText(StringTable.Get(19382), new object[]
                {
                    ByteFormatter.Format(this.info.Available, false)
                });
            }
        }
    }
}
