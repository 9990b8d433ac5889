// Stand-in for SkiaSharp.Views.Forms.SKCanvasView (SkiaSharp.Views.Forms package): InvalidateSurface (and each new size)
// makes a raster SkiaSharp surface of the view's size and raises PaintSurface on it. The last painted frame is kept
// (Snapshot) since there is no screen. Before any layout the requested size is used.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        private const int UnlaidOutWidth = 360;
        private const int UnlaidOutHeight = 200;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// The last frame painted, or null before the first one.
        /// </summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : UnlaidOutWidth);
            var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : UnlaidOutHeight);
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);

            using (var surface = SKSurface.Create(info))
            {
                surface.Canvas.Clear(SKColors.Transparent);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                Snapshot?.Dispose();
                Snapshot = surface.Snapshot();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
                InvalidateSurface();
        }
    }
}
