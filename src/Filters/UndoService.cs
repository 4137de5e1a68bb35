using System.Collections.Generic;

namespace NGPR.Filters
{
    /// <summary>
    /// Records the value changes of the registered properties, steps back and forth through them,
    /// and brings every property back to its value at the last Reset (or at registration).
    /// </summary>
    public sealed class UndoService
    {
        private readonly List<KeyValuePair<Property, object[]>> _history = new List<KeyValuePair<Property, object[]>>();
        private readonly Dictionary<Property, object> _resetValues = new Dictionary<Property, object>();
        private int _position;
        private bool _isApplying;

        public bool CanUndo => _position > 0;

        public bool CanRedo => _position < _history.Count;

        public bool CanReset
        {
            get
            {
                foreach (var pair in _resetValues)
                {
                    if (!Equals(pair.Key.ValueBase, pair.Value))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void RegisterProperty(Property property)
        {
            _resetValues[property] = property.ValueBase;
            property.ValueChanged += HandleValueChanged;
        }

        private void HandleValueChanged(Property property, object oldValue, object newValue)
        {
            if (_isApplying)
            {
                return;
            }
            _history.RemoveRange(_position, _history.Count - _position);
            _history.Add(new KeyValuePair<Property, object[]>(property, new[] { oldValue, newValue }));
            _position++;
        }

        public void Undo()
        {
            if (CanUndo)
            {
                _position--;
                Apply(_history[_position].Key, _history[_position].Value[0]);
            }
        }

        public void Redo()
        {
            if (CanRedo)
            {
                Apply(_history[_position].Key, _history[_position].Value[1]);
                _position++;
            }
        }

        /// <summary>Forgets the history; the current values become the ones ResetUndoRedo restores.</summary>
        public void Reset()
        {
            _history.Clear();
            _position = 0;
            foreach (var property in new List<Property>(_resetValues.Keys))
            {
                _resetValues[property] = property.ValueBase;
            }
        }

        /// <summary>Brings every property back to its value at the last Reset and clears the history.</summary>
        public void ResetUndoRedo()
        {
            foreach (var pair in _resetValues)
            {
                Apply(pair.Key, pair.Value);
            }
            _history.Clear();
            _position = 0;
        }

        private void Apply(Property property, object value)
        {
            _isApplying = true;
            try
            {
                property.ValueBase = value;
            }
            finally
            {
                _isApplying = false;
            }
        }
    }
}
