/*
 * A XAML markup extension that replaces its key with localized text through Strings.GetText when
 * the markup is loaded. The returned plain string does not change if the language changes later.
 */
using System;
using System.Windows.Markup;
using tntdrive_ui_wpf;

namespace App
{
  [MarkupExtensionReturnType(typeof (string))]
  internal sealed class LocalizeExtension : MarkupExtension
  {
    private readonly string key;

    public LocalizeExtension(string key)
    {
      this.key = key;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return Strings.GetText(this.key);
    }
  }
}
