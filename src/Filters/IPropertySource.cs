/*
 * Contract for an object told through OnPropertyChanged when a Property changes.
 */
namespace NGPR.Filters
{
    public interface IPropertySource
    {
        void OnPropertyChanged(Property p);
    }
}
