// Stand-in for the Maps host's named list of selected tiles.
using System;
using System.ComponentModel;

namespace Maps.Plugins.Interfaces
{
    public interface ISelectedTileList : INotifyPropertyChanged
    {
        Guid Guid { get; }

        string Name { get; }
    }

    public class SelectedTileList : ISelectedTileList
    {
        private string name;

        public SelectedTileList(Guid guid, string name)
        {
            Guid = guid;
            this.name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
    }
}
