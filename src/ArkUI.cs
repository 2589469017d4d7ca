using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalvoRix
{
    /// <summary>Shared helpers that build the web part's and the tool part's controls.</summary>
    public class ArkUI
    {
        public static readonly ArkUI Instance = new ArkUI();

        /// <summary>
        /// Writes the message into the control's output as HTML, after what the control already
        /// added. Messages such as the licence message carry their own markup.
        /// </summary>
        public void PrintException(Control control, Exception ex)
        {
            control.Controls.Add(new LiteralControl(ex.Message));
        }

        /// <summary>
        /// Writes the label and adds a list with one item per name of enumType, in order: its text
        /// from texts, its value the name. The item whose value is selectedValue is selected.
        /// </summary>
        public RadioButtonList AddRadioList(Control parent, string id, string selectedValue, string label, Type enumType, params string[] texts)
        {
            RadioButtonList list = new RadioButtonList() { ID = id };
            string[] names = Enum.GetNames(enumType);
            for (int i = 0; i < names.Length; i++)
            {
                ListItem li = new ListItem(texts[i], names[i]);
                li.Selected = names[i] == selectedValue;
                list.Items.Add(li);
            }
            parent.Controls.Add(new LiteralControl(label + ":<br />"));
            parent.Controls.Add(list);
            return list;
        }
    }
}
