// Stand-in for the CommunityToolkit.Maui package (not served here): toasts, keyboard hiding,
// ToObservableCollection and InvertedBoolConverter, as far as the phone app calls them.
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    /// <summary>
    /// A short message over the screen; here it is written to the host's screen (the console).
    /// </summary>
    public class Toast : IToast
    {
        private Toast(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
        {
            return new Toast(message);
        }

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        /// <summary>
        /// The stand-in phone has no soft keyboard, so there is none to hide.
        /// </summary>
        public static Task<bool> HideKeyboardAsync(this InputView targetView, CancellationToken token)
        {
            return Task.FromResult(false);
        }
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is bool flag ? !flag : value;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
