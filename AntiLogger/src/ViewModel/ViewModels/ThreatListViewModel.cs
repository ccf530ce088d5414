/*
 * Before the shared ignore handling, this threat list view model broadcasts the ignored entry for
 * a removal animation; closing the safety query defers entirely to the base.
 */
namespace AntiLogger.ViewModel.ViewModels {
    public class ThreatListViewModel : AbstractThreatViewModel{

        public override void IgnoreProcess(object obj) {
            Model.Mediator.Mediator.Instance.NotifyColleagues(Model.Mediator.MediatorToken.AnimateListItemRemoval, (AntiLoggerGlobal.Models.ThreatEntry)obj);
            base.IgnoreProcess(obj);
        }

        public override void CloseSafetyQuery(object obj) {
            base.CloseSafetyQuery(obj);
        }

    }
}
