/*
 * Plugs custom report types into the web report designer's wizard. CustomizeReportTypeList puts a
 * PPR Report entry in the wizard's type list. When the wizard finishes, TryCreateCustomReport maps
 * the chosen template ID to a CustomReportType and builds the matching report: a blank
 * InstantReport, a margin-styled report with the shared custom header and footer, a TableReport
 * with headers in its top margin bands, or a cross-tab report built from the wizard's field
 * choices. Any ID without a handled branch goes to the base service, and the async overrides only
 * wrap the synchronous methods.
 */
using System.Linq;
using MeldaRo.ReportEngine.PredefinedReports;
using DevExpress.XtraReports.Web.ReportDesigner.Services;
using DevExpress.XtraReports.Web.ReportDesigner;
using System.Drawing;
using System.Reflection.Metadata;
using MeldaRo.ReportEngine.CustomControls;
using DevExpress.Drawing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Wizards.CrossTab;
using DevExpress.XtraReports.UI.CrossTab;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Wizards;
using System.Runtime.Serialization;

namespace MeldaRo.ReportEngine.Extensions;

public class InstantReportWizardCustomizationService : ReportWizardCustomizationService {
    private const int PageWidth = 800;
    private const int PageHeight = 700;
    /// <summary>
    /// Applied as all four margins of the PPR and PPR table reports.
    /// </summary>
    private const float Margin = 20;
    /// <summary>
    /// ReportTemplateID must match a member name for a custom report to be built. CustomLabelReport
    /// parses but has no branch below, so it falls through to the base service.
    /// </summary>
    public enum CustomReportType
    {
        CustomLabelReport,
        InstantReport,
        PPRReport,
        PPRTableReport,
        CrossTab
    }

    public override DevExpress.XtraReports.UI.XtraReport TryCreateCustomReport(DevExpress.XtraReports.Wizards.XtraReportModel model, object dataSource, string dataMember, DevExpress.XtraReports.Web.ReportDesigner.DataContracts.CustomWizardData customWizardData, DevExpress.XtraReports.UI.XtraReport report) {
        // Enum.TryParse is case-sensitive here and also accepts numeric strings, so an ID of "1"
        // selects InstantReport.
        if (Enum.TryParse(customWizardData.ReportTemplateID, out CustomReportType customreporttype))
        {
            if (customreporttype == CustomReportType.InstantReport)
            {
                // Only the name and display name are set; the wizard's data source, data member
                // and parameters are not applied.
                return new InstantReport
                {
                    Name = customWizardData.ReportTemplateID,
                    DisplayName = customWizardData.ReportTemplateID
                };
            }
            if (customreporttype == CustomReportType.PPRReport)
            {
                XtraReport PPRReport = new XtraReport();
                PPRReport.Name = "New Report";
                PPRReport.DisplayName = string.Empty;
                PPRReport.Margins = new DevExpress.Drawing.DXMargins(Margin, Margin, Margin, Margin);

                // Carries the parameters the wizard defined on its own report over into the new
                // report.
                foreach (var item in report.Parameters)
                {
                    PPRReport.Parameters.Add(item);
                }
                // Swaps the new report's data source for the one picked in the wizard.
                DevExpress.XtraReports.DataSourceManager.ReplaceDataSource(PPRReport, PPRReport.DataSource, dataSource, false);

                // The fresh report has no margin bands yet, so both calls create them; passing
                // false to the footer also adds the notice label.
                CustomHeader header=new CustomHeader();
                header.AddCustomHeader(PPRReport);
                CustomFooter footer=new CustomFooter();
                footer.AddCustomFooter(PPRReport,false);

                return PPRReport;
            }

            if (customreporttype == CustomReportType.PPRTableReport)
            {
                TableReport PPRTableReport = new TableReport();
                PPRTableReport.Name = "Table Report";
                PPRTableReport.DisplayName = string.Empty;
                PPRTableReport.Margins = new DXMargins(Margin, Margin, Margin, Margin);

                foreach (var item in report.Parameters)
                {
                    PPRTableReport.Parameters.Add(item);
                }

                DevExpress.XtraReports.DataSourceManager.ReplaceDataSource(PPRTableReport, PPRTableReport.DataSource, dataSource, false);

                
                CustomHeader header = new CustomHeader();

                // A header is added to every TopMarginBand the TableReport already contains, and
                // to none if it has none; no footer is added for this type.
                PPRTableReport.AllControls<TopMarginBand>().ToList().ForEach(ele =>
                {
                    header.AddTableCustomHeader(PPRTableReport, ele);

                });
                return PPRTableReport;
            }

            if (customreporttype == CustomReportType.CrossTab)
            {
                var customCrossTabModel = new XtraReport
                {
                    VerticalContentSplitting = VerticalContentSplitting.Smart,
                    HorizontalContentSplitting = HorizontalContentSplitting.Smart
                };

                var cDetailReportBand = new DetailReportBand();
                var cDetailBand = new DetailBand();
                cDetailBand.Name = "Detail";

                // The cross-tab sits in a DetailBand inside a DetailReportBand.
                customCrossTabModel.Bands.Add(cDetailReportBand);
                var crossTab = new XRCrossTab();

                crossTab.PrintOptions.RepeatColumnHeaders = true;

                crossTab.DataSource = dataSource;
                if (!string.IsNullOrEmpty(dataMember))
                {
                    // A dotted member keeps only its second segment: "Orders.Items" gives "Items",
                    // and "A.B.C" gives "B".
                    if (dataMember.Split(".").Length == 1)
                    {
                        crossTab.DataMember = dataMember;
                    }
                    else
                    {
                        crossTab.DataMember = dataMember.Split(".")[1];

                    }
                }

               
                crossTab.PrintOptions.RepeatRowHeaders = true;
                cDetailReportBand.Controls.Add(cDetailBand);
                cDetailBand.Controls.Add(crossTab);

                foreach (var item in report.Parameters)
                {
                   customCrossTabModel.Parameters.Add(item);

                }

                // Types are compared exactly with GetType, so a field info lands in the column,
                // data or row fields only when its runtime type is exactly that class; any other
                // type is skipped.
                model.CrossTabFieldInfo.ToList().ForEach(ele =>
                {
                    if(ele.GetType() == typeof(CrossTabColumnFieldInfo))
                    {
                        crossTab.ColumnFields.Add(new CrossTabColumnField()
                        {
                            FieldName = ele.FieldName,
                        });
                    }
                    else if(ele.GetType() == typeof(CrossTabDataFieldInfo))
                    {
                        crossTab.DataFields.Add(new CrossTabDataField()
                        {
                            FieldName = ele.FieldName,
                        });
                    } else if (ele.GetType() == typeof(CrossTabRowFieldInfo))
                    {
                        crossTab.RowFields.Add(new CrossTabRowField()
                        {
                            FieldName = ele.FieldName,
                        });
                    }
                });
               
                // Builds the cross-tab's cells from the fields added above, so it must run after
                // that loop.
                crossTab.GenerateLayout();

                crossTab.CrossTabStyles.GeneralStyle = new XRControlStyle()
                {
                    Name = "Default",
                    Padding = new DevExpress.XtraPrinting.PaddingInfo()
                    {
                        All = 2
                    },
                    Borders = DevExpress.XtraPrinting.BorderSide.All,

                };

                // The data and total areas share one style instance, so changing it changes both.
                crossTab.CrossTabStyles.DataAreaStyle = crossTab.CrossTabStyles.TotalAreaStyle = new XRControlStyle()
                {
                    Name = "Data",
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight,
                };

                crossTab.CrossTabStyles.HeaderAreaStyle = new XRControlStyle()
                {
                    Name = "HeaderAndTotals",
                    BackColor = Color.WhiteSmoke
                };
                // The report gets the same data source as the cross-tab control.
                customCrossTabModel.DataSource = dataSource;

                return customCrossTabModel;
            }

        }
       
        return base.TryCreateCustomReport(model, dataSource, dataMember, customWizardData, report);
    }


