namespace IXVEVO.Phone.BEAM.Helpers;

/// <summary>
/// An image embedded in this assembly, named by its full resource name.
/// </summary>
[ContentProperty(nameof(Source))]
public class ImageResourceExtension : IMarkupExtension<ImageSource>
{
    public string Source { get; set; }

    public ImageSource ProvideValue(IServiceProvider serviceProvider)
    {
        return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
