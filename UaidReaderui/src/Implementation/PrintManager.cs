/*
 * Builds a WPF FlowDocument that describes an identity document and sends it to the printer chosen
 * in the system print dialog. Print lays out one outer single-column table and fills it in order:
 * the print timestamp, a block of portrait, signature and personal fields, the latest registration
 * place and the latest marriage record. Personal fields are read by property name through
 * reflection, so a field whose property is absent or empty on the given document type simply gets
 * no row. TypeHelper supplies the property lookup, which also searches base classes and non-public
 * members.
 */
using System;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Text;

using System.Windows.Media;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using UaidReader.Model;
using System.Reflection;
using UaidReader.ui.Converters;
using UaidReader.ui.SCard;
using UaidReader.Abstraction;
using UaidReader.Core.Extentions;
using StringExtensions = UaidReader.Core.Extentions.StringExtensions;

namespace UaidReader.ui.Implementation
{
    internal static class TypeHelper
    {
        /// <summary>
        /// Walks from the given type up through each base type and returns the first instance
        /// property with that name, public or not. When no type in the chain declares it, prop
        /// stays null and the method returns false.
        /// </summary>
        public static bool TryGetProperty(this Type type, string name, out PropertyInfo prop)
        {
            prop = null;
            for (; type != null; type = type.BaseType)
            {
                prop = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (prop != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    internal static class PrintManager
    {
        private static ImageSource BufferToImage(byte[] buffer)
        {
            // The converter's target type, parameter and culture arguments are all passed as null.
            return (new BufferToImageWithTransparent()).Convert(buffer, null, null, null) as ImageSource;
        }

        private static TableCell CreateCell(Block b)
        {
            return new TableCell(b);
        }

        /// <summary>
        /// Each element is added as inline content of one paragraph, so several images or controls
        /// sit on one line within the cell.
        /// </summary>
        private static TableCell CreateCell(params UIElement[] elements)
        {
            Paragraph p = new Paragraph();
            foreach (var item in elements)
            {
                p.Inlines.Add(item);
            }

            return CreateCell(p);
        }

        private static TableCell CreateCell(params Inline[] texts)
        {
            Paragraph p = new Paragraph();
            foreach (var item in texts)
            {
                p.Inlines.Add(item);
            }

            return CreateCell(p);
        }

        /// <summary>
        /// Returns a new group holding exactly one row, so callers add one group per row rather
        /// than growing a shared group.
        /// </summary>
        private static TableRowGroup CreateRows(params TableCell[] cells)
        {
            TableRowGroup rowGroup = new TableRowGroup();
            TableRow row = new TableRow();
            foreach (var item in cells)
            {
                row.Cells.Add(item);
            }

            rowGroup.Rows.Add(row);

            return rowGroup;
        }

        private static ImageSource GetPortrait(IDocument document)
        {
            // A displayed photo, when the document has one, takes priority over the facial image.
            var di = document as IDisplayedPortrait;
            if (di != null && di.PhotoBuffer != null)
            {
                return BufferToImage(di.PhotoBuffer);
            }

            // A document without a displayed photo must implement IFacialImage, or the cast throws
            // and Print reports the exception.
            return BufferToImage(((IFacialImage)document).FacialImageBuffer);
        }

        private static ImageSource GetSign(IDocument document)
        {
            // Also a hard cast: a document without IDisplayedSignature makes printing fail with an
            // error message.
            return BufferToImage(((IDisplayedSignature)document).SignBuffer);
        }

        private static void AppendDatePrinting(TableRowGroupCollection rows, IDocument document)
        {
            // Uses the local clock at the moment the page is built, formatted day.month.year
            // followed by 24-hour time with seconds.
            rows.Add(CreateRows(CreateCell(new Run("Дата друку:") { FontWeight = FontWeights.Bold },
                new Run(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")))));
        }

        private static Block CellImage(IDocument document)
        {
            var t = new Table() { CellSpacing = 0, Margin = new Thickness(0) };

            // The portrait at 130x170 is stacked above the signature at 130x60, each in its own
            // one-row group. The 140-wide column in AppendDocumentInfo holds this 130-wide stack.
            t.RowGroups.Add(CreateRows(CreateCell(new Image() { Width = 130, Height = 170, Source = GetPortrait(document) })));
            t.RowGroups.Add(CreateRows(CreateCell(new Image() { Width = 130, Height = 60, Source = GetSign(document) })));

            return t;
        }

        private static string GetValue(IDocument document, params string[] names)
        {
            // Properties are resolved against the runtime type, so one name list works across
            // document classes that expose different subsets of fields.
            Type t = document.GetType();
            var values = new List<string>();
            foreach (var item in names)
            {
                PropertyInfo pi;
                if (t.TryGetProperty(item, out pi))
                {
                    // A property that exists but is not a string adds null to the list.
                    values.Add(pi.GetValue(document) as string);
                }
            }
            // The native and English variants end up in one cell separated by " / ", e.g. the
            // native surname followed by " / " and the English surname.
            return StringExtensions.JoinEx(" / ", values.ToArray());
        }

        private static void AppendRowInfo(TableRowGroupCollection rows, IDocument document, string Description, params string[] names)
        {
            var value = GetValue(document, names);
            // A row whose joined value is empty or whitespace is left out, which is how fields a
            // document lacks disappear from the printout.
            if (!string.IsNullOrWhiteSpace(value))
            {
                rows.Add(CreateRows(CreateCell(new Run(Description) { FontWeight = FontWeights.Bold }), CreateCell(new Run(value))));
            }
        }

        private static Block AddCellInfo(IDocument document)
        {
            var t = new Table() { CellSpacing = 5, Margin = new Thickness(0) };
            // The label column is fixed at 170 units, and the value column takes the remaining
            // width.
            t.Columns.Add(new TableColumn() { Width = new GridLength(170) });
            t.Columns.Add(new TableColumn() { Width = new GridLength(150, GridUnitType.Star) });


            AppendRowInfo(t.RowGroups, document, "Прізвище:", "LastNameNative", "LastNameEng");
            AppendRowInfo(t.RowGroups, document, "Ім’я:", "FirstNameNative", "FirstNameEng");
            AppendRowInfo(t.RowGroups, document, "По батькові:", "MiddleNameNative", "MiddleNameEng");

            AppendRowInfo(t.RowGroups, document, "Стать:", "SexString");

            AppendRowInfo(t.RowGroups, document, "Дата народження:", "BirthString");
            AppendRowInfo(t.RowGroups, document, "Місце народження:", "PalaceOfBirth", "PalaceOfBirthEng");
            AppendRowInfo(t.RowGroups, document, "Громадянство:", "Nationality");
            AppendRowInfo(t.RowGroups, document, "Номер ЄДДР:", "RegistryNumber");
            AppendRowInfo(t.RowGroups, document, "РНОКПП:", "RegistrationTaxString");

            AppendRowInfo(t.RowGroups, document, "Номер документа:", "Number");

            AppendRowInfo(t.RowGroups, document, "Країна видачі документа:", "Government");
            AppendRowInfo(t.RowGroups, document, "Орган видачі документа:", "Authority", "AuthorityEng");
            AppendRowInfo(t.RowGroups, document, "Дата видачі документа:", "DateOfIssueString");
            AppendRowInfo(t.RowGroups, document, "Строк дії документа:", "ExpiryString");
            AppendRowInfo(t.RowGroups, document, "Місце видачі:", "PlaceOfIssue", "PlaceOfIssueEng");
            AppendRowInfo(t.RowGroups, document, "Підстава видачи:", "BasisOfIssue");

            AppendRowInfo(t.RowGroups, document, "Місце роботи:", "PlaceOfWork", "PlaceOfWorkEng");
            AppendRowInfo(t.RowGroups, document, "Професія:", "Profession", "ProfessionEng");
            AppendRowInfo(t.RowGroups, document, "Посада:", "Position", "PositionEng");


            IAuthoritySignature authoritySignature;
            // Only documents that carry an authority signature get this extra image row, placed
            // after all text rows.
            if ((authoritySignature = document as IAuthoritySignature) != null)
            {
                t.RowGroups.Add(CreateRows(CreateCell(new Run("Підпис посадової особи") { FontWeight = FontWeights.Bold }), CreateCell(new Image() { Width = 130, Height = 60, Source = BufferToImage(authoritySignature.AuthoritySignBuffer) })));
            }

            return t;
        }

        private static void AppendDocumentInfo(TableRowGroupCollection rows, IDocument document)
        {
            var t = new Table() { CellSpacing = 0, Margin = new Thickness(0, 10, 0, 0) };
            t.Columns.Add(new TableColumn() { Width = new GridLength(140) });
            t.Columns.Add(new TableColumn() { Width = new GridLength(200, GridUnitType.Star) });
            // The left cell holds the image stack and the right cell the field table. The pair is
            // then wrapped as a single cell of the outer one-column table.
            t.RowGroups.Add(CreateRows(new TableCell(CellImage(document)), CreateCell(AddCellInfo(document))));

            rows.Add(CreateRows(CreateCell(t)));
        }

        /// <summary>
        /// Додаємо місце реєстрації
        /// </summary>
        private static void AppendRegistrationPlaces(TableRowGroupCollection rows, IDocument document)
        {
            IRegistrationPlaces rp;
            if ((rp = document as IRegistrationPlaces) != null)
            {
                var places = rp.RegistrationPlaces;
                if (places == null)
                    return;
                // Only the latest registration place is printed: the list is oldest first.
                var current = places.LastOrDefault();  //Поки що тільки одне місце
                if (current != null)
                {
                    // The value on the left stretches, and the date on the right gets a fixed 80
                    // units.
                    var t = new Table() { CellSpacing = 3, Margin = new Thickness(0, 10, 0, 0) };
                    t.Columns.Add(new TableColumn() { Width = new GridLength(130, GridUnitType.Star) });
                    t.Columns.Add(new TableColumn() { Width = new GridLength(80) });

                    //Заголовок "Місце реєстрації"
                    t.RowGroups.Add(CreateRows(CreateCell(new Run("Місце реєстрації") { FontWeight = FontWeights.Bold })));

                    // The date is formatted day.month.year, and a record without a date passes
                    // null text to the second cell.
                    t.RowGroups.Add(CreateRows(CreateCell(new Run(current.Value)), CreateCell(new Run(current.Date?.ToString("dd.MM.yyyy")))));

                    rows.Add(CreateRows(CreateCell(t)));
                }
            }
        }

        /// <summary>
        /// Додаємо сімєний стан
        /// </summary>
        private static void AppendMarriages(TableRowGroupCollection rows, IDocument document)
        {
            IMarriages m;
            if ((m = document as IMarriages) != null)
            {
                var marriages = m.Marriages;
                if (marriages == null)
                    return;
                // Only the latest marriage record is printed: the list is oldest first.
                var current = marriages.LastOrDefault();  //Поки що тільки одне сімєний стан
                if (current != null)
                {
                    // Same layout as the registration block but without cell spacing.
                    var t = new Table() { CellSpacing = 0, Margin = new Thickness(0, 10, 0, 0) };
                    t.Columns.Add(new TableColumn() { Width = new GridLength(130, GridUnitType.Star) });
                    t.Columns.Add(new TableColumn() { Width = new GridLength(80) });

                    //Заголовок "Сімейний стан"
                    t.RowGroups.Add(CreateRows(CreateCell(new Run("Сімейний стан") { FontWeight = FontWeights.Bold })));

                    t.RowGroups.Add(CreateRows(CreateCell(new Run(current.Value)), CreateCell(new Run(current.Date?.ToString("dd.MM.yyyy")))));

                    rows.Add(CreateRows(CreateCell(t)));
                }
            }
        }

        public static void Print(IDocument document, string title)
        {
            var dlg = new PrintDialog();
            // Nothing is built or printed unless the dialog returns true, so closing or cancelling
            // it does nothing.
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    FlowDocument doc = new FlowDocument();

                    // The page size follows the printable area of the chosen printer, with padding
                    // of 20 on the sides and 50 at top and bottom.
                    doc.PageWidth = dlg.PrintableAreaWidth;
                    doc.PageHeight = dlg.PrintableAreaHeight;
                    doc.FontFamily = new FontFamily("Tahoma");
                    doc.FontSize = 12;
                    doc.PagePadding = new Thickness(20, 50, 20, 50);
                    doc.ColumnWidth = 500;
                    doc.BringIntoView();

                    Table t = new Table() { CellSpacing = 0 };
                    t.Columns.Add(new TableColumn() { Width = new GridLength(500, GridUnitType.Star) });

                    // The order of these calls is the order of the sections on paper. The
                    // registration and marriage sections are added only for documents that
                    // implement those interfaces.
                    AppendDatePrinting(t.RowGroups, document);
                    AppendDocumentInfo(t.RowGroups, document);
                    AppendRegistrationPlaces(t.RowGroups, document);
                    AppendMarriages(t.RowGroups, document);
                    doc.Blocks.Add(t);

                    // The flow document's paginator is sent to the printer chosen in the dialog,
                    // and title names the print job.
                    dlg.PrintDocument((doc as IDocumentPaginatorSource).DocumentPaginator, title);
                }
                catch (Exception e)
                {
                    // Any failure while building or printing, including the interface casts above,
                    // is shown to the user instead of propagating.
                    Message.ShowError(e.Message);
                }
            }
        }
    }
}
