using DryIoc;
using SnowParking.Models;
using SnowParking.PageModels;
using SnowParking.ViewModels;
using SnowParking.Views;
using System;
using Xamarin.Forms;

namespace SnowParking.Services
{
    public class NavService : INavService
    {

        #region Constructor

        public NavService()
        {

        }
        #endregion // Constructor


        #region Methods

        /// <summary>
        /// The type must be registered in App.AppContainer and resolve to a ContentPage, or the
        /// cast throws.
        /// </summary>
        public ContentPage CreateContentPage(Type type, bool shouldCreatePageModel = true)
        {
            // Resolve our view from the container
            var page = (ContentPage)App.AppContainer.Resolve(type);

            if (shouldCreatePageModel)
            {
                // Do the same thing with the view model
                var pageModel = CreatePageModelForPage(type);
                // The page model becomes the binding context before the page is returned, so
                // bindings resolve against it on first display.
                page.BindingContext = pageModel;
            }

            return page;

        } // end method


        public NavigationPage CreateNavigationPage(Type type, bool shouldCreatePageModel = true)
        {
            var page = new NavigationPage(CreateContentPage(type, shouldCreatePageModel));
            return page;
        } // end method

        public PageModelBase CreatePageModel(Type type)
        {
            // Use the injected IoC container to resolve our view model.
            var pageModel = (PageModelBase)App.AppContainer.Resolve(type);
            return pageModel;
        } // end method

        public PageModelBase CreatePageModelForPage(Type pageType)
        {

            // get the page model's type name from the page's, example: Pages.MainPage is PageModels.MainPageModel
            var pageModelTypeName = pageType.FullName.Replace(".Pages.", ".PageModels.") + "Model";
            // Returns null when no such type exists, and resolving a null type then throws.
            var pageModelType = Type.GetType(pageModelTypeName);
            var pageModel = (PageModelBase)App.AppContainer.Resolve(pageModelType);
            return pageModel;

        } // end method


        public ViewBase CreateView(Type type, bool shouldCreateViewModel = true)
        {
            // Resolve our view from the container
            var view = (ViewBase)App.AppContainer.Resolve(type);

            if (shouldCreateViewModel)
            {
                // Do the same thing with the view model
                var viewModel = CreateViewModelForView(type);
                view.BindingContext = viewModel;
            }

            return view;
        }

        public ViewModelBase CreateViewModel(Type type)
        {
            ViewModelBase viewModel = null;

            try
            {
                // Resolution failures are logged and give null, so callers must check the result.
                viewModel = (ViewModelBase)App.AppContainer.Resolve(type);
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.LogError(ex);
            }

            return viewModel;
        } // end method

        public ViewModelBase CreateViewModelForView(Type viewType)
        {
            ViewModelBase viewModel = null;

            try
            {
                // Same naming rule as for pages, applied to .Views. and .ViewModels.; an unknown
                // type leads to null.
                var viewModelTypeName = viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model";
                var viewModelType = Type.GetType(viewModelTypeName);
                viewModel = CreateViewModel(viewModelType);
            }
            catch (Exception ex)
            {
                Helpers.LogHelper.LogError(ex);
            }

            return viewModel;
        } // end method


        #endregion // Methods
    }
}
