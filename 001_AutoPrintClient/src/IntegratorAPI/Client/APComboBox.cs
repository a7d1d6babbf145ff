using System.Drawing;
using System.Windows.Forms;

namespace Zennerel.AutoPrint.Client
{
    /// <summary>
    /// A ComboBox in the brand's colour.
    /// </summary>
    public class APComboBox : ComboBox
    {
        public APComboBox(Color color)
        {
            this.BackColor = color;
        }
    }
}
