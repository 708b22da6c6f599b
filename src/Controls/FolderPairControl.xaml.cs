/*
 * Code-behind for one folder pair entry. Each tap handler takes the FolderPairModel from
 * DataContext and the FolderPairViewModel from ViewModel, marks the routed event handled, and
 * passes the model on. Left, right and direction taps run the view model's commands, while a
 * remove tap is sent as a "RemovePair" message.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Catel.MVVM;
using Catel.MVVM.Views;
using System.Windows.Controls.Primitives;
using Catel.Windows;
using Catel.Windows.Controls;
using Catel.Services;
using Catel.Messaging;
using ElretraUltrasyncLib;


namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for FolderPairControl.xaml
    /// </summary>
    public partial class FolderPairControl : Catel.Windows.Controls.UserControl
    {
        public FolderPairControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }


        private void PairEnabled_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void PairEnabled_Unchecked(object sender, RoutedEventArgs e)
        {

        }


        private void OnLeftFolderTapped(object sender, RoutedEventArgs e)
        {
            Models.FolderPairModel folderPair = this.DataContext as Models.FolderPairModel;
            // Handled is set before the null checks, so the event stops routing even when nothing
            // is executed.
            e.Handled = true;

            ViewModels.FolderPairViewModel vm = this.ViewModel as ViewModels.FolderPairViewModel;
            
            if (vm != null && folderPair != null)
            {
                // The model is passed as the command parameter, so the view model acts on this
                // pair and not on its own state.
                vm.LeftFolderTapped.Execute(folderPair);
            }
        }

        private void OnRightFolderTapped(object sender, RoutedEventArgs e)
        {
            Models.FolderPairModel folderPair = this.DataContext as Models.FolderPairModel;
            e.Handled = true;

            ViewModels.FolderPairViewModel vm = this.ViewModel as ViewModels.FolderPairViewModel;
            if (vm != null && folderPair != null)
            {
                vm.RightFolderTapped.Execute(folderPair);
            }
        }

        private void OnDirectionTapped(object sender, RoutedEventArgs e)
        {
            Models.FolderPairModel folderPair = this.DataContext as Models.FolderPairModel;
            e.Handled = true;

            // Switch our images and direction 
            ViewModels.FolderPairViewModel vm = this.ViewModel as ViewModels.FolderPairViewModel;
            if (vm != null && folderPair != null)
            {
                vm.DirectionTapped.Execute(folderPair);
            }

        }

        private void OnRemovedTapped(object sender, RoutedEventArgs e)
        {
            Models.FolderPairModel folderPair = this.DataContext as Models.FolderPairModel;
            e.Handled = true;

            // Tell view model to delete this
            ViewModels.FolderPairViewModel vm = this.ViewModel as ViewModels.FolderPairViewModel;
            if (vm != null && folderPair != null)
            {
                // Removal goes through the default Catel message mediator instead of the view
                // model. Recipients registered for FolderPairModel messages with the "RemovePair"
                // tag receive the pair, so this control removes nothing itself.
                var serviceLocator = Catel.IoC.ServiceLocator.Default;
                var messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                messageMediator.SendMessage<Models.FolderPairModel>(folderPair, "RemovePair");
            }
        }
    } //*Class
} //*Namespace
