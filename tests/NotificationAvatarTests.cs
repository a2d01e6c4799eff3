/*
 * Tests the notification avatar builder by feeding it base64 PNG photos wrapped in JSON and
 * reading back the PNG file it writes. The checks cover the round crop, the provider badge,
 * falling back to a plain background for unusable photos, reusing the file for identical input,
 * and deleting cached files.
 */
using System.Drawing.Imaging;
using System.Text.Json;

namespace TalkHubDesktop.Tests;

public class NotificationAvatarTests
{
    /// <summary>
    /// Expected fill colour when no usable photo is given.
    /// </summary>
    private static readonly int Background = Color.FromArgb(48, 99, 165).ToArgb();

    private static string Photo(int size, Color color)
    {
        using var bitmap = new Bitmap(size, size);
        using (var graphics = Graphics.FromImage(bitmap))
            graphics.Clear(color);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Png);
        return Convert.ToBase64String(stream.ToArray());
    }

    private static JsonElement Data(string avatar) => JsonDocument.Parse(JsonSerializer.Serialize(new { avatar })).RootElement;

    /// <summary>
    /// Loading through a MemoryStream avoids the file lock GDI+ keeps on a bitmap opened from a
    /// path.
    /// </summary>
    private static Bitmap Create(string sender, string provider, string avatar) =>
        new(new MemoryStream(File.ReadAllBytes(NotificationAvatar.Create(sender, provider, Data(avatar))!.LocalPath)));

    [Fact]
    public void PhotoBecomesRoundPngWithProviderBadge()
    {
        using var avatar = Create("ann lee", "telegram", Photo(96, Color.Red));
        using var badge = new Bitmap(Path.Combine(AppContext.BaseDirectory, "notification-icons", "telegram.png"));
        Assert.Equal(ImageFormat.Png.Guid, avatar.RawFormat.Guid);
        Assert.Equal(new Size(192, 192), avatar.Size);
        // The centre pixel lies inside the round photo, while the corner pixel lies outside it and
        // stays transparent.
        Assert.Equal(Color.Red.ToArgb(), avatar.GetPixel(92, 92).ToArgb());
        Assert.Equal(0, avatar.GetPixel(2, 2).A);
        Assert.Equal(badge.GetPixel(29, 29).ToArgb(), avatar.GetPixel(156, 156).ToArgb());
    }

    [Fact]
    public void PhotoThatIsNotA96PixelPngFallsBackToThePlainBackground()
    {
        // A 95-pixel PNG and 32 bytes that are not an image both fall back to the background.
        foreach (var photo in new[] { Photo(95, Color.Red), Convert.ToBase64String(new byte[32]) })
        {
            using var avatar = Create(" ", "max", photo);
            Assert.Equal(Background, avatar.GetPixel(92, 92).ToArgb());
        }
    }

    [Fact]
    public void SameInputReusesTheFileAndChangedInputMakesANewOne()
    {
        var data = Data(Photo(96, Color.Green));
        var first = NotificationAvatar.Create("ann lee", "vk", data);
        Assert.Equal(first, NotificationAvatar.Create("ann lee", "vk", data));
        // Changing only the sender produces a different file.
        Assert.NotEqual(first, NotificationAvatar.Create("bob lee", "vk", data));
    }

    [Fact]
    public void UnknownProviderGetsNoBadge()
    {
        using var avatar = Create("ann lee", "fax", "");
        // With no badge, this spot near the bottom edge stays transparent.
        Assert.Equal(0, avatar.GetPixel(156, 189).A);
    }

    [Fact]
    public void ClearRemovesCachedFiles()
    {
        var path = NotificationAvatar.Create("ann lee", "email", Data(""))!.LocalPath;
        NotificationAvatar.Clear();
        Assert.False(File.Exists(path));
    }
}
