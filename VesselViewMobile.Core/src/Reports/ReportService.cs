/*
 * Builds PDF reports with MigraDoc and saves each one to the device documents folder, returning
 * the file path, or null if any step throws. The performance report copies its input into _data.
 * It writes summary lines, a header, a footer and a data table, and then hands off to AddSeries,
 * which reads _data to draw one column chart per page. The maintenance report writes one
 * two-column table per maintenance group. OpenPdf records each file it shows in SavedReports, and
 * OnPdfEndPreview deletes those files when the platform previewer signals that it has closed.
 */
using System.Linq;
using System.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using GenericDataAccess;
using GenericDataAccess.Performance;
using GenericDataAccess.Profile;
using VesselViewMobile.Core.DeviceInfo;
using VesselViewMobile.Core.Engine.Models;
using VesselViewMobile.Core.Performance.Models;
using VesselViewMobile.Core.Profile;
using VesselViewMobile.Core.Reports.Helpers;
using static VesselViewMobile.Core.Reports.Helpers.ReportComponents;
using VesselViewMobile.Globalization;
using VesselViewMobile.Globalization.Resx;
using VesselViewMobile.Shared.Device;
using Xamarin.Forms;
using Xamarin.Essentials;

using Section = MigraDocCore.DocumentObjectModel.Section;
using Style = MigraDocCore.DocumentObjectModel.Style;
using Shapes = MigraDocCore.DocumentObjectModel.Shapes;
using System.Threading.Tasks;

[assembly: Dependency(typeof(VesselViewMobile.Core.Reports.ReportService))]

namespace VesselViewMobile.Core.Reports
{
    /// <summary>
    /// Registered through the assembly Dependency attribute, so callers resolve it with
    /// DependencyService rather than constructing it.
    /// </summary>
    public class ReportService : IReportService
    {
        /// <summary>
        /// Copy of the rows passed to the performance report, kept so AddSeries can read them; it
        /// must be set before AddSeries runs.
        /// </summary>
        private List<PerformanceData> _data;

        #region header printing logic

        /// <summary>
        /// File paths opened for preview that are still waiting to be deleted; created lazily by
        /// OpenPdf.
        /// </summary>
        public List<string> SavedReports { get; set; }
        /// <summary>
        /// Styles are looked up by name when the document renders, so the report methods can call
        /// this after their content is already added and the fonts still apply.
        /// </summary>
        public void DefineStyles(Document currentDoc)
        {
            //set normal styles
            Style normalStyle = currentDoc.Styles["Normal"];
            normalStyle.Font.Name = "Oswald";
            normalStyle.Font.Size = 10;
            normalStyle.Font.Color = Colors.Black;
            normalStyle.Font.Bold = false;
            normalStyle.Font.Italic = false;


            //redefine the header/footer colors.
            currentDoc.Styles["Header"].Font.Color = Colors.Gray;
            currentDoc.Styles["Footer"].Font.Color = Colors.Gray;

            //define our own style, inheriting from the "Normal" style
            Style captionStyle = currentDoc.Styles.AddStyle("BoldCaption", "Normal");
            captionStyle.Font.Name = "Oswald";
            captionStyle.Font.Size = 10;
            captionStyle.Font.Color = Colors.Black;
            captionStyle.Font.Bold = true;
            captionStyle.Font.Italic = false;
        }

        #endregion

        #region Performance Report

