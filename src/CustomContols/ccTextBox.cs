using System.Windows.Controls;

namespace _VelbeVia.CustomContols
{
    /// <summary>
    /// The login page's text box; it keeps TextBox's own look.
    /// </summary>
    public class ccTextBox : TextBox
    {
    }
}
