// The host's part: activates an effect, compositor or audio effect by its full class name, as the
// media pipeline does, runs frames at 0, 1 and 2 seconds through it and prints what reached each
// output frame; or, given a video file, plays it in the 360° player and prints what the player did.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CyleVel;
using Microsoft.Graphics.Canvas;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Media;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.UI;

class Program
{
    static void Main(string[] args)
    {
        if (File.Exists(args[0]))
        {
            PlayVideo(args[0]);
            return;
        }

        Type type = Type.GetType(args[0] + ", EffectsLibrary") ?? Type.GetType(args[0] + ", QuavilorVideoEditorVideoEffects");
        PropertySet properties = new PropertySet();
        for (int i = 1; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=', 2);
            properties[pair[0]] = Value(pair[1]);
        }

        switch (Activator.CreateInstance(type))
        {
            case IBasicVideoEffect effect:
                RunVideoEffect(effect, properties);
                break;
            case IVideoCompositor compositor:
                RunCompositor(compositor, properties, args.Skip(1));
                break;
            case IBasicAudioEffect audioEffect:
                RunAudioEffect(audioEffect, properties);
                break;
        }
    }

    // Puts the file in the 360° player, as an app does, and prints what the player made of it.
    static void PlayVideo(string path)
    {
        CustomMediaElement2 player = new CustomMediaElement2 { IsSphericalViewEnabled = true };
        player.SourceToPlay = StorageFile.GetFileFromPathAsync(path).GetAwaiter().GetResult();
        Console.WriteLine("source loaded: " + player.IsSourceLoaded + ", " + player.MediaElement.CurrentState);
        Console.WriteLine(player.IsInSphericalViewMode ? "spherical: plays in the 360° view" : "flat: plays without the 360° view");
        var effects = player.currentMediaComposition?.Clips[0].VideoEffectDefinitions;
        Console.WriteLine("effect on the clip: " + (effects == null || effects.Count == 0 ? "none" : string.Join(", ", effects.Select(effect => effect.ActivatableClassId))));
    }

    /// <summary>
    /// A number goes in as a float, a time of the form h:m:s as a TimeSpan, anything else as a string.
    /// </summary>
    static object Value(string text)
    {
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
        {
            return number;
        }
        if (text.Contains(':') && TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan time))
        {
            return time;
        }
        return text;
    }

    static void RunVideoEffect(IBasicVideoEffect effect, PropertySet properties)
    {
        effect.SetProperties(properties);
        effect.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
        for (int second = 0; second <= 2; second++)
        {
            VideoFrame output = NewFrame(second);
            effect.ProcessFrame(new ProcessVideoFrameContext(NewFrame(second), output));
            PrintDrawCalls(second, output);
        }
        effect.Close(MediaEffectClosedReason.Done);
    }

    /// <summary>
    /// One overlay, a 1280x720 clip placed in the middle quarter of the frame with no delay; the
    /// clip's user data holds its size and the key=value pairs as given.
    /// </summary>
    static void RunCompositor(IVideoCompositor compositor, PropertySet properties, IEnumerable<string> pairs)
    {
        MediaClip clip = MediaClip.CreateFromColor(Colors.White, TimeSpan.FromSeconds(3));
        clip.UserData["ClipRect"] = "0,0,1280,720";
        foreach (string[] pair in pairs.Select(pair => pair.Split('=', 2)))
        {
            clip.UserData[pair[0]] = pair[1];
        }
        MediaOverlay overlay = new MediaOverlay(clip, new Rect(320, 180, 640, 360), 1);

        compositor.SetProperties(properties);
        compositor.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
        for (int second = 0; second <= 2; second++)
        {
            VideoFrame output = NewFrame(second);
            compositor.CompositeFrame(new CompositeVideoFrameContext(new[] { NewFrame(second).Direct3DSurface }, NewFrame(second), output, new[] { overlay }));
            PrintDrawCalls(second, output);
        }
        compositor.Close(MediaEffectClosedReason.Done);
    }

    /// <summary>
    /// Mono float PCM at 48 kHz; each frame is 10 ms of samples at 0.5.
    /// </summary>
    static void RunAudioEffect(IBasicAudioEffect effect, PropertySet properties)
    {
        AudioEncodingProperties encodingProperties = AudioEncodingProperties.CreatePcm(48000, 1, 32);
        encodingProperties.Subtype = MediaEncodingSubtypes.Float;
        effect.SetProperties(properties);
        effect.SetEncodingProperties(encodingProperties);
        for (int second = 0; second <= 2; second++)
        {
            AudioFrame input = new AudioFrame(Enumerable.Repeat(0.5f, 480).ToArray()) { RelativeTime = TimeSpan.FromSeconds(second) };
            AudioFrame output = new AudioFrame(new float[480]);
            effect.ProcessFrame(new ProcessAudioFrameContext(input, output));
            Console.WriteLine("frame at " + second + " s: " + output.Samples.Length + " samples: " + string.Join(" ", output.Samples.Take(4).Select(sample => sample.ToString(CultureInfo.InvariantCulture))) + " ...");
        }
        effect.Close(MediaEffectClosedReason.Done);
    }

    static void PrintDrawCalls(int second, VideoFrame output)
    {
        Console.WriteLine("frame at " + second + " s:");
        foreach (var call in output.Direct3DSurface.DrawCalls)
        {
            Console.WriteLine("  " + call);
        }
    }

    static VideoFrame NewFrame(int second)
    {
        VideoFrame frame = VideoFrame.CreateAsDirect3D11SurfaceBacked(DirectXPixelFormat.B8G8R8A8UIntNormalized, 1280, 720);
        frame.RelativeTime = TimeSpan.FromSeconds(second);
        return frame;
    }
}