        /// <summary>
        /// Walks the BulletinData enum in declaration order and adds one new section per value,
        /// each with a subtitle and a column chart of that measure against RPM.
        /// </summary>
        private void AddSeries(Document currentDoc)
        {
            var properties = typeof(BulletinData).GetEnumValues();
            foreach (BulletinData unit in properties)
            {
                // This is a return, not a skip, so reaching RPM ends the method and no chart is
                // drawn for RPM or for any enum value declared after it.
                if (unit.ToString() == BulletinData.RPM.ToString())
                {
                    return;
                }

                //Setup new pages
                Section currentSection = currentDoc.AddSection();
                SetPageFormat(currentSection);

                // Unit label for the current measure, such as a speed or fuel-rate unit; it is
                // used for both the subtitle and the Y axis title.
                var uomString = BarChartHelper.GetCurrentUOM(unit.ToString());
                currentDoc.LastSection.Add(new SubtitleBlock(uomString + " Chart"));

                Shapes.Charts.Chart chart = new Shapes.Charts.Chart();
                chart.Left = 0;
                chart.Top = Unit.FromPoint(15);
                chart.Width = Unit.FromCentimeter(16);
                chart.Height = Unit.FromCentimeter(12);

                Shapes.Charts.Series series = chart.SeriesCollection.AddSeries();
                series.ChartType = Shapes.Charts.ChartType.Column2D;
                series.HasDataLabel = true;
                series.DataLabel.Format = "0.00";
                // Bar colour comes from BarChartHelper keyed by the enum name, so each measure
                // keeps a consistent colour.
                series.FillFormat.Color = BarChartHelper.GetBarColor(unit.ToString());

                Shapes.Charts.XSeries xseries = chart.XValues.AddXSeries();

                // Only rows with positive fuel flow are plotted; a row with GPH 0 gets no bar and
                // no RPM label.
                foreach (var pItem in _data?.Where(g => g.GPH > 0))
                {
                    double value = BarChartHelper.GetPropertyValue(pItem, unit.ToString());
                    series.Add(BarChartHelper.ConvertToUnitTypeValue(value, unit.ToString()));
                    // The Y value and the X label are added in the same pass, which keeps bar n
                    // paired with the RPM of row n.
                    xseries.Add(pItem.Rpm.ToString());
                }

                chart.XAxis.MajorTickMark = Shapes.Charts.TickMarkType.Outside;
                chart.XAxis.Title.Caption = "Rpm";

                chart.YAxis.Title.Caption = uomString;
                chart.YAxis.MajorTickMark = Shapes.Charts.TickMarkType.Outside;
                chart.YAxis.HasMajorGridlines = true;

                chart.PlotArea.LineFormat.Width = Unit.FromPoint(1);

                currentDoc.LastSection.Add(chart);
            }
        }

        /// <summary>
        /// Overload that takes top speed and its RPM from the current boat profile, using 0 for
        /// both when no profile is set.
        /// </summary>
        public Task<string> GenerateReport(List<PerformanceData> data)
        {
            var boat = DependencyService.Get<IProfileService>().Current;
            return GenerateReport(data, boat?.BoatHouseBulletinTopSpeed ?? 0, boat?.BoatHouseBulletinTopSpeedRPM ?? 0);
        }

