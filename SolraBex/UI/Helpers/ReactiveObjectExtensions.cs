using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ReactiveObjectExtensions
    {
        /// <summary>
        /// Emits the current value at subscription and then each later change, because
        /// ObservableForProperty is called with beforeChange and skipInitialValue set to false.
        /// </summary>
        public static IObservable<TValue> ObservableForPropertyValue<TViewModel, TValue>(this TViewModel source, Expression<Func<TViewModel, TValue>> property)
            where TViewModel : class
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (property == null) throw new ArgumentNullException(nameof(property));
            return source.ObservableForProperty(property, false, false)
                .Select(c => c.Value);
        }
    }
}
