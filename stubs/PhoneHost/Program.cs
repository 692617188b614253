// Stand-in phone (the README's start command): runs the app and reads one command a line.
using PhoneHost;

string dataFolder = Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Environment.CurrentDirectory, ".phone-data");

if (Environment.GetEnvironmentVariable("PHONE_LOG") is not null)
{
    // The app's log (Serilog) on standard error.
    Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Sink(new ErrorSink()).CreateLogger();
}

var phone = new Phone(dataFolder, Console.In, Console.Out, Phone.SettingsFromEnvironment());
Console.WriteLine("Commands: tap N, type N text, back, share FILE, camera FILE, offline, online, quit");
do
{
    Console.Write(phone.Screen());
    Console.Write("> ");
}
while (Console.ReadLine() is string line && (string.IsNullOrWhiteSpace(line) || phone.Run(line)));

class ErrorSink : Serilog.Core.ILogEventSink
{
    public void Emit(Serilog.Events.LogEvent logEvent) => Console.Error.WriteLine($"[log] {logEvent.RenderMessage()} {logEvent.Exception}");
}
