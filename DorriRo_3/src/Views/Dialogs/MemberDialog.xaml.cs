/*
 * Modal picker that lets the user choose a member for a casting, or hand off to a second dialog.
 * The choice stays in the view model, and DialogResult tells the caller whether a pick was made.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriRo_SDK.Models;
using DorriRo_3.ViewModels;

namespace DorriRo_3.Views.Dialogs
{
    public partial class MemberDialog : Window
    {
        private App app = (App)Application.Current;
        private MemberDialogViewModel vm;
        public MemberDialog(Casting casting)
        {
            vm = new MemberDialogViewModel(casting);
            
            // DataContext is set before InitializeComponent so the bindings resolve against the
            // view model from the start.
            this.DataContext = vm;
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The class list comes from the app when the window loads, and the first class is
            // preselected only when the list is not empty.
            vm.Classes = app.Classes;
            if (vm.Classes.Count > 0)
                vm.SelectedClass = vm.Classes[0];
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selected class means a cancelled dialog returns with no class set.
            vm.SelectedClass = null;
            DialogResult = false;
        }

        private void btnOthers_Click(object sender, RoutedEventArgs e)
        {
            OthersDialog dialog = new OthersDialog(vm.Casting, true);
            dialog.ShowDialog();
            // A true result from the other dialog closes this one as chosen. False with IsBack
            // unset closes it as cancelled. A back return leaves this dialog open.
            if (dialog.DialogResult == true)
                DialogResult = true;
            else if ((dialog.DialogResult == false) && !dialog.IsBack)
                DialogResult = false;
        }
        
        private void imgMember_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each member image or text carries its RemoteUser in Tag, and setting DialogResult
            // closes the modal dialog.
            vm.SelectedUser = (sender as Image).Tag as RemoteUser;
            DialogResult = true;
        }
        private void txtMember_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            vm.SelectedUser = (sender as TextBlock).Tag as RemoteUser;
            DialogResult = true;
        }
    }
}
