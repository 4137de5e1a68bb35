/*
 * Saves a filter's settings to a binary preset file and reads them back. Save writes the format
 * version 1, the description, a total count, then each property's name followed by the property's
 * own encoding of its value, normal properties before edge properties. Load reads the same layout,
 * finds each name among the filter's properties and resets every property it did not read to its
 * default. LoadDescription reads only the header, so presets can be listed without a filter.
 * Filename picks the user folder or the application folder according to IsDeletable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Avanquest.Tools;

namespace NGPR.Filters
{
    public sealed class Preset : DependencyObject
    {
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(String), typeof(Preset), new UIPropertyMetadata());
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Object), typeof(Preset), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsDeletableProperty = DependencyProperty.Register("IsDeletable", typeof(Boolean), typeof(Preset), new UIPropertyMetadata(false));
        internal readonly PresetCollection Collection;

        public Preset(PresetCollection collection)
        {
            Collection = collection;
        }

        public void Load(ResizeFilter filter)
        {
            using (var stream = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                Int32 version = reader.ReadInt32();
                // Only version 1 is accepted; any other value throws before the description or any
                // property has been changed.
                if (version != 1)
                {
                    throw new InvalidOperationException("This preset has been written with a newer version.");
                }

                Description = reader.ReadString();

                var properties = filter.Properties;
                var edgeProperties = filter.EdgeProperties;
                Int32 propertyCount = reader.ReadInt32();
                var foundProperties = new HashSet<Property>();
                for (int i = 0; i < propertyCount; i++)
                {
                    String name = reader.ReadString();
                    // Properties is searched first, so a name present in both collections resolves
                    // to the normal property.
                    Property property = properties[name] ?? edgeProperties[name];
                    if (property != null)
                    {
                        property.Read(reader);
                        foundProperties.Add(property);
                    }
                    else
                    {
                        // An unknown name's value has no known length, so reading stops there
                        // and the properties after it go back to their defaults.
                        break;
                    }
                }
                // Resetting whatever the file did not supply leaves the filter exactly as the
                // preset describes, with no values kept from before the load.
                ResetMissingPropertiesToDefault(foundProperties, edgeProperties);
                ResetMissingPropertiesToDefault(foundProperties, properties);
            }

            // An exception while reading skips this, so the undo history is cleared only after a
            // load that completes.
            filter.UndoService.Reset();
        }

        public void LoadDescription()
        {
            using (var stream = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(stream))
            {
                Int32 version = reader.ReadInt32();
                if (version != 1)
                {
                    throw new InvalidOperationException("This preset has been written with a newer version.");
                }

                Description = reader.ReadString();
            }
        }

        /// <summary>
        /// Sets to default every property in the given collection that is not in the set of names
        /// read from the file.
        /// </summary>
        private static void ResetMissingPropertiesToDefault(HashSet<Property> foundProperties, IEnumerable<Property> properties)
        {
            foreach (Property property in properties)
            {
                if (!foundProperties.Contains(property))
                {
                    property.SetToDefault();
                }
            }
        }

        public void Save(ResizeFilter filter)
        {
            Directory.CreateDirectory(Collection.RootPath);

            using (var stream = new FileStream(Filename, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                // This number must match the check in Load and LoadDescription.
                writer.Write(1);
                writer.Write(Description);
                var edgeProperties = filter.EdgeProperties;
                var properties = filter.Properties;
                // The count covers both collections; Load matches values by name, so the order of
                // the two groups does not matter to it.
                writer.Write(properties.Count + edgeProperties.Count);
                WriteProperties(writer, properties);
                WriteProperties(writer, edgeProperties);
            }
        }

        private static void WriteProperties(BinaryWriter writer, IEnumerable<Property> properties)
        {
            foreach (Property property in properties)
            {
                writer.Write(property.Name);
                property.Write(writer);
            }
        }

        /// <summary>
        /// Deletable presets live under RootPath and the others under AppRootPath, both named Name
        /// plus ".preset".
        /// </summary>
        internal String Filename => Path.Combine(IsDeletable ? Collection.RootPath : Collection.AppRootPath, Name + ".preset");

        public String Name { get; set; }

        /// <summary>
        /// Only the prefixes "1_" to "4_" are stripped: "2_Sharp" shows as "Sharp", while "5_Sharp"
        /// stays unchanged.
        /// </summary>
        public String DisplayName => Name.StartsWith("1_") || Name.StartsWith("2_") || Name.StartsWith("3_") || Name.StartsWith("4_") ? Name.Substring(2) : Name;

        public String Description { get { return ((String)GetValue(DescriptionProperty)); } set { SetValue(DescriptionProperty, value); } }

        public Object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }

        public Boolean IsDeletable { get { return ((Boolean)GetValue(IsDeletableProperty)); } set { SetValue(IsDeletableProperty, value); } }
    }
}
