/*
 * Platform contract that applies a CultureInfo as the app culture.
 */
using System.Globalization;

namespace Mirelor.Mobile.DependencyServices
{
    public interface ILocalization
    {
        void SetAppCulture(CultureInfo ci);
    }
}
