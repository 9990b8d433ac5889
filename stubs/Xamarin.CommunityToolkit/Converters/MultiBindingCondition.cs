// Stand-in for Xamarin.CommunityToolkit.Converters.MultiBindingCondition (Xamarin.CommunityToolkit package): how VariableMultiValueConverter combines its boolean values.
namespace Xamarin.CommunityToolkit.Converters
{
    public enum MultiBindingCondition
    {
        None,
        All,
        Any
    }
}
