/*
 * Base for the wrapper classes: it holds the wrapped record in Data and raises PropertyChanged by
 * property name.
 */
using System.ComponentModel;

namespace SydaLorConfigurator.Observables
{
    abstract class Observable<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public T Data { get; set; }

        protected void OnPropertyChanged(string name)
        {
            // Reading the event once keeps the null check and the call on the same delegate.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public abstract void NotifyAllPropertyChanges();
    }
}
