/*
 * Contract for a service that gives a PointF of coordinates for a Forms VisualElement.
 */
using System.Drawing;
using Xamarin.Forms;

namespace soldaRo.Services
{
    public interface ILocationFetcherService
    {
        PointF GetCoordinates(VisualElement view);
    }
}
