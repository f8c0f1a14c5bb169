/*
 * Build environments: development, production and pre-production, numbered 0 to 2 in that order.
 */
namespace Mirelor.Mobile.Helpers
{
    public enum ReleaseMode
    {
        Development, Production, PreProduction
    }
}
