// Stand-in for ActiveReports (DataDynamics), a report renderer that no registry serves, written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DataDynamics.ActiveReports
{
    /// <summary>A report laid out in code: its sections and page settings.</summary>
    public class ActiveReport : Component, ISupportInitialize
    {
        public ActiveReport()
        {
            PageSettings = new PageSettings();
            Sections = new List<Section>();
            StyleSheet = new List<DDCssLib.StyleSheetRule>();
        }

        /// <summary>Raised when the report's data is about to be read.</summary>
        public event EventHandler DataInitialize;

        public bool MasterReport { get; set; }
        public PageSettings PageSettings { get; private set; }
        public float PrintWidth { get; set; }
        public string Script { get; set; }
        public List<Section> Sections { get; private set; }
        public bool ShowParameterUI { get; set; }
        public List<DDCssLib.StyleSheetRule> StyleSheet { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PageSettings
    {
        public PageSettings()
        {
            Margins = new Margins();
        }

        public Margins Margins { get; private set; }
        public float PaperHeight { get; set; }
        public float PaperWidth { get; set; }
    }

    public class Margins
    {
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
    }

    /// <summary>
    /// NewPage here has only After, which is also its default value, so a GroupHeader whose NewPage
    /// is never set reads After; in ActiveReports the enum also has None, Before and BeforeAfter,
    /// and an unset group header starts no new page.
    /// </summary>
    public enum NewPage { After }

    /// <summary>
    /// SizeModes here has only Zoom, which is therefore also its default; ActiveReports also offers
    /// Clip and Stretch for a picture.
    /// </summary>
    public enum SizeModes { Zoom }

    /// <summary>A band of the report that holds controls.</summary>
    public abstract class Section
    {
        protected Section()
        {
            Controls = new ControlCollection();
        }

        public string Name { get; set; }
        public float Height { get; set; }
        public bool CanGrow { get; set; }
        public ControlCollection Controls { get; private set; }
    }

    public class ControlCollection : List<ARControl>
    {
    }

    public class ReportHeader : Section { }
    public class ReportFooter : Section { }
    public class PageHeader : Section { }
    public class PageFooter : Section { }
    public class GroupFooter : Section { }

    public class GroupHeader : Section
    {
        public NewPage NewPage { get; set; }
    }

    public class Detail : Section
    {
        public float ColumnSpacing { get; set; }
    }

    /// <summary>A control placed on a section.</summary>
    public abstract class ARControl : ISupportInitialize
    {
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class TextBox : ARControl
    {
        public string DataField { get; set; }
        public string Style { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }
        public bool CanGrow { get; set; }
    }

    public class Label : ARControl
    {
        public string DataField { get; set; }
        public string HyperLink { get; set; }
        public string Style { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class CheckBox : ARControl
    {
        public string Style { get; set; }
        public string Text { get; set; }
    }

    public class ReportInfo : ARControl
    {
        public string FormatString { get; set; }
        public string Style { get; set; }
    }

    public class Picture : ARControl
    {
        public string HyperLink { get; set; }
        public System.IO.Stream ImageData { get; set; }
        public System.Drawing.Color LineColor { get; set; }
        public SizeModes SizeMode { get; set; }
    }

    public class Line : ARControl
    {
        public float LineWeight { get; set; }
        public float X1 { get; set; }
        public float X2 { get; set; }
        public float Y1 { get; set; }
        public float Y2 { get; set; }
    }

    public class Shape : ARControl
    {
        public float RoundingRadius { get; set; }
    }
}

namespace DDCssLib
{
    /// <summary>A named style of the report's style sheet, optionally based on another.</summary>
    public class StyleSheetRule
    {
        public StyleSheetRule(string rule, string name)
            : this(rule, name, null)
        {
        }

        public StyleSheetRule(string rule, string name, string basedOn)
        {
            Rule = rule;
            Name = name;
            BasedOn = basedOn;
        }

        public string Rule { get; private set; }
        public string Name { get; private set; }
        public string BasedOn { get; private set; }
    }
}
