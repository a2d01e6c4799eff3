/*
 * Builds round avatar images for notifications and caches them as PNG files named by a hash of
 * sender, provider and avatar data. Create hashes its inputs and reuses a cached file when one
 * exists. Otherwise it calls Draw, which fills a disc with either a decoded 96 by 96 PNG photo or
 * the sender's initials, then may add a provider badge. Create also prunes stale files at most
 * every fifteen minutes, and Clear removes them all.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace TalkHubDesktop;

internal static class NotificationAvatar
{
    private static readonly string DirectoryPath = Path.Combine(DesktopSettings.DataDirectory, "NotificationAvatars");
    /// <summary>
    /// Starts at DateTime.MinValue, so the first Create in a process always runs a cleanup.
    /// </summary>
    private static DateTime lastCleanup;

    internal static Uri? Create(string sender, string provider, JsonElement data)
    {
        var encoded = data.TryGetProperty("avatar", out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? ""
            : "";
        // Avatar data over 65536 characters is dropped, so the image falls back to initials and
        // the hash input stays bounded.
        if (encoded.Length > 65536)
            encoded = "";
        try
        {
            Directory.CreateDirectory(DirectoryPath);
            var now = DateTime.UtcNow;
            if (now - lastCleanup >= TimeSpan.FromMinutes(15))
            {
                // Deletes PNGs not written for two hours; because a cache hit below refreshes the
                // write time, avatars in steady use are kept.
                RemoveFilesOlderThan(now.AddHours(-2));
                lastCleanup = now;
            }
            // The NUL separators keep different field splits from hashing alike, e.g. sender "ab"
            // with provider "c" versus sender "a" with provider "bc"; the hex of a SHA-256 hash is
            // 64 characters, usable as a file name.
            var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{sender}\0{provider}\0{encoded}")));
            var path = Path.Combine(DirectoryPath, name + ".png");
            if (File.Exists(path))
                File.SetLastWriteTimeUtc(path, now);
            else
                Draw(path, sender, provider, encoded);
            return new Uri(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ExternalException)
        {
            // ExternalException covers GDI+ failures such as from Bitmap.Save; on any caught error
            // the caller gets null instead of an image.
            Trace.WriteLine(ex);
            return null;
        }
    }

    /// <summary>
    /// DateTime.MaxValue is later than every write time, so every cached PNG is deleted.
    /// </summary>
    internal static void Clear() => RemoveFilesOlderThan(DateTime.MaxValue);

    private static void RemoveFilesOlderThan(DateTime cutoff)
    {
        try
        {
            if (!Directory.Exists(DirectoryPath))
                return;
            foreach (var path in Directory.EnumerateFiles(DirectoryPath, "*.png"))
                if (File.GetLastWriteTimeUtc(path) < cutoff)
                    File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An error, such as a file still in use, is only traced; the loop stops at that file
            // and the remaining files wait for a later run.
            Trace.WriteLine(ex);
        }
    }

    private static void Draw(string path, string sender, string provider, string encoded)
    {
        using var bitmap = new Bitmap(192, 192);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        // The 176-pixel face circle spans 4 to 180, leaving room at the lower right of the
        // 192-pixel canvas for the badge.
        var face = new Rectangle(4, 4, 176, 176);
        using var background = new SolidBrush(Color.FromArgb(48, 99, 165));
        graphics.FillEllipse(background, face);
        if (!DrawPhoto(graphics, face, encoded))
        {
            // Takes the first text element of at most two words and uppercases them, e.g. "anna
            // maria lee" gives "AM"; GetNextTextElement keeps a surrogate pair or combining
            // sequence whole. A sender with no words yields an empty string.
            var initials = string.Concat(sender.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(part => System.Globalization.StringInfo.GetNextTextElement(part))).ToUpperInvariant();
            using var font = new Font("Segoe UI", 64, FontStyle.Bold, GraphicsUnit.Pixel);
            using var centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            graphics.DrawString(initials, font, Brushes.White, face, centered);
        }
        // Only these provider values get a badge, and only when the icon file exists beside the
        // executable; otherwise the avatar has none.
        if (provider is "telegram" or "max" or "whatsapp" or "vk" or "email")
        {
            var iconPath = Path.Combine(AppContext.BaseDirectory, "notification-icons", provider + ".png");
            if (File.Exists(iconPath))
            {
                using var icon = Image.FromFile(iconPath);
                // A white 71-pixel disc ending at 192, the canvas edge, with the 59-pixel icon
                // inset by 6 so a white ring separates the badge from the face.
                graphics.FillEllipse(Brushes.White, 121, 121, 71, 71);
                DrawCircle(graphics, icon, new Rectangle(127, 127, 59, 59));
            }
        }
        bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
    }

    private static bool DrawPhoto(Graphics graphics, Rectangle face, string encoded)
    {
        if (encoded.Length == 0)
            return false;
        try
        {
            var bytes = Convert.FromBase64String(encoded);
            // The eight-byte PNG signature compared against the start of the data.
            ReadOnlySpan<byte> png = [137, 80, 78, 71, 13, 10, 26, 10];
            // Needs 24 bytes to reach the IHDR fields: chunk type at offset 12, then big-endian
            // width at 16 and height at 20, both required to be 96; anything else falls back to
            // initials.
            if (bytes.Length < 24 ||
                !bytes.AsSpan(0, png.Length).SequenceEqual(png) ||
                !bytes.AsSpan(12, 4).SequenceEqual("IHDR"u8) ||
                BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(16, 4)) != 96 ||
                BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(20, 4)) != 96)
                return false;
            using var stream = new MemoryStream(bytes);
            // The MemoryStream must stay open while the image is used, so both are disposed
            // together at the end; validateImageData is true so GDI+ checks the data on load.
            using var image = Image.FromStream(stream, false, true);
            DrawCircle(graphics, image, face);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or ExternalException or OutOfMemoryException)
        {
            // Bad base64 or undecodable image data only return false, so Draw paints initials
            // instead.
            Trace.WriteLine(ex);
            return false;
        }
    }

    private static void DrawCircle(Graphics graphics, Image image, Rectangle bounds)
    {
        using var clip = new GraphicsPath();
        clip.AddEllipse(bounds);
        // Saving and restoring the graphics state removes the clip afterwards, so the badge drawn
        // later in Draw is not confined to the face circle.
        var state = graphics.Save();
        graphics.SetClip(clip);
        graphics.DrawImage(image, bounds);
        graphics.Restore(state);
    }
}
