/*
 * Shows the results of a search by company, city, brand and text filter in a popup page bound to a
 * HomePageModel, which ReadSearch fills in the background. Tap and swipe gestures replace this
 * page with a new SearchPage. Picking a coincidence, product or branch first pops this page. It
 * then looks the company up through ProductServices.getCompany and stores the company and branch
 * in the shared CompanySingleton. Last, it pushes either a guest sales page or a detail page,
 * chosen by TokenUser._guest. Each event handler wraps its work in a try with an empty catch.
 */
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Velnobex.Services;
using Velnobex.Models;
using Velnobex.Helpers;
using Newtonsoft.Json;
using FFImageLoading.Forms;

namespace Velnobex.Views.Redesign.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultSearchPage: PopupPage
    {
        /// <summary>
        /// Serves as the BindingContext, so the list flags set in Switch_List and the data loaded
        /// by ReadSearch reach the view through bindings.
        /// </summary>
        HomePageModel model;
        public ResultSearchPage(int company, int city, int brand, string filter)
        {
            InitializeComponent();
            model = new HomePageModel();
            this.BindingContext = model;
            test.Unfocus();
            searchPage.Unfocus();
            // Shows the filter that produced these results in the entry.
            entrySearch.Text = filter;
            // The search is started without being awaited, so the constructor returns before the
            // results arrive and the bindings show them once ReadSearch completes.
            ResultSearch(company, city, brand, filter);
        }
        private async void ResultSearch(int company, int city, int brand,string filter)
        {
            try
            {
                await model.ReadSearch(company, city, brand, filter);
            }
            catch (Exception ex) { }
        }

        private protected void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The new SearchPage goes in just below the top page, and that top page is then
                // popped without animation. For example, a stack of [Home, Result] becomes [Home,
                // Search, Result] and then [Home, Search].
                Navigation.InsertPageBefore(new SearchPage(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                Navigation.PopAsync(false);
            }
            catch (Exception ex) { }
        }

        private protected void CleanFilter_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Clears only the entry text and leaves the loaded results in the model untouched.
                entrySearch.Text = "";
            }
            catch (Exception ex) { }
        }

        private protected void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                Navigation.InsertPageBefore(new SearchPage(), Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
                Navigation.PopAsync(false);
            }
            catch (Exception ex) { }
        }

        private protected void Switch_List(object sender, EventArgs e)
        {
            try
            {
                // The three flags stay tied together: ShowSucursals always equals SwitchList and
                // ShowProducts is its opposite. So a SwitchList of true becomes false, which shows
                // products and hides branches.
                if (model.SwitchList)
                {
                    model.SwitchList = false;
                    model.ShowProducts = true;
                    model.ShowSucursals = false;
                }
                else
                {
                    model.SwitchList = true;
                    model.ShowProducts = false;
                    model.ShowSucursals = true;
                }
            }
            catch (Exception ex) { }
        }

        private protected async void Coincidences_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as Coincidencias;
                // This page is popped before the lookups run, so the page pushed at the end lands
                // where this one was.
                await Navigation.PopAsync(false);
                IProductServices productServices = new ProductServices();
                // The result is dynamic, so id_matriz and id_sucursal are resolved only at
                // runtime.
                dynamic companies = await productServices.getCompany(item.DescInfo, item.Type);
                CompanySingleton single = CompanySingleton.GetCompany();
                // For Type 1, the company comes from the lookup's id_matriz and the branch from
                // the item. Otherwise the item's own Id is the company and the branch comes from
                // the lookup's id_sucursal.
                if (item.Type == 1)
                {
                    single.ChangeCompany(companies.id_matriz, item.BranchOffice);
                }
                else
                    single.ChangeCompany(item.Id, companies.id_sucursal);
                // Guests get the public sales page, with a favorite check made for the company
                // read after ChangeCompany. Other users get the detail page, which receives the
                // item's Id only when Type is 1 and 0 otherwise.
                if (TokenUser._guest)
                {
                    int configuration = JsonSingleton._guest.Configuration;
                    var isFavorite = await productServices.GetIsFavoriteCompany(configuration, single._idCompany);
                    await Navigation.PushAsync(new VentaPublicoPage(configuration, isFavorite));
                }
                else
                    await Navigation.PushAsync(new VentaDetallePage(0, item.Type == 1 ? (int)item.Id : 0, null, singleton: single));
            }
            catch (Exception ex) { }
        }

        private protected async void Product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var item = e.CurrentSelection.FirstOrDefault() as Productos;
                await Navigation.PopAsync(false);
                IProductServices productServices = new ProductServices();
                // The lookup always passes type 1 here, so only id_matriz is used from the result
                // and the branch comes from the product itself.
                dynamic companies = await productServices.getCompany(item.Matriz, 1);
                CompanySingleton single = CompanySingleton.GetCompany();
                single.ChangeCompany(companies.id_matriz, item.Sucursal);
                // Matches the guest or detail choice made for coincidences. The detail page
                // receives Matriz only when IsMatriz is true, and 0 otherwise.
                if (TokenUser._guest)
                {
                    int configuration = JsonSingleton._guest.Configuration;
                    var isFavorite = await productServices.GetIsFavoriteCompany(configuration, single._idCompany);
                    await Navigation.PushAsync(new VentaPublicoPage(configuration, isFavorite));
                }
                else
                    await Navigation.PushAsync(new VentaDetallePage(0, item.IsMatriz == true ? (int)item.Matriz : 0, null, singleton: single));
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs the same sequence as the product handler, but for a selected Sucursales item.
        /// </summary>
        private protected async void Sucursal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var item = e.CurrentSelection.FirstOrDefault() as Sucursales;
                await Navigation.PopAsync(false);
                IProductServices productServices = new ProductServices();
                dynamic companies = await productServices.getCompany(item.Matriz, 1);
                CompanySingleton single = CompanySingleton.GetCompany();
                single.ChangeCompany(companies.id_matriz, item.Sucursal);
                if (TokenUser._guest)
                {
                    int configuration = JsonSingleton._guest.Configuration;
                    var isFavorite = await productServices.GetIsFavoriteCompany(configuration, single._idCompany);
                    await Navigation.PushAsync(new VentaPublicoPage(configuration, isFavorite));
                }
                else
                    await Navigation.PushAsync(new VentaDetallePage(0, item.IsMatriz == true ? (int)item.Matriz : 0, null, singleton: single));
            }
            catch (Exception ex) { }
        }
    }
}
