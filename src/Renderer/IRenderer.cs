/*
 * Declares what every rendering surface, itself a UserControl, must provide: initialisation, frame
 * rendering and shutdown, with a validity check and a recovery call. It also declares separate
 * begin, render and end groups for a logo, a pack shot and a pause background, plus screenshots,
 * pausing and a switchable post-processing effect.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalbeRia.Renderer
{
    abstract class IRenderer : UserControl
    {
        public abstract void Initialize();
        public abstract void AttemptRecover();
        public abstract void End();
        public abstract bool GetIsValid();
        public abstract void Resize(bool bRespectRatio, int width, int height);
        /// <summary>
        /// Receives the milliseconds elapsed since the previous frame.
        /// </summary>
        public abstract void Render(float msSinceLastFrame);


        public abstract void SetAspectRatio(bool bRespectImageRatio);

        #region Logo
        public abstract void CreateLogo(string fileName, int wWin, int hWin);
        public abstract void EndLogo();
        public abstract void ResizeLogo(int w, int h, SizeF maxPortionOfScreen);
        /// <summary>
        /// Opacity is a byte, so it runs from 0 to 255.
        /// </summary>
        public abstract void RenderLogo(byte opacity);
        #endregion

        #region Emulation render
        public abstract void EmulationIsReady(int w, int h);
        #endregion

        #region Pack shot
        public abstract void BeginPackShot(GameArchive gameArchive, int wWin, int hWin);
        public abstract void EndPackShot();
        public abstract void RenderPackShot(float msSinceLastFrame, float progress);
        #endregion

        #region Pausing
        public abstract void CreateBackgroundPause(string fileName);
        public abstract void EndBackgroundPause();
        public abstract void RenderBackgroundPause(float msSinceLastFrame);
        #endregion

        public abstract void PrintScreen();



        #region Post Processing effects
        /// <summary>
        /// None is 0, so a default RenderingEffects value means no effect.
        /// </summary>
        public enum RenderingEffects
        {
            None = 0,
            ScanlineTv
        }

        public abstract void SetRenderingPaused(bool bPaused);
        public abstract RenderingEffects GetEffect();
        public abstract void SetEffect(RenderingEffects effect);
        #endregion
    }
}
