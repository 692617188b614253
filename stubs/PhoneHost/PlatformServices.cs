// Stand-in for the phone's platform services that MAUI's plain net10.0 build leaves
// unimplemented: secure storage and preferences (files in a data folder), connectivity, app
// info, version tracking, flashlight, device info and the UI thread's dispatcher.
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;

namespace PhoneHost;

/// <summary>
/// A string map kept in one JSON file, so values survive a restart.
/// </summary>
public class FileStore
{
    private readonly string path;

    public FileStore(string path)
    {
        this.path = path;
    }

    public Dictionary<string, string> Read() =>
        File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new() : new();

    public void Write(Dictionary<string, string> values)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
    }
}

public class HostSecureStorage(string folder) : ISecureStorage
{
    /// <summary>
    /// Values are kept unencrypted in a plain JSON file, unlike MAUI's SecureStorage on Android,
    /// which encrypts them with a key held in the Android Keystore.
    /// </summary>
    private readonly FileStore store = new(Path.Combine(folder, "securestorage.json"));

    public Task<string?> GetAsync(string key) => Task.FromResult(store.Read().GetValueOrDefault(key));

    public Task SetAsync(string key, string value)
    {
        var values = store.Read();
        values[key] = value;
        store.Write(values);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var values = store.Read();
        bool removed = values.Remove(key);
        store.Write(values);
        return removed;
    }

    public void RemoveAll() => store.Write(new());
}

public class HostPreferences(string folder) : IPreferences
{
    /// <summary>
    /// Each sharedName gets its own JSON file, where MAUI on Android uses SharedPreferences. Every
    /// value is stored as an invariant-culture string and turned back into T with
    /// Convert.ChangeType.
    /// </summary>
    private FileStore Store(string? sharedName) => new(Path.Combine(folder, $"preferences{(sharedName is null ? "" : "." + sharedName)}.json"));

    public bool ContainsKey(string key, string? sharedName = null) => Store(sharedName).Read().ContainsKey(key);

    public void Remove(string key, string? sharedName = null)
    {
        var values = Store(sharedName).Read();
        values.Remove(key);
        Store(sharedName).Write(values);
    }

    public void Clear(string? sharedName = null) => Store(sharedName).Write(new());

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        var values = Store(sharedName).Read();
        values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        Store(sharedName).Write(values);
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        Store(sharedName).Read().TryGetValue(key, out var value)
            ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
            : defaultValue;
}

/// <summary>
/// Online (Internet) unless the person at the phone says offline.
/// </summary>
public class HostConnectivity : IConnectivity
{
    private bool online = true;

    public bool Online
    {
        get => online;
        set
        {
            online = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles => online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

    public NetworkAccess NetworkAccess => online ? NetworkAccess.Internet : NetworkAccess.None;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
}

public class HostAppInfo : IAppInfo, IVersionTracking
{
    public string PackageName => "com.ixvevo.phone.beam";
    public string Name => "IXVEVO BEAM";
    public Version Version => typeof(IXVEVO.Phone.BEAM.App).Assembly.GetName().Version!;
    public string VersionString => Version.ToString(3);
    public string BuildString => Version.Revision.ToString();
    /// <summary>
    /// Does nothing here, unlike MAUI, which opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// Version tracking is fixed. Track records nothing, and every launch reports as not the first
    /// with no previous version, unlike MAUI, which keeps this history in preferences.
    /// </summary>
    public void Track() { }
    public bool IsFirstLaunchEver => false;
    public bool IsFirstLaunchForCurrentVersion => false;
    public bool IsFirstLaunchForCurrentBuild => false;
    public string CurrentVersion => VersionString;
    public string CurrentBuild => BuildString;
    public string? PreviousVersion => null;
    public string? PreviousBuild => null;
    public string FirstInstalledVersion => VersionString;
    public string FirstInstalledBuild => BuildString;
    public IReadOnlyList<string> VersionHistory => new[] { VersionString };
    public IReadOnlyList<string> BuildHistory => new[] { BuildString };
    public bool IsFirstLaunchForVersion(string version) => false;
    public bool IsFirstLaunchForBuild(string build) => false;
}

public class HostDevice : IFlashlight, IDeviceInfo
{
    /// <summary>
    /// The flashlight always reports itself supported, and turning it on or off does nothing, where
    /// MAUI switches the camera torch.
    /// </summary>
    public Task<bool> IsSupportedAsync() => Task.FromResult(true);
    public Task TurnOnAsync() => Task.CompletedTask;
    public Task TurnOffAsync() => Task.CompletedTask;

    public string Model => "Stand-in phone";
    public string Manufacturer => "IXVEVO";
    public string Name => "phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>
/// The UI thread: one thread (with a deep stack, as navigation runs synchronously here) runs every
/// callback posted to it, in order.
/// </summary>
public class HostSynchronizationContext : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new();
    private readonly Thread thread;
    private volatile bool running;
    private int delayed;
    private DateTime lastActivity = DateTime.UtcNow;

    public HostSynchronizationContext()
    {
        thread = new Thread(Pump, 256 * 1024 * 1024) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    private void Pump()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            running = true;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // On a phone the app would stop here; the stand-in reports it and goes on.
                Console.Error.WriteLine($"[unhandled] {ex}");
            }
            finally
            {
                lastActivity = DateTime.UtcNow;
                running = false;
            }
        }
    }

    public override void Post(SendOrPostCallback d, object? state) => queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => { d(state); return true; });

    /// <summary>
    /// Runs the function on the UI thread and waits for its result.
    /// </summary>
    public T Invoke<T>(Func<T> function)
    {
        if (!IsDispatchRequired)
        {
            return function();
        }

        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.Add(() =>
        {
            try
            {
                result.SetResult(function());
            }
            catch (Exception ex)
            {
                result.SetException(ex);
            }
        });
        return result.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits until nothing has run for quietTime and busy() is false, or until the time limit.
    /// </summary>
    public void WaitUntilIdle(Func<bool> busy, TimeSpan quietTime, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        while (DateTime.UtcNow < end)
        {
            Thread.Sleep(20);
            if (queue.Count == 0 && !running && delayed == 0 && DateTime.UtcNow - lastActivity > quietTime && !busy())
            {
                return;
            }
        }
    }

    public bool IsDispatchRequired => Environment.CurrentManagedThreadId != thread.ManagedThreadId;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref delayed);
        Task.Delay(delay).ContinueWith(_ =>
        {
            Dispatch(action);
            Interlocked.Decrement(ref delayed);
        });
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The stand-in phone has no timers.");

    /// <summary>
    /// Returns this dispatcher on any thread, where MAUI returns null on a thread that has no
    /// dispatcher.
    /// </summary>
    public IDispatcher? GetForCurrentThread() => this;
}

/// <summary>
/// Named font sizes (Small, Medium, Title...) in points.
/// </summary>
public class HostFontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 12,
        NamedSize.Medium => 16,
        NamedSize.Large => 20,
        NamedSize.Title => 24,
        _ => 14,
    };
}