        /// <summary>
        /// Builds the performance report in this order: title, summary lines, header, styles,
        /// footer, data table, charts, then render and save.
        /// </summary>
        public async Task<string> GenerateReport(List<PerformanceData> data, double topSpeed, int topSpeedRPM)
        {
            try
            {
                // Stores a copy of the list for AddSeries; a null list throws here and is caught
                // below, giving a null result.
                _data = new List<PerformanceData>(data);
                IBoatProfile boat = DependencyService.Get<IProfileService>().Current;

                var document = new Document();
                // The true argument asks the renderer for Unicode text encoding.
                var pdfRenderer = new PdfDocumentRenderer(true);

                Section currentSection = document.AddSection();
                SetPageFormat(currentSection);

                #region add title
                currentSection.Add(new TitleBlock("BoatHouse Bulletin Chart Overview"));
                #endregion

                #region Engine Hours
                // Max throws on an empty list, so empty data ends in the catch block and a null
                // return; for example, 123.456 hours displays as 123.46.
                string engineHours = Math.Round(data.Max(g => g.EngineRunTime), 2).ToString();
                #endregion

                #region Top Speed
                // Stored top speed is converted to the user's current unit before display, using
                // the same helper as the table and charts.
                topSpeed = BarChartHelper.ConvertToUnitTypeValue(topSpeed, BulletinData.MPH.ToString());
                #endregion

                #region data certification
                Paragraph enginePara = new Paragraph();
                enginePara.AddTab();
                enginePara.AddFormattedText($"{AppResources.EngineHours}: ");
                enginePara.AddFormattedText($"{engineHours}\n", TextFormat.Bold);
                document.LastSection.Add(enginePara);

                Paragraph topSpeedPara = new Paragraph();
                topSpeedPara.AddTab();
                topSpeedPara.AddFormattedText($"Top Speed ({BarChartHelper.GetCurrentUOM(BulletinData.MPH.ToString())}@RPM): ");
                topSpeedPara.AddFormattedText($"{Math.Round(topSpeed, 2).ToString()}@{topSpeedRPM.ToString()}\n", TextFormat.Bold);
                document.LastSection.Add(topSpeedPara);

                string time20 = "";
                string time30 = "";

                // The acceleration lines come from every non-deleted stored performance run, not
                // from the data argument.
                var allSorted = Xamarin.Forms.DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IPerformanceRun>().Where(x => !x.IsDeleted);

                // A run counts only when its speed is exactly 20 or 30.
                var speedPoints20 = allSorted?.Where(x => x.Speed == 20);
                var speedPoints30 = allSorted?.Where(x => x.Speed == 30);

                if (speedPoints20.Any())
                {
                    // The fastest run is taken and its milliseconds are shown as seconds with one
                    // decimal in the device culture; for example, 4320 ms becomes 4.3. With no
                    // matching run, the value stays blank.
                    time20 = (speedPoints20.Min(r => r.Time) / 1000f).ToString("F1", NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));
                } 

                Paragraph accel20Para = new Paragraph();
                accel20Para.AddTab();
                accel20Para.AddFormattedText($"Acceleration 0 - 20 MPH (seconds): ");
                accel20Para.AddFormattedText($"{time20}\n", TextFormat.Bold);
                document.LastSection.Add(accel20Para);

                if (speedPoints30.Any())
                {
                    time30 = (speedPoints30.Min(r => r.Time) / 1000f).ToString("F1", NumberFormatInfo.GetInstance(DependencyService.Get<ILocalize>().GetCurrentCultureInfo()));
                }

                Paragraph accel30Para = new Paragraph();
                accel30Para.AddTab();
                accel30Para.AddFormattedText($"Acceleration 0 - 30 MPH (seconds): ");
                accel30Para.AddFormattedText($"{time30}\n", TextFormat.Bold);
                document.LastSection.Add(accel30Para);
                #endregion

                #region add header
                HeaderFooter headerTable = new HeaderFooter();

                // Header shows the boat name on the left, then a right-aligned tab pushes the date
                // field to the right margin.
                Paragraph headerPara = headerTable.AddParagraph(boat.BoatName);
                headerPara.Format.TabStops.ClearAll();

                PageSetup.GetPageSize(currentSection.PageSetup.PageFormat, out _, out _);

                // Reused below for the footer's right-aligned tab, so the header and footer share
                // the same right edge.
                var rightEdge = currentSection.GetRightEdgeTabStop();
                headerPara.Format.AddTabStop(rightEdge, TabAlignment.Right);
                headerPara.AddTab();

                // Device time pattern for the "g" format, used as the format of the date field.
                string deviceTime = DependencyService.Get<ISystemSetting>().GetDeviceTime_Format("g");
                headerPara.AddDateField(deviceTime);


                // Only the primary header and footer are set, and only on the first section; the
                // chart sections added later do not set their own.
                currentSection.Headers.Primary = headerTable;

                #endregion

                #region setup styles

                DefineStyles(document);

                #endregion

                #region add footer
                HeaderFooter footerTable = new HeaderFooter();

                Paragraph footerPara = footerTable.AddParagraph(AppResources.NotAvailableInAllRegions);
                footerPara.Format.TabStops.ClearAll();

                var tabPosition =  currentSection.GetCenterTabStop();
                footerPara.Format.AddTabStop(tabPosition, TabAlignment.Center);
                footerPara.Format.AddTabStop(rightEdge, TabAlignment.Right);

                footerPara.AddTab();
                footerPara.AddText($"{AppResources.Page}");
                // Page and page-count fields are filled in at render time, so Y counts the chart
                // pages too.
                footerPara.AddPageField();
                footerPara.AddText(" of ");
                footerPara.AddNumPagesField();
                footerPara.AddTab();
                footerPara.AddText("(c) 2019 Bluewater Propulsion. All rights reserved.");


                currentSection.Footers.Primary = footerTable;

                #endregion

                #region add table
                currentSection.Add(new SubtitleBlock("Performance Data"));
                currentSection.AddParagraph();

                // One row per data item plus a header row; for example, 3 items give 4 rows with
                // the headers in row 0.
                string[][] values = new string[data.Count + 1][];

                // Header cells are the RPM label and the current unit labels, so the column titles
                // follow the user's unit setting.
                values[0] = new[] { BulletinData.RPM.ToString(), BarChartHelper.GetCurrentUOM(BulletinData.GPH.ToString()), BarChartHelper.GetCurrentUOM(BulletinData.MPH.ToString()), BarChartHelper.GetCurrentUOM(BulletinData.MPG.ToString()) };

                for (int i = 0; i < data.Count; i++)
                {
                    // Each value is converted to the current unit and formatted by BarChartHelper;
                    // RPM uses the default ToString.
                    values[i + 1] = new[] { data[i].Rpm.ToString(), BarChartHelper.ConvertToUnitTypeString(data[i].GPH, BulletinData.GPH.ToString()), BarChartHelper.ConvertToUnitTypeString(data[i].MPH, BulletinData.MPH.ToString()), BarChartHelper.ConvertToUnitTypeString(data[i].MPG, BulletinData.MPG.ToString()) };
                }

                // Row count includes the header, and the four fractions are passed as the column
                // width ratios for the four columns.
                var performanceTable = new AlternatingRowTable(data.Count + 1 /* rows including header */, 4/* columns */, currentSection.UsablePageWidth(), values, new[] { 0.2, 0.15, 0.15, 0.15 }, true);

                currentSection.Add(performanceTable);

                #endregion

                // Charts are added last, so they follow the table.
                AddSeries(document);

                pdfRenderer.Document = document;
                // Rendering must come before Save, because PdfDocument is produced by
                // RenderDocument.
                pdfRenderer.RenderDocument();

                // The name is the boat name followed by the current UTC time in the sortable "s"
                // pattern (yyyy-MM-ddTHH:mm:ss), so the name contains colons.
                string fileName = Path.Combine(DependencyService.Get<IMethods>().GetDocumentsPath(), boat.BoatName + DateTimeOffset.UtcNow.ToString("s") + ".pdf");

                pdfRenderer.PdfDocument.Save(fileName);

                return fileName;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing profile or service, is logged by message only
                // and reported to the caller as null.
                SystemLog.Instance.Error($"PerformanceDataService.ReportService msg: {ex.Message}");
            }
            return null;
        }

