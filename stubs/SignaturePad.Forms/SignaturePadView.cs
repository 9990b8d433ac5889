// Stand-in for SignaturePad.Forms.SignaturePadView (SignaturePad.Forms package): holds the strokes drawn on it and renders
// them with SkiaSharp into an image cropped to the signature. A host draws by setting Strokes; a tap on the pad draws a
// stroke along the signature line (a touch screen gives no more to a tap), and "Clear" under it clears the pad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty SignatureLineColorProperty =
            BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray);

        public static readonly BindableProperty CaptionTextColorProperty =
            BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);

        public static readonly BindableProperty ClearTextColorProperty =
            BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);

        private const double TapStrokeWidth = 200;
        private const double TapStrokeHeight = 20;

        private List<Point[]> _strokes = new List<Point[]>();

        public SignaturePadView()
        {
            var caption = new Label { Text = "Sign here", HorizontalOptions = LayoutOptions.Center };
            caption.SetBinding(Label.TextColorProperty, new Binding(nameof(CaptionTextColor), source: this));
            var line = new BoxView { HeightRequest = 1 };
            line.SetBinding(BoxView.ColorProperty, new Binding(nameof(SignatureLineColor), source: this));
            var clear = new Label { Text = "Clear", HorizontalOptions = LayoutOptions.End };
            clear.SetBinding(Label.TextColorProperty, new Binding(nameof(ClearTextColor), source: this));
            clear.SetBinding(IsVisibleProperty, new Binding(nameof(IsBlank), source: this, converter: new NotConverter()));
            var clearTap = new TapGestureRecognizer();
            clearTap.Tapped += (sender, e) => Clear();
            clear.GestureRecognizers.Add(clearTap);

            var signTap = new TapGestureRecognizer();
            signTap.Tapped += (sender, e) => Strokes = _strokes.Append(TapStroke());
            GestureRecognizers.Add(signTap);

            Content = new StackLayout { VerticalOptions = LayoutOptions.End, Children = { clear, line, caption } };
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color SignatureLineColor
        {
            get => (Color)GetValue(SignatureLineColorProperty);
            set => SetValue(SignatureLineColorProperty, value);
        }

        public Color CaptionTextColor
        {
            get => (Color)GetValue(CaptionTextColorProperty);
            set => SetValue(CaptionTextColorProperty, value);
        }

        public Color ClearTextColor
        {
            get => (Color)GetValue(ClearTextColorProperty);
            set => SetValue(ClearTextColorProperty, value);
        }

        /// <summary>
        /// The strokes drawn, each a list of points in the pad's coordinates.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => _strokes;
            set
            {
                _strokes = value?.Select(stroke => stroke.ToArray()).Where(stroke => stroke.Length > 0).ToList() ?? new List<Point[]>();
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsBlank));
            }
        }

        public bool IsBlank => _strokes.Count == 0;

        private Point[] TapStroke()
        {
            var width = Width > 0 ? Width : TapStrokeWidth;
            var middle = (Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : TapStrokeHeight * 2) / 2;
            return new[]
            {
                new Point(width * 0.1, middle),
                new Point(width * 0.3, middle - TapStrokeHeight / 2),
                new Point(width * 0.5, middle + TapStrokeHeight / 2),
                new Point(width * 0.7, middle - TapStrokeHeight / 2),
                new Point(width * 0.9, middle)
            };
        }

        private class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(bool)value;

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }

        public void Clear() => Strokes = null;

        /// <summary>
        /// The signature as an image cropped to its strokes; null when the pad is blank.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (IsBlank || format == SignatureImageFormat.None)
                return Task.FromResult<Stream>(null);

            var points = _strokes.SelectMany(stroke => stroke).ToList();
            var margin = Math.Max(StrokeWidth, 1f);
            var left = (float)points.Min(p => p.X) - margin;
            var top = (float)points.Min(p => p.Y) - margin;
            var width = (int)Math.Ceiling(points.Max(p => p.X) - left + margin);
            var height = (int)Math.Ceiling(points.Max(p => p.Y) - top + margin);

            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint
            {
                Color = ToSKColor(StrokeColor, SKColors.Black),
                StrokeWidth = StrokeWidth,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            })
            {
                var canvas = surface.Canvas;
                canvas.Clear(format == SignatureImageFormat.Jpeg ? ToSKColor(BackgroundColor, SKColors.White) : SKColors.Transparent);
                foreach (var stroke in _strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X - left, (float)stroke[0].Y - top);
                        foreach (var point in stroke.Skip(1))
                            path.LineTo((float)point.X - left, (float)point.Y - top);
                        if (stroke.Length == 1)
                            path.LineTo((float)stroke[0].X - left, (float)stroke[0].Y - top);
                        canvas.DrawPath(path, paint);
                    }
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }

        private static SKColor ToSKColor(Color color, SKColor fallback) =>
            color == Color.Default ? fallback : new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
