/*
 * Code-behind for the modal results dialog; BaseTestVM.DisplayResults sets its DataContext before
 * showing it.
 */
using System.Windows;
using System.Windows.Controls;
using NetworkTestTool.ViewModel;
using NetworkTestTool.Converter;

namespace NetworkTestTool
{
    /// <summary>
    /// Interaction logic for ResultWindow.xaml
    /// </summary>
    public partial class ResultWindow : Window
    {
        public ResultWindow()
        {
            InitializeComponent();

        }
    }
}
