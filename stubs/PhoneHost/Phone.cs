// Stand-in phone: starts the app through MauiProgram.CreateMauiApp as a phone would, prints its
// screen, and plays touch, the camera, the share sheet and the network for the person at it.
using BarcodeScanner.Mobile;
using IXVEVO.Phone.BEAM;
using IXVEVO.Phone.BEAM.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using StbImageSharp;
using ZXing;
using ZXing.Common;

namespace PhoneHost;

public class Phone
{
    private readonly TextReader input;
    private readonly TextWriter output;
    private readonly HostSynchronizationContext uiThread = new();
    private readonly List<object> numbered = new();

    /// <summary>
    /// Starts the app; secure storage and preferences live in dataFolder, dialogs are printed to
    /// output and answered from input, and settings are handed to the app's configuration.
    /// </summary>
    public Phone(string dataFolder, TextReader input, TextWriter output, IDictionary<string, string?> settings)
    {
        this.input = input;
        this.output = output;
        DispatcherProvider.SetCurrent(uiThread);
        DependencyService.Register<IFontNamedSizeService, HostFontSizes>();
        (App, Shell) = uiThread.Invoke(() => Start(dataFolder, settings));
        WaitUntilIdle();
    }

    private (MauiApp, Shell) Start(string dataFolder, IDictionary<string, string?> settings)
    {
        var app = MauiProgram.CreateMauiApp(builder =>
        {
            builder.Configuration.AddInMemoryCollection(settings);
            var appInfo = new HostAppInfo();
            var device = new HostDevice();
            builder.Services.AddSingleton<ISecureStorage>(new HostSecureStorage(dataFolder));
            builder.Services.AddSingleton<IPreferences>(new HostPreferences(dataFolder));
            builder.Services.AddSingleton<IConnectivity>(Connectivity);
            builder.Services.AddSingleton<IAppInfo>(appInfo);
            builder.Services.AddSingleton<IVersionTracking>(appInfo);
            builder.Services.AddSingleton<IFlashlight>(device);
            builder.Services.AddSingleton<IDeviceInfo>(device);
            // Alert and ActionSheet print the dialog and read the answer synchronously from input,
            // so the task they return is already complete. On a device, the dialog's task
            // completes only when the person taps an option.
            builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => Alert);
            builder.Services.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (_, _) => ActionSheet);
        });

        var context = new MauiContext(app.Services);
        var window = (Window)((IApplication)app.Services.GetRequiredService<IApplication>()).CreateWindow(new ActivationState(context));
        // These handlers create a bare object as the platform element, unlike MAUI's Android
        // handlers, which create native views. Nothing is drawn, and Render reads the screen from
        // the element tree instead.
        window.Handler = new HostWindowHandler(context);
        var shell = (Shell)window.Page!;
        shell.Handler = new HostViewHandler(context);
        shell.DescendantAdded += (_, e) => { if (e.Element is VisualElement element) element.IsPlatformEnabled = true; };
        shell.IsPlatformEnabled = true;
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        return (app, shell);
    }

    /// <summary>
    /// The app's settings from the environment: BEAM_AzureAD__Authority is AzureAD:Authority.
    /// </summary>
    public static Dictionary<string, string?> SettingsFromEnvironment() =>
        Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>()
            .Where(e => ((string)e.Key).StartsWith("BEAM_"))
            .ToDictionary(e => ((string)e.Key)["BEAM_".Length..].Replace("__", ":"), e => (string?)e.Value);

    public MauiApp App { get; }

    public Shell Shell { get; }

    public HostConnectivity Connectivity { get; } = new();

    public Page CurrentPage => Shell.CurrentPage;

    /// <summary>
    /// Runs one command (tap N, type N text, back, share FILE, camera FILE, offline, online) and
    /// waits until the app is idle; false for quit.
    /// </summary>
    public bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : string.Empty;
        string argument = string.Join(' ', words.Skip(1));
        Action? action = command switch
        {
            "tap" => () => Tap(numbered[int.Parse(words[1]) - 1]),
            "type" => () => ((Entry)numbered[int.Parse(words[1]) - 1]).Text = words.Length > 2 ? words[2] : string.Empty,
            "back" => () => Shell.SendBackButtonPressed(),
            "share" => () => Microsoft.Maui.Controls.Application.Current!.SendOnAppLinkRequestReceived(new Uri(Path.GetFullPath(argument))),
            "camera" => () => Camera(argument),
            "offline" => () => Connectivity.Online = false,
            "online" => () => Connectivity.Online = true,
            _ => null,
        };
        if (action is null)
        {
            output.WriteLine(command == "quit" ? "Bye." : $"Unknown command: {line}");
            return command != "quit";
        }

        uiThread.Dispatch(() =>
        {
            try
            {
                action();
            }
            catch (Exception ex) when (ex is ArgumentException or IndexOutOfRangeException or System.FormatException or InvalidCastException or IOException or InvalidOperationException)
            {
                output.WriteLine($"Cannot {line}: {ex.Message}");
            }
        });
        WaitUntilIdle();
        return true;
    }

    /// <summary>
    /// The current page: title, then its visible texts, entries, buttons, toolbar items and list
    /// items, the ones that can be touched numbered.
    /// </summary>
    public string Screen() => uiThread.Invoke(Render);

    private string Render()
    {
        numbered.Clear();
        var screen = new System.Text.StringBuilder($"== {CurrentPage.Title} ==\n");
        foreach (var item in CurrentPage.ToolbarItems)
        {
            numbered.Add(item);
            screen.AppendLine($"[{numbered.Count}] ({item.Text})");
        }

        Describe(CurrentPage, screen);
        return screen.ToString();
    }

    private void Describe(Element element, System.Text.StringBuilder screen)
    {
        if (element is VisualElement { IsVisible: false })
        {
            return;
        }

        switch (element)
        {
            case Label label when !string.IsNullOrEmpty(label.Text):
                screen.AppendLine($"{label.Text}");
                break;
            case Entry entry:
                numbered.Add(entry);
                string text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                screen.AppendLine($"[{numbered.Count}] <{entry.Placeholder}> {text}");
                break;
            case Button button:
                numbered.Add(button);
                screen.AppendLine($"[{numbered.Count}] [{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}");
                break;
            case CameraView:
                screen.AppendLine($"(camera)");
                break;
            case ItemsView { ItemsSource: not null, ItemTemplate: not null } list:
                foreach (object item in list.ItemsSource)
                {
                    var view = (View)list.ItemTemplate.CreateContent();
                    view.Parent = list;
                    view.BindingContext = item;
                    numbered.Add(view);
                    var itemScreen = new System.Text.StringBuilder();
                    Describe(view, itemScreen);
                    screen.AppendLine($"[{numbered.Count}] {itemScreen.ToString().Trim().Replace("\n", " | ")}");
                }
                return;
        }

        if (element is IVisualTreeElement tree)
        {
            foreach (var child in tree.GetVisualChildren().OfType<Element>())
            {
                Describe(child, screen);
            }
        }
    }

    private static void Tap(object target)
    {
        switch (target)
        {
            case Button { IsEnabled: true } button:
                button.SendClicked();
                break;
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
            case View view:
                var tap = view.GetVisualTreeDescendants().OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault();
                tap?.Command?.Execute(tap.CommandParameter);
                break;
        }
    }

    /// <summary>
    /// The camera sees the image: a QR code in it is read as the scanning library would, and the
    /// camera view's detected-command runs with its text.
    /// </summary>
    private void Camera(string file)
    {
        var camera = CurrentPage.GetVisualTreeDescendants().OfType<CameraView>().FirstOrDefault();
        if (camera is null)
        {
            output.WriteLine("(no camera on this page)");
            return;
        }

        // The camera reads one still image from a file and decodes it with ZXing, where the
        // scanning package decodes live camera frames.
        var image = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
        var source = new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
        // A photo needs the search for the code; a generated image, which that search now and then
        // misses, reads whole.
        var result = new[] { DecodeHintType.TRY_HARDER, DecodeHintType.PURE_BARCODE }
            .Select(hint => new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)),
                new Dictionary<DecodeHintType, object> { { hint, true }, { DecodeHintType.POSSIBLE_FORMATS, new List<BarcodeFormat> { BarcodeFormat.QR_CODE } } }))
            .FirstOrDefault(r => r is not null);
        if (result is null)
        {
            output.WriteLine("(the camera sees no QR code)");
            return;
        }

        camera.OnDetectedCommand?.Execute(new OnDetectedEventArg { BarcodeResults = { new BarcodeResult { DisplayValue = result.Text } } });
    }

    private Task<bool> Alert(Page page, AlertArguments alert)
    {
        // An alert with no accept button is printed and returns false at once without reading
        // input, where a device dialog waits until it is dismissed.
        if (alert.Accept is null)
        {
            output.WriteLine($"[alert] {alert.Title}: {alert.Message} [{alert.Cancel}]");
            return Task.FromResult(false);
        }

        string answer = Ask($"[alert] {alert.Title}: {alert.Message} [1: {alert.Accept}] [2: {alert.Cancel}]", alert.Accept, alert.Cancel);
        return Task.FromResult(answer == alert.Accept);
    }

    private Task<string> ActionSheet(Page page, ActionSheetArguments sheet)
    {
        var options = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(o => o is not null).ToArray();
        string choices = string.Join(" ", options.Select((o, i) => $"[{i + 1}: {o}]"));
        return Task.FromResult(Ask($"[choose] {sheet.Title} {choices}", options));
    }

    /// <summary>
    /// Reads the answer to a dialog: an option's number or its text; no answer picks the last.
    /// </summary>
    private string Ask(string question, params string[] options)
    {
        output.WriteLine(question);
        string answer = input.ReadLine()?.Trim() ?? string.Empty;
        output.WriteLine($"> {answer}");
        // An empty or unmatched answer falls back to the last option. For example, with buttons A
        // and B and a Cancel, an empty answer picks Cancel.
        return int.TryParse(answer, out int index) && index >= 1 && index <= options.Length
            ? options[index - 1]
            : options.FirstOrDefault(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase)) ?? options[^1];
    }

    private void WaitUntilIdle()
    {
        uiThread.WaitUntilIdle(() => CurrentPage?.BindingContext is ViewModelBase { IsBusy: true }, TimeSpan.FromMilliseconds(250), TimeSpan.FromSeconds(120));
    }

    /// <summary>
    /// Handlers with no native view: the window and the Shell need one to have a context.
    /// </summary>
    private sealed class HostWindowHandler : ElementHandler<IWindow, object>
    {
        public HostWindowHandler(IMauiContext context) : base(ElementHandler.ElementMapper)
        {
            SetMauiContext(context);
        }

        protected override object CreatePlatformElement() => new();
    }

    private sealed class HostViewHandler : ViewHandler<IView, object>
    {
        public HostViewHandler(IMauiContext context) : base(ViewHandler.ViewMapper)
        {
            SetMauiContext(context);
        }

        protected override object CreatePlatformView() => new();
    }
}
