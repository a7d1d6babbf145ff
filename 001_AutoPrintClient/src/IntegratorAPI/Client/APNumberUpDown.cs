using System.Drawing;
using System.Windows.Forms;

namespace Zennerel.AutoPrint.Client
{
    /// <summary>
    /// A NumericUpDown in the brand's colour.
    /// </summary>
    public class APNumberUpDown : NumericUpDown
    {
        public APNumberUpDown(Color color)
        {
            this.BackColor = color;
        }
    }
}
