using System.Globalization;
using IXVEVO.Phone.BEAM.Resources.AppStrings;

namespace IXVEVO.Phone.BEAM.i18n;

/// <summary>
/// Gives the app string named by Text in the current UI culture.
/// </summary>
[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension<string>
{
    public string Text { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider)
    {
        return Strings.ResourceManager.GetString(Text, CultureInfo.CurrentUICulture) ?? Text;
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
