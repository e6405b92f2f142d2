/*
 * Presents one header setting to the user interface. Reads pass straight through to the wrapped
 * setting, and an Enabled write updates it in place and raises a change notification. Name and
 * description fall back to localized text when blank or equal to a table entry. Initialize lets
 * one view model be reused for another setting.
 */
using tntdrive_ui_wpf;

namespace App
{
    internal sealed class HeaderItemViewModel : NotifyBase
    {
        /// <summary>
        /// Replaced by Initialize, and every property reads through this field, so none of them
        /// holds a stale value.
        /// </summary>
        private HeaderSetting setting;

        public HeaderItemViewModel(HeaderSetting headerSetting)
        {
            this.setting = headerSetting;
        }

        /// <summary>
        /// Wraps another setting in place of the current one; every property may have changed.
        /// </summary>
        public void Initialize(HeaderSetting headerSetting)
        {
            this.setting = headerSetting;
            this.RaisePropertyChanged(null);
        }

        public HeaderSetting Item
        {
            get
            {
                return this.setting;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.setting.Enabled;
            }
            set
            {
                // Returning on an equal value keeps a write that changes nothing from raising a
                // notification.
                if (this.setting.Enabled == value)
                {
                    return;
                }
                this.setting.Enabled = value;
                this.RaisePropertyChanged(StringTable.cak(22213));
            }
        }

        public string DisplayName
        {
            get
            {
                // An empty name, or one equal to the table entry, shows the localized fallback
                // text instead.
                if (!string.IsNullOrEmpty(this.setting.Name))
                {
                    if (StringTable.cak(22225) != this.setting.Name)
                    {
                        return this.setting.Name;
                    }
                }
                return Strings.GetText(StringTable.cak(22237));
            }
        }

        public string DisplayDescription
        {
            get
            {
                // Same fallback rule as DisplayName, with its own table entry and fallback text.
                if (!string.IsNullOrEmpty(this.setting.Description))
                {
                    if (StringTable.cak(22144) != this.setting.Description)
                    {
                        return this.setting.Description;
                    }
                }
                return Strings.GetText(StringTable.cak(21676));
            }
        }

        public string HeaderKey
        {
            get
            {
                return this.setting.Header.Key;
            }
        }

        public string HeaderValue
        {
            get
            {
                return this.setting.Header.Value;
            }
        }
    }
}
