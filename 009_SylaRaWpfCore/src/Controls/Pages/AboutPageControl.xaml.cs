/*
 * Shows an About page whose flow document is filled from resource text loaded by a view model; the
 * user can also accept or reject the legal terms and print the document. The constructor
 * subscribes to the view model's PropertyChanged before InitializeComponent. When the root loads,
 * the view model starts loading resource information, and a later "ResourceInformation"
 * notification appends paragraphs to FlowDoc. Accepting the terms navigates home, rejecting them
 * shuts the application down, and Destroy unhooks the event before passing the teardown to the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Xps;
using SylaRa.Core.Commands;
using SylaRa.Core.Extensions;
using Helper = SylaRa.Core.Extensions.Helper;
using SylaRa.Core.Models;
using SylaRa.WpfCore.Pages;

namespace SylaRa.WpfCore.Controls.Pages
{
    [PageOptions("About")]
    internal partial class AboutPageControl : IPageControl
    {
        public AboutPageControl(IBaseModel model)
        {
            Model = model;
            ViewModel = new AboutPageViewModel(model);
            // Destroy removes this handler, so the two must stay paired.
            ViewModel.PropertyChanged += ViewModelPropertyChanged;

            PrintCommand = new DelegateCommand(ExecutePrintCommand);

            InitializeComponent();

            // Until the terms are accepted, GoHome leads here: this is where they are accepted.
            if (!model.Core.LegalTermsModel.IsLegalAccepted)
                TermsPanel.Visibility = Visibility.Visible;
        }

        private void AcceptTermsClick(object sender, RoutedEventArgs e)
        {
            Model.Core.LegalTermsModel.AcceptTerms();
            // The terms are accepted before GoHome runs, so that GoHome no longer routes back to
            // this page.
            Model.Core.Commands["Core.Models.PageModel.GoHome"].Execute(true);
        }

        private void RejectTermsClick(object sender, RoutedEventArgs e)
        {
            Model.Core.LegalTermsModel.RejectTerms();
            // The rejection is recorded before the application exits.
            Application.Current.Shutdown();
        }

        private void ExecutePrintCommand(object context)
        {
            PrintTerms(FlowDoc);
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ResourceInformation")
            {
                ResourceInformationToText();
            }
        }

        private void ResourceInformationToText()
        {
            // Each entry adds a bold 14-pt heading from the value's first line and a 12-pt body
            // from the rest, after whatever FlowDoc already holds; nothing is cleared first.
            foreach (KeyValuePair<string, string> kvp in ViewModel.ResourceInformation)
            {
                string value = kvp.Value;

                Paragraph p = new Paragraph
                {
                    FontFamily = FontFamily,
                    FontSize = 14,
                    FontWeight = FontWeights.Bold
                };
                p.Inlines.Add(value.GetFirstLine());
                FlowDoc.Blocks.Add(p);

                Paragraph bdy = new Paragraph
                {
                    FontFamily = FontFamily,
                    FontSize = 12
                };
                // {1} is the remaining text and {0} the newline, so each body ends with four line
                // breaks that separate it from the next heading.
                bdy.Inlines.Add("{1}{0}{0}{0}{0}".FormatInvariant(Environment.NewLine, value.SkipFirstLine()));
                FlowDoc.Blocks.Add(bdy);
            }
        }

        private void PrintTerms(FlowDocument document)
        {
            // The XAML round trip yields a separate document, so the padding and column changes
            // made for printing do not alter the one shown on screen.
            string flowDocumentString = XamlWriter.Save(document);
            FlowDocument doc2 = XamlReader.Parse(flowDocumentString) as FlowDocument;

            PrintDocumentImageableArea ia = null;
            // This call shows the print dialog and fills ia with the chosen printer's imageable
            // area; the writer is null when the dialog is cancelled.
            XpsDocumentWriter xpsdw = System.Printing.PrintQueue.CreateXpsDocumentWriter(ref ia);

            if (xpsdw != null && ia != null)
            {
                DocumentPaginator paginator = ((IDocumentPaginatorSource)doc2).DocumentPaginator;

                // Change the PageSize and PagePadding for the document to match the CanvasSize for the printer device.
                paginator.PageSize = new Size(ia.MediaSizeWidth, ia.MediaSizeHeight);
                Thickness t = new Thickness(72);
                // Each side uses the larger of the printer's unprintable margin and 72 units,
                // which is 0.75 inch at 96 per inch. For example, with media width 816, origin 48
                // and extent 720, the right margin is 816 − 768 = 48, so 72 is used.
                doc2.PagePadding = new Thickness(
                                 Math.Max(ia.OriginWidth, t.Left),
                                   Math.Max(ia.OriginHeight, t.Top),
                                   Math.Max(ia.MediaSizeWidth - (ia.OriginWidth + ia.ExtentWidth), t.Right),
                                   Math.Max(ia.MediaSizeHeight - (ia.OriginHeight + ia.ExtentHeight), t.Bottom));

                // An infinite column width keeps the text in one column across the page.
                doc2.ColumnWidth = double.PositiveInfinity;
                xpsdw.Write(paginator);
            }
        }

        /// <summary>
        /// Only the components are initialized here; Model, ViewModel and PrintCommand stay null.
        /// </summary>
        public AboutPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The year is read afresh on each access.
        /// </summary>
        public static int Year { get { return DateTime.Now.Year; } }
        public static string AppTitle { get { return Helper.AsmData.Title; } }
        public static string AppCompany { get { return Helper.AsmData.Company; } }
        public static string InformationalVersion { get { return Helper.AsmData.InformationalVersion; } }

        public AboutPageViewModel ViewModel { get; private set; }
        public IBaseModel Model { get; private set; }
        public ICommand PrintCommand { get; private set; }

        public void Destroy(DestroyReason reason, string details)
        {
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            ViewModel.Destroy(reason, details);
        }

        public bool CustomBackNavigation()
        {
            return true;
        }

        private void RootLoaded(object sender, RoutedEventArgs e)
        {
            // Loading is only started here; the text reaches FlowDoc through
            // ViewModelPropertyChanged.
            ViewModel.LoadResourceInformationAsync();
        }

        private void VersionMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Clipboard.SetText(InformationalVersion);
        }

        private void LinkMouseEnter(object sender, MouseEventArgs e)
        {
            // Link TextBlocks share this handler and LinkMouseLeave, which underline on hover and
            // clear it on leave; other senders are ignored.
            TextBlock txt = sender as TextBlock;
            if (txt == null)
                return;

            txt.TextDecorations = TextDecorations.Underline;
        }

        private void LinkMouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock txt = sender as TextBlock;
            if (txt == null)
                return;

            txt.TextDecorations = null;
        }

        private void ChangeLogClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.NavigateToChangeLog();
        }
    }
}
