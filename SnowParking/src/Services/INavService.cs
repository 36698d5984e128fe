/*
 * Creates a ContentPage of the given type, by default with its page model.
 */
using System;
using Xamarin.Forms;

namespace SnowParking.Services
{
    public interface INavService
    {
        ContentPage CreateContentPage(Type type, bool shouldCreatePageModel = true);
    }
}
