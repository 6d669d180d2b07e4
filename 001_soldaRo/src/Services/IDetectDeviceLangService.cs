/*
 * Contract for a service with one method that returns the device language as a string.
 */
namespace soldaRo.Services
{
    public interface IDetectDeviceLangService
    {
        string GetDeviceLang();
    }
}
