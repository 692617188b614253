namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// The app's text entry; the pages pass it to the commands that hide the keyboard.
/// </summary>
public class BorderlessEntry : Entry
{
}
