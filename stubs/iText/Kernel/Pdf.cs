// Stand-in for iText 9 iText.Kernel.Pdf, .Pdf.Canvas and .Pdf.Event (see stubs/iText/iText.csproj): a PDFsharp
// document written to the writer's file on Close, with END_PAGE handlers run for every page at that moment.
using System;
using System.Collections.Generic;
using System.IO;
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Event;
using PdfSharp.Drawing;

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        internal readonly Stream Stream;

        /// <summary>Creates the file at once, so a bad path throws here (an IOException), as in iText.</summary>
        public PdfWriter(string filename)
        {
            Stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
        }

        public void Dispose() => Stream.Dispose();
    }

    public class PdfDocumentInfo
    {
        private readonly PdfSharp.Pdf.PdfDocumentInformation info;

        internal PdfDocumentInfo(PdfSharp.Pdf.PdfDocumentInformation info)
        {
            this.info = info;
        }

        public PdfDocumentInfo SetTitle(string title) { info.Title = title; return this; }
        public PdfDocumentInfo SetSubject(string subject) { info.Subject = subject; return this; }
        public PdfDocumentInfo SetAuthor(string author) { info.Author = author; return this; }
        public PdfDocumentInfo SetCreator(string creator) { info.Creator = creator; return this; }
        public PdfDocumentInfo SetKeywords(string keywords) { info.Keywords = keywords; return this; }
    }

    public class PdfDocument
    {
        internal readonly PdfSharp.Pdf.PdfDocument Doc = new PdfSharp.Pdf.PdfDocument();
        private readonly PdfWriter writer;
        private readonly List<PdfPage> pages = new List<PdfPage>();
        private readonly List<AbstractPdfDocumentEventHandler> endPageHandlers = new List<AbstractPdfDocumentEventHandler>();
        private PdfPage drawnPage;
        private XGraphics drawnGraphics;
        private bool closed;

        internal PageSize DefaultPageSize { get; private set; } = PageSize.A4;

        public PdfDocument(PdfWriter writer)
        {
            this.writer = writer;
        }

        public PdfDocumentInfo GetDocumentInfo() => new PdfDocumentInfo(Doc.Info);

        public void SetDefaultPageSize(PageSize pageSize) => DefaultPageSize = pageSize;

        /// <summary>Only END_PAGE is raised by this stand-in.</summary>
        public void AddEventHandler(string type, AbstractPdfDocumentEventHandler handler)
        {
            if (type == PdfDocumentEvent.END_PAGE)
                endPageHandlers.Add(handler);
        }

        public PdfPage AddNewPage(PageSize pageSize)
        {
            var page = Doc.AddPage();
            page.Width = XUnit.FromPoint(pageSize.GetWidth());
            page.Height = XUnit.FromPoint(pageSize.GetHeight());
            pages.Add(new PdfPage(page, pageSize));
            return pages[pages.Count - 1];
        }

        public PdfPage GetFirstPage() => pages[0];

        public int GetPageNumber(PdfPage page) => pages.IndexOf(page) + 1;

        internal int PageCount => pages.Count;

        internal PdfPage Page(int number) => pages[number - 1];

        /// <summary>The graphics of the page the layout draws on; PDFsharp allows one open graphics per page.</summary>
        internal XGraphics Graphics(PdfPage page)
        {
            if (drawnPage != page)
            {
                ReleaseGraphics();
                drawnGraphics = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append);
                drawnPage = page;
            }
            return drawnGraphics;
        }

        internal void ReleaseGraphics()
        {
            drawnGraphics?.Dispose();
            drawnGraphics = null;
            drawnPage = null;
        }

        /// <summary>Runs the END_PAGE handlers page by page, writes the file and closes the writer.</summary>
        public void Close()
        {
            if (closed)
                return;
            closed = true;
            ReleaseGraphics();
            foreach (var page in pages)
                foreach (var handler in endPageHandlers)
                    handler.Handle(new PdfDocumentEvent(this, page));
            Doc.Save(writer.Stream, false);
            writer.Dispose();
        }
    }

    public class PdfPage
    {
        internal readonly PdfSharp.Pdf.PdfPage Page;
        private readonly PageSize size;

        internal PdfPage(PdfSharp.Pdf.PdfPage page, PageSize size)
        {
            Page = page;
            this.size = size;
        }

        public Rectangle GetPageSize() => size;

        /// <summary>Content drawn through it lies beneath the page's own content.</summary>
        public PdfStream NewContentStreamBefore() => new PdfStream(this);

        /// <summary>
        /// Each call returns a new, empty PdfResources that is not tied to the page, whereas iText
        /// returns the page's own resource dictionary.
        /// </summary>
        public PdfResources GetResources() => new PdfResources();
    }

    public class PdfStream
    {
        internal readonly PdfPage Page;

        internal PdfStream(PdfPage page)
        {
            Page = page;
        }
    }

    public class PdfResources
    {
        internal PdfResources()
        {
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        internal readonly PdfPage Page;

        /// <summary>
        /// The resources and document arguments are ignored, and only the stream's page is kept for
        /// Canvas to draw on. iText's PdfCanvas instead writes its operators into that stream and
        /// registers fonts and images in those resources.
        /// </summary>
        public PdfCanvas(PdfStream stream, PdfResources resources, PdfDocument document)
        {
            // Nothing is drawn through this object itself. All drawing on the page goes through
            // the XGraphics that iText.Layout.Canvas opens for this page.
            Page = stream.Page;
        }
    }
}

namespace iText.Kernel.Pdf.Event
{
    public abstract class AbstractPdfDocumentEvent
    {
    }

    public class PdfDocumentEvent : AbstractPdfDocumentEvent
    {
        public const string END_PAGE = "EndPdfPage";

        private readonly PdfDocument document;
        private readonly PdfPage page;

        internal PdfDocumentEvent(PdfDocument document, PdfPage page)
        {
            this.document = document;
            this.page = page;
        }

        public PdfDocument GetDocument() => document;

        public PdfPage GetPage() => page;
    }

    public abstract class AbstractPdfDocumentEventHandler
    {
        protected abstract void OnAcceptedEvent(AbstractPdfDocumentEvent @event);

        internal void Handle(AbstractPdfDocumentEvent @event) => OnAcceptedEvent(@event);
    }
}
