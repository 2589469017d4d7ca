// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages, which can't be had here: only the
// members that the web part and its tool part use, built on System.Web's Control. The host (the
// example page, or a test) does SharePoint's part: it keeps the settings and fills the tool pane.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage { Shared }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { }
    }

    public class WebPart : Control
    {
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }
    }

    /// <summary>Holds the tool parts of the web part being edited.</summary>
    public class ToolPane : Control, INamingContainer
    {
        public WebPart SelectedWebPart { get; set; }
    }

    /// <summary>A naming container, so posted values reach the controls it creates.</summary>
    public class ToolPart : Control, INamingContainer
    {
        public string Title { get; set; }

        public ToolPane ParentToolPane { get { return Parent as ToolPane; } }

        public virtual void ApplyChanges() { }
    }

    /// <summary>SharePoint's standard tool part; the stand-in shows nothing.</summary>
    public class WebPartToolPart : ToolPart { }
}
