/*
 * Returns a new instance of the requested page type on each call.
 */
using Xamarin.Forms;

namespace SolriDex
{
    public class PageLocator
    {
        public static T GetPage<T>() where T : ContentPage, new()
        {
            return new T();
        }
    }
}
