// Stand-in for WPF's PresentationCore (imaging part), which Mono does not have. It holds only the
// types and members that SyraTro.Data.Query (003) uses, so that its query classes load and run
// under Mono. Pictures are read with System.Drawing to give their real pixel size; nothing is
// rendered. It is copied beside programs and tests run under Mono (PresentationCore.targets) and
// is never referenced at compile time: those build against the real reference assembly.
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public abstract class Transform
    {
        internal abstract void Apply(ref double width, ref double height);
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform(double scaleX, double scaleY)
        {
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public double ScaleX { get; set; }
        public double ScaleY { get; set; }

        internal override void Apply(ref double width, ref double height)
        {
            width *= Math.Abs(ScaleX);
            height *= Math.Abs(ScaleY);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum Rotation { Rotate0, Rotate90, Rotate180, Rotate270 }

    public enum BitmapCacheOption { Default, OnDemand, OnLoad, None }

    [Flags]
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }

    public abstract class BitmapSource
    {
        private bool frozen;

        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        public double DpiX { get; protected set; } = 96.0;
        public double DpiY { get; protected set; } = 96.0;
        // Size in device-independent units (1/96 inch).
        public double Width { get { return PixelWidth * 96.0 / DpiX; } }
        public double Height { get { return PixelHeight * 96.0 / DpiY; } }
        public bool IsFrozen { get { return frozen; } }

        public void Freeze() { frozen = true; }
        public void BeginInit() { }
        public void EndInit() { Initialize(); }

        protected abstract void Initialize();

        protected void SetSize(double width, double height)
        {
            PixelWidth = (int)Math.Round(width);
            PixelHeight = (int)Math.Round(height);
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public Stream StreamSource { get; set; }
        public BitmapCacheOption CacheOption { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public Int32Rect SourceRect { get; set; }
        public Rotation Rotation { get; set; }
        public int DecodePixelWidth { get; set; }

        protected override void Initialize()
        {
            double width, height;
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(StreamSource, false, false))
            {
                width = img.Width;
                height = img.Height;
                DpiX = img.HorizontalResolution > 0 ? img.HorizontalResolution : 96.0;
                DpiY = img.VerticalResolution > 0 ? img.VerticalResolution : 96.0;
            }
            if (!SourceRect.IsEmpty && SourceRect.Width > 0 && SourceRect.Height > 0)
            {
                width = SourceRect.Width;
                height = SourceRect.Height;
            }
            if (Rotation == Rotation.Rotate90 || Rotation == Rotation.Rotate270)
            {
                double tmp = width;
                width = height;
                height = tmp;
            }
            if (DecodePixelWidth > 0 && width > 0)
            {
                height = height * DecodePixelWidth / width;
                width = DecodePixelWidth;
            }
            SetSize(width, height);
        }
    }

    public sealed class CroppedBitmap : BitmapSource
    {
        public BitmapSource Source { get; set; }
        public Int32Rect SourceRect { get; set; }

        protected override void Initialize()
        {
            DpiX = Source.DpiX;
            DpiY = Source.DpiY;
            if (SourceRect.IsEmpty)
                SetSize(Source.PixelWidth, Source.PixelHeight);
            else
                SetSize(Math.Min(SourceRect.Width, Source.PixelWidth - SourceRect.X), Math.Min(SourceRect.Height, Source.PixelHeight - SourceRect.Y));
        }
    }

    public sealed class TransformedBitmap : BitmapSource
    {
        public BitmapSource Source { get; set; }
        public Transform Transform { get; set; }

        protected override void Initialize()
        {
            double width = Source.PixelWidth, height = Source.PixelHeight;
            if (Transform != null)
                Transform.Apply(ref width, ref height);
            DpiX = Source.DpiX;
            DpiY = Source.DpiY;
            SetSize(width, height);
        }
    }
}
