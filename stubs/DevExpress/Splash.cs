// Stand-in for DevExpress XtraSplashScreen: plain WinForms replacement (splash image window, wait form window) of the members Periscope calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    /// <summary>Shows a borderless splash image window, and a wait form over its parent form.</summary>
    public class SplashScreenManager
    {
        static Form splashImage;
        readonly Form parentForm;
        readonly Type waitFormType;
        Form waitForm;

        public SplashScreenManager(Form parentForm, Type waitFormType, bool useFadeIn, bool useFadeOut)
        {
            this.parentForm = parentForm;
            this.waitFormType = waitFormType;
        }

        /// <summary>Shows the image centred on the screen until <see cref="HideImage"/>; it is painted at once, before any message loop runs.</summary>
        public static void ShowImage(Image image, bool fadeIn, bool fadeOut)
        {
            HideImage();
            splashImage = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(Math.Max(1, image.Width), Math.Max(1, image.Height)),
                BackgroundImage = image,
                BackgroundImageLayout = ImageLayout.Center
            };
            splashImage.Show();
            splashImage.Refresh();
        }

        // Windows are disposed rather than closed: Mono ignores Close on a form while a modal dialog has disabled it.
        public static void HideImage()
        {
            splashImage?.Dispose();
            splashImage = null;
        }

        public bool IsSplashFormVisible { get { return waitForm != null && waitForm.Visible; } }

        /// <summary>Shows a new wait form of the given type centred over the parent form.</summary>
        public void ShowWaitForm()
        {
            waitForm = (Form)Activator.CreateInstance(waitFormType);
            waitForm.StartPosition = FormStartPosition.Manual;
            waitForm.ShowInTaskbar = false;
            waitForm.Location = new Point(parentForm.Left + (parentForm.Width - waitForm.Width) / 2, parentForm.Top + (parentForm.Height - waitForm.Height) / 2);
            waitForm.Show(parentForm);
            waitForm.Refresh();
        }

        public void CloseWaitForm()
        {
            waitForm?.Dispose();
            waitForm = null;
        }
    }
}
