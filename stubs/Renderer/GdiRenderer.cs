// Stand-in for the DirectX renderer (DirectX is not on these machines): a plain GDI+ IRenderer
// that draws the engine's frame scaled to the control, the logo, the pack shot with a progress
// bar, the pause background and the scanline effect, and saves the frame to a PNG file.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalbeRia.Renderer
{
    class GdiRenderer : IRenderer
    {
        private GameDllProcess engine;
        private Bitmap frame;
        private Image logo;
        private Image packShot;
        private Image pauseBackground;
        private byte logoOpacity = 255;
        private float packShotProgress;
        private bool respectRatio = true;
        private bool paused;
        private bool isValid;
        private RenderingEffects effect = RenderingEffects.None;

        public GdiRenderer(GameDllProcess engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The engine's last frame as drawn, effect included; null before EmulationIsReady.
        /// </summary>
        public Bitmap Frame
        {
            get { return frame; }
        }

        public override void Initialize()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            BackColor = Color.Black;
            isValid = true;
        }

        public override void AttemptRecover()
        {
            isValid = true;
        }

        public override void End()
        {
            isValid = false;
            frame = null;
            logo = packShot = pauseBackground = null;
        }

        public override bool GetIsValid()
        {
            return isValid;
        }

        public override void Resize(bool bRespectRatio, int width, int height)
        {
            respectRatio = bRespectRatio;
            Invalidate();
        }

        public override void Render(float msSinceLastFrame)
        {
            if (frame == null || paused)
                return;
            int[] pixels = engine.fctGetPixels();
            if (effect == RenderingEffects.ScanlineTv)
            {
                // Every other line is drawn at half brightness.
                for (int y = 1; y < frame.Height; y += 2)
                    for (int i = y * frame.Width; i < (y + 1) * frame.Width; i++)
                        pixels[i] = ((pixels[i] >> 1) & 0x7F7F7F) | unchecked((int)0xFF000000);
            }
            BitmapData data = frame.LockBits(new Rectangle(Point.Empty, frame.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            frame.UnlockBits(data);
            Invalidate();
        }

        public override void SetAspectRatio(bool bRespectImageRatio)
        {
            respectRatio = bRespectImageRatio;
            Invalidate();
        }

        public override void CreateLogo(string fileName, int wWin, int hWin)
        {
            logo = Image.FromFile(fileName);
        }

        public override void EndLogo()
        {
            logo = null;
        }

        public override void ResizeLogo(int w, int h, SizeF maxPortionOfScreen)
        {
            Invalidate();
        }

        public override void RenderLogo(byte opacity)
        {
            logoOpacity = opacity;
            Invalidate();
        }

        public override void EmulationIsReady(int w, int h)
        {
            frame = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        }

        public override void BeginPackShot(GameArchive gameArchive, int wWin, int hWin)
        {
            packShot = Image.FromStream(gameArchive.GetPackShot());
            packShotProgress = 0;
        }

        public override void EndPackShot()
        {
            packShot = null;
        }

        public override void RenderPackShot(float msSinceLastFrame, float progress)
        {
            packShotProgress = progress;
            Invalidate();
        }

        public override void CreateBackgroundPause(string fileName)
        {
            pauseBackground = Image.FromFile(fileName);
            Invalidate();
        }

        public override void EndBackgroundPause()
        {
            pauseBackground = null;
        }

        public override void RenderBackgroundPause(float msSinceLastFrame)
        {
            Invalidate();
        }

        /// <summary>
        /// Saves the current frame to a PNG file in the folder the program runs in.
        /// </summary>
        public override void PrintScreen()
        {
            if (frame != null)
                frame.Save("screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png", ImageFormat.Png);
        }

        public override void SetRenderingPaused(bool bPaused)
        {
            paused = bPaused;
        }

        public override RenderingEffects GetEffect()
        {
            return effect;
        }

        public override void SetEffect(RenderingEffects effect)
        {
            this.effect = effect;
        }

        /// <summary>
        /// The whole control, or the largest centred rectangle with the image's ratio.
        /// </summary>
        private Rectangle Fit(Size image, bool keepRatio)
        {
            if (!keepRatio)
                return ClientRectangle;
            float scale = Math.Min((float)ClientSize.Width / image.Width, (float)ClientSize.Height / image.Height);
            Size size = new Size((int)(image.Width * scale), (int)(image.Height * scale));
            return new Rectangle((ClientSize.Width - size.Width) / 2, (ClientSize.Height - size.Height) / 2, size.Width, size.Height);
        }

        private static void DrawImage(Graphics g, Image image, Rectangle destination, byte opacity)
        {
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity / 255f });
            g.DrawImage(image, destination, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.Black);
            if (frame != null)
                g.DrawImage(frame, Fit(frame.Size, respectRatio));
            if (pauseBackground != null)
                DrawImage(g, pauseBackground, ClientRectangle, 160);
            if (packShot != null)
            {
                Rectangle shot = Fit(packShot.Size, true);
                g.DrawImage(packShot, shot);
                g.FillRectangle(Brushes.White, shot.X, shot.Bottom - 12, shot.Width * packShotProgress, 8);
            }
            if (logo != null)
                DrawImage(g, logo, Fit(logo.Size, true), logoOpacity);
        }
    }
}
