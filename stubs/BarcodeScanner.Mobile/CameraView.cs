// Stand-in for the BarcodeScanner.Mobile.Maui package (not served here). The camera is a device:
// the phone host plays it by reading a QR image and running OnDetectedCommand with the result.
using System.Windows.Input;

namespace BarcodeScanner.Mobile
{
    /// <summary>
    /// The camera preview; it runs OnDetectedCommand with what it sees, and TorchOn lights it.
    /// </summary>
    public class CameraView : View
    {
        public static readonly BindableProperty OnDetectedCommandProperty =
            BindableProperty.Create(nameof(OnDetectedCommand), typeof(ICommand), typeof(CameraView));

        public static readonly BindableProperty TorchOnProperty =
            BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);

        public ICommand? OnDetectedCommand
        {
            get => (ICommand?)GetValue(OnDetectedCommandProperty);
            set => SetValue(OnDetectedCommandProperty, value);
        }

        public bool TorchOn
        {
            get => (bool)GetValue(TorchOnProperty);
            set => SetValue(TorchOnProperty, value);
        }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; } = new();
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; } = string.Empty;
    }
}
