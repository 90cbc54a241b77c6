// The host's part: activates an effect by its full class name, as the media pipeline does, runs
// frames at 0, 1 and 2 seconds through it and prints what reached each output frame.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CyleVel;
using Microsoft.Graphics.Canvas;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Media;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Storage;

class Program
{
    static void Main(string[] args)
    {
        if (File.Exists(args[0]))
        {
            PlayVideo(args[0]);
            return;
        }

        Type type = Type.GetType(args[0] + ", EffectsLibrary");
        PropertySet properties = new PropertySet();
        for (int i = 1; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=', 2);
            properties[pair[0]] = float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : pair[1];
        }

        IBasicVideoEffect effect = (IBasicVideoEffect)Activator.CreateInstance(type);
        effect.SetProperties(properties);
        effect.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
        for (int second = 0; second <= 2; second++)
        {
            VideoFrame output = NewFrame(second);
            effect.ProcessFrame(new ProcessVideoFrameContext(NewFrame(second), output));
            Console.WriteLine("frame at " + second + " s:");
            foreach (var call in output.Direct3DSurface.DrawCalls)
            {
                Console.WriteLine("  " + call);
            }
        }
        effect.Close(MediaEffectClosedReason.Done);
    }

    // Puts the file in the 360° player, as an app does, and prints what the player made of it.
    static void PlayVideo(string path)
    {
        CustomMediaElement2 player = new CustomMediaElement2 { IsSphericalViewEnabled = true };
        player.SourceToPlay = StorageFile.GetFileFromPathAsync(path).GetAwaiter().GetResult();
        Console.WriteLine("source loaded: " + player.IsSourceLoaded + ", " + player.MediaElement.CurrentState);
        Console.WriteLine(player.IsInSphericalViewMode ? "spherical: plays in the 360° view" : "flat: plays without the 360° view");
        var effects = player.currentMediaComposition.Clips[0].VideoEffectDefinitions;
        Console.WriteLine("effect on the clip: " + (effects.Count == 0 ? "none" : string.Join(", ", effects.Select(effect => effect.ActivatableClassId))));
    }

    static VideoFrame NewFrame(int second)
    {
        VideoFrame frame = VideoFrame.CreateAsDirect3D11SurfaceBacked(DirectXPixelFormat.B8G8R8A8UIntNormalized, 1280, 720);
        frame.RelativeTime = TimeSpan.FromSeconds(second);
        return frame;
    }
}
