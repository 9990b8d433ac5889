// Stand-in for SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs (SkiaSharp.Views.Forms package): the surface to paint and its size.
using System;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
