/*
 * Contract for a service with one method that returns the app's version name as a string.
 */
namespace soldaRo.Services
{
    public interface IVersionInfoService
    {
        string GetVersionName();
    }
}
