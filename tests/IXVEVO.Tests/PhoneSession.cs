using System.Text.RegularExpressions;
using PhoneHost;
using QRCoder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Tests;

/// <summary>
/// The app started in the stand-in phone, driven by the host's own commands; dialogs are answered
/// from Answers, and what the phone prints (dialogs and toasts) collects in Output.
/// </summary>
public sealed class PhoneSession
{
    public PhoneSession(string? dataFolder = null)
    {
        DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("phone").FullName;
        Console.SetOut(Output);
        Phone = new PhoneHost.Phone(DataFolder, new Answers(AnswerLines), Output, PhoneHost.Phone.SettingsFromEnvironment());
    }

    public string DataFolder { get; }

    public StringWriter Output { get; } = new();

    public Queue<string> AnswerLines { get; } = new();

    public PhoneHost.Phone Phone { get; }

    public string Title => Phone.CurrentPage.Title;

    public string Screen => Phone.Screen();

    /// <summary>
    /// Output since the last call.
    /// </summary>
    public string TakeOutput()
    {
        string text = Output.ToString();
        Output.GetStringBuilder().Clear();
        return text;
    }

    public void Run(string command)
    {
        Phone.Screen();
        Assert.True(Phone.Run(command), command);
    }

    /// <summary>
    /// Taps the button, toolbar item or list item whose text starts with text.
    /// </summary>
    public void Tap(string text)
    {
        var match = Regex.Match(Phone.Screen(), $@"\[(\d+)\] [\[(]?{Regex.Escape(text)}");
        Assert.True(match.Success, $"no '{text}' on {Title}");
        Assert.True(Phone.Run($"tap {match.Groups[1].Value}"));
    }

    /// <summary>
    /// Shows a QR code holding text to the camera, or shares it with the app as an image.
    /// </summary>
    public void Show(string how, string text)
    {
        string file = Path.Combine(DataFolder, $"qr{Guid.NewGuid():N}.png");
        File.WriteAllBytes(file, new PngByteQRCode(new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.L)).GetGraphic(4));
        Run($"{how} {file}");
    }

    private sealed class Answers(Queue<string> lines) : TextReader
    {
        public override string? ReadLine() => lines.TryDequeue(out var line) ? line : null;
    }
}
