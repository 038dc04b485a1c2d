/*
 * Plain UserControl subclass adding nothing beyond a parameterless constructor.
 */
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.MVP
{
    public class View : UserControl
    {
        public View()
            : base()
        {

        }
    }
}
