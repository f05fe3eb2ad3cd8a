using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Base of the state objects and view models: an NSObject that raises property change
    /// notifications, without ReactiveUI's own ReactiveObject.
    /// </summary>
    public abstract class ReactiveLiteObject : NSObject, IReactiveObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            IReactiveObjectExtensions.RaisePropertyChanged(this, propertyName);
            // ReactiveUI raises the event itself only for an object subscribed to its own changes, as
            // ReactiveObject is; its handlers are called here.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanging([CallerMemberName] string propertyName = null)
        {
            IReactiveObjectExtensions.RaisePropertyChanging(this, propertyName);
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected TRet RaiseAndSetIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }

            RaisePropertyChanging(propertyName);
            backingField = newValue;
            RaisePropertyChanged(propertyName);
            return newValue;
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            PropertyChanging?.Invoke(this, args);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
