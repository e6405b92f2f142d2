/*
 * Holds the app's language state. It reads the stored language code from AppConfig and matches it
 * against SupportedLanguages. ApplyCulture turns that code into a UI culture and a formatting
 * culture and applies them to threads and WPF. GetPluralSuffix picks a resource-key suffix by
 * grammatical number. When the pseudo-locale code is active, PseudoLocalize accents the vowels of
 * text that Strings returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using tntdrive_ui_wpf;
namespace App
{
  internal static class Localization
  {
    /// <summary>
    /// Only ApplyCulture sets this flag, so PseudoLocalize leaves text unchanged until ApplyCulture
    /// has run with that code.
    /// </summary>
    private static bool isPseudoLocale;
    /// <summary>
    /// The culture in use before ApplyCulture runs. Strings.GetText reads it on every lookup.
    /// </summary>
    private static CultureInfo uiCulture = CultureInfo.GetCultureInfo(StringTable.cak(14397));

    public static CultureInfo Culture => Localization.uiCulture;

    /// <summary>
    /// The value is read from settings on each access. A stored value that is unsupported or null
    /// becomes "", which stands for the system default.
    /// </summary>
    public static string CurrentLanguageCode => Localization.NormalizeLanguage(AppConfig.Instance.LanguageSection.StringValue);

    public static bool IsPseudoLocalized
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Setting both the default and the current-thread cultures covers this thread and threads
    /// created later. The LanguageProperty override makes WPF format bound values with the format
    /// culture. WPF allows only one metadata override per type, so a second call in the same
    /// process throws at OverrideMetadata.
    /// </summary>
    public static void ApplyCulture()
    {
      string code = Localization.CurrentLanguageCode;
      Localization.isPseudoLocale = StringTable.cak(20183) == code;
      Localization.uiCulture = Localization.GetUiCulture(code);
      CultureInfo cultureInfo = Localization.GetFormatCulture(code);
      CultureInfo.DefaultThreadCurrentUICulture = Localization.uiCulture;
      Thread.CurrentThread.CurrentUICulture = Localization.uiCulture;
      CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
      Thread.CurrentThread.CurrentCulture = cultureInfo;
      FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag)));
    }

    public static bool TrySetLanguage(string language)
    {
      // The code is normalized before comparing, so an unsupported code becomes "" and returns
      // false when the language is already the default. On a change the value is saved at once,
      // but the cultures stay as they are until ApplyCulture runs again.
      string str = Localization.NormalizeLanguage(language);
      if (str == Localization.CurrentLanguageCode)
        return false;
      AppConfig.Instance.LanguageSection.StringValue = str;
      AppConfig.Instance.Save();
      return true;
    }

    public static bool IsCurrentLanguage(string language)
    {
      return Localization.NormalizeLanguage(language) == Localization.CurrentLanguageCode;
    }

    public static string GetPluralSuffix(long count)
    {
      // Math.Abs throws OverflowException for long.MinValue.
      long number = Math.Abs(count);
      // For these two languages the same suffix is returned for every count.
      if (StringTable.cak(20202) == Localization.uiCulture.TwoLetterISOLanguageName || StringTable.cak(20214) == Localization.uiCulture.TwoLetterISOLanguageName)
        return StringTable.cak(20219);
      if (StringTable.cak(20096) == Localization.uiCulture.TwoLetterISOLanguageName)
      {
        // Three-form rule. For example, 21 has last digit 1 and last two digits 21, so it gets the
        // first suffix. 11 gets the last suffix. 22 gets the middle one, while 12 (last two digits
        // in 12 to 14) and 5 get the last.
        long lastDigit = number % 10L;
        long lastTwoDigits = number % 100L;
        if (lastDigit == 1L && lastTwoDigits != 11L)
          return StringTable.cak(20101);
        if (lastDigit >= 2L && lastDigit <= 4L)
        {
          if (lastTwoDigits < 12L || lastTwoDigits > 14L)
            return StringTable.cak(20104);
        }
        return StringTable.cak(20111);
      }
      // Here 0 and 1 both take the singular suffix. The second test compares the full culture
      // name, not the two-letter code.
      if (number <= 1L && (StringTable.cak(20117) == Localization.uiCulture.TwoLetterISOLanguageName || StringTable.cak(20118) == Localization.uiCulture.Name))
        return StringTable.cak(20101);
      // For all other cultures only exactly 1 is singular, so 0 takes the plural suffix.
      return number != 1L ? StringTable.cak(20219) : StringTable.cak(20101);
    }

    /// <summary>
    /// Text is wrapped in start and end markers and vowels are replaced. Characters from '{'
    /// through the next '}' are copied unchanged, so format items such as {0} still work with
    /// string.Format. For example, "Hi {0}" keeps "H", accents "i" and copies "{0}". The first '}'
    /// ends the placeholder even when braces are nested.
    /// </summary>
    public static string PseudoLocalize(string text)
    {
      if (!Localization.isPseudoLocale || string.IsNullOrEmpty(text))
        return text;
      // Capacity is twice the input length, leaving room for replacements longer than one
      // character.
      StringBuilder builder = new StringBuilder(text.Length * 2);
      bool inPlaceholder = false;
      builder.Append(StringTable.cak(20145));
      int index = 0;
      while (index < text.Length)
      {
        char ch = text[index];
        if ('{' == ch)
          inPlaceholder = true;
        if (inPlaceholder)
          builder.Append(ch);
        else
          Localization.AppendAccented(builder, ch);
        if ('}' == ch)
          inPlaceholder = false;
        ++index;
      }
      builder.Append(StringTable.cak(20148));
      return builder.ToString();
    }

    private static CultureInfo GetUiCulture(string code)
    {
      // "" keeps the thread's current UI culture, which ApplyCulture then writes back unchanged.
      // One specific code maps to a different culture name.
      if ("" == code)
        return CultureInfo.CurrentUICulture;
      return StringTable.cak(20425) == code ? CultureInfo.GetCultureInfo(StringTable.cak(12692)) : CultureInfo.GetCultureInfo(code);
    }

    private static CultureInfo GetFormatCulture(string code)
    {
      if ("" == code)
        return CultureInfo.CurrentCulture;
      // CreateSpecificCulture turns a neutral code into a specific culture, which has full number
      // and date formats.
      return StringTable.cak(12697) == code ? CultureInfo.GetCultureInfo(StringTable.cak(12651)) : CultureInfo.CreateSpecificCulture(code);
    }

    private static string NormalizeLanguage(string code)
    {
      if (Localization.IsPseudoLocalized && string.Equals(StringTable.cak(14291), code, StringComparison.OrdinalIgnoreCase))
        return StringTable.cak(14291);
      // The match ignores case and returns the list's own spelling. A null code matches nothing,
      // not even the "" entry, so ?? turns it into "".
      return Localization.SupportedLanguages.FirstOrDefault(language => string.Equals(language, code, StringComparison.OrdinalIgnoreCase)) ?? "";
    }

    private static void AppendAccented(StringBuilder builder, char ch)
    {
      // The split at 85 ('U') sends uppercase vowels to the first switch and lowercase vowels to
      // the second. Any other character, including digits and punctuation, falls through
      // unchanged.
      if (ch <= 85)
      {
        switch (ch)
        {
          case 'A':
            builder.Append(StringTable.cak(15125));
            return;
          case 'E':
            builder.Append(StringTable.cak(15162));
            return;
          case 'I':
            builder.Append(StringTable.cak(14528));
            return;
          case 'O':
            builder.Append(StringTable.cak(14476));
            return;
          case 'U':
            builder.Append(StringTable.cak(14482));
            return;
        }
      }
      else
      {
        switch (ch)
        {
          case 'a':
            builder.Append(StringTable.cak(15120));
            return;
          case 'e':
            builder.Append(StringTable.cak(15161));
            return;
          case 'i':
            builder.Append(StringTable.cak(15167));
            return;
          case 'o':
            builder.Append(StringTable.cak(14569));
            return;
          case 'u':
            builder.Append(StringTable.cak(14481));
            return;
        }
      }
      builder.Append(ch);
    }

    public static string[] SupportedLanguages
    {
      get
      {
        // A new array is built on every read, so a caller can change its copy without affecting
        // others. The first entry "" stands for the system default.
        return new string[10]
        {
          "",
          StringTable.cak(14355),
          StringTable.cak(14356),
          StringTable.cak(14361),
          StringTable.cak(14362),
          StringTable.cak(14367),
          StringTable.cak(14368),
          StringTable.cak(14373),
          StringTable.cak(14379),
          StringTable.cak(14380)
        };
      }
    }
  }
}
