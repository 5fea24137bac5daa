/*
 * Picks and locks a camera pixel format through the device's "PixelFormat" string setting. When
 * the setting is writable, the order of preference is: the first Bayer 8-bit format the device
 * lists, then Mono8, then the first listed format whose value is not zero. The chosen format is
 * written in SFNC form and locked. The returned value carries the chosen format plus a disposable
 * that unlocks the setting. A read-only setting yields its current parsed value with nothing to
 * undo. A missing or inaccessible setting yields Unknown.
 */
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.GenICam.PFNC;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using System.Reactive.Disposables;
using PfncHelper = MelraLin.Video.GenICam.PFNC.SFNCHelper;

namespace MelraLin.Video.Halcon.Standards;

public static class SFNCHelper
{
    public static ValuedCompositeDisposable<ImagePixelFormatEnum> SetupAndLockPixelFormat(
        IEnumerable<HSetting> settings)
    {
        // The as-cast also yields null when a "PixelFormat" setting exists but is not
        // string-typed, which goes to the same Unknown path.
        var formatSetting = settings.FirstOrDefault(v => v.Def.Key == "PixelFormat") as HSetting<string>;
        if (formatSetting == null)
        {
            Log.Video.Error("Device does not have a PixelFormat setting");
            return new ValuedCompositeDisposable<ImagePixelFormatEnum>(ImagePixelFormatEnum.Unknown,
                Array.Empty<IDisposable>());
        }

        formatSetting.Invalidate();
        if (formatSetting.CanWrite.Value)
        {
            var pixelFormatList = formatSetting.Values;
            if (pixelFormatList.Value == null) throw new InvalidOperationException("Pixelformat Value == null");
            // Each listed string is parsed into the enum. Intersect below keeps the device's own
            // listing order, so "first Bayer" means first as the device reports it.
            var availablePixelFormats = pixelFormatList.Value
                .Select(PfncHelper.TryParse)
                .ToList();

            // Special handling of bayer formats,
            var availableBayers = availablePixelFormats
                .Intersect(ImagePixelFormatExtensions.Bayer8Formats).ToList();
            if (availableBayers.Count != 0)
                // for this set to bayer mode
                return SetPixelFormat(formatSetting, availableBayers.First());

            // Set the pixel format to what is provided
            if (availablePixelFormats.Contains(ImagePixelFormatEnum.Mono8))
                return SetPixelFormat(formatSetting, ImagePixelFormatEnum.Mono8);

            // First throws InvalidOperationException if every listed format parsed to enum value
            // zero.
            var availableImageFormat = availablePixelFormats.First(v => v != 0);
            return SetPixelFormat(formatSetting, availableImageFormat);
        }

        // A read-only setting is reported as-is; nothing is locked, so the disposable list is
        // empty.
        if (formatSetting.CanRead.Value)
            return new ValuedCompositeDisposable<ImagePixelFormatEnum>(PfncHelper.TryParse(formatSetting.PollValue()),
                Array.Empty<IDisposable>());

        Log.Video.Error("Device PixelFormat setting is not readable or writable");
        return new ValuedCompositeDisposable<ImagePixelFormatEnum>(ImagePixelFormatEnum.Unknown, Array.Empty<IDisposable>());
    }

    private static ValuedCompositeDisposable<ImagePixelFormatEnum> SetPixelFormat(
        HSetting<string> formatSetting,
        ImagePixelFormatEnum pixelFormatSetting)
    {
        // The enum is converted to its SFNC name before writing. The Lock stays in place until the
        // returned disposable runs Unlock.
        formatSetting.SetValue(PfncHelper.ToSFNC(pixelFormatSetting).ToString());
        formatSetting.Lock();
        return new ValuedCompositeDisposable<ImagePixelFormatEnum>(pixelFormatSetting,
            Disposable.Create(formatSetting.Unlock));
    }
}
