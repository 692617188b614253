/*
 * Toast notifications in long and short display variants.
 */
namespace IXVEVO.Phone.BEAM.Interfaces;

public interface IToastMessage
{
    void LongAlert(string message);

    void ShortAlert(string message);
}
