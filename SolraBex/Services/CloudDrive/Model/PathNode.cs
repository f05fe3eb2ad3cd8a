using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// A node at a depth of a folder path (0 = root). Size, Count and StatsBailed are filled in
    /// later by background folder-stats tasks, so changes are announced for the UI.
    /// </summary>
    public class PathNode : INotifyPropertyChanged
    {
        private readonly string _name;
        private long? _size;
        private long? _count;
        private bool? _statsBailed;

        public PathNode(Node node, int depth) : this(null, node, depth)
        {
        }

        public PathNode([NullGuard.AllowNull] string name, Node node, int depth)
        {
            _name = name;
            Node = node;
            Depth = depth;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Node Node { get; }

        /// <summary>The given name, else the node's own name.</summary>
        public string Name => _name ?? Node?.Name;

        public string NodeId => Node?.NodeId;

        public bool IsRoot => Node?.IsRoot ?? false;

        public int Depth { get; }

        public long? Size { get => _size; set => Set(ref _size, value); }

        public long? Count { get => _count; set => Set(ref _count, value); }

        public bool? StatsBailed { get => _statsBailed; set => Set(ref _statsBailed, value); }

        public override string ToString() => $"{Depth}:{Name}";

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
