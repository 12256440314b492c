// Stand-in for DevExpress Reporting's layout files: not DevExpress. The layout is the stand-in's
// own XML: the report's name, parameters, JSON data source, localization items, and its bands
// and controls with their expression bindings.
using System.Xml.Linq;
using DevExpress.DataAccess.Json;
using DevExpress.XtraReports.Localization;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI.CrossTab;

namespace DevExpress.XtraReports.UI
{
    internal static class Layout
    {
        private static readonly string[] TextProperties = ["Name", "Text", "DataMember", "TextFormatString"];

        public static void Save(XtraReport report, Stream stream)
        {
            var root = new XElement("XtraReport",
                new XAttribute("Name", report.Name), new XAttribute("DisplayName", report.DisplayName),
                new XAttribute("DataMember", report.DataMember),
                new XElement("Parameters", report.Parameters.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name), new XAttribute("Type", p.Type.FullName!),
                    new XAttribute("Visible", p.Visible), new XAttribute("Value", p.Value?.ToString() ?? "")))),
                new XElement("LocalizationItems", report.LocalizationItems.Select(i => new XElement("Item",
                    new XAttribute("Component", i.Component), new XAttribute("Culture", i.Culture),
                    new XAttribute("Property", i.PropertyName), new XAttribute("Value", i.Value)))),
                new XElement("Bands", report.Bands.Select(b => Control(b, report))));
            // Only a JsonDataSource is written here, as its name and raw JSON text, and any other
            // data source is left out of the layout. DevExpress, by contrast, serializes the
            // report's data source components into the layout as well.
            if (report.DataSource is JsonDataSource json)
            {
                root.Add(new XElement("DataSource", new XAttribute("Name", json.Name), json.JsonSource?.Json ?? ""));
            }
            using var writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true });
            root.Save(writer);
        }

        private static XElement Control(XRControl control, XtraReport report)
        {
            var element = new XElement("Control", new XAttribute("Type", control.GetType().Name));
            // Only these four text properties are written, and only when nonempty, together with
            // the bindings, cross-tab fields and nested controls. Sizes, locations, fonts, colors
            // and styles are dropped, whereas a DevExpress XML layout keeps a control's geometry
            // and appearance.
            foreach (string name in TextProperties)
            {
                if (control.GetType().GetProperty(name)?.GetValue(control) is string value && value != "")
                {
                    element.Add(new XAttribute(name, value));
                }
            }
            if ((control as DetailReportBand)?.DataSource is object bandSource && bandSource == report.DataSource
                || (control as XRCrossTab)?.DataSource is object tableSource && tableSource == report.DataSource)
            {
                element.Add(new XAttribute("UsesReportDataSource", true));
            }
            if (control is XRCrossTab crossTab)
            {
                element.Add(crossTab.RowFields.Select(f => new XElement("RowField", f.FieldName)),
                    crossTab.ColumnFields.Select(f => new XElement("ColumnField", f.FieldName)),
                    crossTab.DataFields.Select(f => new XElement("DataField", f.FieldName)));
            }
            element.Add(control.ExpressionBindings.Select(b => new XElement("Binding",
                new XAttribute("Property", b.PropertyName), new XAttribute("Expression", b.Expression))));
            element.Add(control.Controls.Select(c => Control(c, report)));
            return element;
        }

        public static void Load(XtraReport report, Stream stream)
        {
            var root = XElement.Load(stream);
            report.Name = (string?)root.Attribute("Name") ?? "";
            report.DisplayName = (string?)root.Attribute("DisplayName") ?? "";
            report.DataMember = (string?)root.Attribute("DataMember") ?? "";
            report.Parameters.Clear();
            foreach (var p in root.Element("Parameters")?.Elements() ?? [])
            {
                var type = Type.GetType((string)p.Attribute("Type")!) ?? typeof(string);
                report.Parameters.Add(new Parameter
                {
                    Name = (string)p.Attribute("Name")!, Type = type, Visible = (bool)p.Attribute("Visible")!,
                    Value = Convert.ChangeType((string)p.Attribute("Value")!, type)
                });
            }
            report.LocalizationItems.Clear();
            foreach (var i in root.Element("LocalizationItems")?.Elements() ?? [])
            {
                report.LocalizationItems.Add(new LocalizationItem((string)i.Attribute("Component")!, (string)i.Attribute("Culture")!,
                    (string)i.Attribute("Property")!, (string)i.Attribute("Value")!));
            }
            report.DataSource = null;
            if (root.Element("DataSource") is XElement source)
            {
                var json = new JsonDataSource { Name = (string?)source.Attribute("Name") ?? "", JsonSource = new CustomJsonSource(source.Value) };
                json.Fill();
                report.DataSource = json;
            }
            report.Bands.Clear();
            foreach (var band in root.Element("Bands")?.Elements() ?? [])
            {
                report.Bands.Add((Band)Control(band, report));
            }
        }

        private static XRControl Control(XElement element, XtraReport report)
        {
            var type = typeof(XRControl).Assembly.GetType("DevExpress.XtraReports.UI." + (string)element.Attribute("Type")!)!;
            var control = (XRControl)Activator.CreateInstance(type)!;
            foreach (string name in TextProperties)
            {
                if (element.Attribute(name) is XAttribute value)
                {
                    type.GetProperty(name)!.SetValue(control, value.Value);
                }
            }
            if ((bool?)element.Attribute("UsesReportDataSource") == true)
            {
                type.GetProperty("DataSource")!.SetValue(control, report.DataSource);
            }
            if (control is XRCrossTab crossTab)
            {
                element.Elements("RowField").ToList().ForEach(f => crossTab.RowFields.Add(new CrossTabRowField { FieldName = f.Value }));
                element.Elements("ColumnField").ToList().ForEach(f => crossTab.ColumnFields.Add(new CrossTabColumnField { FieldName = f.Value }));
                element.Elements("DataField").ToList().ForEach(f => crossTab.DataFields.Add(new CrossTabDataField { FieldName = f.Value }));
            }
            foreach (var binding in element.Elements("Binding"))
            {
                control.ExpressionBindings.Add(new ExpressionBinding((string)binding.Attribute("Property")!, (string)binding.Attribute("Expression")!));
            }
            foreach (var child in element.Elements("Control"))
            {
                control.Controls.Add(Control(child, report));
            }
            return control;
        }
    }
}
