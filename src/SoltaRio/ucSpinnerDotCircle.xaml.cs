using System.Windows.Controls;

namespace SoltaRio
{
    /// <summary>
    /// Interaction logic for ucSpinnerDotCircle.xaml
    /// </summary>
    public partial class ucSpinnerDotCircle : UserControl
    {
        public ucSpinnerDotCircle()
        {
            InitializeComponent();
        }
    }
}
