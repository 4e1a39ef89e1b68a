/*
 * Provides the model behind the job container: it creates a workspace view together with a
 * workspace view model built around that view, and exposes both as properties that raise change
 * notifications. Each setter returns early when the value is unchanged, so a notification is
 * raised only on a real change. JobService can only be replaced from inside this class.
 */
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
    public class JobContainerModel : ModelBase
    {
        private WorkspaceView _workspaceView;
        public WorkspaceView WorkspaceView
        {
            get
            {
                return _workspaceView;
            }
            set
            {
                if (_workspaceView == value)
                {
                    return;
                }

                _workspaceView = value;
                RaisePropertyChanged("WorkspaceView");
            }
        }


        private IWorkspaceService _jobService;
        public IWorkspaceService JobService
        {
            get
            {
                return _jobService;
            }
            private set
            {
                if (_jobService == value)
                {
                    return;
                }

                _jobService = value;
                RaisePropertyChanged("JobService");
            }
        }

        public JobContainerModel()
        {
            WorkspaceView = new WorkspaceView();
            // The view must exist before this line, because the view model is constructed around
            // it.
            JobService = new WorkspaceViewModel(WorkspaceView);
        }
    }
}
