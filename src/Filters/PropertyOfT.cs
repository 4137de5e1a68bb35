/*
 * Typed filter properties and their keyed collection. Property<T> runs each assignment through
 * OnCoerceValue, ignores values equal to the stored one, and only then raises ValueChanged and
 * PropertyChanged. The int and float kinds clamp to Minimum..Maximum, and each kind reads and
 * writes its value in binary and uses its own type as TemplateKey. Adding a property to a
 * PropertyCollection keys it by Name, points it at the owning filter and registers it with that
 * filter's UndoService, so later changes enter the undo history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Avanquest.Tools;

namespace NGPR.Filters
{
    public abstract class Property<T> : Property
    {
        private T _value;

        protected Property(String name) : base(name)
        {
        }

        protected Property(String name, T defaultValue) : base(name)
        {
            // Sets the field directly, so construction raises no events and the default is stored
            // uncoerced.
            DefaultValue = _value = defaultValue;
        }

        protected virtual T OnCoerceValue(T oldValue, T newValue)
        {
            return newValue;
        }

        /// <summary>
        /// Goes through Value, so the default is coerced and the change is raised like any edit.
        /// </summary>
        public sealed override void SetToDefault()
        {
            Value = DefaultValue;
        }

        public T DefaultValue { get; set; }

        public T Value
        {
            get { return _value; }
            set
            {
                // Coercion comes before the equality test. With Maximum 10 and the value already
                // 10, assigning 15 is clamped to 10 and raises nothing.
                value = OnCoerceValue(_value, value);
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                // Both events are raised after the field is updated, so handlers already read the
                // new value.
                T oldValue = _value;
                _value = value;
                RaiseValueChanged(oldValue, value);
                RaisePropertyChanged("Value");
            }
        }

        public override Object ValueBase
        {
            get { return _value; }
            // Unboxing throws InvalidCastException for a boxed value of another type, such as a
            // boxed int given to a FloatProperty.
            set { Value = (T)value; }
        }
    }

    public sealed class BoolProperty : Property<Boolean>
    {
        public BoolProperty(String name) : base(name)
        {
            // The type itself is the resource key that PropertyValueEditorSelector looks up.
            TemplateKey = typeof(BoolProperty);
        }
        public BoolProperty(String name, Boolean defaultValue) : base(name, defaultValue)
        {
            TemplateKey = typeof(BoolProperty);
        }
        public override void Read(BinaryReader reader)
        {
            // Assigns through Value, so loading raises ValueChanged like an edit.
            Value = reader.ReadBoolean();
        }
        public override void Write(BinaryWriter writer)
        {
            writer.Write(Value);
        }
    }

    public sealed class FloatProperty : Property<Single>
    {
        public FloatProperty(String name) : base(name)
        {
            TemplateKey = typeof(FloatProperty);
        }
        public FloatProperty(String name, Single defaultValue) : base(name, defaultValue)
        {
            TemplateKey = typeof(FloatProperty);
        }
        /// <summary>
        /// With bounds 0..10, 12.5 becomes 10 and -1 becomes 0. Both bounds start at 0, so before
        /// they are set every value coerces to 0. NaN fails both tests and passes through
        /// unchanged.
        /// </summary>
        protected override Single OnCoerceValue(Single oldValue, Single newValue)
        {
            if (newValue > Maximum)
            {
                newValue = Maximum;
            }
            else if (newValue < Minimum)
            {
                newValue = Minimum;
            }
            return newValue;
        }
        public override void Read(BinaryReader reader)
        {
            Value = reader.ReadSingle();
        }
        public override void Write(BinaryWriter writer)
        {
            writer.Write(Value);
        }
        /// <summary>
        /// Changing a bound does not clamp the current value; only the next assignment is clamped.
        /// </summary>
        public Single Maximum { get; set; }
        public Single Minimum { get; set; }
    }

    public sealed class IntProperty : Property<Int32>
    {
        public IntProperty(String name) : base(name)
        {
            TemplateKey = typeof(IntProperty);
        }

        public IntProperty(String name, Int32 defaultValue) : base(name, defaultValue)
        {
            TemplateKey = typeof(IntProperty);
        }

        /// <summary>
        /// Same clamping as FloatProperty, with the same zero bounds until set.
        /// </summary>
        protected override Int32 OnCoerceValue(Int32 oldValue, Int32 newValue)
        {
            if (newValue > Maximum)
            {
                newValue = Maximum;
            }
            else if (newValue < Minimum)
            {
                newValue = Minimum;
            }
            return newValue;
        }

        public override void Read(BinaryReader reader)
        {
            Value = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(Value);
        }

        public Int32 Maximum { get; set; }

        public Int32 Minimum { get; set; }
    }

    public sealed class PropertyCollection : ICollection<Property>
    {
        /// <summary>
        /// Keyed by Name, so adding a second property with the same name throws ArgumentException
        /// before that property is touched.
        /// </summary>
        private readonly Dictionary<String, Property> _dic;
        private readonly ResizeFilter _source;

        public PropertyCollection(ResizeFilter source)
        {
            _dic = new Dictionary<String, Property>();
            _source = source;
        }

        public void Add(Property item)
        {
            _dic.Add(item.Name, item);
            // RegisterProperty records the current value as the reset value, so set a property's
            // value before adding it.
            item.Source = _source;
            _source.UndoService.RegisterProperty(item);
        }

        /// <summary>
        /// Clear and Remove both throw, so added properties stay for the collection's life even
        /// though IsReadOnly reports false.
        /// </summary>
        void ICollection<Property>.Clear()
        {
            throw new NotSupportedException();
        }

        public Boolean Contains(Property item)
        {
            // Searches the values one by one, not by key.
            return _dic.ContainsValue(item);
        }

        public void CopyTo(Property[] array, Int32 arrayIndex)
        {
            _dic.Values.CopyTo(array, arrayIndex);
        }

        public Int32 Count => _dic.Count;

        public Boolean IsReadOnly => false;

        public Boolean Remove(Property item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<Property> GetEnumerator()
        {
            return _dic.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dic.Values.GetEnumerator();
        }

        public Property this[String name]
        {
            get
            {
                // An unknown name gives null instead of an exception, but a null name throws
                // ArgumentNullException.
                Property property;
                _dic.TryGetValue(name, out property);
                return property;
            }
        }
    }
}