        #endregion

        #region Maintenance Specs Report

        /// <summary>
        /// Same render, save and null-on-failure flow as the performance report, but the body is a
        /// centred engine name followed by one table per maintenance group, ordered by Sort.
        /// </summary>
        public async Task<string> GenerateMaintenanceSpecReport(EngineMaintenance data, string serialNo)
        {
            try
            {
                IBoatProfile boat = DependencyService.Get<IProfileService>().Current;

                // Create a Document object
                var document = new Document();
                var pdfRenderer = new PdfDocumentRenderer(true);

                Section currentSection = document.AddSection();
                SetPageFormat(currentSection);

                string header = data.Name;

                #region add title

                // This TitleBlock overload takes a subtitle line showing the serial number, and
                // the section.
                currentSection.Add(new TitleBlock($"{AppResources.MaintenanceSpecs} Summary", $"{AppResources.SerialNumber}: {serialNo}", currentSection));

                currentSection.AddParagraph();
                #endregion

                Paragraph engineTitle = new Paragraph();
                engineTitle.AddTab();

                var engineTitleFormat = new ParagraphFormat();
                engineTitleFormat.Alignment = ParagraphAlignment.Center;
                engineTitleFormat.Font.Size = (Unit)16;
                engineTitleFormat.Font.Bold = true;
                engineTitle.Format = engineTitleFormat;

                engineTitle.AddFormattedText($"{header}\n");

                document.LastSection.Add(engineTitle);

                // Groups and the items inside each group are both ordered by their Sort value
                // before output.
                foreach (var eMaintenanceGroup in data.EngineMaintenanceGroups.OrderBy(x => x.Sort))
                {
                    currentSection.Add(new SubtitleBlock(eMaintenanceGroup.GroupName, 18, true));
                    currentSection.AddParagraph();

                    var count = eMaintenanceGroup.EngineMaintenanceItems.Count;
                    // Rows start at index 0 with no header row; the table below is built with
                    // count rows.
                    string[][] values = new string[count + 1][];
                    var items = eMaintenanceGroup.EngineMaintenanceItems.OrderBy(x => x.Sort).ToList();

                    for (int i = 0; i < items.Count(); i++)
                    {
                        values[i] = new[] { items[i].Name, items[i].Value };
                    }

                    // Two columns, name and value, with width ratios 0.4 and 0.45 and no header
                    // flag.
                    currentSection.Add(new AlternatingRowTable(count, 2, currentSection.UsablePageWidth(), values, new[] { 0.4, 0.45 }));
                }

                #region add header
                HeaderFooter headerTable = new HeaderFooter();

                Paragraph headerPara = headerTable.AddParagraph(boat.BoatName);
                headerPara.Format.TabStops.ClearAll();

                PageSetup.GetPageSize(currentSection.PageSetup.PageFormat, out _, out _);

                var rightEdge = currentSection.GetRightEdgeTabStop();
                headerPara.Format.AddTabStop(rightEdge, TabAlignment.Right);
                headerPara.AddTab();

                string deviceTime = DependencyService.Get<ISystemSetting>().GetDeviceTime_Format("g");
                headerPara.AddDateField(deviceTime);


                currentSection.Headers.Primary = headerTable;

                #endregion

                #region setup styles

                // Called after the content here too; see DefineStyles for why that order still
                // works.
                DefineStyles(document);

                #endregion

                #region add footer
                HeaderFooter footerTable = new HeaderFooter();
                Paragraph footerPara = footerTable.AddParagraph(AppResources.NotAvailableInAllRegions);
                footerPara.Format.TabStops.ClearAll();

                var tabPosition = currentSection.GetCenterTabStop();
                footerPara.Format.AddTabStop(tabPosition, TabAlignment.Center);
                footerPara.Format.AddTabStop(rightEdge, TabAlignment.Right);

                footerPara.AddTab();
                footerPara.AddText($"{AppResources.Page}");
                footerPara.AddPageField();
                footerPara.AddText(" of ");
                footerPara.AddNumPagesField();
                footerPara.AddTab();
                footerPara.AddText("(c) 2021 Bluewater Propulsion. All rights reserved.");


                currentSection.Footers.Primary = footerTable;

                #endregion

                pdfRenderer.Document = document;
                pdfRenderer.RenderDocument();

                // Uses the same naming scheme as the performance report, so both report types
                // share one folder and one name pattern.
                string fileName = Path.Combine(DependencyService.Get<IMethods>().GetDocumentsPath(), boat.BoatName + DateTimeOffset.UtcNow.ToString("s") + ".pdf");

                pdfRenderer.PdfDocument.Save(fileName);

                return fileName;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error($"MaintenanceSpecs.ReportService msg: {ex.Message}");
            }
            return null;
        }

