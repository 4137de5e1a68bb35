/*
 * Gives each filter Property the editor template found under its TemplateKey, searched from the
 * container up through the element tree and application resources.
 */
using System.Windows;
using System.Windows.Controls;
using NGPR.Filters;

namespace NGPR.Controls
{
    /// <summary>Chooses a filter property's editor: the DataTemplate keyed by its TemplateKey.</summary>
    public sealed class PropertyValueEditorSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var property = item as Property;
            var element = container as FrameworkElement;
            // Null makes the default presentation apply.
            if (property == null || element == null || property.TemplateKey == null)
                return null;
            return element.TryFindResource(property.TemplateKey) as DataTemplate;
        }
    }
}