    public override Task<DevExpress.XtraReports.UI.XtraReport> TryCreateCustomReportAsync(DevExpress.XtraReports.Wizards.XtraReportModel model, object dataSource, string dataMember, DevExpress.XtraReports.Web.ReportDesigner.DataContracts.CustomWizardData customWizardData, DevExpress.XtraReports.UI.XtraReport report) {
        // Runs the synchronous creation and wraps its result in a completed task.
        return Task.FromResult(TryCreateCustomReport(model, dataSource, dataMember, customWizardData, report));
    }

    // here you can add your own predefined options in the wizard for report types
    public override void CustomizeReportTypeList(DevExpress.XtraReports.Web.ReportDesigner.Services.ReportWizardTemplateCollection predefinedTypes) {
        // Adds a single entry whose ID matches CustomReportType.PPRReport, so choosing it leads
        // TryCreateCustomReport into the PPR branch; ImageClassName is the CSS class used for its
        // image.
        predefinedTypes.Add(new DevExpress.XtraReports.Web.ReportDesigner.DataContracts.ReportWizardTemplate { ID = "PPRReport", Text = "PPR Report", ImageClassName = "ppr-report-image" });
    }

    public override Task CustomizeReportTypeListAsync(DevExpress.XtraReports.Web.ReportDesigner.Services.ReportWizardTemplateCollection predefinedTypes) {
        CustomizeReportTypeList(predefinedTypes);
        return Task.CompletedTask;        
    }

    public override void CustomizeReportOnFinish(DevExpress.XtraReports.UI.XtraReport report) {
        Band tmBand = report.Bands.GetBandByType(typeof(ReportHeaderBand));
    }

    public override Task CustomizeReportOnFinishAsync(DevExpress.XtraReports.UI.XtraReport report) {
        CustomizeReportOnFinish(report);
        return Task.CompletedTask;
      }
} 
