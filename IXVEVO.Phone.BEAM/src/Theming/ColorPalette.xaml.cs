/*
 * Code-behind for a XAML resource dictionary that loads its markup when constructed.
 */
namespace IXVEVO.Phone.BEAM.Theming;

public partial class ColorPalette : ResourceDictionary
{
    public ColorPalette()
    {
        // Fills this dictionary with the resources declared in the XAML.
        InitializeComponent();
    }
}