        #endregion
        

        // Set the standard page setup used in all sections of the document
        private static void SetPageFormat(Section section)
        {
            // Portrait A4 with half-inch left, right and bottom margins; the top margin is left at
            // the MigraDoc default.
            section.PageSetup.Orientation = Orientation.Portrait;
            section.PageSetup.PageFormat = PageFormat.A4;

            section.PageSetup.LeftMargin = Unit.FromInch(0.5);
            section.PageSetup.RightMargin = Unit.FromInch(0.5);
            section.PageSetup.BottomMargin = Unit.FromInch(0.5);
        }

        /// <summary>
        /// Records the path so OnPdfEndPreview can delete it later, then asks the platform to show
        /// the PDF.
        /// </summary>
        public void OpenPdf(string fileName)
        {
            // The handler is subscribed on each call before the preview opens, so it is in place
            // when the preview ends.
            DependencyService.Get<IMethods>().PdfEndPreview += OnPdfEndPreview;

            if (SavedReports == null)
            {
                SavedReports = new List<string>();
            }

            SavedReports.Add(fileName);

            DependencyService.Get<IMethods>().OpenPdf(fileName);
        }

        // for more control over when to delete the saved pdf file
        public void OnPdfEndPreview(object sender, EventArgs e)
        {
            // Nothing to delete when no report has been opened.
            if (SavedReports == null || !SavedReports.Any())
            {
                return;
            }

            // Only the result of the last DeletePdf call is kept, so the list is cleared only if
            // that final deletion returned true.
            var result = false;

            foreach (var report in SavedReports)
            {
                result = DependencyService.Get<IMethods>().DeletePdf(report);
            }

            // On a false result the paths stay in SavedReports, and the next preview end tries
            // them all again.
            if (result)
            {
                SavedReports.Clear();
            }
        }
    }
}
