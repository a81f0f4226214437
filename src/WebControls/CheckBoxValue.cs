/*
 * Adds a Value string to CheckBox, used to carry each language's ID for saving.
 */
using System.Web.UI.WebControls;

namespace Velririx.EPiSiteMap.WebControls
{
    /// <summary>
    /// checkbox derivative that includes a value field - required for the language! hackery
    /// </summary>
    public class CheckBoxValue : CheckBox
    {
        public string Value { get; set; }
    }
}
