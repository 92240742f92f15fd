/*
 * Shows a progress bar, a message label and an optional image in a small window. The caller sets
 * the starting values through a constructor, then calls the ProgressFormUpdate overloads as work
 * goes on. The form closes itself when progress reaches 100 if the close flag is set, or when
 * CloseProgressForm is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeRen
{
    /// <summary>
    /// Form mit Fortschrittsbalken für Benutzer-Feedback
    /// </summary>
    public partial class WelvonixProgressForm : Form
    {
        /// <summary>
        /// Stays true with the parameterless constructor, so that form also closes itself at 100.
        /// </summary>
        Boolean _closeOn100Percent = true;

        public WelvonixProgressForm(int Progress, string Message, string Header, Boolean CloseOn100Percent)
        {
            this.InitializeComponent();
            // The bar keeps its default range of 0 to 100, so a value outside that range makes the
            // ProgressBar setter throw.
            this.pBProgress.Value = Progress;
            this.lProgressInfo.Text = Message;
            this.Text = Header;
            this._closeOn100Percent = CloseOn100Percent;
        }

        public WelvonixProgressForm(int Progress, string Message, string Header, Image ProgressImage, Boolean CloseOn100Percent)
        {
            this.InitializeComponent();
            this.pBProgress.Value = Progress;
            this.lProgressInfo.Text = Message;
            this.Text = Header;
            this.pictureBox1.Image = ProgressImage;
            this._closeOn100Percent = CloseOn100Percent;
        }

        public WelvonixProgressForm()
        {
            this.InitializeComponent();
        }

        public void ProgressFormUpdate(int Progress, string Message)
        {
            this.pBProgress.Value = Progress;
            // For example, Progress 40 and Message "Copying" give the title "Copying 40%".
            this.Text = Message + " " + Convert.ToString(Progress) + "%";
            this.lProgressInfo.Text = Message + "\n " + Convert.ToString(Progress) + "%";
            // Only a value of exactly 100 closes the form.
            if ((Progress == 100) && (this._closeOn100Percent == true))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Moves only the bar; the title and label keep their last text.
        /// </summary>
        public void ProgressFormUpdate(int Progress)
        {
            this.pBProgress.Value = Progress;
            if ((Progress == 100) && (this._closeOn100Percent == true))
            {
                this.Close();
            }
        }

        public void ProgressFormUpdate(int Progress, string Message, Image ProgressImage)
        {
            this.pBProgress.Value = Progress;
            this.Text = Message + " " + Convert.ToString(Progress) + "%";
            this.lProgressInfo.Text = Message + "\n " + Convert.ToString(Progress) + "%";
            this.pictureBox1.Image = ProgressImage;
            if ((Progress == 100) && (this._closeOn100Percent == true))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Closes the form whatever the flag says, for callers that passed false for
        /// CloseOn100Percent.
        /// </summary>
        public void CloseProgressForm()
        {
            this.Close();
        }

    }
}
