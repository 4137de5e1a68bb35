/*
 * Base for a named filter setting: subclasses supply binary Read/Write, a default and an untyped
 * ValueBase, and call the two raise helpers so that bindings and the owning Source hear of
 * changes.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace NGPR.Filters
{
	public abstract class Property : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		internal event Action<Property, object, object> ValueChanged;

		protected Property(string name)
		{
			Name = name;
		}

		public abstract void Read(BinaryReader reader);
		public abstract void SetToDefault();
		public abstract void Write(BinaryWriter writer);

		public string Label { get; set; }
		public string ToolTip { get; set; }
		public string Name { get; private set; }
		public IPropertySource Source { get; internal set; }
		public object TemplateKey { get; set; }

		public abstract object ValueBase { get; set; }

		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			// Source is told after the PropertyChanged listeners, and only while it is non-null.
			if (Source != null)
				Source.OnPropertyChanged(this);
		}

		/// <summary>
		/// Unlike RaisePropertyChanged, this does not tell Source; only ValueChanged subscribers
		/// get the old and new values.
		/// </summary>
		protected void RaiseValueChanged(object oldValue, object newValue)
		{
			if (ValueChanged != null)
				ValueChanged(this, oldValue, newValue);
		}
	}
}
