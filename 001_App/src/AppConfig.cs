/*
 * A single lazily created settings store for the app that exposes its setting sections as public
 * fields. ThemeMode reads and writes the integer value of ConcurrencySection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using tntdrive_ui_wpf;
namespace App
{
  internal sealed class AppConfig : SettingsStore
  {
    /// <summary>
    /// Lazy&lt;T&gt; builds the instance on the first read of Instance, and its default thread-safe
    /// mode means concurrent first reads share one object.
    /// </summary>
    private static readonly Lazy<AppConfig> lazyInstance = new Lazy<AppConfig>(() => new AppConfig());
    public SettingItem GeneralSection;
    public SettingItem LoggingSection;
    public SettingItem UpdateSection;
    public SettingItem NetworkSection;
    public SettingItem ThemeSection;
    public SettingItem LanguageSection;
    public SettingItem ConcurrencySection;
    public static AppConfig Instance => AppConfig.lazyInstance.Value;

    /// <summary>
    /// The private constructor leaves Instance as the only way to get the store. It passes 0 and a
    /// name made from two table strings, with the first lowercased, to the base store.
    /// </summary>
    private AppConfig()
      : base(0, string.Concat(StringTable.cak(20130).ToLower(), StringTable.cak(20141)))
    {
    }

    public int ThemeMode
    {
      get => this.ConcurrencySection.IntValue;
      set => this.ConcurrencySection.IntValue = value;
    }
  }
}
