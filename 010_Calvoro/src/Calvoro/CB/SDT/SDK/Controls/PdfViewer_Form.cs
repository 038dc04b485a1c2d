/*
 * A form whose only content is a WebBrowser docked to fill it. The document path or URL given to
 * the constructor is stored and is navigated to only when the form's Load event fires.
 */
using System;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
	public class PdfViewer_Form : Form
	{
        private string _pdfDocumentName;

        private System.Windows.Forms.WebBrowser pdfViewer;
        private System.ComponentModel.IContainer components = null;

        public PdfViewer_Form(string pdfDocumentName)
		{
            // The name is stored before InitializeComponent so that it is ready when Load fires.
            _pdfDocumentName = pdfDocumentName;
            InitializeComponent();
            this.Load += PdfViewerForm_Load;
        }

        private void PdfViewerForm_Load(object sender, EventArgs e)
        {
            pdfViewer.Navigate(_pdfDocumentName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "PdfViewer_Form";
            this.pdfViewer = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();

            this.pdfViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pdfViewer.Location = new System.Drawing.Point(0, 0);
            this.pdfViewer.Name = "pdfViewer";
            this.pdfViewer.Size = new System.Drawing.Size(800, 450);
            this.pdfViewer.TabIndex = 0;

            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.pdfViewer);
            this.Name = "PdfViewerForm";
            this.Text = "PDF Viewer";
            this.Load += new System.EventHandler(this.PdfViewerForm_Load);
            this.ResumeLayout(false);
        }
    }
}
