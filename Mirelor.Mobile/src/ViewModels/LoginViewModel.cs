/*
 * Declares an empty view model that only inherits BaseViewModel's dialog helpers.
 */
namespace Mirelor.Mobile.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
    }
}
