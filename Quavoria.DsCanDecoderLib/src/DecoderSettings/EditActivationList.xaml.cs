/*
 * Shows a DbcXmlViewModel: Bind makes it the data context of the DataContainer element, so its
 * bindings read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public partial class EditActivationList : UserControl
    {

        public EditActivationList()
        {
            InitializeComponent();
        }

        public void Bind(DbcXmlViewModel avm)
        {
            this.DataContainer.DataContext = avm;
        }
    }
}
