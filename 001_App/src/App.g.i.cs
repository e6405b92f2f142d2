namespace App {
    
    
    /// <summary>
    /// App
    /// </summary>
    internal sealed class ShellApplication : System.Windows.Application {
        private bool contentLoaded;
        public ShellApplication() {
            ErrorReporter.Instance.Register();
        }
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            try {
                ProcessRestarter.WaitForParentExit(e.Args);
                if (!CommandLineHandler.HandleArguments(e.Args)) {
                    Shutdown();
                    return;
                }
                if (!SingleInstance.TryAcquireInstance()) {
                    SingleInstance.BroadcastActivation();
                    Shutdown();
                    return;
                }
                Localization.ApplyCulture();
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
                ThemeManager.ReapplyMode();
                base.OnStartup(e);
            } catch (System.Exception ex) {
                ErrorReporter.Instance.Report(ex);
                Shutdown();
            }
        }
        
        protected override void OnExit(System.Windows.ExitEventArgs e) {
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
            base.OnExit(e);
            SingleInstance.ReleaseInstance();
        }
        
        private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e) {
            if ((Microsoft.Win32.UserPreferenceCategory.Color != e.Category)
                && (Microsoft.Win32.UserPreferenceCategory.General != e.Category)
                && (Microsoft.Win32.UserPreferenceCategory.VisualStyle != e.Category)) {
                return;
            }
            if (ThemeManager.IsActive) {
                this.Dispatcher.BeginInvoke(new System.Action(ThemeManager.ApplyStoredTheme));
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            this.StartupUri = new System.Uri("wnd_mnu.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/tntdrive_wpf;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            ShellApplication app = new ShellApplication();
            app.InitializeComponent();
            app.Run();
        }
    }
}
