// Stand-in for the Maps host's view-model base class: property-change notification and disposal.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    public abstract class ViewModelBase : IViewModel, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            OnDispose(true);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
