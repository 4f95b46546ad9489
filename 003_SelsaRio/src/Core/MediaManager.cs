using RestaurantApp.Model;

namespace SelsaRio.Core;

/// <summary>
/// Images of the restaurant's server: a relative path is a file of its media store.
/// </summary>
public class AndroidMediaManager
{
    public enum ImageSize
    {
        /// <summary>The store's smaller copy, for lists and cards.</summary>
        Reduced,
    }

    public static ImageSource GetImageSource(string path, ImageSize size)
    {
        var url = MediaManager.GetCompleteUrl(path, size);
        return url == null ? null : ImageSource.FromUri(new Uri(url));
    }

    public static ImageSource GetImageSource(SectionProductFamilyObject family, ImageSize size)
        => GetImageSource(family?.Products?.FirstOrDefault(), 0, size);

    public static ImageSource GetImageSource(SectionProductObject product, int imageIndex = 0, ImageSize size = ImageSize.Reduced)
        => GetImageSource(product?.images?.ElementAtOrDefault(imageIndex)?.ProductImagePath, size);
}

public class MediaManager
{
    public const string MediaStoreUrl = "https://media.selsario.pt/";

    /// <summary>The address of a server image, or null for no path.</summary>
    public static string GetCompleteUrl(string path, AndroidMediaManager.ImageSize size = AndroidMediaManager.ImageSize.Reduced)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        var url = Uri.IsWellFormedUriString(path, UriKind.Absolute) ? path : MediaStoreUrl + path.TrimStart('/');
        return size == AndroidMediaManager.ImageSize.Reduced ? url + "?size=reduced" : url;
    }

    public static string GetCompleteUrl(SectionProductObject product)
        => GetCompleteUrl(product?.images?.FirstOrDefault()?.ProductImagePath);
}
