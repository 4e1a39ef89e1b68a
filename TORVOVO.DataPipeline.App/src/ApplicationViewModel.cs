/*
 * Bindable base view model that holds the shared file metadata manager for derived view models,
 * and a user interaction service reached through a lazy wrapper.
 */
using System;
using Prism.Mvvm;
using IUserInteractionService = TORVOVO.Core.Services.IUserInteractionService;

namespace TORVOVO.DataPipeline.App
{
    public class ApplicationViewModel: BindableBase
    {
        private readonly Lazy<IUserInteractionService> _messageService;
        private Common.Components.FileMetadataManager _fileMetadataManager;

        protected IUserInteractionService MessageService
        {
            get {return _messageService.Value;}
        }

        /// <summary>
        /// Plain get/set with no change notification, so bindings do not see a replaced manager.
        /// </summary>
        public Common.Components.FileMetadataManager FileMetadataManager
        {
            get { return _fileMetadataManager; }
            set { _fileMetadataManager = value; }
        }
    }
}
