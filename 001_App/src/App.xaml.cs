namespace App {
    
    
    /// <summary>
    /// App
    /// </summary>
    internal sealed partial class ShellApplication : System.Windows.Application {
        public ShellApplication() {
            // Registering in the constructor means failures anywhere in OnStartup are reported.
            ErrorReporter.Instance.Register();
        }
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            try {
                ProcessRestarter.WaitForParentExit(e.Args);
                // True means the arguments were fully handled. The app then exits without showing
                // UI and without taking the instance.
                if (CommandLineHandler.HandleArguments(e.Args)) {
                    Shutdown();
                    return;
                }
                // A second instance only signals the running one and then exits.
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
            // SystemEvents is static and keeps its handlers, so the handler is detached here.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);
            base.OnExit(e);
            // The instance is held until the base exit handling has finished.
            SingleInstance.ReleaseInstance();
        }
        
        private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e) {
            if ((Microsoft.Win32.UserPreferenceCategory.Color != e.Category)
                && (Microsoft.Win32.UserPreferenceCategory.General != e.Category)
                && (Microsoft.Win32.UserPreferenceCategory.VisualStyle != e.Category)) {
                return;
            }
            if (ThemeManager.IsActive) {
                // The event can arrive off the UI thread, so the theme is applied through the
                // dispatcher.
                this.Dispatcher.BeginInvoke(new System.Action(ThemeManager.ApplyStoredTheme));
            }
        }
    }
}
