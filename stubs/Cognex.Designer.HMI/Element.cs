// Stand-in for the Cognex Designer's HMI element: the base of the controls the Designer places on
// its HMI pages. The Designer itself is not rebuilt.
using System.Windows.Controls;

namespace Cognex.Designer.HMI.Controls
{
    /// <summary>
    /// A control the Designer places on an HMI page.
    /// </summary>
    public class Element : UserControl
    {
    }
}
