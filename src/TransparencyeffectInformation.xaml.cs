using System.Windows.Controls;

namespace Transparencyeffect
{
    /// <summary>
    /// The plug-in's custom UI: the text with the link and the transparency switch.
    /// </summary>
    public partial class TransparencyeffectInformation : UserControl
    {
        public TransparencyeffectInformation()
        {
            InitializeComponent();
        }
    }
}
