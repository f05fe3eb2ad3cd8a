/*
 * View models for a drag-and-drop surface. DragDropViewModel exposes the provider's option
 * collection plus two fixed options, the default backup folder and choose-destination. Each fixed
 * option is wrapped in a StaticDragDropOptionViewModel that adds an Active flag and change
 * notification for binding.
 */
using System;
using System.Collections.ObjectModel;
using Amazon.CloudDrive.Services.DragDrop;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DragDrop
{
    public class DragDropViewModel : ReactiveLiteObject
    {
        public DragDropViewModel(
            [AllowNull]IDragDropOptionProvider optionProvider,
            [AllowNull]DefaultFolderBackupOption defaultFolderOption,
            [AllowNull] ChooseDestinationOption chooseFolderOption)
        {
            // The parameters are marked AllowNull, so each dependency is checked here by hand and
            // a missing one throws ArgumentNullException before any property is set.
            if (optionProvider == null)
            {
                throw new ArgumentNullException(nameof(optionProvider));
            }

            if (defaultFolderOption == null)
            {
                throw new ArgumentNullException(nameof(defaultFolderOption));
            }

            if (chooseFolderOption == null)
            {
                throw new ArgumentNullException(nameof(chooseFolderOption));
            }

            // The provider's collection object itself is exposed rather than a copy, so items the
            // provider adds or removes later show up in bindings.
            Options = optionProvider.Options;
            DefaultFolderOption = new StaticDragDropOptionViewModel(defaultFolderOption);
            ChooseFolderOption = new StaticDragDropOptionViewModel(chooseFolderOption);
        }

        public ObservableCollection<IDragDropOption> Options { get; }
        public StaticDragDropOptionViewModel DefaultFolderOption { get; }
        public StaticDragDropOptionViewModel ChooseFolderOption { get; }
    }

    public class StaticDragDropOptionViewModel : ReactiveLiteObject
    {
        private bool _active;
        private IDragDropOption _dragDropOption;
        
        public StaticDragDropOptionViewModel([AllowNull]IDragDropOption dragDropOption)
        {
            if (dragDropOption == null)
            {
                throw new ArgumentNullException(nameof(dragDropOption));
            }

            _dragDropOption = dragDropOption;
        }

        /// <summary>
        /// Active and DragDropOption raise a property change notification only when the new value
        /// differs from the stored one.
        /// </summary>
        public bool Active
        {
            get => _active;
            set => this.RaiseAndSetIfChanged(ref _active, value);
        }

        public IDragDropOption DragDropOption
        {
            get => _dragDropOption;
            set => this.RaiseAndSetIfChanged(ref _dragDropOption, value);
        }
    }
}
