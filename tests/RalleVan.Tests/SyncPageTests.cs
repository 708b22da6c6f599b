/*
 * Tests page-three view models through Catel's message mediator taken from the ServiceLocator. The
 * progress test registers OnFileProgress for "FileProgress" and sends per-file messages tagged
 * with a direction letter plus the long path. It then checks the row's bar and the deltas that
 * were passed on. The other tests check that the ALL pair's direction is copied to every conflict
 * pair, and that No gives a false answer by the time "YesNoComplete" is sent.
 */
using System.Collections.Generic;
using Catel.IoC;
using Catel.Messaging;
using RalleVan.Models;
using RalleVan.ViewModels;
using Xunit;

namespace RalleVan.Tests
{
    /// <summary>
    /// Page 3: the window's per-file progress messages ("S"/"R" + path, bytes so far) move the
    /// file's own bar and reach SyncViewModel as "FileProgress" deltas; the conflict dialog's ALL
    /// row; the confirmation asked before a transfer is cancelled.
    /// </summary>
    [Collection("Program state")]
    public class SyncPageTests
    {
        /// <summary>
        /// Collects, in order, each byte delta the FileViewModel forwards.
        /// </summary>
        readonly List<ulong> deltas = new List<ulong>();

        void OnFileProgress(ulong bytes)
        {
            deltas.Add(bytes);
        }

        [Fact]
        public void FileProgressMovesTheFileAndSendsTheGrowthOnly()
        {
            FileModel file = new FileModel();
            FileViewModel vm = new FileViewModel(file);
            vm.FileSize = 1000;
            vm.LongFilePath = "//?/C:/Sync/a.jpg";
            // Loading the row is what subscribes it to messages tagged with its own path, and the
            // later CloseViewModel removes that subscription.
            vm.InitializeViewModel(); // the row's control is loaded
            IMessageMediator mediator = ServiceLocator.Default.ResolveType<IMessageMediator>();
            mediator.Register<ulong>(this, OnFileProgress, "FileProgress");

            // 400 of 1000 bytes sets 40 percent and forwards a first delta of 400.
            mediator.SendMessage<ulong>(400, "S//?/C:/Sync/a.jpg");
            Assert.Equal(40, file.CurrentProgress);
            // Reaching 1000 forwards only the growth, 600, and sets 100 percent. The other.jpg
            // message carries a different tag and is ignored.
            mediator.SendMessage<ulong>(1000, "S//?/C:/Sync/a.jpg");
            mediator.SendMessage<ulong>(1000, "S//?/C:/Sync/other.jpg");
            // A row gone from the page (its control unloaded) no longer answers.
            vm.CloseViewModel();
            // After closing, 1500 under R changes nothing, so the deltas stay 400 and 600 and
            // BytesTransferred stays at 1000.
            mediator.SendMessage<ulong>(1500, "R//?/C:/Sync/a.jpg");

            mediator.Unregister<ulong>(this, OnFileProgress, "FileProgress");
            Assert.Equal(new ulong[] { 400, 600 }, deltas);
            Assert.Equal(100, file.CurrentProgress);
            Assert.Equal(1000UL, file.BytesTransferred);
            // Keeps vm reachable until this point, so garbage collection cannot be the reason the
            // row stopped answering.
            System.GC.KeepAlive(vm);
        }

        [Fact]
        public void TheAllRowSetsEveryConflict()
        {
            ConflictModel model = new ConflictModel();
            model.AllPair = new ConflictPairModel(new ConflictFileModel(), new ConflictFileModel());
            model.ConflictPairs.Add(new ConflictPairModel(new ConflictFileModel(), new ConflictFileModel()));
            model.ConflictPairs.Add(new ConflictPairModel(new ConflictFileModel(), new ConflictFileModel()));
            ConflictDialogViewModel vm = new ConflictDialogViewModel(model);

            // The direction is set on the model after the view model is built, so the copy to each
            // pair comes from a change handler and not from construction.
            model.AllPair.Direction = ConflictPairModel.Directions.Skip;

            Assert.All(vm.ConflictModel.ConflictPairs, pair => Assert.Equal(ConflictPairModel.Directions.Skip, pair.Direction));
        }

        [Fact]
        public void NoKeepsTheTransferGoing()
        {
            MetroYesNoModel model = new MetroYesNoModel();
            MetroYesNoDialogViewModel vm = new MetroYesNoDialogViewModel(model);

            // Answer is read when "YesNoComplete" arrives, so false shows DoNo had set it before
            // the dialog finished.
            bool answered = TestSetup.OnMessage<int, bool>("YesNoComplete", code => model.Answer, () => vm.DoNo.Execute());

            Assert.False(answered);
        }
    }
}
